using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The effect list of the effect viewer: Effect_Load lays out one button per effect, named after
/// it, below the load button, which then hides; GetEffect finds the effect of a touched button.
/// </summary>
public class EV_SkillLoad : MonoBehaviour
{
	public GameObject ActiveButton;
	public GameObject ButtonTemplate;
	public GameObject[] Effects = new GameObject[0];
	public float ButtonInterval = 40f;

	private List<GameObject> _buttons = new List<GameObject>();

	public GameObject GetEffect(string effect_name)
	{
		foreach (GameObject effect in Effects)
		{
			if (effect != null && effect.name == effect_name)
				return effect;
		}
		return null;
	}

	private void Effect_Load()
	{
		foreach (GameObject button in _buttons)
			Destroy(button);
		_buttons.Clear();

		for (int i = 0; i < Effects.Length; i++)
		{
			if (Effects[i] == null || ButtonTemplate == null)
				continue;
			GameObject button = Instantiate(ButtonTemplate) as GameObject;
			button.name = Effects[i].name;
			button.transform.parent = ButtonTemplate.transform.parent;
			button.transform.localPosition = ButtonTemplate.transform.localPosition - new Vector3(0f, ButtonInterval * i, 0f);
			button.SetActive(true);
			tk2dTextMesh label = button.GetComponentInChildren<tk2dTextMesh>();
			if (label != null)
				label.text = Effects[i].name;
			_buttons.Add(button);
		}

		ActiveButton.SetActive(false);
	}
}
