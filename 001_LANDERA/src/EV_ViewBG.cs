using UnityEngine;

/// <summary>
/// The backgrounds of the effect viewer: BGLoad shows the first one and hides the load button,
/// BG_Next steps to the next one, back to the first after the last.
/// </summary>
public class EV_ViewBG : MonoBehaviour
{
	public GameObject ActiveButton;
	public GameObject[] Backgrounds = new GameObject[0];

	private int _current = -1;

	private void BGLoad()
	{
		ActiveButton.SetActive(false);
		Show(0);
	}

	private void BG_Next()
	{
		if (Backgrounds.Length > 0)
			Show((_current + 1) % Backgrounds.Length);
	}

	private void Show(int index)
	{
		_current = index;
		for (int i = 0; i < Backgrounds.Length; i++)
		{
			if (Backgrounds[i] != null)
				Backgrounds[i].SetActive(i == index);
		}
	}
}
