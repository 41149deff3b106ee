/*
 * Runs the nickname popup. Init chooses which social-login buttons show, narrows the frame when
 * the account is already linked or IsCBT is set, and places the two arrows around the description
 * text. Login checks the typed name with CheckNickName and sends it to the server. On success it
 * stores the name and calls Exit, which runs the one-shot success delegate and pops the popup.
 * Update shows btnLock while the field is empty, and the static isActive flag stays true from Init
 * until Exit.
 */
using System.Collections;
using UnityEngine;

public class LoginUIManager : Popup
{
	private const int kMAX_BYTE = 16;
	private const int kMAX_COUNT = 8;
	private const int kMIN_COUNT = 2;
	
	[SerializeField] private tk2dSlicedSprite _topBG;
	[SerializeField] private tk2dSlicedSprite _bgFrameOutside;
	[SerializeField] private tk2dSlicedSprite _bgFrameInsied;
	
	public DynamicTextInput textInput;
	public GameObject btnLock;
	public GameObject createField;
	public GameObject facebookField;
	public tk2dTextMesh txtDesc;
	public GameObject _btnFacebookLogin;
	public GameObject GooglePLoginBtn;
	public GameObject GameCenterLoginBtn;
	
	[SerializeField] private Transform leftArrow;
	[SerializeField] private Transform rightArrow;
	
	/// <summary>
	/// Set through OnSuccessDelegate. It runs at most once per assignment, because Exit clears it
	/// after calling it.
	/// </summary>
	private VoidDelegate _onSuccessDelegate;
	
	public VoidDelegate OnSuccessDelegate 
	{
		set
		{
			_onSuccessDelegate = value;
		}
	}

	public static bool isActive = false;

	public override void Init ()
	{
		if(GooglePLoginBtn != null) GooglePLoginBtn.SetActive(true);
		if(GameCenterLoginBtn != null) GameCenterLoginBtn.SetActive(false);

		// In either of these two country groups, both the Google button and the social-network
		// button are hidden. Otherwise the social-network button is shown and the Google button
		// keeps the state set above.
		if (PlayerInfo.Shared.CountryGroupList.Contains (PlayerInfo.CountryGroupType.NHNCN) ||
						PlayerInfo.Shared.CountryGroupList.Contains (PlayerInfo.CountryGroupType.NHNCN2)) {
			if (GooglePLoginBtn != null)		GooglePLoginBtn.SetActive (false);
			if (_btnFacebookLogin != null)		_btnFacebookLogin.SetActive (false);
		} else {
			if (_btnFacebookLogin != null)		_btnFacebookLogin.SetActive(true);
		}
		
	
		
		float changedWidth = 142f; // target topBG size
		
		isActive = true;
		textInput.emptyDisplayText = string.Empty;
		textInput.emptyDisplayLabel.Text = string.Empty;

		// Stays GUEST when there is no HSPCore instance, so the narrow layout below then depends
		// only on IsCBT.
		HSPCore.HSPLoginType loginType = HSPCore.HSPLoginType.GUEST;
		if(HSPCore.GetInstance() != null)
			loginType = HSPCore.GetInstance().GetLoginType();
		
		if (loginType == HSPCore.HSPLoginType.FACEBOOK || loginType == HSPCore.HSPLoginType.GOOGLE || GlobalSettingData.Shared.IsCBT)
		{
			// Narrow layout: the top background becomes 142 wide, the outer frame 124 and the
			// inner frame 114. createField moves to x 0 and facebookField is hidden.
			_topBG.dimensions = new Vector2(changedWidth, _topBG.dimensions.y);
			_bgFrameOutside.dimensions = new Vector2(changedWidth - 18, _bgFrameOutside.dimensions.y);
			_bgFrameInsied.dimensions = new Vector2(changedWidth - 28, _bgFrameInsied.dimensions.y);
			createField.transform.SetLocalX( 0 );
			if (facebookField!=null)
			{
				facebookField.SetActive(false);
			}
		}
		
		Bounds textBounds = txtDesc.GetEstimatedMeshBoundsForString( txtDesc.text );
		// Places the left arrow 21 units beyond the left edge of the description text and mirrors
		// the right arrow to match. For extents.x 50 and center.x 0, the arrows sit at -71 and 71.
		leftArrow.SetLocalX(-(textBounds.extents.x + textBounds.center.x) - 21);
		rightArrow.SetLocalX( -leftArrow.localPosition.x );
	}
	
