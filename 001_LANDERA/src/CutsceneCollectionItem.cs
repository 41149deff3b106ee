/*
 * Shows one cutscene viewer entry with its localised title and a new marker. On click it asks its
 * owning CutsceneCollectionUI to open the inner layout for its definition.
 */
using UnityEngine;

public class CutsceneCollectionItem : MonoBehaviour
{
	[SerializeField]
	private GameObject _btnOpened;
	[SerializeField]
	private GameObject _btnLocked;
	[SerializeField]
	private tk2dTextMesh[] _txtTitle;
	[SerializeField]
	private GameObject _new;

	private CutsceneViewerDefinition Def { get; set; }
	private CutsceneCollectionUI Owner { get; set; }

	public bool IsLocked
	{
		get { return _btnLocked.activeSelf; }
	}

	public void Set(CutsceneCollectionUI owner, CutsceneViewerDefinition def)
	{
		Owner = owner;
		Def = def;

		foreach (tk2dTextMesh textMesh in _txtTitle)
		{
			textMesh.text = TextLocaleDefinition.GetCurrentLocaleText(Def.Title);
		}

		// Entries are always set unlocked here, so Refresh shows the new marker whenever
		// Def.HasNew() is true.
		SetLocked(false);

		Refresh();
	}

	private void SetLocked(bool isLocked)
	{
		_btnOpened.SetActive(!isLocked);
		_btnLocked.SetActive(isLocked);
	}

	private void tk2dEvent_OnClick()
	{
		Owner.SetInnerLayout(Def);
	}

	private void Refresh()
	{
		if (IsLocked == false)
		{
			_new.SetActive(Def.HasNew());
		}
		else
		{
			_new.SetActive(false);
		}
	}
}
