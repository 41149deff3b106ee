/*
 * Shows one companion entry in the selection list: background, portrait, name, lock icon and a
 * "new" badge. Init stores the owning controller, the definition and the display type. Type
 * chooses the background sprite, shows either the portrait or the lock, and enables clicks only
 * when the entry is not locked. The badge is re-polled every frame, and a click reports the
 * definition back to the owner.
 */
using UnityEngine;

public class SisterView : MonoBehaviour {
	public enum ETYPE
	{
		Unknown = 0,
		Locked,
		Unlocked,
		Selected,
	}

	[SerializeField] private tk2dSlicedSprite _back;
	[SerializeField] private tk2dSprite _sister;
	[SerializeField]private GameObject _lock;
	[SerializeField]private GameObject _new;
	[SerializeField] private tk2dTextMesh _name;
	[SerializeField] private tk2dTextBoxStyleData _nameStyleDefault;
	[SerializeField] private tk2dTextBoxStyleData _nameStyleLongString;

	SisterViewController _owner;
	SisterSkillDefinition _def;
	SisterView.ETYPE _type;

	public SisterSkillDefinition Def
	{
		get {return _def; }
		private set 
		{
			// Portrait and name are only filled when DspTexture is set. A name estimated wider
			// than 125 units switches to the long style with spacing −3 and x 58; otherwise it
			// uses the default style with spacing 1 and x 62.
			if (_def == value)
				return;
			_def = value;
			if (string.IsNullOrEmpty(value.DspTexture) == false)
			{
				_sister.SetSprite(value.DspTexture);
				_name.GetComponent<tk2dTextBoxHelper>().StyleData = _nameStyleDefault;
				_name.Spacing = 1f;
				_name.transform.SetLocalX(62f);
				_name.text = TextLocaleDefinition.GetCurrentLocaleText(_def.SisterName);
				if(_name.GetEstimatedMeshBoundsForString(_name.text).size.x > 125f)
				{
					_name.GetComponent<tk2dTextBoxHelper>().StyleData = _nameStyleLongString;
					_name.Spacing = -3f;
					_name.transform.SetLocalX(58f);
				}
					
				
			}
		}
	}

	public void Init(SisterViewController owner, SisterSkillDefinition def, SisterView.ETYPE type)
	{
		_owner = owner;
		Def = def;
		Type = type;
		SetNew();
	}

	public SisterView.ETYPE Type
	{
		get { return _type; }
		set
		{
			// The same value returns early. Unknown changes nothing. Locked disables the collider,
			// so the entry cannot receive OnClick.
			if (value == _type)
				return ;
			_type = value;
			switch(value)
			{
			case ETYPE.Locked:
				_back.SetSprite("ui_list_btn_A_04_lock_unclick");
				_sister.gameObject.SetActive(false);
				_lock.SetActive(true);
				collider.enabled = false;
				break;
			case ETYPE.Unlocked:
				_back.SetSprite("ui_list_btn_A_04_unclick");
				_sister.gameObject.SetActive(true);
				_lock.SetActive(false);
				collider.enabled = true;
				break;
			case ETYPE.Selected:
				_back.SetSprite("ui_list_btn_A_04_click");
				_sister.gameObject.SetActive(true);
				_lock.SetActive(false);
				collider.enabled = true;
				break;
			}
		}
	}

	/// <summary>
	/// Polling every frame keeps the badge in step with LocalNewController without needing a
	/// notification.
	/// </summary>
	private void Update()
	{
		SetNew();
	}

	private void SetNew()
	{
		// Locked entries never show the badge, whatever LocalNewController reports.
		if(Type != SisterView.ETYPE.Locked)
			_new.SetActive (LocalNewController.Shared.IsNew_Sister (Def.Id));
		else
			_new.SetActive (false);
	}

	/// <summary>
	/// Only the background changes here; Type stays the same until the owner commits the choice.
	/// </summary>
	public void OnClick()
	{
		_back.SetSprite("ui_list_btn_A_04_click");
		_owner.SelectedView(Def);
	}

	public void Unclick()
	{
		_back.SetSprite("ui_list_btn_A_04_unclick");
	}


}
