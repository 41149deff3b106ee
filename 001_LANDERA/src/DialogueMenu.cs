/*
 * Drives one button in a dialogue list that stands for a single dialogue entry, a group of entries
 * or a back button, and forwards its click to the owning Dialogue. A Set method must run before a
 * click. Each one drops the previously bound data, stores the owner and picks a state that toggles
 * the visual layers. It also refreshes the new-marker and writes the localized caption with the
 * player-name keyword filled in. OnClick dispatches on that state, and for single entries it first
 * records the entry as seen.
 */
using System.Collections.Generic;
using UnityEngine;

public class DialogueMenu : MonoBehaviour 
{
    /// <summary>
    /// Only the State setter changes the visibility of these five objects; the _new marker is
    /// handled separately by SetNew and OnClick.
    /// </summary>
    [SerializeField] private GameObject _normalLayer = null;
    [SerializeField] private GameObject _backLayer = null;
    [SerializeField] private GameObject _groupLayer = null;
    [SerializeField] private GameObject _innerIcon = null;
    [SerializeField] private GameObject _outerIcon = null;
	[SerializeField] private tk2dTextMesh _subject = null;
	[SerializeField] private GameObject _new = null;

	Dialogue _owner = null;
    DialogueCategoryData _categoryData = null;
    SisterDialogueGroupData _groupData = null;
    enum EBUTTON_STATE
	{
		NONE,
		GROUP,  
        OUTER,
        INNER,
        BACK
	}
    /// <summary>
    /// NONE is the starting value and the setter has no case for it, so no layer changes until a
    /// Set method runs.
    /// </summary>
    EBUTTON_STATE _state = EBUTTON_STATE.NONE;
    EBUTTON_STATE State
    {
        get { return _state; }
        // The state is stored first, then layers are switched. INNER and OUTER also swap which
        // icon shows, while GROUP and BACK leave both icons as they were.
        set 
		{
			_state = value;
			switch(value)
			{
			case EBUTTON_STATE.GROUP:
                _backLayer.SetActive(false);
                _normalLayer.SetActive(true);
                _groupLayer.SetActive(true);
				break;
			case EBUTTON_STATE.BACK:
				_normalLayer.SetActive(false);
                _groupLayer.SetActive(false);
                _backLayer.SetActive(true);
				break;
			case EBUTTON_STATE.INNER:
                _backLayer.SetActive(false);
                _groupLayer.SetActive(false);
                _outerIcon.SetActive(false);
                _normalLayer.SetActive(true);
                _innerIcon.SetActive(true);			

				break;
			case EBUTTON_STATE.OUTER:
                _backLayer.SetActive(false);
                _groupLayer.SetActive(false);
                _innerIcon.SetActive(false);
                _normalLayer.SetActive(true);
                _outerIcon.SetActive(true);
				
				break;
			}
		}
    }

	/// <summary>
	/// Drops both data references so SetNew and OnClick see only what the current Set call binds;
	/// _owner is not touched here because every caller overwrites it.
	/// </summary>
	void Clear()
	{
        _groupData = null;
        _categoryData = null;		
	}

    public void SetNormalView(DialogueCategoryData data, Dialogue owner, bool isInnerLayer)
	{
		Clear();
		_owner = owner;
        _categoryData = data;
        State = (isInnerLayer) ? EBUTTON_STATE.INNER : EBUTTON_STATE.OUTER;
		SetNew();
		_subject.text = ConvertKeyword(TextLocaleDefinition.GetCurrentLocaleText(_categoryData.Name));
	}

    public void SetGroupView(SisterDialogueGroupData data, Dialogue owner)
	{
		Clear();
		_owner = owner;
		_groupData = data;		
		State = EBUTTON_STATE.GROUP;
		SetNew();
		_subject.text = ConvertKeyword(TextLocaleDefinition.GetCurrentLocaleText(_groupData.Title));
	}

    public void SetBackButton(Dialogue owner)
    {
		Clear();
		_owner = owner;
		// After Clear both data fields are null, so SetNew takes its last branch and hides the
		// marker.
		SetNew();
		State = EBUTTON_STATE.BACK;
		_subject.text = ConvertKeyword(TextLocaleDefinition.GetCurrentLocaleText("TEXT_DIALOGUES_GROUP_BACK"));
    }


    /// <summary>
    /// INNER and OUTER read _categoryData and GROUP reads _groupData, so the matching Set method
    /// must have bound them; NONE does nothing.
    /// </summary>
    void OnClick()
	{
		switch(State)
		{
		case EBUTTON_STATE.INNER:
		case EBUTTON_STATE.OUTER:
			// The id is marked old before the owner is notified, so the marker is hidden by the
			// time the owner reacts.
			LocalNewController.Shared.AddOldList(LocalNewController.NewType.Dialogue, new string[]{ _categoryData.DialogueId });
			if(_new.activeSelf)
				_new.SetActive(false);
			_owner.OnSelectedMenu(_categoryData);
			break;
		case EBUTTON_STATE.GROUP:
            _owner.OnSelectedGroup(_groupData, _groupData.GetDefultDialogue());
			break;
		case EBUTTON_STATE.BACK:
			_owner.OnSelectedBack();			
			break;
		}
	}

	/// <summary>
	/// A category shows the marker when its own id is new. A group shows it as soon as one
	/// available entry is new, stopping at the first hit. With nothing bound the marker is hidden.
	/// </summary>
	void SetNew()
	{
        if(_categoryData != null)
		{
            _new.SetActive(LocalNewController.Shared.IsNew(LocalNewController.NewType.Dialogue, _categoryData.DialogueId));
        }
		else if(_groupData != null)
		{
            List<DialogueCategoryData> list = _groupData.GetAvailableGroupList();
            foreach (DialogueCategoryData item in list)
			{
                if (LocalNewController.Shared.IsNew(LocalNewController.NewType.Dialogue, item.DialogueId))
				{
					_new.SetActive(true);
					return;
				}
			}
			_new.SetActive(false);
		}
		else
		{
			_new.SetActive(false);
		}
	}
	
	string ConvertKeyword(string input)
	{
		// Detection ignores case through ToUpper, but Replace matches exactly, so the all-upper
		// and all-lower tokens are replaced separately. Without a shared PlayerInfo or with an
		// empty nickname, the literal "UserName" is inserted.
		if (input.ToUpper().Contains("{PLAYER_NAME}"))
		{
			if (null != PlayerInfo.Shared && false == string.IsNullOrEmpty(PlayerInfo.Shared.NickName))
			{
				input = input.Replace("{PLAYER_NAME}", PlayerInfo.Shared.NickName);
			}
			else 
			{
				input = input.Replace("{PLAYER_NAME}", "UserName");
			}
			if (null != PlayerInfo.Shared && false == string.IsNullOrEmpty(PlayerInfo.Shared.NickName))
			{
				input = input.Replace("{player_name}", PlayerInfo.Shared.NickName);
			}
			else 
			{
				input = input.Replace("{player_name}", "UserName");
			}
		}
		return input;
	}

	void OnDestroy()
	{
		_owner = null;
	}
}
