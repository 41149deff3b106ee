/*
 * Runs the bakery popup: the oven list, the NPC's dialogue and animations, and the bake, cancel
 * and collect server requests. Setup reads the baking fields of PlayerInfo to choose a state. It
 * fills pooled BakeryItem rows, one per BakeryData, and moves the bakery and NPC in z. It then
 * shows either the tutorial curtain or a dialogue. BakeBread and Done call the server. Done counts
 * the fetched breads and opens BakeryRewardConfirmManager, which calls back into Setup,
 * DialogueRefresh and ResetPositionZ and listens to OnExit. The static Pooling must register the
 * item pool before Setup grabs rows from it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Cutscene.Meta;

public class BakeryUIManager : Popup
{
    /// <summary>
    /// Raised by BtnRewardExit when no animation runs; the reward popup subscribes its Exit here.
    /// </summary>
    public event VoidDelegate OnExit;

    #region enum...
    /// <summary>
    /// NONE is only the initial value; FindState always sets one of the other three.
    /// </summary>
    enum EBAKERY_STATE { NONE, READY, ING, DONE, }
    #endregion
    #region fields...
	/// <summary>
	/// Dialogue keys used by SetDialogue and DialogueRefresh.
	/// </summary>
	private const string kDIALOGUE_DEFAULT = "DIALOGUES_BREAD_DEFAULT";
	private const string kDIALOGUE_1st = "DIALOGUES_HEROISM_BREAD_1st";
	private const string kDIALOGUE_2nd = "DIALOGUES_HEROISM_BREAD_2nd";
	private const string kDIALOGUE_3rd = "DIALOGUES_HEROISM_BREAD_3rd";
	private const string kDIALOGUE_REMAINS = "DIALOGUES_HEROISM_BREAD_NORMAL";
	private const string kDIALOGUE_ING = "DIALOGUES_BREAD_WALKING";
	
	[SerializeField] tk2dUIScrollableArea _scrollableArea;
    [SerializeField] TweenPosition openPosAnim;
	[SerializeField]
	TweenScale openScaleAnim;
	[SerializeField] tk2dTextMesh _fontDesc;
	[SerializeField] Transform _trBgLeft;
	[SerializeField] Transform _trBgRight;
	
	[SerializeField] private Dialogue _dialogue;	//!< Dialogue.
	
	[SerializeField] private tk2dBaseSprite _tutoCurtain;

    /// <summary>
    /// True while an NPC animation chain plays, set here and by the reward popup; Done and
    /// BtnRewardExit do nothing while it is set.
    /// </summary>
    public bool isAnimation;
    
    int dataNum;

    /// <summary>
    /// Guards the one-time capture of the original z values, so that later Setup calls do not save
    /// already moved positions.
    /// </summary>
    bool isZSetted = false;

    /// <summary>
    /// Original world z of the bakery position and local z of the NPC, restored by ResetPositionZ.
    /// </summary>
    float bakeryZ;
    float npclocalZ;
    float dialogueZ;
    const string _kBAKERY_ITEM_UI_POOL_KEY = "bakery.ui.item.pool";
    /// <summary>
    /// Rows created ahead of time by Pooling; Setup grabs more from the pool if the data needs
    /// them.
    /// </summary>
    const int _kBAKERY_ITEM_UI_POOL_COUNT = 4;

    #endregion
    
    #region properties
    public VillageUnit npc_bakery;
    Transform _trbakery;
    EBAKERY_STATE _state = EBAKERY_STATE.NONE; 
    EBAKERY_STATE State
    {
        get
        {
            return _state;
        }
        // Setting NONE leaves the description text unchanged.
        set
        {
            _state = value;
            if(_state == EBAKERY_STATE.ING)
            {
                _fontDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_ING_DESC");
            }
            else if(_state == EBAKERY_STATE.DONE)
            {
                _fontDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_FINISH_DESC");
            }
			else if(_state == EBAKERY_STATE.READY){
				_fontDesc.text = TextLocaleDefinition.GetCurrentLocaleText("TEXT_BAKERY_DESC");
			}
        }
    }

    #endregion
    
    #region methods...
    public override void Init()
    {
    }

    public override void Exit()
    {
      
        // Puts the bakery and NPC back at their saved z before the popup closes.
        ResetPositionZ();
        
        if (isAnimation)
        {
                PopupUIManager.Shared.ListPop(this,true);
        }
        else
        {
                PopupUIManager.Shared.ListPop(this,true);
        }

		// If the bakery was opened from unit training, that popup is reopened for the same unit;
		// clearing the static flag makes this happen only once.
		if(UnitTrainUIManager.fromTrain){
			UnitTrainUIManager up=PopupUIManager.Shared.CreatePopup (PopupType.UnitTraining).GetComponent<UnitTrainUIManager>();
			up.SetUnit(UnitTrainUIManager.fromTrainunit,()=>{
				PlayerInfo.Shared.UpdateUnit();
			});
			
			UnitTrainUIManager.fromTrain = false;
        }

        AudioManager.Shared.KillVoice();
        AudioManager.Shared.Play("04_NPC_CHOKOLAT_OUT", true);

        // Shows the quest icon again that Setup hid.
        if (npc_bakery != null)
        {
            if (npc_bakery.IsQuestNPC && npc_bakery.QuestIcon != null)
            {
                npc_bakery.QuestIcon.gameObject.SetActive(true);
            }
        }
		
    }
    
    private void Awake()
    {
        if(_dialogue == null)
        {
            _dialogue = Dialogue.Create(this.transform);
            _dialogue.transform.localPosition = new Vector3(0,0,-1f);
            // The dialogue's OK trigger calls BtnRewardExit by name.
            _dialogue.SetOkTrigger(gameObject, "BtnRewardExit");
        }
        
    }
    
    void Start()
    {
        EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Bakery_Enter, EventAnalysisManager.EPARAM_TYPE.Bakery);
        EventAnalysisManager.Inst.checkCgpReward("lobbyclick", (int)LobbyUIManager.LobbyState.Bakery);
    }

    /// <summary>
    /// A non-empty BakingID with time left gives ING, with no time left gives DONE; a null or empty
    /// BakingID gives READY.
    /// </summary>
    void FindState()
    {
        if (!string.IsNullOrEmpty(PlayerInfo.Shared.BakingID))
        {
            if (PlayerInfo.Shared.bakingRemainTime > 0f)
                State = EBAKERY_STATE.ING;
            else
                State = EBAKERY_STATE.DONE;
        }

        else
        {
            State = EBAKERY_STATE.READY;
        }
	}

    public void Setup()
    {
        FindState();


        BakeryData[] data = LocalDatabase.Shared.GetDefinitions<BakeryData>();

        int count = data.Length;
        bool isBaking = !String.IsNullOrEmpty(PlayerInfo.Shared.BakingID);
            
            for (int i = 0; i < count; ++i)
            {
                tk2dUILayout layout;

                // Rows already in the layout are reused by index, and only the missing ones come
                // from the pool. For example, 6 data entries with 4 existing rows grab 2.
                if (_scrollableArea.ContentLayoutContainer.layoutItems.Count <= i)
                {
                    layout = ResourceManager.Shared.GrabPoolObject(_kBAKERY_ITEM_UI_POOL_KEY).GetComponent<tk2dUILayout>();
                    _scrollableArea.ContentLayoutContainer.AddLayout(layout, tk2dUILayoutItem.FixedSizeLayoutItem());
                
                    layout.transform.SetLocalZ(-1f);
                }
                else
                {
                    layout = _scrollableArea.ContentLayoutContainer.layoutItems[i].layout;
                }

                BakeryItem bakeryItem = layout.GetComponent<BakeryItem>();

                // While baking or done, only the oven whose id matches BakingID gets that state;
                // every other oven is locked.
                switch (State)
                {
                    case EBAKERY_STATE.READY:
                        bakeryItem.Init(data[i], EBAKERY_ITEM_STATE.READY, this);
                        break;
                    case EBAKERY_STATE.ING:
                    if (PlayerInfo.Shared.BakingID == data[i].id)
                    {
                        bakeryItem.Init(data[i], EBAKERY_ITEM_STATE.ING, this);
                    }
                    else
                    {
                        bakeryItem.Init(data[i], EBAKERY_ITEM_STATE.LOCK, this);
                    }

                        break;
                    case EBAKERY_STATE.DONE:
                        if (PlayerInfo.Shared.BakingID == data[i].id)
                        {
                            bakeryItem.Init(data[i], EBAKERY_ITEM_STATE.DONE, this);

                        }
                        else
                        {
                            bakeryItem.Init(data[i], EBAKERY_ITEM_STATE.LOCK, this);
                        }

                        break;
                }
            }

        // Each background half sits 20 units past the centered text's edge: a width of 200 puts
        // them at -120 and +120.
        Bounds bd = _fontDesc.GetEstimatedMeshBoundsForString(_fontDesc.text);
            _trBgLeft.SetLocalX(-bd.size.x/2f - 20f);
            _trBgRight.SetLocalX(bd.size.x/2f + 20f);

            // The NPC's quest icon is hidden while the bakery is open; Exit shows it again.
            npc_bakery = NPCManager.Shared.GetNPC(NPCManager.NPC_ID.NPC_BREAD);
            if (npc_bakery != null)
            {
                if (npc_bakery.IsQuestNPC && npc_bakery.QuestIcon != null)
                {
                    npc_bakery.QuestIcon.gameObject.SetActive(false);
                }
            }
            
            // For an int-based enum, GetHashCode returns its numeric value, which here indexes
            // Positions.
            _trbakery = LobbyUIManager.Shared.Positions[LobbyUIManager.LobbyState.Bakery.GetHashCode()];
            if (isZSetted == false)
            {
                isZSetted = true;
                bakeryZ = _trbakery.position.z;
                if (npc_bakery != null)
                    npclocalZ = npc_bakery.transform.localPosition.z;
            }

            // Moves the bakery point 200 below this popup's z and the NPC to local z 50;
            // ResetPositionZ restores the saved values.
            _trbakery.SetZ(transform.position.z - 200f);
            if (npc_bakery != null)
            {
                npc_bakery.transform.SetLocalZ(50f);
                npc_bakery.transform.SetScaleZ(0.1f);
            }

        CheckTuto();
    }
	/// <summary>
	/// While the bread unlock cutscene is not recorded, or is the current one, the dialogue is
	/// hidden. The curtain then darkens to black at alpha 204/255 (about 0.8), because multiplying
	/// the color scales alpha too.
	/// </summary>
	void CheckTuto(){
		if (!PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.BREAD_UNLOCK.ToString())||Methods.CurrentCutSceneID == CutsceneData.ETUTO_IDS.BREAD_UNLOCK.ToString()) {
            this._dialogue.gameObject.SetActive(false);
            _tutoCurtain.color = Color.black * 204f / 255f;
			return;
		} else { 
			SetDialogue();
		}
	}
    
	/// <summary>
	/// Clears the curtain and plays one dialogue. When not baking, the player's weekly PvP rank
	/// decides it. Ranks 1 to 3 pick the default line or that rank's line, 50/50. Unranked (-1)
	/// picks default or normal, 50/50. Any other rank gets default if any of the top three is
	/// missing, else default or normal, 50/50. While baking, it always plays the walking line.
	/// </summary>
	void SetDialogue(){
        _tutoCurtain.color = Color.clear;
        if( !_dialogue.gameObject.activeSelf)
        {
            _dialogue.gameObject.SetActive(true);
        }
        _dialogue.Init();
        
        VoidDelegate callback = () => { UnityEngine.Debug.LogError("ewer"); };
      

        DialogueData def;
        if (String.IsNullOrEmpty(PlayerInfo.Shared.BakingID)) {
            
            int EchoRank = PvPWeeklyResult.GetRank(PlayerInfo.Shared.NickName);
            if (EchoRank == -1)
            {
                // Random.Range with ints excludes the upper bound, so this returns 0 or 1.
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    def = LocalDatabase.Shared.GetDefinition<DialogueData>(kDIALOGUE_DEFAULT);
                }
                else
                {
                    def = LocalDatabase.Shared.GetDefinition<DialogueData>(kDIALOGUE_REMAINS);
                }
            }
            else if (EchoRank == 1)
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    def = LocalDatabase.Shared.GetDefinition<DialogueData>(kDIALOGUE_DEFAULT);
                }
                else
                {
                    def = LocalDatabase.Shared.GetDefinition<DialogueData>(kDIALOGUE_1st);
                }
            }
            else if (EchoRank == 2)
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    def = LocalDatabase.Shared.GetDefinition<DialogueData>(kDIALOGUE_DEFAULT);
                }
                else
                {
                    def = LocalDatabase.Shared.GetDefinition<DialogueData>(kDIALOGUE_2nd);
                }
            }
            else if (EchoRank == 3)
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    def = LocalDatabase.Shared.GetDefinition<DialogueData>(kDIALOGUE_DEFAULT);
                }
                else
                {
                    def = LocalDatabase.Shared.GetDefinition<DialogueData>(kDIALOGUE_3rd);
                }
            }
            else
            {
                if (PvPWeeklyResult.HasRanker(1) == false || PvPWeeklyResult.HasRanker(2) == false || PvPWeeklyResult.HasRanker(3) == false)
                {
                    def = LocalDatabase.Shared.GetDefinition<DialogueData>(kDIALOGUE_DEFAULT);
                }
                else if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    def = LocalDatabase.Shared.GetDefinition<DialogueData>(kDIALOGUE_DEFAULT);
                }
                else
                {
                    def = LocalDatabase.Shared.GetDefinition<DialogueData>(kDIALOGUE_REMAINS);
                }
            }
           
        } else {
            def = LocalDatabase.Shared.GetDefinition<DialogueData>(kDIALOGUE_ING);
        }
		_dialogue.Play(def, null);
        // Hides the dialogue's trigger object after play starts.
        _dialogue.GetOnTriggerObject().SetActive(false);
	}
    /// <summary>
    /// Does nothing while the dialogue is hidden, as during the tutorial; otherwise plays the
    /// default or walking line with no random choice.
    /// </summary>
    public void DialogueRefresh()
    {
        if (!_dialogue.gameObject.activeSelf) {
            return;
        }
        DialogueData def;
        if (String.IsNullOrEmpty(PlayerInfo.Shared.BakingID))
        {
            def = LocalDatabase.Shared.GetDefinition<DialogueData>(kDIALOGUE_DEFAULT);
        }
        else
        {
            def = LocalDatabase.Shared.GetDefinition<DialogueData>(kDIALOGUE_ING);
        }
        _dialogue.Play(def, null);
        _dialogue.GetOnTriggerObject().SetActive(false);
    }

    /// <summary>
    /// The saved values come from the first Setup; before that, both targets are null and nothing
    /// is changed.
    /// </summary>
    public void ResetPositionZ() /*재설정 z*/
    {
        if (npc_bakery != null)
            npc_bakery.transform.SetLocalZ(npclocalZ);

        if (_trbakery != null)
            _trbakery.SetZ(bakeryZ);
    }
    /// <summary>
    /// One-shot callbacks, each cleared right after BakeBread invokes it.
    /// </summary>
    public VoidDelegate OnBakeSucceed { get; set; }
    public VoidDelegate OnBakeFailed { get; set; }
    #region Network
    /// <summary>
    /// Both open the confirm popup with the row's data and state and pass this manager to it.
    /// </summary>
    public void ImmediateBake(BakeryItem item)
    {
        BakeryConfirmManager bakeryConfirm = PopupUIManager.Shared.CreatePopup(PopupType.BakeryConfim).GetComponent<BakeryConfirmManager>();
        bakeryConfirm.SetImmediate(item.Data, item.State, this);
    }

    public void CancelBake(BakeryItem item)
    {
        BakeryConfirmManager bakeryConfirm = PopupUIManager.Shared.CreatePopup(PopupType.BakeryConfim).GetComponent<BakeryConfirmManager>();
        bakeryConfirm.SetCancel(item.Data, item.State, this);
    }

    /// <summary>
    /// Sends the oven id to bake_bread. On success, Setup rebuilds the rows from PlayerInfo, then
    /// the NPC walks off and the dialogue is refreshed.
    /// </summary>
    public void BakeBread(BakeryItem item)
    {
        Hashtable param = NetHelper.PlayerIdParam;
        param.Add("ovenid", item.Data.id);

        NetCommunicator.NewRequest("bake_bread", param, "bakebread", null, delegate(NetCommunicator.Response res)
        {
            if (res.IsSucceed)
            {
                Setup();

                HandleStartAnimation();
                DialogueRefresh();
                EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Bakery_Bake, EventAnalysisManager.EPARAM_TYPE.Bakery, item.Data.id);
                EventAnalysisManager.Inst.checkCgpReward("bake", 1);// 조율사 제조 면 체크
                
                if (OnBakeSucceed != null)
                {
                    OnBakeSucceed();
                    OnBakeSucceed = null;
                }
            }
            else
            {
                if (OnBakeFailed != null)
                {
                    OnBakeFailed();
                    OnBakeFailed = null;
                }
            }
            }).Call(true);



        // Runs right after the request is issued, without waiting for the reply.
        PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[2] { 
            PlayerTrackingType.QUEST, 
            PlayerTrackingType.BAKE_BREAD});
    }

	/// <summary>
	/// Plays thankyou, then faces left for gotowork, then hides the NPC; isAnimation clears in the
	/// final callback.
	/// </summary>
	public void HandleStartAnimation()
	{
	    isAnimation = true;

	    if(npc_bakery != null)
	    {
		    npc_bakery.gameObject.SetActive(true);
		    npc_bakery.transform.SetScaleZ(0.1f);
		    npc_bakery.Fbx.Play("thankyou",delegate(object o1){
			    npc_bakery.FacedSide = VillageFacedSide.FACED_LEFT;
			    npc_bakery.Fbx.Play("gotowork",delegate(object o2){
                    npc_bakery.gameObject.SetActive(false);
				    isAnimation = false;
			    },null,true);
            },null,true);
	    }
	}

	/// <summary>
	/// Clears the local baking fields so that Setup rebuilds every row as READY while the cancel
	/// animation plays.
	/// </summary>
	public void HandleCancelAnimation()
	{
	    isAnimation = true;

	    if(npc_bakery != null)
	    {
		    npc_bakery.transform.SetLocalZ(50f);
		    npc_bakery.FacedSide = VillageFacedSide.FACED_RIGHT;
		    npc_bakery.Fbx.Play("cancel_bread",delegate(object o){
			    npc_bakery.Fbx.Play("idle",null,null,true);
			    isAnimation = false;
            },null,true);
	    }

        PlayerInfo.Shared.BakingID = null;
        PlayerInfo.Shared.bakingRemainTime = 0;

        Setup();
	}

    /// <summary>
    /// Ignored during animations. When the bread count has reached Breadmaxcount, an error popup
    /// offers a route to training instead of fetching.
    /// </summary>
    public void Done (BakeryItem item)
    {
        if (isAnimation) {
            return;
        }
        if (PlayerInfo.Shared.ownBreads.Count >= PlayerInfo.Shared.Breadmaxcount) {
            ServerError.CreateErrorPopup(TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_TITLE_MAX_BREAD"),
                                         TextLocaleDefinition.GetCurrentLocaleText("TEXT_ERROR_UNABLE_TO_MESSAGE_MAX_BREAD"),
                                         TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CONFIRM_LONG"),
                                         TextLocaleDefinition.GetCurrentLocaleText("TEXT_BUTTON_CANCEL_LONG"),
                                         SimpleMessageBoxPopup.Style.OK_CANCEL, ServerError.ErrorHandler.GO_TO_TRAIN_OF_LEADER, ServerError.ErrorHandler.None);
            return;
        }
        NetCommunicator.NewRequest("oven_fetch", NetHelper.PlayerIdParam, "ovenfetch", null, delegate(NetCommunicator.Response res) {
            if (res.IsSucceed) {
                EventAnalysisManager.Inst.SendEvent(EventAnalysisManager.EEVENT_ID.Bakery_GetBread, EventAnalysisManager.EPARAM_TYPE.Bakery, PlayerInfo.Shared.BakingID);
                EventAnalysisManager.Inst.checkCgpReward("bake", 2);
                // Repeated keys are counted: fetched breads A, B, A give {A: 2, B: 1}.
                ArrayList breads = res.JsonHash["fetched_breads"] as ArrayList;
                if (breads.Count != 0) {
                    PlayerInfo.Shared.BakingID = null;
                    PlayerInfo.Shared.bakingRemainTime = 0;
                    Dictionary<string, int> result = new Dictionary<string, int>();
                    foreach (Hashtable data in breads) {
                        string breadkey = (string)data["breadkey"];
                        if (!(result.ContainsKey(breadkey))) {
                            result.Add(breadkey, 1);
                        } else {
                            result[breadkey]++;
                        }
                    }
                    // result and manager must be assigned before Setup, which reads both.
                    BakeryRewardConfirmManager bakeryRewardConfirm = PopupUIManager.Shared.CreatePopup(PopupType.BakeryRewardConfirm).GetComponent<BakeryRewardConfirmManager>();
                    bakeryRewardConfirm.result = result;
                    bakeryRewardConfirm.manager = this;
                    bakeryRewardConfirm.Setup();
                } else {
                    HandleCancelAnimation();
                }
            }
            }).Call(true);
        PlayerDataTracker.Shared.UpdatePlayerTrackingList(new PlayerTrackingType[3] { 
            PlayerTrackingType.QUEST, 
            PlayerTrackingType.BAKE_BREAD,
            PlayerTrackingType.USE_RESOURCES });
	}
	#endregion
	
    #region Event Handler...
	/// <summary>
	/// Reached from the dialogue OK trigger; while an animation runs, the exit is ignored.
	/// </summary>
	void BtnRewardExit()
	{
        if (isAnimation)
            return;
        
        if (OnExit != null)
            OnExit();
    }
    #endregion
    #endregion

    #region pooling
    /// <summary>
    /// Poolings the specified pool_manager.
    /// </summary>
    /// <param name="pool_manager">Pool_manager.</param>
    public static void Pooling(GameObjectPoolManager pool_manager)
    {
        // Registers the pool context only once per manager; the grab and release handlers switch
        // the rows on and off.
        if(pool_manager.ExistPoolContext(_kBAKERY_ITEM_UI_POOL_KEY) == false)
        {
            // new pool context
            GameObjectPoolManager.PoolContext newContext = pool_manager.GetOrNewPoolContext(_kBAKERY_ITEM_UI_POOL_KEY);
            newContext.ResourceKey = "UI/Bakery/BakeryItem";
            newContext.UserTag = null;
            newContext.OnGrabItem += HandlePool_OnGrabItem;
            newContext.OnReleaseItem += HandlePool_OnReleaseItem;
            // Each pooled row is a fresh instance of the prefab at ResourceKey.
            newContext.InstantiateFunc = (_c) => {
                GameObject addingItem = Instantiate(Resources.Load(_c.ResourceKey)) as GameObject;
                return addingItem;
            };

            // pooling
            newContext.Pooling(_kBAKERY_ITEM_UI_POOL_COUNT);
        }
    }

    private static void HandlePool_OnReleaseItem(GameObject go)
    {
        // Released rows are detached from the scroll layout and deactivated until grabbed again.
        go.transform.parent = null;
        go.SetActive(false);
    }

    private static void HandlePool_OnGrabItem(GameObject go)
    {
        go.SetActive(true);
    }
    #endregion
}
