/*
 * Drives the battle HUD: it slides the top and bottom panels in and out, opens the pause screen,
 * routes action-block and skill taps to units and fever counters, and draws debug buttons. It is a
 * scene singleton, set in Awake. Battle state changes call HideUI or ShowUI, which aim two
 * interpolators at the stored base positions or at offsets from them. The public AdvanceTime must
 * be called each frame to step those interpolators and the block managers; once the top tween
 * finishes, the visibility state settles. Reaching SHOWED seeds the initial action blocks, and
 * entering RUNNING from any state but PAUSE rewires the block event handlers.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleUiManager : MonoBehaviour , ISceneSharedObject
{
	/// <summary>
	/// SHOWING and HIDING are the only states in which AdvanceVis moves the panels.
	/// </summary>
	public enum VisState
	{
		SHOWED,
		SHOWING,
		HIDING,
		HIDDEN,
	}

	public Transform		tmTopUI;
	public Transform		tmBottomUI;

	VisState				currentVisState;
	/// <summary>
	/// Panel local positions captured in Awake. Shown panels return to these, and hidden ones sit
	/// at fixed offsets from them.
	/// </summary>
	Vector3					topUiBasePosition;
	Vector3					bottomUiBasePosition;

	/// <summary>
	/// Tweens for the two panels' XY; z is copied from the base position, so panel depth never
	/// changes.
	/// </summary>
	InterpolateVector2E		ipTopUiVis;
	InterpolateVector2E		ipBottomUiVis;


	public SpriteButtonController		btnPause;
	BattlePauseUI						pauseUI;

	/// <summary>
	/// Each new instance replaces this in Awake; it is cleared in OnDestroy or through
	/// DisposeSharedObject.
	/// </summary>
	protected static BattleUiManager 		_shared	= null;
	public static BattleUiManager 			Shared
	{
		get {
			return _shared;
		}
	}

	public void RegisterToSceneSharedObjectManager()
	{
		SceneSharedObjectManager.Register( this );
	}

	public void DisposeSharedObject()
	{
		_shared			= null;
	}

	public VisState CurrentVisState
	{
		get {
			return currentVisState;
		}
		set {
			currentVisState		= value;
		}
	}

	void ShowUI( float duration_sec = 1f )
	{
		// Unlike HideUI, this does not skip a repeat call; each call restarts the slide from
		// wherever the panels are now.
		this.CurrentVisState					= VisState.SHOWING;

		this.ipTopUiVis.easingFunc				= Interpolate.Ease( Interpolate.EaseType.EaseOutCirc );
		this.ipTopUiVis.begin					= this.tmTopUI.gameObject.LocalXY();
		this.ipTopUiVis.end						= this.topUiBasePosition.GetXY();
		this.ipTopUiVis.value.z					= this.topUiBasePosition.z;
		this.ipTopUiVis.ResetTime( duration_sec );

		this.ipBottomUiVis.easingFunc			= Interpolate.Ease( Interpolate.EaseType.EaseOutCirc );
		this.ipBottomUiVis.begin				= this.tmBottomUI.gameObject.LocalXY();
		this.ipBottomUiVis.end					= this.bottomUiBasePosition.GetXY();
		this.ipBottomUiVis.value.z				= this.bottomUiBasePosition.z;
		this.ipBottomUiVis.ResetTime( duration_sec );

		// A zero-length step writes the start position to both panels immediately.
		this.AdvanceVis(0f);
	}

	void HideUI( float duration_sec = 1f )
	{
		// A hide that is already running or finished is left alone, so repeated READY_STAGE or
		// transition events do not restart it.
		if ( this.CurrentVisState == VisState.HIDING || this.CurrentVisState == VisState.HIDDEN ) return;

		this.CurrentVisState					= VisState.HIDING;

		this.ipTopUiVis.easingFunc				= Interpolate.Ease( Interpolate.EaseType.EaseInCirc );
		this.ipTopUiVis.begin					= this.tmTopUI.gameObject.LocalXY();
		// The top panel rises 100 units and the bottom one drops 200 from their base positions.
		this.ipTopUiVis.end						= this.topUiBasePosition.GetXY() + new Vector2( 0f, 100f );
		this.ipTopUiVis.value.z					= this.topUiBasePosition.z;
		this.ipTopUiVis.ResetTime( duration_sec );

		this.ipBottomUiVis.easingFunc			= Interpolate.Ease( Interpolate.EaseType.EaseInCirc );
		this.ipBottomUiVis.begin				= this.tmBottomUI.gameObject.LocalXY();
		this.ipBottomUiVis.end					= this.bottomUiBasePosition.GetXY() + new Vector2( 0f, -200f );
		this.ipBottomUiVis.value.z				= this.bottomUiBasePosition.z;
		this.ipBottomUiVis.ResetTime( duration_sec );

		this.AdvanceVis(0f);
	}

	protected void AdvanceVis( float dt_sec )
	{
		if ( this.CurrentVisState == VisState.SHOWING || this.CurrentVisState == VisState.HIDING ) {
			this.ipTopUiVis.AdvanceTime( dt_sec );
			this.ipTopUiVis.AssignToLPos( this.tmTopUI.gameObject );

			this.ipBottomUiVis.AdvanceTime( dt_sec );
			this.ipBottomUiVis.AssignToLPos( this.tmBottomUI.gameObject );

			// Only the top tween is checked; both were reset with the same duration and receive
			// the same dt, so it stands for the pair.
			if ( this.ipTopUiVis.IsFinished ) {
				switch ( this.CurrentVisState ) {
				case VisState.SHOWING:
					this.CurrentVisState			= VisState.SHOWED;

					// Initial blocks are added only after the show slide completes. Bot blocks are
					// skipped in Soul scenes or when no bot manager exists.
					ActionBlockManager.Shared.AddInitialBlocks();
					if ( BotActionBlockManager.Shared != null && GlobalSceneManager.Shared.CurrentSceneType != SceneType.Soul)
					{
						BotActionBlockManager.Shared.AddInitialBlocks();
					}
					break;
				case VisState.HIDING:
					this.CurrentVisState			= VisState.HIDDEN;
					break;
				}
			}
		}
	}

	// Use this for initialization
	void Awake () {
		if ( BattleUiManager._shared != null ) {
			// Removes the older manager component, not its GameObject, so Shared reaches only this
			// one.
			UnityEngine.Object.DestroyImmediate( BattleUiManager._shared );
		}
		BattleUiManager._shared				= this;

		// These must be read before any HideUI call moves the panels, because every later slide is
		// measured from them.
		this.topUiBasePosition				= this.tmTopUI.localPosition;
		this.bottomUiBasePosition			= this.tmBottomUI.localPosition;


		this.ScoredChestUI			= this.tmTopUI.gameObject.GetChildComponent< BattleScoredChestUI >( "ScoredChestUI" );
	}

	void OnDestroy()
	{
		// Each cleanup step is wrapped on its own, so one that throws does not stop the others or
		// the clearing of _shared.
		try { this.ClearActionBlock();							} catch {}
		try {
            if (BattleController.Shared != null)
            {
                BattleController.Shared.OnChangedState -= this.HandleBattleController_OnChangedState;
            }
		} catch {}
		try { this.DisposePauseUI();							} catch {}
		BattleUiManager._shared					= null;


	}

	// Use this for initialization
	void Start () {
		this.RegisterToSceneSharedObjectManager();
		BattleController.Shared.OnChangedState		+= HandleBattleController_OnChangedState;
		BattleFlowManager.Shared.OnBeganTransition	+= HandleBeganTransition;

		InitPauseUI();

		// currentVisState starts as SHOWED, the enum's first value, so this hide is not skipped.
		// The huge step then finishes the tween at once, leaving the panels at their hidden
		// offsets in HIDDEN.
		this.HideUI(1f);
		this.AdvanceVis(9999f);

		if ( Config.IsDebug ) {
			// When Config.IsDebug is set, the stored debug speed is applied as a low-level time
			// multiplier under the debug key.
			BattleController.Shared.TimeManager.AddMutiplier( TimeMultiplerLevel.LOW, Config.kDEBUG_TIMESCALE_KEY, Config.DebugTimescale, 99999f );
		}
	}

	// Update is called once per frame
	void Update () {
		// Escape opens the pause screen only if no other popup is active. If the pause screen is
		// already open, Escape clears any popup inside it, hides it and sets the battle back to
		// RUNNING.
		if ( Input.GetKeyDown( KeyCode.Escape ) ) {
			if ( pauseUI.gameObject.activeSelf == false ) {
				if ( PopupUIManager.Shared.HasActivePopup == false ) {
					this.pauseUI.Show();
				}
			}
			else {
				if ( this.pauseUI.popup == null ) {
					this.pauseUI.Hide();
					BattleController.Shared.CurrentState						= BattleController.State.RUNNING;
				}
				else {
					this.pauseUI.ClearPopup();
					this.pauseUI.Hide();
					BattleController.Shared.CurrentState						= BattleController.State.RUNNING;
				}
				
			}
		}

		if ( Config.IsDebug ) {
		}

	}

	void HandleBattleController_OnChangedState ( BattleController con, BattleController.State newstate, BattleController.State oldstate )
	{
		switch ( newstate ) {
			case BattleController.State.START : 
					break;
			case BattleController.State.READY_STAGE : 
					this.HideUI(1f);
					break;
			case BattleController.State.RUNNING : 
					// Resuming from PAUSE leaves the HUD and handlers as they are; any other entry
					// into RUNNING slides the HUD in and rewires the block handlers.
					if ( oldstate != BattleController.State.PAUSE ) {
						this.ShowUI( 1f );
					this.InitActionBlock();
					}
					break;
			case BattleController.State.PAUSE : 
					break;
			case BattleController.State.RESULT : 
					break;
			case BattleController.State.FINISHED :
					break;
		}
	}

	void HandleBeganTransition()
	{
		this.HideUI( 1f );
	}


	public void AdvanceTime( float dt_sec )
	{
		// Each block manager is stepped only if it exists; the panel slide always advances after
		// them.
		if ( ActionBlockManager.Shared != null ) {
			ActionBlockManager.Shared.AdvanceTime( dt_sec );
		}

		if ( BotActionBlockManager.Shared != null ) {
			BotActionBlockManager.Shared.AdvanceTime( dt_sec );
		}

		AdvanceVis( dt_sec );
	}



	void InitPauseUI()
	{
		// Loads the pause-screen prefab under the UI layer, resets its transform, sets local z to
		// -2000 and keeps it hidden until Escape or the pause button shows it.
		GameObject pauseUIObject	= Object.Instantiate( Resources.Load( "Battle/PauseUI" ) ) as GameObject;
		pauseUIObject.transform.parent	= BattleWorldManager.Shared.tmLayerUI;
		pauseUIObject.transform.Reset();

		pauseUIObject.SetLocalZ( -2000f );
		this.pauseUI					= pauseUIObject.GetComponent<BattlePauseUI>();
		this.pauseUI.Hide();

		this.btnPause.OnClick			+= btnPause_OnClickHandler;
		this.btnPause.ActiveButton( null );
	}

	void DisposePauseUI()
	{
		// Only references are dropped here; the pause-screen object itself is not destroyed.
		this.pauseUI	= null;
		this.btnPause.Dispose();
		this.btnPause	= null;
	}

	void btnPause_OnClickHandler( ButtonBaseController btn )
	{
		this.pauseUI.Show();
		AudioManager.Shared.Play( "SND_MESSAGE_CHECK", false );
	}

	//
	// Action Block
	//
	protected void ClearActionBlock()
	{
		if ( ActionBlockManager.Shared != null ) {
			// Removing a handler that was never added does nothing for a C# event, so this may run
			// before any InitActionBlock.
			ActionBlockManager.Shared.OnActionBlockInvoke		-= this.Shared_OnActionBlockInvoke;
			ActionBlockManager.Shared.OnSkillActionInvoke		-= this.Shared_OnSkillActionInvoke;
		}

		// Without a bot manager, only the player's handlers are touched.
		if ( BotActionBlockManager.Shared == null )
		{
			return;
		}

		// Bot handlers are removed according to the current scene type, the same pairs
		// InitActionBlock adds for it.
		if ( GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP ) {
			BotActionBlockManager.Shared.OnActionBlockInvokeBot		-= this.Shared_OnActionBlockInvokePvP;
			BotActionBlockManager.Shared.OnSkillActionInvokeBot		-= this.Shared_OnSkillActionInvokeBot;
		}
		
		if ( GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID ) {
			BotActionBlockManager.Shared.OnActionBlockInvokeBot		-= this.Shared_OnActionBlockInvokeRaid;
			BotActionBlockManager.Shared.OnSkillActionInvokeBot		-= this.Shared_OnSkillActionInvokeBot;
		}

		if ( GlobalSceneManager.Shared.CurrentSceneType == SceneType.Soul ) {
			BotActionBlockManager.Shared.OnSkillActionInvokeBot		-= this.Shared_OnSkillActionInvokeBot;
		}

		if ( GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW ) {
			BotActionBlockManager.Shared.OnActionBlockInvokeBot		-= this.Shared_OnActionBlockInvokeTW;
			BotActionBlockManager.Shared.OnSkillActionInvokeBot		-= this.Shared_OnSkillActionInvokeBot;
		}
	}

	protected void InitActionBlock()
	{
		// Clearing first removes handlers left from an earlier RUNNING entry before they are added
		// again.
		this.ClearActionBlock();

		// The player's block-to-fever handler is wired only when the context has a sister; the
		// skill-tap handler is always wired.
		if ( BattleContext.Shared.sister != null ) {
			ActionBlockManager.Shared.OnActionBlockInvoke		+= this.Shared_OnActionBlockInvoke;
		}

		ActionBlockManager.Shared.OnSkillActionInvoke		+= this.Shared_OnSkillActionInvoke;
		// These branches use BotActionBlockManager.Shared with no null check, so a bot manager
		// must exist in PVP, RAID, Soul and TW scenes.
		if ( GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP ) {
			BotActionBlockManager.Shared.OnActionBlockInvokeBot		+= this.Shared_OnActionBlockInvokePvP;
			BotActionBlockManager.Shared.OnSkillActionInvokeBot		+= this.Shared_OnSkillActionInvokeBot;
		}
		else if ( GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID ) {
			BotActionBlockManager.Shared.OnActionBlockInvokeBot		+= this.Shared_OnActionBlockInvokeRaid;
			BotActionBlockManager.Shared.OnSkillActionInvokeBot		+= this.Shared_OnSkillActionInvokeBot;
		}
		else if ( GlobalSceneManager.Shared.CurrentSceneType == SceneType.Soul ) {
			BotActionBlockManager.Shared.OnSkillActionInvokeBot		+= this.Shared_OnSkillActionInvokeBot;
		}
		else if ( GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW ) {
			// In TW the player's block fever handler is added here too, whatever the sister check
			// above decided.
			ActionBlockManager.Shared.OnActionBlockInvoke			+= this.Shared_OnActionBlockInvoke;
			BotActionBlockManager.Shared.OnActionBlockInvokeBot		+= this.Shared_OnActionBlockInvokeTW;
			BotActionBlockManager.Shared.OnSkillActionInvokeBot		+= this.Shared_OnSkillActionInvokeBot;
		}
	}

	void Shared_OnSkillActionInvoke ( SkillInvokeType type, int subtype, int level )
	{
        // subtype is the hero slot index; an out-of-range slot throws, and the catch below logs
        // it.
        BattleUnit[] ownUnits = BattleContext.Shared.GetHeroes();
        try {
            BattleUnit u = ownUnits[subtype];
            if ( u != null && u.IsAlive )
            {
                // Each CHANGE_POWER buff replaces level with its own, so the last one listed wins,
                // and counts one use. The buff is removed when its count reaches reset_count.
                List< BaseBuff > buffs		= u.BuffManager.GetBuffwithName( BaseBuff.BuffNameType.CHANGE_POWER );
                if( buffs.Count > 0 )
                {
                    foreach( var buff in buffs )
                    {
                        ChangePowerBuff cpBuff = buff as ChangePowerBuff;

                        level = cpBuff.level;

                        ++(cpBuff.count);
                        if( cpBuff.reset_count == cpBuff.count )
                        {
                            u.BuffManager.RemoveBuff( cpBuff.uniqueID );
                        }
                    }
                }



                // Only the first CHANGE_BLOCK buff counts. A limit_count of -1 never runs out;
                // otherwise it drops by one per tap, and the buff ends on the tap after it reaches
                // 0. For example, 2 → 1 → 0, then removal on the third tap, which still runs its
                // skill.
                List< BaseBuff > listb		= u.BuffManager.GetBuffwithName( BaseBuff.BuffNameType.CHANGE_BLOCK );
                if ( listb.Count > 0 ) {
                    ChangeBlockBuff buff	= listb[0] as ChangeBlockBuff;
                    if( buff.limit_count == 0 )
                    {
                        u.BuffManager.RemoveBuff( buff.uniqueID );

                        buff.HandleActiveEnded();
                    }
                    else if ( buff.limit_count != -1 )
                    {
                        --buff.limit_count;
                    }
                }

                // The skill runs at the level possibly changed by a CHANGE_POWER buff.
                u.ActionManager.RunSkill( type, level );
            }



            if ( BattleWorldManager.CurrentSceneType == SceneType.RAID
                    || BattleWorldManager.CurrentSceneType == SceneType.RPvP
                    || BattleWorldManager.CurrentSceneType == SceneType.TW
                    )
                {
                    // In RAID, RPvP and TW scenes, while a multiplayer session is playing, the tap
                    // is sent as an RPC with the unit's id and the final level.
                    if ( LANDERA.Multi.MultiManager.MultiState == EMULTI_STATE.PLAYING )
                    {
                        LANDERA.Multi.MultiManager.SendRPC(LANDERA.Multi.RPCMessage.Build(
                                "RPC_Block_Tap",
                                u.UniqueID,
                                level
                                ),
                            false);
                    }
                }
        } catch( System.Exception e ) {
            UnityEngine.Debug.LogException( e );
        }
	}

	void Shared_OnSkillActionInvokeBot( SkillInvokeType type, int subtype, int level )
	{
		try {
			// Same buff handling as the player version, but the unit comes from the bot manager's
			// list and nothing is sent over the network.
			BattleUnit u = BotActionBlockManager.Shared.ownUnits[subtype];
			if ( u != null && u.IsAlive ) {
				List< BaseBuff > buffs	= u.BuffManager.GetBuffwithName( BaseBuff.BuffNameType.CHANGE_POWER );
				if( buffs.Count > 0 )
				{
					foreach( var buff in buffs )
					{
						ChangePowerBuff cpBuff = buff as ChangePowerBuff;
						
						level = cpBuff.level;
						
						++(cpBuff.count);
						if( cpBuff.reset_count == cpBuff.count )
						{
							u.BuffManager.RemoveBuff( cpBuff.uniqueID );
						}
					}
				}
				
				List< BaseBuff > listb		= u.BuffManager.GetBuffwithName( BaseBuff.BuffNameType.CHANGE_BLOCK );
				if ( listb.Count > 0 ) {
					ChangeBlockBuff buff	= listb[0] as ChangeBlockBuff;
					if( buff.limit_count == 0 )
					{
						u.BuffManager.RemoveBuff( buff.uniqueID );
						
						buff.HandleActiveEnded();
					}
					else if ( buff.limit_count != -1 )
					{
						--buff.limit_count;
					}
				}
				
				u.ActionManager.RunSkill( type, level );
			}
		} catch( System.Exception e ) {
			UnityEngine.Debug.LogException( e );
		}
	}

	void Shared_OnActionBlockInvoke( ActionBlockType type, int subtype, int level )
	{
		// Player block taps add to the player's fever by the block level.
		BattleContext.Shared.AddFever( level );
	}

	/// <summary>
	/// In PvP and TW a bot's blocks feed the enemy fever, while in RAID they feed the friend fever.
	/// </summary>
	void Shared_OnActionBlockInvokePvP( ActionBlockType type, int subtype, int level )
	{
		PvPContext.Shared.AddEnemyFever( level );
	}

	void Shared_OnActionBlockInvokeRaid( ActionBlockType type, int subtype, int level )
	{
		RaidContext.Shared.AddFriendFever( level );
	}
	void Shared_OnActionBlockInvokeTW( ActionBlockType type, int subtype, int level )
	{
		TWContext.Shared.AddEnemyFever( level );
	}

	public void HideActionblock()
	{
		// HideActionblock plays the block manager's TweenPosition forward, and ShowActionblock
		// plays it backward; without that component, both do nothing.
		TweenPosition actionBlockTweener	= ActionBlockManager.Shared.gameObject.GetComponent<TweenPosition>();
		if( actionBlockTweener != null )
		{
			actionBlockTweener.Play( true );
		}
	}
	
	public void ShowActionblock()
	{
		TweenPosition actionBlockTweener	= ActionBlockManager.Shared.gameObject.GetComponent<TweenPosition>();
		if( actionBlockTweener != null )
		{
			actionBlockTweener.Play( false );
		}
	}





	//-----------------------------------------------
	// Scored Chest
	//-----------------------------------------------
	public BattleScoredChestUI		ScoredChestUI		{ get { return scoredChestUI; } protected set { scoredChestUI = value; } }

	BattleScoredChestUI 			scoredChestUI;



	//-----------------------------------------------
	// GUI Handy
	//-----------------------------------------------
	bool		visibleDebugButton = true;

	void OnGUI() {
		if ( BattleController.Shared == null ) return;

		// Debug buttons appear only with Config.IsDebug and never while the battle is paused.
		if ( !Config.IsDebug || BattleController.Shared.CurrentState == BattleController.State.PAUSE ) return;

		// The first row of buttons is at y 155 and the second 100 lower, with buttons 120 apart.
		// The toggle sits 200 right and 80 up, at 80 by 50.
		Rect rect			= new Rect( 5, 155, 100, 80 );
		Rect dypos			= rect;
		dypos.y				+= 100;

		Rect visBtn	= rect;
		visBtn.x	+= 200;
		visBtn.y	-= 80;
		visBtn.width	= 80;
		visBtn.height	= 50;

		Color c = GUI.backgroundColor;
		GUI.backgroundColor = Color.blue;
		// This toggle hides or shows every other debug button below.
		if ( GUI.Button( visBtn, ( visibleDebugButton == true ? "OFF" : "ON" ) ) ) {
			visibleDebugButton	= !visibleDebugButton;
		}

		if ( visibleDebugButton == false ) {
			return;
		}

		GUI.backgroundColor = c;


		if ( GUI.Button( rect, "ENEMY HEAL" ) ) {
			List<BattleUnit> enemies	= BattleWorldManager.Shared.GetUnits( BattleWorldManager.Shared.PlayerFoeSide );
			foreach ( var enemy in enemies ) {
				enemy.HandleHeal( -1, 10000f, HealType.HEAL );
			}
		}

		rect.x						+= 120;
		if ( GUI.Button( rect, "KILL FRONT" ) ) {
			BattleUnit unit			= BattleWorldManager.Shared.GetFrontLineUnit( BattleWorldManager.Shared.PlayerSide );
			if ( unit != null ) {
				 unit.HandleDamage( -1, 999999, false );
			}
		}

		rect.x						+= 120;
		if ( GUI.Button( rect, "KILL BACK" ) ) {
			BattleUnit unit			= BattleWorldManager.Shared.GetBackLineUnit( BattleWorldManager.Shared.PlayerSide );
			if ( unit != null ) {
				unit.HandleDamage( -1, 999999, false );
			}
		}

		rect.x						+= 120;
		if ( GUI.Button( rect, "HEAL" ) ) {
			List<BattleUnit> players	= BattleWorldManager.Shared.GetPlayerSideUnits();
			foreach ( var player in players ) {
				player.HandleHeal( -1, 10000, HealType.HEAL );
			}
		}

		rect.x						+= 120;
		if ( GUI.Button( rect, "FOE.DAMAGE\n1000000" ) ) {
			List<BattleUnit> enemies	= BattleWorldManager.Shared.GetUnits( BattleWorldManager.Shared.PlayerFoeSide );
			foreach ( var enemy in enemies ) {
				enemy.HandleDamage( -1, 1000000, false );
			}
		}

		rect.x						+= 120;
		if ( GUI.Button( rect, "ADD FEVER" ) ) {
			BattleContext.Shared.AddFever( 5 );
		}

		if ( GUI.Button( dypos, "YELLOW\nADD" ) ) {
			ActionBlockManager.Shared.Spawn( ActionBlockType.HERO_SKILL, 0 );
		}

		dypos.x						+= 120;
		if ( GUI.Button( dypos, "GREEN\nADD" ) ) {
			ActionBlockManager.Shared.Spawn( ActionBlockType.HERO_SKILL, 1 );
		}

		dypos.x						+= 120;
		if ( GUI.Button( dypos, "BLUE\nADD" ) ) {
			ActionBlockManager.Shared.Spawn( ActionBlockType.HERO_SKILL, 2 );
		}

		dypos.x						+= 120;
		// Turning slow-on-hit on adds a high-level 0.25 multiplier under "SLOW.HIT"; turning it
		// off removes that multiplier.
		if ( GUI.Button( dypos, "SLOW\n" + ( Config.IsSlowOnHit == true ? "Off" : "On"  ) ) ) {
			Config.IsSlowOnHit		= !Config.IsSlowOnHit;

			if ( Config.IsSlowOnHit == false ) {
				BattleController.Shared.TimeManager.RemoveMultiplier( "SLOW.HIT" );
			}
			else {
				BattleController.Shared.TimeManager.AddMutiplier( TimeMultiplerLevel.HIGH, "SLOW.HIT", 0.25f, 99999f );
			}
		}

		dypos.x						+= 120;
		if ( GUI.Button( dypos, string.Format( "Speed\nX{0:0.##}", Config.DebugTimescale ) ) ) {
			// Cycles the speed 1 → 1.5 → 2 → 1, and any other value goes back to 1. The multiplier
			// is re-added under the same debug key used in Start.
			if ( Config.DebugTimescale == 1f ) {
				Config.DebugTimescale		= 1.5f;
			}
			else if ( Config.DebugTimescale == 1.5f ) {
				Config.DebugTimescale		= 2f;
			}
			else {
				Config.DebugTimescale		= 1f;
			}

			BattleController.Shared.TimeManager.AddMutiplier( TimeMultiplerLevel.LOW, Config.kDEBUG_TIMESCALE_KEY, Config.DebugTimescale, 99999f );
		}

		dypos.x						+= 120;
		if ( GUI.Button( dypos, string.Format( "stun" ) ) ) {
			List<BattleUnit> enemies	= BattleWorldManager.Shared.GetUnits( BattleWorldManager.Shared.PlayerFoeSide );
			foreach ( var enemy in enemies ) {
				// Every unit on both sides gets its own two-second stun instance.
				StunDebuff stun		= new StunDebuff {
					stunDurationSec			= 2f,
					leftActiveDurationSec	= 2f,
				};
				enemy.BuffManager.ApplyNewBuff( stun );
			}

			List<BattleUnit> front	= BattleWorldManager.Shared.GetUnits( BattleWorldManager.Shared.PlayerSide );
			foreach ( var player in front ) {
				StunDebuff stun		= new StunDebuff {
					stunDurationSec			= 2f,
					leftActiveDurationSec	= 2f,
				};
				player.BuffManager.ApplyNewBuff( stun );
			}
		}

		dypos.x						+= 120;
		if ( GUI.Button( dypos, string.Format( "Damage\nFont" ) ) ) {
			Config.debugDamageFont		= !Config.debugDamageFont;
		}

		dypos.x += 120;

		if( GUI.Button( dypos, string.Format( "StatView" ) ) )
		{
			KJStatViewManager.Shared.Initialize();
		}
	}

}
