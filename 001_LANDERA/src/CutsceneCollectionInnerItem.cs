/*
 * Shows one inner cutscene viewer entry: its localised title, a locked or opened button state, and
 * a new marker. Set must run before Refresh, since Refresh reads Def.
 */
using UnityEngine;

public class CutsceneCollectionInnerItem : MonoBehaviour
{
	[SerializeField]
	private GameObject _btnOpened;
	[SerializeField]
	private GameObject _btnLocked;
	[SerializeField]
	private tk2dTextMesh[] _txtTitle;
	[SerializeField]
	private tk2dUIToggleButton _toggleBtn;
	[SerializeField]
	private GameObject _new;

	public CutsceneViewerInnerDefinition Def { get; private set; }

	public tk2dUIToggleButton ToggleBtn
	{
		get { return _toggleBtn; }
	}

	public bool IsLocked
	{
		// Reads the button state written by SetLocked, so it is meaningful only after Set.
		get { return _btnLocked.activeSelf; }
	}

	public void Set(CutsceneViewerInnerDefinition def)
	{
		Def = def;

		foreach (tk2dTextMesh textMesh in _txtTitle)
		{
			textMesh.text = TextLocaleDefinition.GetCurrentLocaleText(Def.Title);
		}

		bool isLocked = false;

		// Locked if any listed cutscene is missing from PlayerCutsceneData; an empty list leaves
		// the entry unlocked.
		foreach (string cutsceneKey in Def.CutsceneList)
		{
			if (PlayerCutsceneData.Contains(cutsceneKey) == false)
			{
				isLocked = true;
				break;
			}
		}

		SetLocked(isLocked);

		Refresh();
	}

	private void SetLocked(bool isLocked)
	{
		_btnOpened.SetActive(!isLocked);
		_btnLocked.SetActive(isLocked);
	}

	public void Refresh()
	{
		// Locked entries never show the new marker.
		if (IsLocked == false)
		{
			_new.SetActive(LocalNewController.Shared.IsNew(LocalNewController.NewType.CutsceneViewer, Def.GetDefinitionKeyName()));
		}
		else
		{
			_new.SetActive(false);
		}
	}
}
