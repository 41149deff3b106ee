/*
 * Runs the gypsy shop popup. Init measures one item slot, builds a horizontal strip of GipsyView
 * items from GipsyShopData, sets the bargain cost labels and starts the greeting dialogue. Update
 * shows the shop's remaining time each frame and, once it runs out outside a tutorial, plays a
 * farewell line and calls Exit. OnBargain asks for confirmation, spends jewels through a server
 * request, then refreshes the discounted item and scrolls to it. GipsyView items call back into
 * DialogueRefresh after a purchase, and that call also re-evaluates whether the bargain button is
 * locked.
 */
using Cutscene.Meta;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class GipsyUIManager : Popup
{
	[SerializeField] private Dialogue _dialogue;
	[SerializeField] private tk2dUIScrollableArea _scrollArea;
	[SerializeField] private GameObject _prefab;
	[SerializeField] private tk2dTextMesh _textLeft1;
	[SerializeField] private tk2dTextMesh _textRemainTime;
	[SerializeField] private tk2dTextMesh _textLeft2;
	[SerializeField] private tk2dTextMesh _textBargainCost;
	[SerializeField] private tk2dTextMesh _textBargainCostLock;
	[SerializeField] private GameObject _bargainLock;
	[SerializeField] private Transform _root;

    /// <summary>
    /// Width of one item slot. Init computes it, and it is used for item placement, content length
    /// and scroll centering, so it must be set before SetGipsyViews runs.
    /// </summary>
    private float _xSize = 0f;
	/// <summary>
	/// Seconds since the farewell dialogue started; Update counts it only while _exiting is true.
	/// </summary>
	private float timer = 0;
	/// <summary>
	/// Switches Update from countdown mode to farewell mode. Once set it is never cleared, so the
	/// farewell starts at most once.
	/// </summary>
	private bool _exiting = false;
	private List<GipsyView> _views = new List<GipsyView>();

	/// <summary>
	/// Polled by Co_SetDialogue, which holds the default greeting back while this is false.
	/// </summary>
	public static bool ShowDialogue = true;

	private void Awake(){
		// A serialized dialogue is kept as is. Otherwise one is created under this popup, offset
		// downward and hidden until Co_SetDialogue activates it.
		if(_dialogue == null){
			_dialogue = Dialogue.Create(this.transform);
			_dialogue.transform.localPosition = new Vector3(0, -18, 0);
			_dialogue.gameObject.SetActive(false);
		}
	}

	private void Start()
	{
		float gap = 30f;
		// Lays the labels out left to right with a 30-unit gap: the time label starts 30 past the
		// right edge of the first label's estimated text width, and the second label starts 30
		// past the time label.
		_textRemainTime.transform.SetLocalX(_textLeft1.transform.localPosition.x + _textLeft1.GetEstimatedMeshBoundsForString(_textLeft1.text).size.x + gap);
		_textLeft2.transform.SetLocalX(_textRemainTime.transform.localPosition.x + _textRemainTime.GetEstimatedMeshBoundsForString(_textRemainTime.text).size.x + gap);

		// The screen margins are scaled by the screen ratio and added to the root's current local
		// position, so each call to Start shifts the root further.
		float x = UIScreenHelper.Shared.ScreenSizeMarginX * UIScreenHelper.Shared.ScreenSizeRatio;
		float y = UIScreenHelper.Shared.ScreenSizeMarginY * UIScreenHelper.Shared.ScreenSizeRatio;
		_root.AddLocalX(x);
		_root.AddLocalY(y);

		EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Gypsi_Enter, EventAnalysisManager.EPARAM_TYPE.Gypsi);
	}

	private IEnumerator Co_SetDialogue(){
		while(!ShowDialogue){
			yield return null;
		}
		_dialogue.gameObject.SetActive(true);
		_dialogue.Init();
		_dialogue.Play(DialogueData.GetValue("DIALOGUES_GYPSI_DEFAULT"), null);
	}

	/// <summary>
	/// Plays the requested line, then falls back to the default greeting when it finishes. It is
	/// called after a purchase or bargain, which is why it also refreshes the bargain lock.
	/// </summary>
	public void DialogueRefresh(string id){
		_dialogue.Play(DialogueData.GetValue(id), ()=>{
			_dialogue.Play(DialogueData.GetValue("DIALOGUES_GYPSI_DEFAULT"), null);
		});
		SetBargainButton();
	}

	public override void Init()
	{
		// Measured from the prefab's layout bounds, plus 3 units of spacing per slot.
		_xSize = _prefab.GetComponent<tk2dUILayout>().GetMaxBounds().x - _prefab.GetComponent<tk2dUILayout>().GetMinBounds().x + 3;
		string str = string.Format("{0}", GlobalSettingData.Shared.GipsyBargainCost);
		_textBargainCostLock.text = str;
		_textBargainCost.text = str;

		SetGipsyViews();
		
		PlayerInfoBar.Shared.EnableDirectBtnGroup = PlayerInfoBar.BtnGroupStatus.Popup;
        StartCoroutine("Co_SetDialogue");
    }

	public override void Exit()
	{
		PlayerInfoBar.Shared.EnableDirectBtnGroup = PlayerInfoBar.BtnGroupStatus.Town;
        LobbyUIManager.Shared.IsTutorialFinished = true;

        PopupUIManager.Shared.ListPop(this, true);

		AudioManager.Shared.KillVoice();
		AudioManager.Shared.Play("04_NPC_POPO_OUT", true);
	}

	private void Update(){
		if(_exiting == false){
			// Example: 125.7 s gives min = 2 and sec = 5, shown as "02:05". A negative value such
			// as -3 gives min -1 and sec -3, both clamped to 0, so the label shows "00:00".
			int min = Mathf.FloorToInt(PlayerInfo.Shared.GipsyRemainTime / 60);
			int sec = Mathf.FloorToInt(PlayerInfo.Shared.GipsyRemainTime % 60);
			min  = min < 0 ? 0 : min;
			sec  = sec < 0 ? 0 : sec;
			_textRemainTime.text = string.Format("{0:00}:{1:00}", min, sec);
			// While a tutorial is playing the shop never closes on its own, even at zero time.
			if(Methods.IsPlayingTutorial == false && PlayerInfo.Shared.GipsyRemainTime <= 0f){
				_exiting = true;
				_dialogue.Play(DialogueData.GetValue("DIALOGUES_GYPSI_OUT"), Exit );
			}
		}else{
			// Once the farewell has run longer than 3 s, NextHandler is sent every frame to push
			// the dialogue forward until its callback, Exit, runs.
			timer += Time.deltaTime;
			if(timer > 3f && _dialogue != null){
				_dialogue.SendMessage("NextHandler");
			}
		}
	}

	private void SetGipsyViews(){
		GipsyShopData data = GipsyShopData.Get();
		// Views are built only when the data holds more than one entry. Each instance is
		// registered with the scroll layout and brought forward on z.
		if(data != null && data.Dic != null && data.Dic.Count > 1){
			foreach(KeyValuePair<string, GipsyShopData.GipsyItem> pair in data.Dic){
				GameObject view = Object.Instantiate(_prefab) as GameObject;
				GipsyView DrawerView = view.GetComponent<GipsyView>();
				DrawerView.Init(this, pair.Value);
				_views.Add(DrawerView);
				_scrollArea.ContentLayoutContainer.AddLayout(view.GetComponent<tk2dUILayout>(), tk2dUILayoutItem.AddPartyItem(_xSize));
				view.transform.SetLocalZ(-1);
			}
		}
		for(int i = 0; i < _views.Count; i++)
		{
			// Slot i starts at i * _xSize. For example, with a width of 200 the third item sits at
			// x = 400.
			_views[i].transform.SetLocalX(i * _xSize);
		}
		// Gives the scroll area its full strip length so that Value 0..1 spans every slot.
		_scrollArea.ContentLength = _views.Count * _xSize;
		SetBargainButton();
	}

	private void OnBargain(){
		// With no time left the confirmation popup is not opened at all.
		if (PlayerInfo.Shared.GipsyRemainTime <= 0f) {
			return;
		}
		
		SimpleMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage).GetComponent<SimpleMessageBoxPopup>();
		popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_NEGOTIATE_TITLE");
		popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_NEGOTIATE_DESC");
		popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
		popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");
		popup.CurrentStyle = SimpleMessageBoxPopup.Style.OK_CANCEL;
		popup.OnClose += (Popup p, PopupResult result) => {
            p.Exit();
            switch (result)
            {
                case PopupResult.OK:
                // Checked again because the time can run out while the confirmation is open.
                if (PlayerInfo.Shared.GipsyRemainTime <= 0f) {
                    return;
                }
                    // The request is sent only if the local jewel check passes. The
                    // resource-tracking update runs as soon as the request is sent and does not
                    // wait for the reply.
                    if(UserHelper.CheckLocalCost(GoodsType.JEWEL, GlobalSettingData.Shared.GipsyBargainCost)){
                        NetCommunicator.NewRequest("gypsi_bargainsale",
                        NetHelper.PlayerIdParam, "gipsy_bargain", null, (NetCommunicator.Response res) =>
                        {
                            if (res.IsSucceed)
                            {
                                string id = string.Empty;
                                if (res.JsonHash.ContainsKey("gypsi_bargainsale")) {
                                    id = GipsyShopData.UpdateBargain(res.JsonHash["gypsi_bargainsale"]);
                                }
                                // An empty id, whether from a missing key or from UpdateBargain,
                                // stops here without an event, view refresh or dialogue.
                                if(string.IsNullOrEmpty(id)){
                                    return;
                                }
                                EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Gypsi_Bargain, EventAnalysisManager.EPARAM_TYPE.Gypsi, id);
                                // Stays 0 if no view has the returned id, so the scroll then
                                // targets the first slot.
                                int index = 0;
                                foreach(GipsyView view in _views){
                                    if(view.Data.ID == id){
                                        index = _views.IndexOf(view);
                                        view.Refresh();
                                        view.Blur.SetActive(true);
                                        break;
                                    }
                                }
                                // Centers the discounted slot, clamped at both ends. Example:
                                // width 200, index 3, visible 600, content 1400 gives a center of
                                // 700. That is not below 300 or above 1100, so Value = (700 - 300)
                                // / (1400 - 600) = 0.5.
                                if(((_xSize / 2f) + (_xSize * index)) < (_scrollArea.VisibleAreaLength / 2)){
                                    _scrollArea.Value = 0f;
                                }
                                else if(((_xSize / 2f) + (_xSize * index)) > (_scrollArea.ContentLength - _scrollArea.VisibleAreaLength / 2)){
                                    _scrollArea.Value = 1f;
                                }else{
                                    _scrollArea.Value = (((_xSize / 2f) + (_xSize * index) - (_scrollArea.VisibleAreaLength / 2)) / (_scrollArea.ContentLength - _scrollArea.VisibleAreaLength));
                                }
                                DialogueRefresh("DIALOGUES_GYPSI_DISCOUNT");
                            }
                        }).Call();
                        PlayerDataTracker.Shared.UpdatePlayerTrackingList(PlayerTrackingType.USE_RESOURCES);
                    }                
                break;
                case PopupResult.CANCEL:
                break;
            }
        };
	}

	private void OnBargainComplete(){
		SimpleMessageBoxPopup popup = PopupUIManager.Shared.CreatePopup(PopupType.CommonMessage).GetComponent<SimpleMessageBoxPopup>();
		popup.TitleStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_NEGOTIATE_DISABLE_TITLE");
		popup.MessageStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_GYPSI_NEGOTIATE_DISABLE_DESC");
		popup.OkStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CHECK_LONG");
		popup.CancelStr = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG");
		popup.CurrentStyle = SimpleMessageBoxPopup.Style.CONFIRM;
		popup.OnClose += (Popup p, PopupResult result) => {
            p.Exit();
		};
	}

	private void SetBargainButton(){
		int blurCount = 0;
		foreach(GipsyView view in _views){
			// A view counts as unavailable once it has been bargained or sold.
			if(view.Data.IsBargain || view.Data.IsSold){
				blurCount++;
			}
		}
		// Locks the button when every view is unavailable. With no views, 0 == 0 also shows the
		// lock.
		_bargainLock.SetActive(blurCount == _views.Count);
	}
}
