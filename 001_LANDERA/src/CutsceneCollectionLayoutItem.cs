/*
 * Labels a chapter entry as a numbered scenario episode or as a soul region, recording which in
 * Type, and toggles its opened and locked buttons.
 */
using UnityEngine;

public class CutsceneCollectionLayoutItem : MonoBehaviour
{
	[SerializeField]
	private GameObject _btnOpened;
	[SerializeField]
	private GameObject _btnLocked;
	[SerializeField]
	private tk2dTextMesh[] _txtTitle;

	public tk2dUIToggleButton _toggleBtn;

	public ECHAPTER_TYPE Type { get; private set; }

	public void Set(int index)
	{
		Type = ECHAPTER_TYPE.SCENARIO;

		foreach (tk2dTextMesh textMesh in _txtTitle)
		{
			// The label is one-based: index 0 shows the localised prefix followed by " #1".
			textMesh.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REVIEW_SCENARIO_EPISODE") + " #" + (index + 1);
		}
	}

	public void SetSoulRegion(int index)
	{
		Type = ECHAPTER_TYPE.SUBSCENARIO;

		foreach (tk2dTextMesh textMesh in _txtTitle)
		{
			textMesh.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_REVIEW_SCENARIO_SOUL");
		}
	}

	public void SetLocked(bool isLocked)
	{
		_btnOpened.SetActive(!isLocked);
		_btnLocked.SetActive(isLocked);
	}

	public bool isLocked()
	{
		// Reflects the last SetLocked call through the locked button's own active state.
		return _btnLocked.activeSelf;
	}
}