	public override void Exit ()
	{
		isActive = false;
		
		// Cleared after the call so that a second Exit does not run the callback again.
		if (_onSuccessDelegate != null)
		{
			_onSuccessDelegate();
			_onSuccessDelegate = null;
		}
		Debug.Log("[LoginUIManager] Exit!");
		PopupUIManager.Shared.ListPop(this, true);
	}


	public void Login()
	{
		if (CheckNickName(textInput.Text))
		{
			Hashtable param = NetHelper.PlayerIdParam;
			// Copied before the request, so the name stored on success is the one that was sent,
			// even if the field changes meanwhile.
			string nickName=textInput.Text;
			param.Add("playername", textInput.Text);
			NetCommunicator.NewRequest("set_playername", param, "set_player_name", null, (NetCommunicator.Response res) =>
			{
				if (res.IsSucceed)
				{
					AdXTracking.SendAdXEvent("YOUR_ADX_CLIENT_ID","YOUR_ADX_APP_ID","Signup",string.Empty, string.Empty);
					MATSDK.MATBinding.MeasureEvent("nickname");
					EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.etc_nickname, EventAnalysisManager.EPARAM_TYPE.etc);
					talkingData.talkingDataBinding.register(LocalDatabase.UUID);
					talkingData.talkingDataBinding.createrole(LocalDatabase.UUID);
					TalkingDataGA.OnRegister(LocalDatabase.UUID);
					TalkingDataGA.OnCreateRole(LocalDatabase.UUID);
					
					PlayerInfo.Shared.NickName = nickName;
					Exit();
				}
				else
				{
					// On failure the field is emptied, so Update shows btnLock again.
					textInput.Text = string.Empty;
				}
			}).Call(true);

		}
	}

	public void FaceBookLogin()
	{
		LSHSPController.Shared.CreateNickNameAccountMapping (HSPCore.HSPMappingType.FACEBOOK);
	}
	
	public void GooglePLogin()
	{
		LSHSPController.Shared.CreateNickNameAccountMapping (HSPCore.HSPMappingType.GOOGLE);
	}
	
	public void GameCenterLogin()
	{
	}

	public void Update()
	{
		btnLock.SetActive(textInput.Text.Length > 0 ? false : true);
		
		// While AccountMappingSelectUI is active, this popup does not handle Escape.
		if (!AccountMappingSelectUI.isActive)
		{
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				LSAndroidPlugin.ToggleQuitPop();
			}
		}
	}
	
	/// <summary>
	/// Returns false and shows a confirm-style error box if the name is null or empty. It does the
	/// same for any character with a code below 127 that is not an ASCII letter or digit;
	/// characters at 127 and above pass. For example, "ab_1" fails on the underscore, while "abc12"
	/// passes.
	/// </summary>
	private bool CheckNickName(string id)
	{
		// 체크: 아이디에 아무것도 없을 때
		if (string.IsNullOrEmpty(id))
		{
            ServerError.CreateErrorPopup
			(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOGIN_ERROR_NONULL"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
				SimpleMessageBoxPopup.Style.CONFIRM,
				ServerError.ErrorHandler.None,
				ServerError.ErrorHandler.None
			);
			
			return false;
		}

		foreach (char c in id)
		{
			int asc = System.Convert.ToInt32(c);
			
			// 체크: 아이디에 공백, 특수문자가 있을 때
			if (asc < 127 && !((asc >= 65 && asc <= 90) || (asc >= 97 && asc <= 122) || asc >= 48 && asc <= 57)) 
			{
	            ServerError.CreateErrorPopup
				(
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_LOGIN_ERROR_SPECHA"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
					SimpleMessageBoxPopup.Style.CONFIRM,
					ServerError.ErrorHandler.None,
					ServerError.ErrorHandler.None
				);

				return false;
			}
		}
		
		return true;
	}
}
