/*
 * Shows a unit that has reached its max level, with its face, class icon, grade stars, name and
 * reward count, and lets the player share it. Setup fills the view from a BattleUnitDefinition and
 * keeps its character in _def, which GetShareText and GetShareImgURL read later, so Setup must run
 * before any share. Init builds a share-toggle group whose buttons route through
 * OnShareButtonClick to a screenshot post, a feed post, a URL share or native share calls. Exit
 * clears the result screens' onpop flag before popping.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class MaxLevelRewardUI : Popup
{
    [SerializeField]
    private tk2dSprite _sprUnit;
	[SerializeField]
	private tk2dSprite _sprClassIcon;
	[SerializeField]
	private StarSetting _star;
	[SerializeField]
	private Transform _trAnchor;
	[SerializeField]
	private Transform _trClassIcon;
    [SerializeField]
    private tk2dTextMesh _txtName;
	[SerializeField]
	private tk2dTextMesh _txtCurrentLevel;
	[SerializeField]
	private tk2dTextMesh _txtMaxLevel;
	[SerializeField]
	private tk2dTextMesh _txtRewardNumber;
	[SerializeField]
	private MovingText _movingTextDescription;
	[SerializeField]
	private BattleCharacterDefinition _def;

	public BattleResultUIManager battuleResultUIManager;
	public DungeonResultUIManager dungeonResultUIManager;
	
	[SerializeField] private tk2dUIToggleButton _shareToggleBtn;	// for ve v3 sns
	
	public override void Init()
	{
		//창 대진엔진 대응
		if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.LOBBY)
		{
			// In the lobby, the share toggle moves down by the screen margin scaled by the screen
			// ratio. For a margin of 10 and a ratio of 1.5, it drops 15 units.
			float bnaryOffsetY = UIScreenHelper.Shared.ScreenSizeMarginY * UIScreenHelper.Shared.ScreenSizeRatio;
			_shareToggleBtn.transform.AddLocalY(-bnaryOffsetY);
		}
		
		InitShareToggleButton();	// for ve v3 sns
	}

	public override void Exit()
	{
        GameObject.DestroyImmediate(_sprUnit);
        _sprUnit = null;
		//창진엔진 대응
		if (battuleResultUIManager != null)  battuleResultUIManager.onpop = false; 
		//창진엔진 대응
		if (dungeonResultUIManager != null)  dungeonResultUIManager.onpop = false; 
        PopupUIManager.Shared.ListPop(this, true);
	}
	
	public void Setup(BattleUnitDefinition unit)
	{
		_def = unit.character;
        _sprUnit.SetSprite(unit.GetUnitFaceTexture());
		_sprClassIcon.ChangeClassLabelByClass(_def.battleClass.unitClassType);
		_star.SetStar(_def.grade, StarSetting.Anchor.Center);
		if (unit.Costume != null)
		{
			// With a costume, the name shows on two lines: the costume name, then the character
			// name in brackets.
			_txtName.text = string.Format("{0}\n({1})", TextLocaleDefinition.GetCurrentLocaleText(unit.Costume.CostumeName), TextLocaleDefinition.GetCurrentLocaleText(unit.character.name));
		}
		else
		{
			_txtName.text = TextLocaleDefinition.GetCurrentLocaleText(_def.name);
		}
		// Both labels use GetMaxLevel, so a max level of 60 reads "LV60" and "/60".
		_txtCurrentLevel.text = string.Format("LV{0}", _def.GetMaxLevel());
		_txtMaxLevel.text = string.Format("/{0}", _def.GetMaxLevel());
		_txtRewardNumber.text = GlobalSettingData.Shared.MaxLevelRewardNum.ToString();
	}
	
	private void Update()
	{
		if (_movingTextDescription != null)
		{
			// The scrolling description advances only through this popup's own Update.
			_movingTextDescription.AdvanceTime(Time.deltaTime);
		}
	}
	
	private void Btn_Exit()
	{
		Exit();
	}
	
	private void Btn_Confirm()
	{
		Exit();
	}
	
	// for ve v3 sns
	
	private IEnumerator PostTWScreenshot()
	{
		// Waits for the end of the frame so that ReadPixels captures the fully rendered screen.
		yield return new WaitForEndOfFrame();
		
		int width = Screen.width;
		int height = Screen.height;
		// Full-screen RGB texture without mipmaps. Apply uploads the read pixels before posting,
		// and the texture is destroyed once Post returns.
		Texture2D tex = new Texture2D( width, height, TextureFormat.RGB24, false );
		
		tex.ReadPixels( new Rect( 0, 0, width, height ), 0, 0 );
		tex.Apply();
		
		TwitterManager.Shared.Post(GetShareText(), tex);
		
		Destroy(tex);
	}
	
	void tkd2Event_Twitter()
	{
		StartCoroutine(PostTWScreenshot());
	}
	
	void tk2dEvent_FBFeed()
	{
		if (WELROFEN.LCFacebook.isLogin)
		{
			WELROFEN.LCFacebook.Post(null, null, null, TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ_SUB"), GetShareText(), GetShareImgURL());
		}
		else
		{
			// Without a feed login, an OK/Cancel box offers Lgin or Cancel.
			ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOGIN_FACEBOOK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGIN_NOLINK_DESC"),
										 TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"), SimpleMessageBoxPopup.Style.OK_CANCEL, Lgin, Cancel);
		}
	}
	
	void Lgin()
	{
		WELROFEN.LCFacebook.Login();
		
		// Both choices set this popup's local z to -500 on the next frame.
		MuInterval.NextFrameOnceUnique(()=>
		{
			this.transform.SetLocalZ(-500);
		});
	}
	
	void Cancel()
	{
		MuInterval.NextFrameOnceUnique(()=>
		{
			this.transform.SetLocalZ(-500);
		});
	}
	
	// for ve v3 sns
	
	#region ver v3 new sns share methods
	
	void InitShareToggleButton()
	{
		if (PELNOLIOCustom.IsChinaOpenMarket())
		{
			_shareToggleBtn.gameObject.SetActive(false);
			return;
		}
		
		// The share group is loaded from Resources and parented to the toggle's on-state object.
		// It is raised by one and a half times that object's sprite height (30 units for a height
		// of 20) and placed at local z -1.
		GameObject shareBtnGrp = Instantiate(Resources.Load("UI/ShareToggleGroup_BtnA")) as GameObject;
		shareBtnGrp.transform.parent = _shareToggleBtn.onStateGO.transform;
		shareBtnGrp.transform.localPosition = new Vector3(0f, _shareToggleBtn.onStateGO.GetComponent<tk2dSlicedSprite>().dimensions.y * 0.5f * 3f, -1f);
		
		ShareToggleGroupControl shareBtnGrpControl = shareBtnGrp.GetComponent<ShareToggleGroupControl>();
		shareBtnGrpControl.BodyBorderSize = new Vector2(3f, 5f);
		shareBtnGrpControl.ButtonMargin = 4f;
		shareBtnGrpControl.OnButtonClick = (clickedType) => OnShareButtonClick(clickedType);
		
		// Buttons are requested for two share types, each 83 by 22.
		ShareToggleGroupControl.ShareType[] btnTypes = { ShareToggleGroupControl.ShareType.Twitter, ShareToggleGroupControl.ShareType.Facebook };
		shareBtnGrpControl.InitButtons(btnTypes, new Vector2(83f, 22));
	}
	
	void OnShareButtonClick(ShareToggleGroupControl.ShareType clickedType)
	{
		if (clickedType == ShareToggleGroupControl.ShareType.Twitter)
		{
			tkd2Event_Twitter();
		}
		else if (clickedType == ShareToggleGroupControl.ShareType.Facebook)
		{
			tk2dEvent_FBFeed();
		}
		else if (clickedType == ShareToggleGroupControl.ShareType.Line)
		{
			ShareToLine();
		}
		else if (clickedType == ShareToggleGroupControl.ShareType.QQ)
		{
			ShareToQQ();
		}
		else if (clickedType == ShareToggleGroupControl.ShareType.Wechat)
		{
			ShareToWeChat();
		}
		else if (clickedType == ShareToggleGroupControl.ShareType.WechatMoment)
		{
			ShareToWeChatMoment();
		}
	}
	
	void ShareToLine()
	{
		// The text is URL-escaped before being appended as the query of the message URL.
		string shareText = WWW.EscapeURL(GetShareText());
		Application.OpenURL("http://line.me/R/msg/text/?" + shareText);
	}
	
	void ShareToQQ()
	{
		NativeShareMethods.Shared.ShareToQQ(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), GetShareText(), GetShareImgURL());
	}
	
	void ShareToWeChat()
	{
		// Chat and moment sharing use the same call and differ only in the last argument: false
		// here, true in ShareToWeChatMoment.
		NativeShareMethods.Shared.ShareToWeChat(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), GetShareText(), GetShareImgURL(), null, false);
	}
	
	void ShareToWeChatMoment()
	{
		NativeShareMethods.Shared.ShareToWeChat(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_CQ"), GetShareText(), GetShareImgURL(), null, true);
	}
	
	string GetShareText()
	{
		// Fills the localized template with grade, localized name and max level as {0}, {1} and
		// {2}.
		string text = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LIKE_MAX_LEVEL_DESC"),
									   _def.grade.ToString(), TextLocaleDefinition.GetCurrentLocaleText(_def.name), _def.GetMaxLevel().ToString());
		return text;
	}
	
	string GetShareImgURL()
	{
        // The image name is the lowercased key with every "cha" replaced by "like". A key
        // "Cha_Knight" gives "like_knight.png" under Config.LikeimgLink.
        string imageName = _def.keyname.ToLower();
		imageName = imageName.Replace("cha", "like");

		string curUrl = Config.LikeimgLink + imageName + ".png";
		return curUrl;
	}
	
	#endregion
}
