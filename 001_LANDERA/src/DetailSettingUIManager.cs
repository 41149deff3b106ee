/*
 * Builds and runs a settings popup. Init sets the version label and the login and extra-feature
 * layers by country group, generates the language and detail lists, initializes the voice tab, and
 * seeds the three volume sliders from AudioManager. The tab handlers swap which setting panel is
 * active and raise the selected tab's label. Language and detail rows come from one prefab and are
 * stacked downward, with each scroll area's ContentLength serving as the running cursor for the
 * next row, so rows must be added in display order. A confirmed language change or voice download
 * clears network contexts and returns to the title scene, while Update keeps the login button
 * sprites in step with account state every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using NE.Hsp;
using System;

/// <summary>
/// Popup subclass; Exit hands this instance to PopupUIManager.ListPop to close it.
/// </summary>
public class DetailSettingUIManager : Popup {

	/// <summary>
	/// Three alternative layouts for the extra-features area; Init hides all three, then shows
	/// either the login layer with the grid or only the list, depending on country group.
	/// </summary>
	[SerializeField] GameObject	_layerLogin;
	[SerializeField] GameObject _layerEtcGrid;
	[SerializeField] GameObject _layerEtcList;
	
	/// <summary>
	/// Top-level tab bar; index 0 is normal, 1 detail, 2 voice and 3 etc, matching the four
	/// Btn...SettingTap handlers.
	/// </summary>
	[SerializeField] tk2dUIToggleButtonGroup	tbg_TapButtons;
	
	[SerializeField] tk2dTextMesh	txt_Facebook;
	[SerializeField] tk2dTextMesh	txt_GooglePlay;
	
	/// <summary>
	/// Flag sprites, refreshed to the current locale after the language list is built and again
	/// after a confirmed language change.
	/// </summary>
	[SerializeField] tk2dSprite[]	spr_Nation;
	
	/// <summary>
	/// The version label's position and background height depend on whether the ID copy button is
	/// shown; see Init.
	/// </summary>
	[SerializeField] tk2dTextMesh	txt_Version;
	[SerializeField] tk2dSlicedSprite _sprVersionBG;
	[SerializeField] GameObject		btnIDCopy;
	[SerializeField] MovingText movingTextFacebookDesc;
	
	
	#region GeneralSetting
	
	//일반 설정
	[SerializeField] GameObject	go_NormalSetting;

	#endregion
	#region LanguageSetting

	//언어 설정
	[SerializeField] GameObject	go_LanguageSetting;
	[SerializeField] GameObject	go_EtcSetting;
	/// <summary>
	/// Filled at runtime by SetLanguages with one toggle per enabled language, so its SelectedIndex
	/// is a position among enabled languages rather than an enum value; GetCurrentIndex and
	/// GetSelectedType translate between the two.
	/// </summary>
	[SerializeField] tk2dUIToggleButtonGroup tbg_Language;
	[SerializeField] tk2dUIScrollableArea sa_Language;
	
	#endregion
	#region DetailSetting

	//상세 설정

	[SerializeField] GameObject	go_DetailSetting;
	/// <summary>
	/// Detail list area; its ContentLength is both the scroll extent and the y cursor read by
	/// GetNextDetailLocalPosition.
	/// </summary>
	[SerializeField] tk2dUIScrollableArea sa_Detail;
	/// <summary>
	/// Withdraw button, which SetDetailSettings places below the last generated detail row.
	/// </summary>
	[SerializeField] GameObject go_BtnDrop;

	#endregion
	#region VoiceSetting

	//음성 설정
	[SerializeField] GameObject	_voiceSetting;
	/// <summary>
	/// Voice tab controller, initialized from Init through SetVoiceSettings.
	/// </summary>
	[SerializeField] VoiceSettingUI _voice;
	
	#endregion
	#region TapImage

	//탭 표시 이미지, 탭 초기화용
	[SerializeField] Transform tf_txt_NormalSetting;
	/// <summary>
	/// Tab label transforms; the selected tab's label is raised to local y -4 and the others are
	/// set to -8.
	/// </summary>
	[SerializeField] Transform tf_txt_DetailSetting;
	[SerializeField] Transform tf_txt_VoiceSetting;
	[SerializeField] Transform tf_txt_EtcSetting;
	
	#endregion
	#region EtcSetting
	//CBT 보호 관련
	[SerializeField] GameObject go_CBTGuard;
	
	//로그인 관련
	[SerializeField] GameObject FB_btn;
	[SerializeField] GameObject GP_btn;
	[SerializeField] GameObject GC_btn;
	
	/// <summary>
	/// Hidden in Start when the build is a China open-market build.
	/// </summary>
	[SerializeField] GameObject ChinaOpenMarket_Language_btn;
	
	//-UP
	[SerializeField] tk2dSprite FB_ButtonUP;
	/// <summary>
	/// Normal and pressed sprites for each login button; the Change...State methods swap them
	/// between sign-in and sign-out art.
	/// </summary>
	[SerializeField] tk2dSprite FB_ButtonDWN;
	[SerializeField] tk2dSprite Google_ButtonUP;
	[SerializeField] tk2dSprite Google_ButtonDWN;
	[SerializeField] tk2dSprite GC_ButtonUP;
	[SerializeField] tk2dSprite GC_ButtonDWN;
	
	//게임공식카페
	[SerializeField] GameObject Forum1;
	[SerializeField] GameObject Forum2;
	
	//코드 쿠폰
	[SerializeField] GameObject Coupon1;
	[SerializeField] GameObject Coupon2;
	
	//로그인 아이콘
	[SerializeField] tk2dSlicedSprite LoginIcon;
	
	[SerializeField] GameObject go_Facebook;
	[SerializeField] GameObject go_LoginDesc;
	#endregion

	/// <summary>
	/// Volume sliders seeded from AudioManager at the end of Init; the move handlers apply values
	/// live and the ...Set handlers persist them to PlayerPrefs.
	/// </summary>
	[SerializeField] tk2dUIScrollbar scrollBarSFX;
	[SerializeField] tk2dUIScrollbar scrollBarBGM;
	[SerializeField] tk2dUIScrollbar scrollBarVolume;
	
	
	/// <summary>
	/// Row height and gap used to advance a list cursor: each row adds 45 + 3 = 48, and each title
	/// after the first adds 48 + 15 = 63.
	/// </summary>
	private float _yLength = 45f;
	private float _yMargin = 3f;
	
	/// <summary>
	/// Titles added to each list; only their count is read, to tell whether the next title is the
	/// first one.
	/// </summary>
	List<DetailSettingItem> _l_titles = new List<DetailSettingItem>();
	List<DetailSettingItem> _d_titles = new List<DetailSettingItem>();

	/// <summary>
	/// Shown only while the link reward is unclaimed and the account bonus is enabled; hidden after
	/// a successful link_reward request.
	/// </summary>
	[SerializeField] GameObject goAccountMappingGift;
	/// <summary>
	/// Shown only when the HSP login type is GUEST.
	/// </summary>
	[SerializeField] GameObject btnLock;

	public TransferSettingUI transferUI;
	
	/// <summary>
	/// Logs option entry, then picks exactly one of the two tab bars. The voice bar is used when
	/// the China voice flag is set (a null flag counts as false) or when the current locale
	/// supports voice.
	/// </summary>
	void Start() {
		EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Enter, EventAnalysisManager.EPARAM_TYPE.Option);
		EventAnalysisManager.Inst.checkCgpReward("lobbyclick", 13);
		
		if( (PELNOLIOCustom.EnableVoiceForAOSChina ?? false) || VoiceConfig.EnableType( TextLocaleDefinition.CurrentType ) ) {
			_tapGroupNoVoice.SetActive(false);
			_tapGroup.SetActive(true);
		} else {
			_tapGroup.SetActive(false);
			_tapGroupNoVoice.SetActive(true);
		}
		
		if( PELNOLIOCustom.IsChinaOpenMarket() )
		{
			ChinaOpenMarket_Language_btn.SetActive(false);
		}
	}
	
	/// <summary>
	/// Sets the per-region layout, builds the generated language and detail lists and the voice
	/// tab, resets the tab bar and loads the slider values.
	/// </summary>
	public override void Init() {
		txt_Version.text = string.Format("ver.{0}", HSPUnityPlugin.GameVersion.ToString());
		ChangeFacebookState();

		// NHNUSA accounts get the UUID copy button, so the version text moves up from y -194 to
		// -154 and its background grows from 14 to 26 high to make room.
		if(PlayerInfo.Shared.CountryGroupList.Contains(PlayerInfo.CountryGroupType.NHNUSA))
		{
			txt_Version.transform.localPosition = new Vector3(-153, -154, -2);
			btnIDCopy.SetActive(true);
			_sprVersionBG.dimensions = new Vector2(60, 26);
		}
		else
		{
			txt_Version.transform.localPosition = new Vector3(-153, -194, -2);
			btnIDCopy.SetActive(false);
			_sprVersionBG.dimensions = new Vector2(60, 14);
		}
		// All three layers are hidden first so that the region branch below alone decides which
		// ones show.
		_layerLogin.SetActive( false );
		_layerEtcList.SetActive( false );
		_layerEtcGrid.SetActive( false );
		ChangeGooglePlayState();
		
		// Forum entries appear only when Config.AOSForum is set.
		Forum1.SetActive(Config.AOSForum);
		Forum2.SetActive(Config.AOSForum);
		
		// Defaults applied before the region branch: Google Play button visible and Game Center
		// hidden; the China branch can then hide Google Play.
		LoginIcon.SetSprite("ui_pop_setting_icon_03");
		GP_btn.SetActive( true );
		GC_btn.SetActive( false );
		
		// China groups (NHNCN or NHNCN2) get the list layout without Google Play, Facebook or the
		// login description; every other group gets the login layer and grid with Facebook.
		if( PlayerInfo.Shared.CountryGroupList.Contains( PlayerInfo.CountryGroupType.NHNCN ) || PlayerInfo.Shared.CountryGroupList.Contains( PlayerInfo.CountryGroupType.NHNCN2 ) )
		{
			go_LoginDesc.SetActive(false);
			GP_btn.SetActive( false );
			_layerEtcList.SetActive( true );
			
			FB_btn.SetActive(false);
			go_Facebook.SetActive(false);
		}
		else
		{
			_layerLogin.SetActive( true );
			_layerEtcGrid.SetActive( true );
			
			FB_btn.SetActive(true);
			go_Facebook.SetActive(true);
		}
		
		goAccountMappingGift.SetActive( !PlayerInfoBar.isLinkRewarded && Config.IsAccountBonus );
		// Guarded because GetInstance can return null; in that case btnLock keeps its prefab
		// state.
		if ( HSPCore.GetInstance() != null ) {
			btnLock.SetActive( HSPCore.GetInstance().GetLoginType() == HSPCore.HSPLoginType.GUEST );
		}
		
		SetLanguages();
		SetDetailSettings();
		SetVoiceSettings();

		// Resets the tab bar to the normal settings tab.
		tbg_TapButtons.SelectedIndex = 0;
		
		if(GlobalSettingData.Shared.IsCBT) {
			go_CBTGuard.SetActive(true);
		} else {
			go_CBTGuard.SetActive(false);
		}

		// Sliders read back the current AudioManager volumes so the bars match what is playing.
		scrollBarBGM.Value = AudioManager.Shared.BGMVolume;
		scrollBarSFX.Value = AudioManager.Shared.SFXVolume;
		scrollBarVolume.Value = AudioManager.Shared.VoiceVolume;
	}
	
	public override void Exit() {
		PopupUIManager.Shared.ListPop(this, true);
	}

	/// <summary>
	/// Applies the BGM slider live. A value of exactly 0 turns BGM off and kills it; any other
	/// value turns BGM on and asks the scene manager to play its track, so dragging back up from 0
	/// restarts the music. Saving is left to OnBGMVolumeSet.
	/// </summary>
	public void OnBGMVolumeBarMoved(tk2dUIScrollbar scrollBar) {
		AudioManager.Shared.BGMVolume = scrollBar.Value;
		
		// Only an exact 0.0 counts as off; a slider at 0.001 keeps BGM on.
		if(scrollBar.Value == 0.0f) {
			GlobalSettingData.Shared.UseBGM = false;
			AudioManager.Shared.KillBGM();
		} else {
			GlobalSettingData.Shared.UseBGM = true;
			GlobalSceneManager.Shared.PlaySceneBGM();
		}
	}
	/// <summary>
	/// Saves the value the move handler has already applied under bgm.volume; nothing is written
	/// while dragging.
	/// </summary>
	public void OnBGMVolumeSet() {
		PlayerPrefs.SetFloat("bgm.volume", AudioManager.Shared.BGMVolume);
	}
	
	/// <summary>
	/// Same zero rule as BGM, but a nonzero value only sets the flag and nothing is played.
	/// </summary>
	public void OnSFXVolumeBarMoved(tk2dUIScrollbar scrollBar) {
		AudioManager.Shared.SFXVolume = scrollBar.Value;
		
		if(scrollBar.Value == 0.0f) {
			GlobalSettingData.Shared.UseSFX = false;
			AudioManager.Shared.KillSFX();
		} else {
			GlobalSettingData.Shared.UseSFX = true;
		}
	}
	/// <summary>
	/// Persists the already-applied effects volume under sfx.volume.
	/// </summary>
	public void OnSFXVolumeSet() {
		PlayerPrefs.SetFloat("sfx.volume", AudioManager.Shared.SFXVolume);
	}
	
	/// <summary>
	/// Same zero rule for voice: 0 turns voice off and kills it, and any other value only sets the
	/// flag.
	/// </summary>
	public void OnVoiceVolumeBarMoved(tk2dUIScrollbar scrollBar) {
		AudioManager.Shared.VoiceVolume = scrollBar.Value;
		
		if(scrollBar.Value == 0.0f) {
			GlobalSettingData.Shared.UseVoice = false;
			AudioManager.Shared.KillVoice();
		} else {
			GlobalSettingData.Shared.UseVoice = true;
		}
	}
	/// <summary>
	/// Persists the already-applied voice volume under voice.volume.
	/// </summary>
	public void OnVoiceVolumeSet() {
		PlayerPrefs.SetFloat("voice.volume", AudioManager.Shared.VoiceVolume);
	}
	
	
	/// <summary>
	/// Shows only the normal panel and raises its label. All four tab handlers share this pattern
	/// and differ only in the index, which panel is active and which label sits at -4.
	/// </summary>
	private void BtnNormalSettingTap() {
		tbg_TapButtons.SelectedIndex = 0;
		go_NormalSetting.SetActive(true);
		go_LanguageSetting.SetActive(false);
		go_DetailSetting.SetActive(false);
		go_EtcSetting.SetActive(false);
		_voiceSetting.SetActive(false);
		
		tf_txt_NormalSetting.SetLocalY(-4.0f);
		tf_txt_DetailSetting.SetLocalY(-8.0f);
		tf_txt_VoiceSetting.SetLocalY(-8.0f);
		tf_txt_EtcSetting.SetLocalY(-8.0f);
	}
	
	private void BtnDetailSettingTap() {
		tbg_TapButtons.SelectedIndex = 1;
		go_NormalSetting.SetActive(false);
		go_LanguageSetting.SetActive(false);
		go_DetailSetting.SetActive(true);
		go_EtcSetting.SetActive(false);
		_voiceSetting.SetActive(false);
		
		tf_txt_NormalSetting.SetLocalY(-8.0f);
		tf_txt_DetailSetting.SetLocalY(-4.0f);
		tf_txt_VoiceSetting.SetLocalY(-8.0f);
		tf_txt_EtcSetting.SetLocalY(-8.0f);
	}
	
	private void BtnVoiceSettingTap() {
		tbg_TapButtons.SelectedIndex = 2;
		go_NormalSetting.SetActive(false);
		go_LanguageSetting.SetActive(false);
		go_DetailSetting.SetActive(false);
		go_EtcSetting.SetActive(false);
		_voiceSetting.SetActive(true);
		
		tf_txt_NormalSetting.SetLocalY(-8.0f);
		tf_txt_DetailSetting.SetLocalY(-8.0f);
		tf_txt_VoiceSetting.SetLocalY(-4.0f);
		tf_txt_EtcSetting.SetLocalY(-8.0f);
	}
	
	private void BtnETCSettingTap() {
		tbg_TapButtons.SelectedIndex = 3;
		go_NormalSetting.SetActive(false);
		go_LanguageSetting.SetActive(false);
		go_DetailSetting.SetActive(false);
		go_EtcSetting.SetActive(true);
		_voiceSetting.SetActive(false);
		
		tf_txt_NormalSetting.SetLocalY(-8.0f);
		tf_txt_DetailSetting.SetLocalY(-8.0f);
		tf_txt_VoiceSetting.SetLocalY(-8.0f);
		tf_txt_EtcSetting.SetLocalY(-4.0f);
	}
	
	/// <summary>
	/// Each of these four handlers plays its option sound first and then stores the new flag on
	/// GlobalSettingData.
	/// </summary>
	private void BtnSoundEffectOn()
	{
		AudioManager.Shared.Play("SND_OPTION_SOUND", false);
		
		GlobalSettingData.Shared.UseSFX = false;
	}
	
	private void BtnSoundEffectOff()
	{
		AudioManager.Shared.Play("SND_OPTION_SOUND", false);
		
		GlobalSettingData.Shared.UseSFX = true;
	}
	
	private void BtnBGMOn()
	{
		AudioManager.Shared.Play("SND_OPTION_MUSIC", false);
		
		GlobalSettingData.Shared.UseBGM = false;
	}
	
	private void BtnBGMOff()
	{
		AudioManager.Shared.Play("SND_OPTION_MUSIC", false);
		
		GlobalSettingData.Shared.UseBGM = true;
	}

	/// <summary>
	/// Swaps the visible panel to the language list.
	/// </summary>
	private void BtnLanguage() {
		go_NormalSetting.SetActive(false);
		go_LanguageSetting.SetActive(true);
		go_DetailSetting.SetActive(false);
		_voiceSetting.SetActive(false);
	}

	/// <summary>
	/// These properties query the shared controller on every access, which lets Update reflect the
	/// latest login state.
	/// </summary>
	private bool GoogleAuthenticated {
		get {
			return LSHSPController.Shared.isGoogleAccount;
		}
	}
	private bool FacebookAuthenticated {
		get {

			return LSHSPController.Shared.isFaceBookAccount;
		}
	}
	private bool GameCenterAuthenticated {
		get {
			return LSHSPController.Shared.isGameCenterAccount;
		}
	}

	/// <summary>
	/// When Facebook is not linked, the mapping runs right away unless a Google account is already
	/// linked; in that case a warning must be confirmed first, where OK runs the mapping and cancel
	/// does nothing. When Facebook is linked, the button becomes a logout that runs only after
	/// confirmation.
	/// </summary>
	private void BtnFacebook() {
		if (FacebookAuthenticated == false) {
			if (GoogleAuthenticated) {
				ServerError.CreateErrorPopup(
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHANGE_ACCOUNT_TITLE"),
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHANGE_ACCOUNT_WARNING_G2F_DESC"),
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
						SimpleMessageBoxPopup.Style.OK_CANCEL,
						() => {
					LSHSPController.Shared.AccountMapping( HSPCore.HSPMappingType.FACEBOOK );
				}, null);
			} else {
				LSHSPController.Shared.AccountMapping( HSPCore.HSPMappingType.FACEBOOK );
			}
		} else {
			ServerError.CreateErrorPopup(
				 TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGOUT_CONFIRM_TITLE"),
				 TextLocaleDefinition.GetCurrentLocaleText("TEXT_FACEBOOK_LOGOUT_CONFIRM_DESC"),
				 TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
				 TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
				 SimpleMessageBoxPopup.Style.OK_CANCEL,
				 ()=>{
					 HSPCore.GetInstance().Logout( new LSHSPCallbackManager.LogoutCB() );
				 }, null);
		}
	}

	/// <summary>
	/// Mirror of BtnFacebook for Google: mapping goes straight ahead unless Facebook is linked,
	/// which adds a confirmation, and a linked Google account turns the button into a confirmed
	/// logout.
	/// </summary>
	private void BtnGooglePlus() {

		if (GoogleAuthenticated == false) {
			if( FacebookAuthenticated ) {
				ServerError.CreateErrorPopup(
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHANGE_ACCOUNT_TITLE"),
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHANGE_ACCOUNT_WARNING_F2G_DESC"),
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
						SimpleMessageBoxPopup.Style.OK_CANCEL, () => {
					LSHSPController.Shared.AccountMapping( HSPCore.HSPMappingType.GOOGLE );
				}, null);
			} else {
				LSHSPController.Shared.AccountMapping( HSPCore.HSPMappingType.GOOGLE );
			}
		}	
		else {	// GoogleAuthenticated		
			ServerError.CreateErrorPopup(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_GOOGLE_LOGOUT_CONFIRM_TITLE"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_GOOGLE_LOGOUT_CONFIRM_DESC"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
				SimpleMessageBoxPopup.Style.OK_CANCEL, 
				()=>{
				HSPCore.GetInstance().Logout( new LSHSPCallbackManager.LogoutCB() );
			}, null);
		}
	}

	/// <summary>
	/// When Game Center is linked, confirming the popup logs out through HSP.
	/// </summary>
	private void BtnGC() {
		if (GameCenterAuthenticated == false) {
			if( FacebookAuthenticated ) {
				ServerError.CreateErrorPopup(
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHANGE_ACCOUNT_TITLE"),
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_CHANGE_ACCOUNT_WARNING_F2GC_DESC"),
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
						TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
						SimpleMessageBoxPopup.Style.OK_CANCEL,
						() => {
				}, null);
			}
		}	
		else {	// GameCenterAuthenticated		
			ServerError.CreateErrorPopup(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_GC_LOGOUT_CONFIRM_TITLE"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_GC_LOGOUT_CONFIRM_DESC"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
				SimpleMessageBoxPopup.Style.OK_CANCEL, 
				() => {
				HSPCore.GetInstance().Logout( new LSHSPCallbackManager.LogoutCB() );
			}, null);
		}
	}
	
	//튜토리얼 보기 버튼
	private void BtnIntro()
	{
		EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"Intro"});
		
		CutsceneFlowController cut = PopupUIManager.Shared.CreatePopup(PopupType.SQ_00, true).GetComponent<CutsceneFlowController>();
		cut.Play("SQ_00", false, false);
	}
	
	//-------------------
	// 각 설정 아이템 액션 함수들
	//-------------------
	
	//크레딧 버튼
	private void BtnCredit()
	{
		EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"Credit"});
		
		AudioManager.Shared.Play("SND_OPTION_CREDIT", false);
		
		CutsceneFlowController cut;
		cut = PopupUIManager.Shared.CreatePopup(PopupType.SQ_CREDIT, true).GetComponent<CutsceneFlowController>();
		cut.Play("SQ_Credit", false, false);
	}

	private void BtnGetTransferKey() {
	}
	
	private void BtnTransferDataFromCode() {
		TransferCodeUI popup = PopupUIManager.Shared.CreatePopup(PopupType.TransferCodeUI, true).GetComponent<TransferCodeUI>();
		popup.inGameTransfer_needRestart = true;
	}
	
	//도움말(서비스센터)
	private void BtnServiceCenter()
	{
		EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"Help"});
		LSHSPController.Shared.SupportCenter();
	}
	
	//유우아이디 복사
	private void BtnCopyUUID()
	{
		UniPasteBoard.SetClipBoardString(LocalDatabase.UUID);
		ServerError.CreateErrorPopup(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_SNO_COPY_TITLE"), 
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_SNO_COPY_DESC"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
				SimpleMessageBoxPopup.Style.CONFIRM, null, null);
	}
	
	//게임 공식 카페
	private void BtnForum() {
		string link = Config.ForumLink;
		if( !string.IsNullOrEmpty(link) ) {
			Application.OpenURL(link);
		}
	}
	
	//코드 쿠폰함
	private void BtnCoupon()
	{
		EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"Coupon"});
		
		CouponUI couponUI = PopupUIManager.Shared.CreatePopup(PopupType.CouponUI, true).GetComponent<CouponUI>();
	}
	
	
	//아이디 폐기 버튼
	private void BtnDropID() {
		ServerError.CreateErrorPopup(
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_MEMBER_LEAVE"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_LOGOUT_DESC"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
				TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
				SimpleMessageBoxPopup.Style.OK_CANCEL,
				() => {
					LSHSPController.Shared.Withdraw();
				}, null);
	}

	private void BtnChangeLanguage() {
		ChangeLanguageConfirm();
	}
	
	//계정연동 선물
	private void BtnGetLinkGift() {
		// getlink 처리
		var parameter = NetHelper.PlayerIdParam;
		parameter[ "account_type" ] = HSPCore.GetInstance().GetLoginType().ToString();
		NetCommunicator.NewRequest( "link_reward", parameter, "getlink", null, (NetCommunicator.Response res) => {
			if( res.IsSucceed ) {
				ServerError.CreateErrorPopup(
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_BONUS_GET_POPUP_TITLE"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_DATA_BONUS_GET_POPUP_DESC"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK"),
					TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL"),
					SimpleMessageBoxPopup.Style.CONFIRM, null, null ); 
				goAccountMappingGift.SetActive( false );
				PlayerInfoBar.isLinkRewarded = true;
			}
		}).Call( true );
	}
	
#region ChangeLanguage
	/// <summary>
	/// Builds a summary of the saved voice language, the normal pack type and the basic pack size.
	/// For example, a BasicVoicePackVolume of 30 shows as 30MB. OK closes the popup, confirms the
	/// intro and basic packs and then shows the restart notice; cancel only closes.
	/// </summary>
	void OnBasicVoiceDownload() {
		string title = TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN");
		
		string language = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_LANGUAGE"), VoiceConfig.ConvertToVoiceText(VoiceConfig.GetSavedVoiceType()));
		string type = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_TYPE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_VOICE_TYPE_NORMAL"));
		string volume = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_VOLUME"), GlobalSettingData.Shared.BasicVoicePackVolume.ToString() + "MB");
		
		SimpleMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
		popup.TitleStr = title;
		// Language line, a blank line, then the type and size lines.
		popup.MessageStr = string.Format("{0}\n\n{1}\n{2}", language, type, volume);
		popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
		popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL");
		popup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
		popup.OnClose += (p, result) => {
			p.Exit();
			switch(result) {
			case PopupResult.OK :
				VoiceConfig.ConfirmIntro();
				VoiceConfig.ConfirmBasic();
				VoiceRestartPopup();
				break;
			case PopupResult.CANCEL:
				break;			
			}
		};
	}
	/// <summary>
	/// Same flow as the basic download but with type ALL and a size equal to basic plus addition
	/// (30 + 20 shows 50MB); OK also confirms the addition pack.
	/// </summary>
	void OnAllVoiceDownload() {
		string title = TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN");
		
		string language = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_LANGUAGE"), VoiceConfig.ConvertToVoiceText(VoiceConfig.GetSavedVoiceType()));
		string type = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_TYPE"), TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_VOICE_TYPE_ALL"));
		string volume = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_VOLUME"), (GlobalSettingData.Shared.BasicVoicePackVolume + GlobalSettingData.Shared.AdditionVoicePackVolume).ToString() + "MB");
		
		SimpleMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
		popup.TitleStr = title;
		popup.MessageStr = string.Format("{0}\n\n{1}\n{2}", language, type, volume);
		popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
		popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL");
		popup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
		popup.OnClose += (p, result) => {
			p.Exit();
			switch(result) {
			case PopupResult.OK :
				VoiceConfig.ConfirmIntro();
				VoiceConfig.ConfirmBasic();
				VoiceConfig.ConfirmAddition();
				
				VoiceRestartPopup();
				break;
			case PopupResult.CANCEL:
				break;
			}
		};
	}
	
	/// <summary>
	/// Single-button notice; OK clears pending network contexts and then switches to the title
	/// scene.
	/// </summary>
	void VoiceRestartPopup() {
		string title = TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN");
		string message = TextLocaleDefinition.GetCurrentLocaleText("TEXT_VOICE_DOWN_DESC_6");
		
		SimpleMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
		popup.TitleStr = title;
		popup.MessageStr = message;
		popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK");
		popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
		popup.OnClose += (p, result) => {
			p.Exit();
			switch(result) {
			case PopupResult.OK :
				NetCommunicator.Shared.ForceClearContexts();
				GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;
				break;
			}
		};
	}
	
	/// <summary>
	/// Maps the toggle index to a language; choosing the current language does nothing. Otherwise
	/// it asks for confirmation, naming the country with spaces turned into line breaks.
	/// </summary>
	private void ChangeLanguageConfirm() {
		TextLocalType selectedType = GetSelectedType(tbg_Language.SelectedIndex);
		
		if(selectedType == TextLocaleDefinition.CurrentType) return;
		
		string title = TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_CHANGE_LANGUAGE_POPUP_TITLE");
		string message = string.Format(TextLocaleDefinition.GetCurrentLocaleText("TEXT_OPTION_CHANGE_LANGUAGE_POPUP_DESC"), EtcUtils.GetCountryString(selectedType).Replace(" ", "\n"));

		
		SimpleMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage, true).GetComponent<SimpleMessageBoxPopup>();
		popup.TitleStr = title;
		popup.MessageStr = message;
		popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
		popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");
		popup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
		// OK clears network contexts, applies the locale and saves it under text.locale.key,
		// returns to the title scene, logs SelectLanguage_ followed by the type, and refreshes the
		// flag sprites. Cancel reselects the current language's toggle so the group stops showing
		// the rejected choice.
		popup.OnClose += (p, result) => {
			p.Exit();
			switch(result) {
			case PopupResult.OK :
				
				NetCommunicator.Shared.ForceClearContexts();
				
				// CurrentType is set before the analytics call and the flag loop, both of which
				// read it back.
				TextLocaleDefinition.CurrentType = selectedType;
				
				PlayerPrefs.SetString("text.locale.key", selectedType.ToString());
				
				GlobalSceneManager.Shared.CurrentSceneType = SceneType.TITLE;

				EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"SelectLanguage_" + TextLocaleDefinition.CurrentType.ToString()});

				for(int i=0; i<spr_Nation.Length; i++) {
					EtcUtils.SetNation(spr_Nation[i], TextLocaleDefinition.CurrentType);
				}
				break;
			case PopupResult.CANCEL:
				tbg_Language.SelectedIndex = GetCurrentIndex();
				break;
			}
		};
	}
#endregion

	/// <summary>
	/// Uses sign-out art when Google is linked and sign-in art otherwise, for both the normal and
	/// pressed sprites; the Facebook and Game Center versions below follow the same rule.
	/// </summary>
	private void ChangeGooglePlayState() {

		if (GoogleAuthenticated) {
			Google_ButtonUP.SetSprite("ui_pop_setting_btn_g+signout_unclick");
			Google_ButtonDWN.SetSprite("ui_pop_setting_btn_g+signout_click");
		} else {
			Google_ButtonUP.SetSprite("ui_pop_setting_btn_g+signin_unclick");
			Google_ButtonDWN.SetSprite("ui_pop_setting_btn_g+signin_click");
		}
	}

	private void ChangeFacebookState() {
		
		if (FacebookAuthenticated) {
			FB_ButtonUP.SetSprite("ui_pop_setting_btn_fb_signout_unclick");
			FB_ButtonDWN.SetSprite("ui_pop_setting_btn_fb_signout_click");
		} else {
			FB_ButtonUP.SetSprite("ui_pop_setting_btn_fb_signin_unclick");
			FB_ButtonDWN.SetSprite("ui_pop_setting_btn_fb_signin_click");
		}
	}

	private void ChangeGameCenterState() {
		
		if (GameCenterAuthenticated) {
			GC_ButtonUP.SetSprite("ui_pop_setting_btn_gc_signout_unclick");
			GC_ButtonDWN.SetSprite("ui_pop_setting_btn_gc_signout_click");
		} else {
			GC_ButtonUP.SetSprite("ui_pop_setting_btn_gc_signin_unclick");
			GC_ButtonDWN.SetSprite("ui_pop_setting_btn_gc_signin_click");
		}
	}
	
	/// <summary>
	/// Polls account state every frame so the login buttons change as soon as a link or logout
	/// finishes elsewhere, and advances the Facebook description scroller by frame time.
	/// </summary>
	void Update() {
		
		ChangeGameCenterState();
		ChangeFacebookState();
		ChangeGooglePlayState();

		// Unity's bool conversion skips the call when the reference is unassigned or destroyed.
		if(movingTextFacebookDesc) movingTextFacebookDesc.AdvanceTime(Time.deltaTime);
	}
	
	/// <summary>
	/// Adds a title row, then one toggle row for each TextLocalType that Config.EnableLanguage
	/// allows, in enum order. The toggles go to tbg_Language in that same order, which is what lets
	/// GetCurrentIndex and GetSelectedType walk the enum to convert between a toggle index and a
	/// type.
	/// </summary>
	private void SetLanguages() {
		GameObject titleGo = Instantiate( Resources.Load( "UI/DetailSettingItem" ) ) as GameObject;
		DetailSettingItem titleItem = titleGo.GetComponent<DetailSettingItem>();
		titleItem.SetTitle( "TEXT_OPTION_SUBTITLE_LANGUAGE" );
		AddLanguageTitle( titleItem );
		
		List<tk2dUIToggleButton> tbs = new List<tk2dUIToggleButton>();
		
		foreach(TextLocalType type in System.Enum.GetValues(typeof(TextLocalType))) {
			
			if( Config.EnableLanguage(type) ) {

				GameObject rowGo = Instantiate( Resources.Load( "UI/DetailSettingItem" ) ) as GameObject;
				DetailSettingItem rowItem = rowGo.GetComponent<DetailSettingItem>();
				rowItem.SetLanguage( type );
				AddLanguageItem( rowItem );
				
				tbs.Add( rowItem.tb_Language );
			}
		}
		
		tbg_Language.AddNewToggleButtons(tbs.ToArray());
		tbg_Language.SelectedIndex = GetCurrentIndex();
		
		for(int i=0; i<spr_Nation.Length; i++) {
			EtcUtils.SetNation(spr_Nation[i], TextLocaleDefinition.CurrentType);
		}
	}
	
	/// <summary>
	/// Counts the enabled languages that come before the current one. Example: with A, B and C
	/// enabled in enum order and C current, it returns 2. If the current type is not enabled, the
	/// loop runs out and returns the count of all enabled languages.
	/// </summary>
	private int GetCurrentIndex() {
		
		int index = 0;
		
		foreach(TextLocalType type in System.Enum.GetValues(typeof(TextLocalType))) {
			
			if( Config.EnableLanguage(type) ) {
				
				if(type == TextLocaleDefinition.CurrentType) break;
				
				index++;
			}
		}
		
		return index;
	}
	
	/// <summary>
	/// Inverse of GetCurrentIndex: in the same example, index 1 returns B. A negative index, or one
	/// at or past the enabled count, returns NONE.
	/// </summary>
	private TextLocalType GetSelectedType(int index) {
		
		int _curIndex = 0;
		
		foreach(TextLocalType type in System.Enum.GetValues(typeof(TextLocalType))) {
			
			if( Config.EnableLanguage(type) ) {
				
				if(_curIndex == index) return type;
				
				_curIndex++;
			}
		}
		
		return TextLocalType.NONE;
	}


	/// <summary>
	/// PlayerPrefs key for the power-saving row, which stores 24 when on and 48 when off and is
	/// read with a default of 48, so an unset key shows as off.
	/// </summary>
	public const string kSAVE_POWER = "option.save.power";
	
	public const int kSAVE_POWER_DEFAULT = 48;
	public const int kSAVE_POWER_ON = 24;
	public const int kSAVE_POWER_OFF = 48;
	
	
	
	/// <summary>
	/// Builds the detail list as title and row groups: system (power saving), stage (inverse block,
	/// battle detail) and push (meat/PVP, oven), plus ad and night push rows for NHNKR. Each row
	/// receives its initial state and a callback that writes the setting when it is toggled.
	/// Finally the withdraw button is placed below the list and the content is grown to fit it.
	/// </summary>
	private void SetDetailSettings() {
 		GameObject titleGo = Instantiate( Resources.Load( "UI/DetailSettingItem" ) ) as GameObject;
		DetailSettingItem titleItem = titleGo.GetComponent<DetailSettingItem>();
		titleItem.SetTitle( "TEXT_OPTION_SUBTITLE_SYSTEM" );
		AddDetailTitle( titleItem );
		
		GameObject rowGo = Instantiate( Resources.Load( "UI/DetailSettingItem" ) ) as GameObject;
		DetailSettingItem rowItem = rowGo.GetComponent<DetailSettingItem>();
		// Shown as checked only when the stored value equals kSAVE_POWER_ON.
		rowItem.SetDetail( "TEXT_OPTION_D_POWER_SAVING",
			PlayerPrefs.GetInt( kSAVE_POWER, kSAVE_POWER_DEFAULT ) == kSAVE_POWER_ON,
			(bool isSelected) => {
				if( isSelected ) {
					EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"PowerSaving_ON"});

					PlayerPrefs.SetInt( kSAVE_POWER, kSAVE_POWER_ON );
				} else {
					EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"PowerSaving_OFF"});

					PlayerPrefs.SetInt( kSAVE_POWER, kSAVE_POWER_OFF );
				}
			});
		AddDetailItem( rowItem );
		
		
		titleGo = Instantiate( Resources.Load( "UI/DetailSettingItem" ) ) as GameObject;
		titleItem = titleGo.GetComponent<DetailSettingItem>();
		titleItem.SetTitle( "TEXT_OPTION_SUBTITLE_STAGE" );
		AddDetailTitle( titleItem );
		
		
		rowGo = Instantiate( Resources.Load( "UI/DetailSettingItem" ) ) as GameObject;
		rowItem = rowGo.GetComponent<DetailSettingItem>();
		// The row shows the inverse of ActionBlockMovingDirectionRight and writes the inverse
		// back, so checked means the direction is not right.
		rowItem.SetDetail( "TEXT_OPTION_D_INVERSE_BLOCK",
			!BattleSettingData.Shared.ActionBlockMovingDirectionRight,
			(bool isSelected) => {
				if( isSelected ) {
					EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"InvBlkGen_OFF"});

				} else {
					EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"InvBlkGen_ON"});

				}
				BattleSettingData.Shared.ActionBlockMovingDirectionRight = !isSelected;
			} );
		AddDetailItem( rowItem );
		
		rowGo = Instantiate( Resources.Load( "UI/DetailSettingItem" ) ) as GameObject;
		rowItem = rowGo.GetComponent<DetailSettingItem>();
		rowItem.SetDetail( "TEXT_OPTION_D_BATTLE_DETAIL",
						BattleSettingData.Shared.BattleMeterInformation,
					 	(bool isSelected) => {
							if( isSelected ) {
								EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"DetailAspect_ON"});

							} else {
								EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"DetailAspect_OFF"});

							}
							BattleSettingData.Shared.BattleMeterInformation = isSelected;
				       } );
		AddDetailItem( rowItem );
		
		titleGo = Instantiate( Resources.Load( "UI/DetailSettingItem" ) ) as GameObject;
		titleItem = titleGo.GetComponent<DetailSettingItem>();
		titleItem.SetTitle( "TEXT_OPTION_SUBTITLE_PUSH" );
		AddDetailTitle( titleItem );
		
		
		// 고기, PVP
		rowGo = Instantiate( Resources.Load( "UI/DetailSettingItem" ) ) as GameObject;
		rowItem = rowGo.GetComponent<DetailSettingItem>();
		// One row controls two notification types: MEAT_FULL drives the displayed state, and
		// toggling turns MEAT_FULL and PVP_FULL on or off together.
		rowItem.SetDetail( "TEXT_OPTION_PUSH_MEAT_TICKET_FRIEND",
						LocalNotificationManager.IsOn( LocalNotificationManager.EPUSH_TYPE.MEAT_FULL ),
					 	(bool isSelected) => {
							if( isSelected ) {
								EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"PushAlarm_ON"});

								LocalNotificationManager.On( LocalNotificationManager.EPUSH_TYPE.MEAT_FULL );
								LocalNotificationManager.On( LocalNotificationManager.EPUSH_TYPE.PVP_FULL );
							} else {
								EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"PushAlarm_OFF"});

								LocalNotificationManager.Off( LocalNotificationManager.EPUSH_TYPE.MEAT_FULL );
								LocalNotificationManager.Off( LocalNotificationManager.EPUSH_TYPE.PVP_FULL );
							}
				       } );
		AddDetailItem( rowItem );
		
		rowGo = Instantiate( Resources.Load( "UI/DetailSettingItem" ) ) as GameObject;
		rowItem = rowGo.GetComponent<DetailSettingItem>();
		rowItem.SetDetail( "TEXT_OPTION_PUSH_OVEN",
						LocalNotificationManager.IsOn( LocalNotificationManager.EPUSH_TYPE.BREAD_FULL ),
					 	(bool isSelected) => {
							if( isSelected ) {
								EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"PushAlarm_ON"});

								LocalNotificationManager.On( LocalNotificationManager.EPUSH_TYPE.BREAD_FULL );
							} else {
								EventAnalysisManager.Inst.SendEvent (EventAnalysisManager.EEVENT_ID.Option_Change, EventAnalysisManager.EPARAM_TYPE.Option, new object[]{"PushAlarm_OFF"});

								LocalNotificationManager.Off( LocalNotificationManager.EPUSH_TYPE.BREAD_FULL );
							}
				       } );
		AddDetailItem( rowItem );
		
		
		
		// 광고푸쉬수신여부/야간푸쉬수신여부
		if ( PlayerInfo.Shared.CountryGroupList.Contains( PlayerInfo.CountryGroupType.NHNKR ) ) {
			rowGo = Instantiate( Resources.Load( "UI/DetailSettingItem" ) ) as GameObject;
			rowItem = rowGo.GetComponent<DetailSettingItem>();
			rowItem.SetDetail( "TEXT_SETTING_ADV_PUSH_RECV",
						LSHSPController.Shared.AdAgree,
					 	(bool isSelected) => {
							LSHSPController.Shared.setAdPushAgree( isSelected );
						} );
			AddDetailItem( rowItem );
			
			
			rowGo = Instantiate( Resources.Load( "UI/DetailSettingItem" ) ) as GameObject;
			rowItem = rowGo.GetComponent<DetailSettingItem>();
			rowItem.SetDetail( "TEXT_SETTING_NIGHT_PUSH_RECV",
						LSHSPController.Shared.AdNight,
					 	(bool isSelected) => {
							 LSHSPController.Shared.setAdPushNight( isSelected );
						} );
			AddDetailItem( rowItem );
		}
		
		// The button is placed from the cursor before the cursor grows, so it sits 22 below the
		// last row, and the extra 109 gives the scroll area room for it.
		go_BtnDrop.transform.localPosition = GetNextDetailLocalPosition() + new Vector3(0, -22, 0);
		sa_Detail.ContentLength += 109;
	}
	
	/// <summary>
	/// Two prebuilt tab bars, with and without a voice tab; Start activates one of them.
	/// </summary>
	[SerializeField] GameObject _tapGroup, _tapGroupNoVoice;
	
	void SetVoiceSettings() {
		_voice.Init();
	}



	/// <summary>
	/// Parents the title into the scroll content. The first title sits at y -21 and sets
	/// ContentLength to 69, replacing any earlier length; later titles go 9 below the cursor and
	/// advance it by 63. Example: a title followed by two rows gives lengths 69, 117 and 165, with
	/// the rows at y -69 and -117.
	/// </summary>
	private void AddLanguageTitle( DetailSettingItem item ) {
		item.transform.parent = sa_Language.contentContainer.transform;
		
		if( _l_titles.Count == 0 ) {
			item.transform.localPosition = new Vector3(0, -21, 0);
			
			sa_Language.ContentLength = 69f;
		} else {
			item.transform.localPosition = GetNextLanguageLocalPosition() + new Vector3(0, -9, 0);
			
			sa_Language.ContentLength += _yLength + _yMargin + 15;
		}
		
		_l_titles.Add(item);
	}
	
	/// <summary>
	/// Places the row at the cursor and then advances it by 48; rows are not recorded in any list.
	/// </summary>
	private void AddLanguageItem( DetailSettingItem item ) {
		item.transform.parent = sa_Language.contentContainer.transform;
		item.transform.localPosition = GetNextLanguageLocalPosition();
		
		sa_Language.ContentLength += _yLength + _yMargin;
	}
	
	/// <summary>
	/// The cursor is the negated content length, so rows stack downward; z is -1 for rows.
	/// </summary>
	private Vector3 GetNextLanguageLocalPosition() {
		return new Vector3(0, -sa_Language.ContentLength, -1);
	}
	
	
	/// <summary>
	/// Same rules as the language titles, applied to the detail list. Example: the system title
	/// sets the length to 69, the power row sits at -69 and brings it to 117, and the stage title
	/// then sits at -126 and brings it to 180.
	/// </summary>
	private void AddDetailTitle( DetailSettingItem item ) {
		item.transform.parent = sa_Detail.contentContainer.transform;
		
		if( _d_titles.Count == 0 ) {
			item.transform.localPosition = new Vector3(0, -21, 0);
			
			sa_Detail.ContentLength = 69f;
		} else {
			item.transform.localPosition = GetNextDetailLocalPosition() + new Vector3(0, -9, 0);
			
			sa_Detail.ContentLength += _yLength + _yMargin + 15;
		}
		
		_d_titles.Add(item);
	}
	
	/// <summary>
	/// Places a detail row at the cursor and advances it by 48.
	/// </summary>
	private void AddDetailItem( DetailSettingItem item ) {
		item.transform.parent = sa_Detail.contentContainer.transform;
		item.transform.localPosition = GetNextDetailLocalPosition();
		
		sa_Detail.ContentLength += _yLength + _yMargin;
	}
	
	/// <summary>
	/// Negated detail content length at z -1; it is also used to position the withdraw button.
	/// </summary>
	private Vector3 GetNextDetailLocalPosition() {
		return new Vector3(0, -sa_Detail.ContentLength, -1);
	}
}
