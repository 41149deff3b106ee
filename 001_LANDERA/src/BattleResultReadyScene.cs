/*
 * Drives the stretch between the last battle step and the result screen: it may play a pre-clear
 * cutscene, lifts the sisters, lines up heroes for a ceremony or a cleansing sequence, and reports
 * the outcome to the server according to the scene type. Two tracks run side by side and meet in
 * CheckJobFinished. The animation track ends when ShowResultVFX's three-second timer sets
 * isFinAnimations, and the network track ends when a response handler sets CurrentSendResultState
 * to FINISHED_SEND_AND_RECEIVE. Control enters at Run and passes through HandleRun to _Run, which
 * hooks the battle controller's time tick; the tick handler sends only after reserved gold drops
 * reach zero. When cleansed heroes exist, DoCeremony purifies them, and text and popups lead to
 * AfterPopupConfirm, which reruns HeroLineup so the plain ceremony follows; FinishReady then sends
 * analytics and, for most scene types, moves the battle controller to RESULT.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using LANDERA.Multi;
using Procurios.Public;

/// <summary>
/// 배틀의 모든 스텝이 끝나서 정리하는 등의 에니메이션, 데이터 최종 처리 등을 하는 시점.
/// </summary>
public class BattleResultReadyScene
{
	/// <summary>
	/// Network-side progress of the result phase: _Run moves from UNKNOWN to
	/// WAIT_FOR_RESERVED_DROPITEM_SPAWN after one second, the tick handler moves on to SENDING
	/// once, and the response handlers in SendResultToServer set FINISHED_SEND_AND_RECEIVE.
	/// </summary>
	public enum SendResultState
	{
		UNKNOWN = 0,
		WAIT_FOR_RESERVED_DROPITEM_SPAWN,
		SENDING,
		FINISHED_SEND_AND_RECEIVE,
		CEREMONY,
	}
	
	/// <summary>
	/// Raised from FinishReady only in the Dungeon, Secret and default scene branches; Dispose sets
	/// it back to null.
	/// </summary>
	public event VoidDelegate OnFinished = null;

	/// <summary>
	/// Backing field; CheckJobFinished and its log line read it directly rather than through the
	/// property.
	/// </summary>
	private BattleResultReadyScene.SendResultState currentSendResultState = BattleResultReadyScene.SendResultState.UNKNOWN;
	public BattleResultReadyScene.SendResultState CurrentSendResultState
	{
		get { return this.currentSendResultState; }
		set { this.currentSendResultState = value; }
	}
	/// <summary>
	/// Static, so it keeps the last battle's outcome between instances; StartAnimation overwrites
	/// it from BattleContext before ShowResultVFX or the send step read it.
	/// </summary>
	public static bool isFailed = true;
	/// <summary>
	/// Kept so each FinishReady branch except PvP can dispose the clear or game-over effect before
	/// leaving.
	/// </summary>
	VFXObject ResultVFX = null;
	/// <summary>
	/// Held in a field so the jump-finished lambda in HandleRun can reach the same unit later.
	/// </summary>
	SisterUnit anothersister = null;

	/// <summary>
	/// Detaches the finish listener and the tick handler added in _Run; an exception thrown by the
	/// unsubscribe is swallowed, so disposal still completes.
	/// </summary>
	public void Dispose()
	{
		this.OnFinished = null;
		try
		{
			BattleController.Shared.OnAdvanceTime -= this.HandleBattleController_OnAdvanceTime;
		}
		catch
		{
		}
	}

	/// <summary>
	/// Entry point: marks the battle controller as RESULT_READY and then either runs HandleRun at
	/// once or defers it behind a cutscene.
	/// </summary>
	public void Run()
	{
		BattleController.Shared.CurrentState = BattleController.State.RESULT_READY;

		// The && short-circuits, so TryPlay is attempted only in BATTLE and Soul scenes. When it
		// returns true, the battle stays paused and HandleRun runs from the cutscene callback,
		// which also unpauses.
		if ((BattleWorldManager.CurrentSceneType == SceneType.BATTLE || BattleWorldManager.CurrentSceneType == SceneType.Soul) &&
			CutsceneManager.Inst.TryPlay(DataCaches.LastStageId, ECUTSCENE_TIMING.CLEAR_BEFORE, () =>
				{
					BattleSceneController.isPause = false;
					HandleRun();
				}, true))
		{
			// Returning here keeps HandleRun from running twice; the cutscene callback is the only
			// path that continues.
			BattleSceneController.isPause = true;
			return;
		}

		HandleRun();
	}
	
	/// <summary>
	/// Gets each sister airborne before the lineup. A grounded sister is set to Moving, its finish
	/// delegate is cleared, and it plays "jump", whose completion sets Air. A sister already in the
	/// air only has its delegate cleared and HandleAfterJump called. _Run runs right away and does
	/// not wait for either jump.
	/// </summary>
	public void HandleRun()
	{
		if(BattleContext.Shared.sister != null)
		{
			if(BattleContext.Shared.sister.CurrentState != SisterUnit.SisterState.Air)
			{
				BattleContext.Shared.sister.CurrentState = SisterUnit.SisterState.Moving;
				BattleContext.Shared.sister.ResetFinishDelegate();
				
				BattleContext.Shared.sister.HandleAfterJump();
				BattleContext.Shared.sister.Fbx.Play("jump",
				                             (o)=>{BattleContext.Shared.sister.CurrentState = SisterUnit.SisterState.Air;});
			}
			else
			{
				BattleContext.Shared.sister.ResetFinishDelegate();	
				BattleContext.Shared.sister.HandleAfterJump();
			}
		}
		
		// GetAnotherSister is called twice; the second result is the one stored and used by the
		// jump lambda.
		if(BattleContext.Shared.GetAnotherSister() != null)
		{
			anothersister = BattleContext.Shared.GetAnotherSister();
			
			if(anothersister.CurrentState != SisterUnit.SisterState.Air)
			{
				anothersister.CurrentState = SisterUnit.SisterState.Moving;
			anothersister.ResetFinishDelegate();
		
				anothersister.HandleAfterJump();
				anothersister.Fbx.Play("jump",
			                             (o)=>{anothersister.CurrentState = SisterUnit.SisterState.Air;});
			}
			else
			{
				anothersister.ResetFinishDelegate();
				anothersister.HandleAfterJump();
			}
		}
		
		_Run();
	}
	
	
	/// <summary>
	/// Starts both tracks. It subscribes the tick handler and resets the animation flag, then
	/// starts the animation. Setting the move counter to -1 keeps the "== 0" checks in the move
	/// handlers false until a lineup or the failure path sets a real count.
	/// </summary>
	public void _Run()
	{
		BattleController.Shared.OnAdvanceTime += this.HandleBattleController_OnAdvanceTime;

		this.isFinAnimations = false;
		this.waitFinUnitMoveCount = -1;

		// Called immediately, so the animation track runs in parallel with the network track
		// rather than after it.
		this.StartAnimation(); // it can do after receive done.

		// One second later (a single run) the tick handler gets a state it acts on; before that it
		// sees UNKNOWN and does nothing. The camera is fixed at the same moment.
		MuInterval.SetUnique((runcount) => {
			this.CurrentSendResultState = BattleResultReadyScene.SendResultState.WAIT_FOR_RESERVED_DROPITEM_SPAWN;
			MovingCamera.Shared.IsFixedPosition = true;
		}, 1f, 1);
	}
	/// <summary>
	/// Runs on each battle tick. In WAIT_FOR_RESERVED_DROPITEM_SPAWN it waits until no gold drops
	/// are reserved and StartAnimation has set IsSetted. It then switches to SENDING, so this
	/// branch fires once, collects the remaining items and schedules the send.
	/// </summary>
	private void HandleBattleController_OnAdvanceTime(float n)
	{
		switch(this.CurrentSendResultState)
		{
		case BattleResultReadyScene.SendResultState.WAIT_FOR_RESERVED_DROPITEM_SPAWN:
			if(BattleController.Shared.ReservedDropGoldCount == 0 && BattleFlowManager.Shared.IsSetted)
			{
				this.CurrentSendResultState = BattleResultReadyScene.SendResultState.SENDING;

				BattleDropItem.ForceCatchAllItems();
				// The send is deferred to the next frame, after ForceCatchAllItems has had its
				// frame.
				MuInterval.NextFrameOnceUnique(() => { this.SendResultToServer(); }, false);

				if (!isFailed)
				{
					// On a win, the total damage is the heroes' DamageMeters plus the sister's
					// meter. For example, with AllHP 10000 and 4000 total damage, 4000 < 5000, so
					// the info line is sent; with 6000 it is not.
					float RankDamage = 0f;
					foreach (BattleUnit hero in BattleContext.Shared.GetHeroes())	{ RankDamage += hero.DamageMeters; }
					RankDamage += BattleWorldManager.Shared.SisterDamageMeters;

					if (RankDamage < BattleWorldManager.Shared.AllHP / 2f) {
						lcLogNCrash.sendInfo("MONSTER HUNTER:: HR = " + LocalDatabase.UUID +":: G = " + PlayerInfo.Shared.NickName +
						                     ":: RANK = " + RankDamage + " / " + BattleWorldManager.Shared.AllHP);
					}

					if(Config.IsDebug)
						UnityEngine.Debug.LogWarning("ALL_HP = " + BattleWorldManager.Shared.AllHP + " || ALL_DAMAGE = " + RankDamage);
				}
			}
			break;
		case BattleResultReadyScene.SendResultState.FINISHED_SEND_AND_RECEIVE:
			break;
		}
	}
	/// <summary>
	/// Set only by the timer in ShowResultVFX; this is the animation track's half of the finish
	/// condition.
	/// </summary>
	bool isFinAnimations = false;
	/// <summary>
	/// Units still walking to their lineup slots: -1 before a lineup, then the party count minus
	/// dead units, decremented by HandleFinishedUnitMove.
	/// </summary>
	private int waitFinUnitMoveCount = -1;
	/// <summary>
	/// Pending sister or guardian moves: incremented before each MoveTo and decremented in its
	/// completion callback, so the ceremony waits for them too.
	/// </summary>
	private int isSisterFinished = 0; // 완료될때까지 시스터 수 카운팅
	/// <summary>
	/// Join point for both tracks, called from the animation timer and from every send-completion
	/// path; FinishReady runs only when both the animation flag and the finished send state hold,
	/// whichever arrives second.
	/// </summary>
	public void CheckJobFinished()
	{
		if(Config.ShouldLogNet)
			UnityEngine.Debug.LogWarning("Check:"+isFinAnimations+" , "+currentSendResultState);
		if(isFinAnimations && currentSendResultState == BattleResultReadyScene.SendResultState.FINISHED_SEND_AND_RECEIVE)
		{
			FinishReady();
		}
	}
	/// <summary>
	/// Fixes the outcome and starts the animation track. The outcome goes into isFailed and
	/// DataCaches.LastSuccess. IsSetted is set, which the tick handler needs before it sends. A
	/// failure skips the lineup and ceremony entirely; a win starts the lineup after one second.
	/// </summary>
	protected void StartAnimation()
	{
		// 마을에서 계속 체크 가능해서 이쪽으로 처리
		if (BattleContext.Shared.IsFailed)
			isFailed = true;
		else
			isFailed = false;

		DataCaches.LastSuccess = !isFailed;

		BattleFlowManager.Shared.IsSetted = true;
		
		//moving
		if(isFailed)
		{
			// A failure has no lineup, so the counter goes straight to 0; the game-over effect
			// comes from the timer below.
			waitFinUnitMoveCount = 0;
		
			if(BattleContext.Shared.sister != null)
			{
						BattleContext.Shared.sister.ResetFinishDelegate();

						Vector2[] path = new Vector2[1];
						// The one-point path at x -1000 sends the sister off toward the left. In a
						// RAID the friend sister is sent the same way.
						path[0] = new Vector2(-1000, -152);
						if(BattleContext.Shared.sister.IsMoveActorPause)
							BattleContext.Shared.sister.ResumeMove();
						BattleContext.Shared.sister.MoveTo(path, true);
			} 
			if(BattleWorldManager.CurrentSceneType == SceneType.RAID)
			{
				RaidContext.Shared.friendsister.ResetFinishDelegate();
				
				Vector2[] path = new Vector2[1];
				path[0] = new Vector2(-1000, -152);
				if(RaidContext.Shared.friendsister.IsMoveActorPause)
					RaidContext.Shared.friendsister.ResumeMove();
				RaidContext.Shared.friendsister.MoveTo(path, true);
			}
			
			// One second later the game-over effect runs, and its own three-second timer then sets
			// isFinAnimations.
			MuInterval.SetUnique(
				(runcount)=>{
				this.ShowResultVFX();
			}, 1f, 1);
		}
		else
		{
			// Chooses the lineup after one second: snapshot the stage's cleansing heroes, then run
			// HeroLineupDRK if any remain, or else the plain or raid lineup.
			MuInterval.SetUnique((runcount)=> {
				if(BattleFlowManager.Shared.StageManager.CleansingHero != null)
					cleansingHero = BattleFlowManager.Shared.StageManager.CleansingHero.Clone();
				// Cleansing is dropped when there is no sister or when the "SQ_09" cutscene has
				// not been seen, which sends the flow down the plain lineup.
				if(BattleContext.Shared.sister == null || !PlayerCutsceneData.Contains("SQ_09"))
					cleansingHero.Clear();
				if(cleansingHero.Count == 0)
				{
					if(BattleWorldManager.CurrentSceneType == SceneType.RAID)
						HeroLineupRaid();
					else
						HeroLineup();	
				}
				else
					HeroLineupDRK();
			}, 1f, 1);
			
			// In PvP scenes the opposing sister jumps, and once the jump completes it is sent off
			// toward x 10000.
			if(BattleWorldManager.CurrentSceneType == SceneType.PVP ||
			   BattleWorldManager.CurrentSceneType == SceneType.RPvP)
			{
				SisterUnit esister = BattleContext.Shared.GetAnotherSister();
					esister.Fbx.Play("jump", (o)=>{ 
						esister.HandleAfterJump();
						Vector2[] path = new Vector2[1];
						path[0] = new Vector2(10000, -152);
						if(esister.IsMoveActorPause)
							esister.ResumeMove();
						esister.MoveTo(path, true);
				}, null, true);
			}
		}
	}

	/// <summary>
	/// Copied once from BattleContext and reused by later lineups; HandleAdvanceText can insert a
	/// picked hero at the front before AfterPopupConfirm reruns HeroLineup.
	/// </summary>
	private List<BattleUnit> heroes = null;
	private List<BattleUnit> friends = null;

	/// <summary>
	/// Places heroes around the camera's x. With camera x 1000 and three heroes, the targets are
	/// 1200, 1000 and 800; with four they are 1240, 1080, 920 and 760. Index 0 always gets the
	/// rightmost slot. After the heroes, the sister and, in TW, the guardian are moved. Completion
	/// callbacks count down to DoCeremony.
	/// </summary>
	protected void HeroLineup()
	{
		if (this.heroes == null)
			heroes = new List<BattleUnit>(BattleContext.Shared.GetHeroes());
		float[] arrPosX = new float[heroes.Count];
		float now_sectionX = MovingCamera.Shared.Position.x;
		// The array has heroes.Count slots, and the other branch fills four, so this layout
		// expects a party of three or four.
		if (heroes.Count == 3)
		{
			arrPosX[0] = now_sectionX + 200;
			arrPosX[1] = now_sectionX;
			arrPosX[2] = now_sectionX - 200;
		}
		else
		{
			arrPosX[0] = now_sectionX + 240;
			arrPosX[1] = now_sectionX + 80;
			arrPosX[2] = now_sectionX - 80;
			arrPosX[3] = now_sectionX - 240;
		}
		//unit포지션 설정들...
		waitFinUnitMoveCount = heroes.Count;
		// Dead heroes are subtracted at once because no move callback will come for them; living
		// ones are subtracted in HandleFinishedUnitMove.
		for (int n = 0; n < heroes.Count; n++)
		{
			BattleUnit unit = heroes[n];
			if(unit.IsAlive)
			{
				unit.PosY = -152;
				unit.MoveTo(arrPosX[n], (u)=>
				            {this.HandleFinishedUnitMove(u);});
			}
			else
				waitFinUnitMoveCount--;
		}

		// The sister is counted before its move starts, so a hero that arrives first cannot
		// trigger the ceremony while the sister is still moving.
		if(BattleContext.Shared.sister != null){
			isSisterFinished ++;
			BattleContext.Shared.sister.MovePerSec = 320;
			Vector2[] path = new Vector2[1];
			// The sister heads to the center of the camera screen, offset by -152 on y.
			path[0] = MovingCamera.Shared.CameraScreen.center+new Vector2(0, -152);
			if(BattleContext.Shared.sister.IsMoveActorPause)
				BattleContext.Shared.sister.ResumeMove();
			BattleContext.Shared.sister.MoveTo(path, false, 1,  (u)=>
			                                   { this.isSisterFinished --;
							this.HandleFinishedSisterMove();
				});
		}
		// The RPvP enemy sister is sent off to the right and is not counted, so the ceremony does
		// not wait for it.
		if(BattleWorldManager.CurrentSceneType == SceneType.RPvP)
		{
				RPvPContext.Shared.enemysister.ResetFinishDelegate();

			Vector2[] path = new Vector2[1];
			path[0] = new Vector2(10000, -152);
			if(RPvPContext.Shared.enemysister.IsMoveActorPause)
				RPvPContext.Shared.enemysister.ResumeMove();
			RPvPContext.Shared.enemysister.MoveTo(path, true);
		}
		// This reads GlobalSceneManager's scene type, not BattleWorldManager's. The guardian is
		// unlocked and counted like a sister, and its callback refreshes its army side before
		// counting down.
		if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW)
		{
			isSisterFinished ++;
			TWContext.Shared.ownGuardian.IsMoveLock = false;
			TWContext.Shared.ownGuardian.MoveTo(MovingCamera.Shared.CameraScreen.center.x,
			                                    (u)=>
			                                    {u.UpdateArmySide();
				this.isSisterFinished --;
				this.HandleFinishedSisterMove();
				});
	
		}
		
		// This completes only if the animation flag and the finished send state already both hold.
		this.CheckJobFinished();
	}

	/// <summary>
	/// Raid lineup: heroes stand left of the camera at -60, -180 and -300, and friends stand right
	/// at +60, +180 and +300. Both slot arrays fill exactly three entries. Both sisters are used
	/// without a null check, so both must exist. The player sister goes to the middle hero slot and
	/// the friend sister to the middle friend slot.
	/// </summary>
	protected void HeroLineupRaid()
	{
		if (this.heroes == null)
			heroes = new List<BattleUnit>(BattleContext.Shared.GetHeroes());
		if (this.friends == null)
			friends = new List<BattleUnit>(RaidContext.Shared.GetFriends());
		
		float now_sectionX = MovingCamera.Shared.Position.x;
		float[] arrPosX = new float[heroes.Count];
		arrPosX[0] = now_sectionX - 60;
		arrPosX[1] = now_sectionX - 180;
		arrPosX[2] = now_sectionX - 300;
		float[] friendsarrPosX = new float[friends.Count];
		friendsarrPosX[0] = now_sectionX + 60;
		friendsarrPosX[1] = now_sectionX + 180;
		friendsarrPosX[2] = now_sectionX + 300;
		//unit포지션 설정들...
		waitFinUnitMoveCount = heroes.Count + friends.Count;
		// The counter covers heroes and friends together, so the ceremony waits for both groups.
		for (int n = 0; n < heroes.Count; n++)
		{
			BattleUnit unit = heroes[n];
			if(unit.IsAlive)
			{
				unit.PosY = -152;
				unit.MoveTo(arrPosX[n], (u)=>
				            {this.HandleFinishedUnitMove(u);});
			}
			else
				waitFinUnitMoveCount--;
		}
		
		for (int n = 0; n < friends.Count; n++)
		{
			BattleUnit unit = friends[n];
			if(unit.IsAlive)
			{
				unit.PosY = -152;
				unit.MoveTo(friendsarrPosX[n], (u)=>
				            {this.HandleFinishedUnitMove(u);});
			}
			else
				waitFinUnitMoveCount--;
		}

		// Both sisters are counted before moving, so the final count needs two sister callbacks as
		// well as every living unit's.
		isSisterFinished++;
		BattleContext.Shared.sister.MovePerSec = 320;
		Vector2[] path = new Vector2[1];
		path[0] = new Vector2(arrPosX[1], -152);
		if(BattleContext.Shared.sister.IsMoveActorPause)
			BattleContext.Shared.sister.ResumeMove();
		BattleContext.Shared.sister.MoveTo(path, false, 1,  (u)=>
		                                   { this.isSisterFinished --;
			this.HandleFinishedSisterMove();
		});
		
		isSisterFinished ++;
		RaidContext.Shared.friendsister.MovePerSec = 320;
		Vector2[] friendPath = new Vector2[1];
		friendPath[0] = new Vector2(friendsarrPosX[1], -152);
		if(RaidContext.Shared.friendsister.IsMoveActorPause)
			RaidContext.Shared.friendsister.ResumeMove();
		RaidContext.Shared.friendsister.MoveTo(friendPath, false, 1,  (u)=>
		                                   { this.isSisterFinished --;
			this.HandleFinishedSisterMove();
		});
		
		this.CheckJobFinished();
	}


	/// <summary>
	/// Lineup used when cleansing is pending. It places heroes in the same slots as HeroLineup and
	/// moves the player sister, but it has no RPvP or TW step; the resulting DoCeremony call takes
	/// the cleansing branch.
	/// </summary>
	protected void HeroLineupDRK()
	{
		if (this.heroes == null)
			heroes = new List<BattleUnit>(BattleContext.Shared.GetHeroes());
		float[] arrPosX = new float[heroes.Count];
		float now_sectionX = MovingCamera.Shared.Position.x;
		if (heroes.Count == 3)
		{
			arrPosX[0] = now_sectionX + 200;
			arrPosX[1] = now_sectionX;
			arrPosX[2] = now_sectionX - 200;
		}
		else
		{
			arrPosX[0] = now_sectionX + 240;
			arrPosX[1] = now_sectionX + 80;
			arrPosX[2] = now_sectionX - 80;
			arrPosX[3] = now_sectionX - 240;
		}
		//unit포지션 설정들...
		waitFinUnitMoveCount = heroes.Count;
		for (int n = 0; n < heroes.Count; n++)
		{
			BattleUnit unit = heroes[n];
			if(unit.IsAlive)
			{
				unit.PosY = -152;
				unit.MoveTo(arrPosX[n], (u)=>
				            {this.HandleFinishedUnitMove(u);});
			}
			else
				waitFinUnitMoveCount--;
		}
		
		if(BattleContext.Shared.sister != null){
			isSisterFinished ++;
			BattleContext.Shared.sister.MovePerSec = 320;
			Vector2[] path = new Vector2[1];
			path[0] = MovingCamera.Shared.CameraScreen.center+new Vector2(0, -152);
			if(BattleContext.Shared.sister.IsMoveActorPause)
				BattleContext.Shared.sister.ResumeMove();
			BattleContext.Shared.sister.MoveTo(path, false, 1,  (u)=>
			                                   { this.isSisterFinished --;
				this.HandleFinishedSisterMove();
			});
		}
		
		this.CheckJobFinished();
	}
	
	/// <summary>
	/// Runs as each living unit arrives: refreshes its army side and counts it off. The ceremony
	/// starts on whichever call, unit or sister, brings both counters to 0.
	/// </summary>
	protected void HandleFinishedUnitMove(BattleUnit u)
	{
		u.UpdateArmySide();
		this.waitFinUnitMoveCount --;
		if(this.waitFinUnitMoveCount == 0 && isSisterFinished==0)
			DoCeremony();
	}
	/// <summary>
	/// The caller's lambda has already decremented isSisterFinished, so only the joint zero check
	/// remains.
	/// </summary>
	protected void HandleFinishedSisterMove()
	{
		if(this.waitFinUnitMoveCount == 0 && isSisterFinished==0)
			DoCeremony();
	}
	public bool isSetted
	{
		get; private set;
	}

	// Cleansing.....
	private List<BattleUnit> cleansingHero = new List<BattleUnit>();


	/// <summary>
	/// With cleansing pending, it returns until the send has finished. The Dungeon, Secret and
	/// default response handlers call it again once the units have stopped, so whichever of lineup
	/// or response comes last drives it. With no cleansing, living heroes, and friends in a RAID,
	/// play their ceremony and the result effect starts.
	/// </summary>
	protected void DoCeremony()
	{		
		if(CurrentSendResultState != BattleResultReadyScene.SendResultState.FINISHED_SEND_AND_RECEIVE && cleansingHero.Count!=0)
			return;
		

		if(cleansingHero.Count == 0)
		{
			if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.TW)
			{
				TWContext.Shared.ownGuardian.FBXCharacter.Play(
					"ceremony",
					null, null,true);
			}
			foreach (BattleUnit unit in heroes)
			{
				if(unit.IsAlive)
					unit.DoCeremony(this.HandleFinishCeremony);
			}
			if(BattleWorldManager.CurrentSceneType == SceneType.RAID)
			{
				foreach (BattleUnit unit in friends)
				{
					if(unit.IsAlive)
						unit.DoCeremony(this.HandleFinishCeremony);
				}
			}

			this.ShowResultVFX();
		}
		else
		{
			// Cleansing branch: the sister plays "attack", and each cleansed unit is reset,
			// redefined and given a purify effect whose end counts down CleansingNum.
			BattleContext.Shared.sister.Fbx.Play("attack", null, null,true);
			int idx = 0;
			// Set before any effect is created, so a finishing effect cannot see a partial count.
			CleansingNum = cleansingHero.Count;
			foreach(BattleUnit unit in cleansingHero)
			{
				unit.ClearModifiers();
				if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.BATTLE)
					unit.CharacterDefinition = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(BattleResultData.Get().blessed_heroes[idx]);
				else
				{
					// Outside BATTLE, the new definition key is the old keyname with "DG_"
					// removed, so "DG_KNIGHT" becomes "KNIGHT"; Replace removes every occurrence,
					// not only a leading one.
					string key = unit.CharacterDefinition.keyname.Replace("DG_", string.Empty);
					unit.CharacterDefinition = LocalDatabase.Shared.GetDefinition<BattleCharacterDefinition>(key);
				}
				unit.Z = -200;
				unit.ActionManager.ForceCustom(true);
				unit.MoveStop();
				unit.transform.SetScaleX(1f);
				unit.transform.SetScaleY(1f);
				VFXDefinition definition = LocalDatabase.Shared.GetDefinition<VFXDefinition>("VFX_PURIFY");
				VFXObject vfx = VFXObject.NewGlobalPositionVFX(definition, 1f, Vector2.zero, unit.transform);
				// Each purify effect's end counts one off, and the final one lets
				// HandleFinishCleansing proceed.
				vfx.OnFinished += (v)=>{ this.CleansingNum --; this.HandleFinishCleansing(); };
				idx++;
			}
		}
	}
	/// <summary>
	/// Purify effects still playing; 0 means all have ended.
	/// </summary>
	protected int CleansingNum = 0;
	/// <summary>
	/// Acts only when the last purify effect ends, then gives each cleansed unit a reaction and
	/// starts the one-second wait in HandleAdvanceText.
	/// </summary>
	protected void HandleFinishCleansing()
	{
		if(CleansingNum == 0)
		{
			int n = 0;
			foreach(BattleUnit unit in cleansingHero)
			{
				if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.BATTLE)
				{
					// Range(1, 4) on integers excludes 4, so the text key is TEXT_PURIFYHERO_1, _2
					// or _3; n++ gives each successive text box a depth one higher, starting at
					// -10.
					int index = UnityEngine.Random.Range(1, 4);
					string speech_string = TextLocaleDefinition.GetCurrentLocaleText(string.Format("TEXT_PURIFYHERO_{0}", index));
					GameObject textObject = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Battle/TextFrame_oneline")) as GameObject;
					TextBoxController textBoxController = textObject.GetComponent<TextBoxController>();
					textBoxController.SetTextBox(1, speech_string, unit.transform, -10 + n++);
				}
				else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Dungeon)
				{
					GameObject emotionObj = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Battle/SpeechIcon")) as GameObject;
					tk2dSprite emotionsprite = emotionObj.GetComponent<tk2dSprite>();
					// Dungeon icon choice: with HeroGrade entries and no point drop, the unit
					// matching the first graded hero gets sprite 03 and others get 02; a point
					// drop gives 01. With no entries, IsPointup gives 01 and otherwise 02.
					if(DungeonResultData.Get().HeroGrade.Count > 0)
					{
						if(!DungeonResultData.Get().IsPointdrop)
						{
							BattleUnitDefinition unitDef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(DungeonResultData.Get().HeroGrade[0]);
							if(unit.CharacterDefinition.keyname == unitDef.characterKey)
								emotionsprite.SetSprite("ui_icon_speechb_03");
							else
								emotionsprite.SetSprite("ui_icon_speechb_02");
						}
						else
							emotionsprite.SetSprite("ui_icon_speechb_01");
					}
					else
					{
						if(DungeonResultData.Get().IsPointup)
						{
							emotionsprite.SetSprite("ui_icon_speechb_01");
						}
						else
						{
							emotionsprite.SetSprite("ui_icon_speechb_02");
						}
					}
					// The icon is given a one-second time, parented to the unit, and placed 150
					// up, one step in front.
					TimeObject emotiontime = emotionObj.GetComponent<TimeObject>();
					emotiontime.SetTime(1f);
					emotionObj.transform.parent = unit.transform;									
					emotionObj.transform.Reset();
					emotionObj.transform.localPosition = new Vector3(0, 150, -1);
				}
			}

			// The text wait starts here; HandleAdvanceText removes itself after one second.
			BattleController.Shared.OnAdvanceTime += this.HandleAdvanceText;
		}
	}
	/// <summary>
	/// Accumulates tick time for HandleAdvanceText.
	/// </summary>
	private float advanceTime = 0;
	/// <summary>
	/// After one second of ticks it unsubscribes and resolves the cleansing. The picked hero is
	/// collected, speaks, joins the player side and is moved to the front of the heroes list, and
	/// the other cleansed units walk away to x 100000. With no pick, everyone leaves and
	/// AfterPopupConfirm runs at once.
	/// </summary>
	protected void HandleAdvanceText(float dt_sec)
	{
		this.advanceTime += dt_sec;
		if(this.advanceTime >= 1f)
		{
			BattleController.Shared.OnAdvanceTime -= this.HandleAdvanceText;
			if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.BATTLE)
			{
				// BATTLE takes the pick from the server's selected_hero, and its text box leads to
				// the reward popup before the lineup reruns.
				if(!String.IsNullOrEmpty(BattleResultData.Get().selected_hero))
				{
					//클린징 되어진 히어로가 있을 때 정령이 골라낸 히어로가 
					BattleUnitDefinition unitDef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(BattleResultData.Get().selected_hero);
					foreach(BattleUnit unit in cleansingHero)
					{
						// Matching compares the unit's character key with the picked unit
						// definition's characterKey.
						if(unit.CharacterDefinition.keyname == unitDef.characterKey)
						{
							// 골라낸 히어로를 전면에 출력 시킨다.
							CollectionData.AddToCollection(unitDef.character);
							int index = UnityEngine.Random.Range(1, 4);
							string speech_string = TextLocaleDefinition.GetCurrentLocaleText(string.Format("TEXT_GETHERO_{0}", index));
							GameObject textObject = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Battle/TextFrame_oneline")) as GameObject;
							TextBoxController textBoxController = textObject.GetComponent<TextBoxController>();
							textBoxController.SetTextBox(1, speech_string, unit.transform, -10);
							textBoxController.OnFinished += this.SetUnitPopup;
							unit.ArmySide = BattleWorldManager.Shared.PlayerSide;
							
							// Rebuilds the list with the picked unit first, so the rerun lineup
							// gives it slot 0. For example, [A, B, C] with pick D becomes [D, A,
							// B, C], which then uses the four-slot layout.
							List<BattleUnit> heroes_clone = this.heroes.Clone();
							this.heroes.Clear();
							this.heroes.Add(unit);
							foreach (BattleUnit u in heroes_clone) { this.heroes.Add(u); }
						}
						else
						{
							unit.MoveTo(100000);
						}
					}
				}
				else
				{
					foreach(BattleUnit unit in cleansingHero)
						unit.MoveTo(100000);

					this.AfterPopupConfirm();
				}
			}
			else if (GlobalSceneManager.Shared.CurrentSceneType == SceneType.Dungeon)
			{
				// Dungeon takes the pick from the first HeroGrade entry, and its text box goes
				// straight to AfterPopupConfirm with no popup.
				if(DungeonResultData.Get().HeroGrade.Count > 0)
				{
					//클린징 되어진 히어로가 있을 때 정령이 골라낸 히어로가 
					BattleUnitDefinition unitDef = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(DungeonResultData.Get().HeroGrade[0]);
					foreach(BattleUnit unit in cleansingHero)
					{
						if(unit.CharacterDefinition.keyname == unitDef.characterKey)
						{
							// 골라낸 히어로를 전면에 출력 시킨다.
							CollectionData.AddToCollection(unitDef.character);
							int index = UnityEngine.Random.Range(1, 4);
							string speech_string = TextLocaleDefinition.GetCurrentLocaleText(string.Format("TEXT_GETHERO_{0}", index));
							GameObject textObject = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Battle/TextFrame_oneline")) as GameObject;
							TextBoxController textBoxController = textObject.GetComponent<TextBoxController>();
							textBoxController.SetTextBox(1, speech_string, unit.transform, -10);
							textBoxController.OnFinished += this.AfterPopupConfirm;
							unit.ArmySide = BattleWorldManager.Shared.PlayerSide;
							
							List<BattleUnit> heroes_clone = this.heroes.Clone();
							this.heroes.Clear();
							this.heroes.Add(unit);
							foreach (BattleUnit u in heroes_clone) { this.heroes.Add(u); }
						}
						else
						{
							unit.MoveTo(100000);
						}
					}
				}
				else
				{
					foreach(BattleUnit unit in cleansingHero)
						unit.MoveTo(100000);
					
					this.AfterPopupConfirm();
				}
			}
		}
	}

	/// <summary>
	/// Opens the confirm popup for the selected hero as a Hero reward; closing it continues to
	/// AfterPopupConfirm.
	/// </summary>
	private void SetUnitPopup() // 히어로, 무기, 장비, 반지 팝업 연출, 보상이 여러개일 경우 팝업 활용
	{
		Component obj = PopupUIManager.Shared.CreatePopup(PopupType.DungeonResultConfirmUI, true);
		DungeonResultConfirmUI confirm = obj.GetComponent<DungeonResultConfirmUI>();
		confirm.SetPopup(LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(BattleResultData.Get().selected_hero).key, DungeonResultData.EREWARD_TYPE.Hero);
		confirm.OnFinish += this.AfterPopupConfirm;
	}
	
	/// <summary>
	/// Clearing the list first makes the rerun lineup's DoCeremony take the plain ceremony branch,
	/// which then starts the result effect and the animation-done timer.
	/// </summary>
	protected void AfterPopupConfirm()
	{
		this.cleansingHero.Clear();
		this.HeroLineup();
	}

	protected void HandleFinishCeremony(BattleUnit u)
	{
	}

	/// <summary>
	/// Picks the game-over or stage-clear effect from isFailed. On a win, the sisters play "attack"
	/// and then loop "fly_idle". The effect is placed 30 above the camera center at z -100. The
	/// three-second timer runs even when the definition is missing.
	/// </summary>
	protected void ShowResultVFX()
	{
		string vfxKey = null;
		if(isFailed)
		{
			vfxKey = "VFX_GAMEOVER";
		}
		else
		{
			vfxKey = "VFX_STAGECLEAR";
			if(BattleContext.Shared.sister != null)
				BattleContext.Shared.sister.Fbx.Play ("attack",
				                                      (o)=>{BattleContext.Shared.sister.Fbx.Play ("fly_idle", null, null, true);},null, true);
			if(BattleWorldManager.CurrentSceneType == SceneType.RAID)
				RaidContext.Shared.friendsister.Fbx.Play ("attack",
				                                      (o)=>{RaidContext.Shared.friendsister.Fbx.Play ("fly_idle", null, null, true);},null, true);
		}

		VFXDefinition definition = LocalDatabase.Shared.GetDefinition<VFXDefinition>(vfxKey);
		if(definition != null)
		{
			ResultVFX = VFXObject.NewGlobalPositionVFX(definition, 1f, MovingCamera.Shared.CameraScreen.center + new Vector2(0f, 30f), null);
			ResultVFX.transform.SetLocalZ(-100f);
		}

		// This timer is the only place that sets isFinAnimations, so every path must reach
		// ShowResultVFX for FinishReady to run.
		MuInterval.SetUnique((int run_count) => { this.isFinAnimations = true; this.CheckJobFinished(); }, 3f, 1);
	}
	
	/// <summary>
	/// Sends the result by scene type, with each type using its own request and response key.
	/// Success paths set the finished state and call CheckJobFinished, several of them on the next
	/// frame. A failed response leaves the state at SENDING, so FinishReady is not reached from
	/// this track. The party's GetResult(true) runs first, except in TW.
	/// </summary>
	protected void SendResultToServer()
	{
		if(BattleWorldManager.CurrentSceneType != SceneType.TW)
		{
		foreach (BattleUnitDefinition unit in PlayerInfo.Shared.party)
		{
			unit.GetResult(true);
		}
		}
		// PvP reports WIN or LOSE with the match id and battle token; tracking is updated as soon
		// as the request is issued, without waiting for the reply.
		if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.PVP)
		{
			System.Collections.Hashtable reqParam = new System.Collections.Hashtable();
			reqParam.Add("playerid", NetHelper.PlayerIdParam["playerid"]);
			reqParam.Add("pvpid", PvPData.Get().Id);
			reqParam.Add("token", NetHelper.BattleToken);
			if(BattleResultReadyScene.isFailed)
			{
				reqParam.Add("result", "LOSE");
			}
			else
			{
				reqParam.Add("result", "WIN");
			}
						NetCommunicator.NewRequest("pvpdone", reqParam, "bresult",
			                           null, new NetCommunicator.ResponseDelegate(
			(NetCommunicator.Response res)=>{
				if(res.IsSucceed)
				{
					NetHelper.ClearBattleToken();
					this.CurrentSendResultState = BattleResultReadyScene.SendResultState.FINISHED_SEND_AND_RECEIVE;
					MuInterval.NextFrameOnceUnique(() => { this.CheckJobFinished(); }, true);
				}
			})).Call();

			PlayerDataTracker.Shared.UpdatePlayerTrackingList(
			new PlayerTrackingType[] {PlayerTrackingType.GET_HERO, PlayerTrackingType.GET_WEAPON, PlayerTrackingType.GODDESS_USE,
				PlayerTrackingType.GROWTH_HERO, PlayerTrackingType.HERO_GRADE_UP, PlayerTrackingType.HUNT, PlayerTrackingType.QUEST,
				PlayerTrackingType.STAGE_CLEAR, PlayerTrackingType.USE_SKILL, PlayerTrackingType.USER_ATTAINMENT, PlayerTrackingType.WEEKLY_RANK});
		}
		else if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.Dungeon)
		{
			// Dungeon sends the shared battle-result parameters. On success it also retries
			// DoCeremony if cleansing is pending and all units have stopped, because an earlier
			// call returned early while the send was unfinished.
			NetCommunicator.NewRequest("dungeondone", NetHelper.BattleResultParam, "dungeon_done",
			                           null, new NetCommunicator.ResponseDelegate(
			(NetCommunicator.Response res)=>{
				if(res.IsSucceed)
				{
					NetHelper.ClearBattleToken();
					this.CurrentSendResultState = BattleResultReadyScene.SendResultState.FINISHED_SEND_AND_RECEIVE;
					MuInterval.NextFrameOnceUnique(() => { this.CheckJobFinished(); }, true);
					if(this.cleansingHero.Count != 0 && this.waitFinUnitMoveCount == 0 && isSisterFinished == 0)
						DoCeremony();
				}
			})).Call();
			
			PlayerDataTracker.Shared.UpdatePlayerTrackingList(
			new PlayerTrackingType[] {PlayerTrackingType.QUEST});
		}
		else if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.RAID)
		{
			// While a RAID multiplayer session is playing, only a data-sync RPC with deal, heal
			// and the outcome is sent. Otherwise isMyFinished guards a single raiddone request.
			// Both its success and its failure call HandleRaidResponse on RaidFlowManager's result
			// scene.
			if(MultiManager.MultiState == EMULTI_STATE.PLAYING)
			{
				MultiManager.SendRPC(RPCMessage.Build("RPC_Data_Sync", MultiManager.Datas.myDealAmount, MultiManager.Datas.myHealAmount,
				                                      isFailed),
				                     true);
			}
			else if(!MultiManager.Datas.isMyFinished)
			{
				MultiManager.Datas.isMyFinished = true;
				// The added keys go into a clone of the player id table.
				System.Collections.Hashtable npcReqParam = NetHelper.PlayerIdParam.Clone() as Hashtable;
				npcReqParam.Add("partner_name", RaidData.Get().nickname);
				npcReqParam.Add("clear", !isFailed);
				npcReqParam.Add("token", NetHelper.BattleToken);
				NetCommunicator.NewRequest("raiddone", npcReqParam, "raiddone",
				                           null, new NetCommunicator.ResponseDelegate(
					(NetCommunicator.Response res)=>{
						if(res.IsSucceed)
						{
							NetHelper.ClearBattleToken();
							Hashtable data = res.JsonHash["raiddone"] as Hashtable;
							// If the session is playing when the reply arrives, the raiddone
							// payload is re-encoded as JSON and forwarded by RPC.
							if(MultiManager.MultiState == EMULTI_STATE.PLAYING)
							{
								string JsonData = string.Empty;
								
								JsonData = JSON.JsonEncode(data, false);
								
								MultiManager.SendRPC(RPCMessage.Build("RPC_Game_Finish", JsonData),
								                     true);
							}
							RaidFlowManager.Shared.resultReadyScene.HandleRaidResponse();
						}
						else
							RaidFlowManager.Shared.resultReadyScene.HandleRaidResponse();
					})).Call();
				
				PlayerDataTracker.Shared.UpdatePlayerTrackingList(
					new PlayerTrackingType[] {PlayerTrackingType.GET_HERO, PlayerTrackingType.GET_WEAPON, PlayerTrackingType.GET_RING, PlayerTrackingType.GODDESS_USE,
					PlayerTrackingType.GROWTH_HERO, PlayerTrackingType.HERO_GRADE_UP, PlayerTrackingType.HUNT, PlayerTrackingType.QUEST,
					PlayerTrackingType.STAGE_CLEAR, PlayerTrackingType.USE_SKILL, PlayerTrackingType.USER_ATTAINMENT, PlayerTrackingType.WEEKLY_RANK});
			}
		}
		else if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.RPvP)
		{
			// RPvP makes no server request: it syncs deal and heal if the session is playing, then
			// finishes the send at once.
			if(MultiManager.MultiState == EMULTI_STATE.PLAYING)
			{
				MultiManager.SendRPC(RPCMessage.Build("PVP_Data_Sync", MultiManager.Datas.myDealAmount, MultiManager.Datas.myHealAmount),
				                     true);
			}
			this.CurrentSendResultState = BattleResultReadyScene.SendResultState.FINISHED_SEND_AND_RECEIVE;
			CheckJobFinished();
		}
		else if(BattleWorldManager.CurrentSceneType == SceneType.TW)
		{
			// On a TW win, honor and normal games call smashdone with is_ai false during a live
			// session and true otherwise; private and unknown games finish at once.
			if(!isFailed)
			{
				switch(TWWorldManager.GameType)
				{
					case EMULTI_GAMETYPE.TW_HONOR:
					case EMULTI_GAMETYPE.TW_NORMAL:
						System.Collections.Hashtable twReqParam = NetHelper.BattleResultParam;
						if(MultiManager.MultiState == EMULTI_STATE.PLAYING)
							twReqParam.Add("is_ai", false);
						else
							twReqParam.Add("is_ai", true);

						NetCommunicator.NewRequest("smashdone", twReqParam, "twdone",
						                           null, new NetCommunicator.ResponseDelegate(
							(NetCommunicator.Response res)=>{
								if(res.IsSucceed)
								{
									this.CurrentSendResultState = BattleResultReadyScene.SendResultState.FINISHED_SEND_AND_RECEIVE;
									CheckJobFinished();
								}
							})).Call();
						break;
					case EMULTI_GAMETYPE.TW_PRIVATE:
					case EMULTI_GAMETYPE.UNKNOWN:
						this.CurrentSendResultState = BattleResultReadyScene.SendResultState.FINISHED_SEND_AND_RECEIVE;
						CheckJobFinished();
						break;
				}
			}
			else
			{
				
				// On a TW loss, stored reward definitions are removed and the send finishes
				// without any request.
				LocalDatabase.Shared.RemoveDefinitions<TWRewardData>();
				this.CurrentSendResultState = BattleResultReadyScene.SendResultState.FINISHED_SEND_AND_RECEIVE;
				CheckJobFinished();
			}
		}
		else if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.Soul)
		{
			// Soul uses subscenariodone and finishes on success without the cleansing retry.
			NetCommunicator.NewRequest("subscenariodone", NetHelper.BattleResultParam, "soulresult",
			                           null, new NetCommunicator.ResponseDelegate(
				(NetCommunicator.Response res)=>{
					if(res.IsSucceed)
					{
						NetHelper.ClearBattleToken();
						this.CurrentSendResultState = BattleResultReadyScene.SendResultState.FINISHED_SEND_AND_RECEIVE;
						CheckJobFinished();
					}
				})).Call();
			PlayerDataTracker.Shared.UpdatePlayerTrackingList(
				new PlayerTrackingType[] {PlayerTrackingType.GET_HERO, PlayerTrackingType.GET_WEAPON, PlayerTrackingType.GODDESS_USE,
				PlayerTrackingType.GROWTH_HERO, PlayerTrackingType.HERO_GRADE_UP, PlayerTrackingType.HUNT, PlayerTrackingType.QUEST,
				PlayerTrackingType.STAGE_CLEAR, PlayerTrackingType.USE_SKILL, PlayerTrackingType.USER_ATTAINMENT, PlayerTrackingType.WEEKLY_RANK});
		}
		else if(GlobalSceneManager.Shared.CurrentSceneType == SceneType.Secret)
		{
			NetCommunicator.NewRequest("guardiandone", NetHelper.BattleResultParam, "secret_done",
			                           null, new NetCommunicator.ResponseDelegate(
				(NetCommunicator.Response res)=>{
					if(res.IsSucceed)
					{
						// On Secret success, a non-empty fruit from the dungeon result is inserted
						// as the first secret chest result and scored as a chest.
						string fruit = DungeonResultData.Get().Fruit;
						if(!string.IsNullOrEmpty(fruit))
						{
							BattleResultData.SecretChestResult chestResult = new BattleResultData.SecretChestResult();
							chestResult.fruitId = fruit;
							BattleResultData.Get().SecretChestResults.Insert(0, chestResult);
							BattleContext.Shared.ScoreChestInsert(BattleChestType.SECRET, 0);
						}
						NetHelper.ClearBattleToken();
						if(Config.IsDebug)
							UnityEngine.Debug.Log("[RESPONSE]DUNGEON RESULT RECV SUCCEED");
						this.CurrentSendResultState = BattleResultReadyScene.SendResultState.FINISHED_SEND_AND_RECEIVE;
						MuInterval.NextFrameOnceUnique(() => { this.CheckJobFinished(); }, true);
						if(this.cleansingHero.Count != 0 && this.waitFinUnitMoveCount == 0 && isSisterFinished == 0)
							DoCeremony();
					}
				})).Call();
			
			PlayerDataTracker.Shared.UpdatePlayerTrackingList(
				new PlayerTrackingType[] {PlayerTrackingType.QUEST});
		}
		else
		{
			NetCommunicator.NewRequest("gamedone", NetHelper.BattleResultParam, "bresult",
			                       null, new NetCommunicator.ResponseDelegate(
			(NetCommunicator.Response res)=>{
				if(res.IsSucceed)
				{
					// Default scenario path: a win with the gypsi flag set counts a reward check
					// before the token is cleared.
					if(!BattleResultReadyScene.isFailed && BattleContext.Shared.gypsiAppearence)
						EventAnalysisManager.Inst.checkCgpReward("gypsi", 1);
					NetHelper.ClearBattleToken();
					UnityEngine.PlayerPrefs.SetString("STAGE_FOREST_1_1", "yes");
					UnityEngine.PlayerPrefs.SetString("STAGE_FOREST_1_2", "yes");
					if(!isFailed)
					{
						// Only a win records the stage as PrevStageID; a loss bumps the
						// achievement counters instead.
						BattleFlowManager.PrevStageID = BattleFlowManager.Shared.StageManager.Definition.ID;
					}
					else
					{
						GooglePlayManager.Shared.IncrementAchievement("YOUR_ACHIEVEMENT_ID_1", 1);
						GooglePlayManager.Shared.IncrementAchievement("YOUR_ACHIEVEMENT_ID_2", 1);
						GooglePlayManager.Shared.IncrementAchievement("YOUR_ACHIEVEMENT_ID_3", 1);
						GooglePlayManager.Shared.IncrementAchievement("YOUR_ACHIEVEMENT_ID_4", 1);

					}
					this.CurrentSendResultState = BattleResultReadyScene.SendResultState.FINISHED_SEND_AND_RECEIVE;
					MuInterval.NextFrameOnceUnique(() => { this.CheckJobFinished(); }, true);
					// The return below skips the cleansing retry on a loss, and StartAnimation
					// keeps cleansing out of losses anyway.
					CheckGameOver(isFailed);
					if(isFailed)
						return;

					if(this.cleansingHero.Count != 0 && this.waitFinUnitMoveCount == 0 && isSisterFinished == 0)
						DoCeremony();
				}
			})).Call();
			
			PlayerDataTracker.Shared.UpdatePlayerTrackingList(
			new PlayerTrackingType[] {PlayerTrackingType.QUEST});
		}
	}

	public void HandleRaidResponse() // RPC전송 후 다음 단계 실행
	{
		if(Config.ShouldLogNet)
			UnityEngine.Debug.Log("HandleRaidResponse:"+MultiManager.Datas.isMyFinished+","+MultiManager.Datas.isAnotherFinished);
		// Finishes only after both this player and the partner are marked finished; otherwise a
		// later call, when the other side reports, completes it.
		if(MultiManager.Datas.isMyFinished && MultiManager.Datas.isAnotherFinished)
		{
			this.CurrentSendResultState = BattleResultReadyScene.SendResultState.FINISHED_SEND_AND_RECEIVE;
			CheckJobFinished();
		}
	}

    // 사망했을 경우 대체되어 나타나는 정령이 필요한지를 체크하는 부분
	private void CheckGameOver(bool isFailed)
	{
		// Before the TUTO_SISROOM tutorial cutscene is seen, the counter stays at 0. Afterwards it
		// counts consecutive losses: two losses give 2 and a win resets it to 0. The isFailed
		// parameter shadows the static field.
		if(!PlayerCutsceneData.Contains(CutsceneData.ETUTO_IDS.TUTO_SISROOM.ToString()))
		{
			PlayerPrefs.SetInt("GAME_OVER_HELP", 0);
			return;
		}
		if(isFailed)
		{
			int cnt = PlayerPrefs.GetInt("GAME_OVER_HELP", 0);
			cnt++;
			PlayerPrefs.SetInt("GAME_OVER_HELP", cnt);
		}
		else
			PlayerPrefs.SetInt("GAME_OVER_HELP", 0);
	}

	protected void FinishReady()
	{
		// Ends the phase by scene type: analytics, disposal of the result effect, a RESULT state
		// for the battle controller, and OnFinished for some types. Both definitions are looked up
		// before branching, and only some branches use them.
		StageDefinition stageDef = LocalDatabase.Shared.GetDefinition<StageDefinition>(DataCaches.LastStageId);
		ChapterDefinition chapterDef = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(DataCaches.LastChapterId);

		if(BattleWorldManager.CurrentSceneType == SceneType.PVP)
		{
			// PvP reports the league, the streak plus one and WIN or LOSE, then opens the result
			// popup; it neither sets RESULT nor raises OnFinished.
			EventAnalysisManager.Inst.SendEvent(PvPPlayerInfo.Shared.League.ToString(), EventAnalysisManager.EPARAM_TYPE.PvP, (PvPPlayerInfo.Shared.StraightWin+1).ToString(), BattleResultReadyScene.isFailed ? "LOSE" : "WIN");
			EventAnalysisManager.Inst.checkCgpReward("pvp_all", 1);
			EventAnalysisManager.Inst.checkCgpReward("pvp", BattleResultReadyScene.isFailed ? 0 : 1);
			PopupUIManager.Shared.CreatePopup(PopupType.PVPResult, true);
		}
		else if(BattleWorldManager.CurrentSceneType == SceneType.Dungeon)
		{
			EventAnalysisManager.Inst.SendEvent(BattleFlowManager.Shared.StageManager.Definition.Chapter.ID, EventAnalysisManager.EPARAM_TYPE.Dungeon, BattleFlowManager.Shared.StageManager.Definition.ID, BattleResultReadyScene.isFailed? "FAIL" : "CLEAR");
			// A negative SubType is clamped to 0 before being reported; the RAID and default
			// branches clamp the same way.
			EventAnalysisManager.Inst.cgpCheck_dungeon(chapterDef.EpisodePriority, (int)chapterDef.SubType < 0 ? 0 : (int)chapterDef.SubType, chapterDef.Priority, chapterDef.ID, stageDef.Priority);
			if(this.ResultVFX != null)
				this.ResultVFX.Dispose(true);
			BattleResultData data = BattleResultData.Get();
			// In Dungeon, success is decided by whether any hero is alive, not by isFailed.
			data.isSucceed = !(BattleContext.Shared.LiveHeroCount == 0);
			BattleController.Shared.CurrentState = BattleController.State.RESULT;
			if(this.OnFinished != null) { this.OnFinished(); }
		}
		else if(BattleWorldManager.CurrentSceneType == SceneType.RAID)
		{
			// The raid stage comes from DungeonSelectUI.stageID, and analytics are sent only when
			// both the stage and its chapter definition exist.
			StageDefinition raidstageDef = LocalDatabase.Shared.GetDefinition<StageDefinition>(DungeonSelectUI.stageID);
			if(raidstageDef != null)
			{
				ChapterDefinition raidchapterDef = LocalDatabase.Shared.GetDefinition<ChapterDefinition>(raidstageDef.ChapterID);
				if(raidchapterDef != null)
				{
					EventAnalysisManager.Inst.SendEvent(raidstageDef.ChapterID, EventAnalysisManager.EPARAM_TYPE.WorldBoss, raidstageDef.ID, BattleResultReadyScene.isFailed? "FAIL" : "CLEAR");
					EventAnalysisManager.Inst.cgpCheck_worldboss(raidchapterDef.EpisodePriority, (int)raidchapterDef.SubType < 0 ? 0 : (int)raidchapterDef.SubType, raidchapterDef.Priority, raidchapterDef.ID, raidstageDef.Priority);
				}
			}
			if(this.ResultVFX != null)
				this.ResultVFX.Dispose(true);
			BattleController.Shared.CurrentState = BattleController.State.RESULT;
		}
		else if(BattleWorldManager.CurrentSceneType == SceneType.RPvP)
		{
			if(this.ResultVFX != null)
				this.ResultVFX.Dispose(true);
			EventAnalysisManager.Inst.checkCgpReward("pvp_all", 1);
			EventAnalysisManager.Inst.checkCgpReward("pvp_friend", BattleResultReadyScene.isFailed ? 0 : 1);
			BattleController.Shared.CurrentState = BattleController.State.RESULT;
		}
		else if(BattleWorldManager.CurrentSceneType == SceneType.Soul)
		{
			if(this.ResultVFX != null)
				this.ResultVFX.Dispose(true);
			EventAnalysisManager.Inst.SendEvent(SoulFlowManager.Shared.StageManager.Definition.Chapter.ID, EventAnalysisManager.EPARAM_TYPE.Soul, SoulFlowManager.Shared.StageManager.Definition.ID, BattleResultReadyScene.isFailed? "FAIL" : "CLEAR");
			EventAnalysisManager.Inst.checkCgpReward("soul", stageDef.Priority);
			BattleController.Shared.CurrentState = BattleController.State.RESULT;
		}
		else if(BattleWorldManager.CurrentSceneType == SceneType.TW)
		{
			if(this.ResultVFX != null)
				this.ResultVFX.Dispose(true);
			// In TW, an unknown game type returns to the lobby. The others fetch player info and
			// open the reward popup only on success; this branch does not set RESULT or raise
			// OnFinished.
			switch(TWWorldManager.GameType)
			{
			case EMULTI_GAMETYPE.UNKNOWN:
				GlobalSceneManager.Shared.CurrentSceneType = SceneType.LOBBY;
				break;
			case EMULTI_GAMETYPE.TW_HONOR:
			case EMULTI_GAMETYPE.TW_NORMAL:
			case EMULTI_GAMETYPE.TW_PRIVATE:
				NetCommunicator.NewRequest("get_pvp_playerinfo", NetHelper.PlayerIdParam, "getpvpplayerinfo",
				                           null, new NetCommunicator.ResponseDelegate(
					(NetCommunicator.Response res)=>{
						if(res.IsSucceed)
						{
							PopupUIManager.Shared.CreatePopup(PopupType.TWRewardUI);
						}
					})).Call();
				break;
			}
		}
		else if(BattleWorldManager.CurrentSceneType == SceneType.Secret)
		{
			EventAnalysisManager.Inst.SendEvent(BattleFlowManager.Shared.StageManager.Definition.Chapter.ID, EventAnalysisManager.EPARAM_TYPE.Scenario, BattleFlowManager.Shared.StageManager.Definition.ID, BattleResultReadyScene.isFailed? "FAIL" : "CLEAR");
			
			if(this.ResultVFX != null)
				this.ResultVFX.Dispose(true);
			
			BattleResultData data = BattleResultData.Get();
			// In Secret, success follows isFailed directly.
			data.isSucceed = !BattleResultReadyScene.isFailed;
			BattleController.Shared.CurrentState = BattleController.State.RESULT;
			if(this.OnFinished != null) { this.OnFinished(); }
		}
		else
		{
			// The measured event name joins the episode priority, the SubType name, the chapter id
			// and the stage priority into one string.
			MATSDK.MATBinding.MeasureEvent("scenario_season_" + chapterDef.EpisodePriority + "_difficulty_" + chapterDef.SubType + "_" + chapterDef.ID + "_stage_" + stageDef.Priority);
			EventAnalysisManager.Inst.SendEvent(BattleFlowManager.Shared.StageManager.Definition.Chapter.ID, EventAnalysisManager.EPARAM_TYPE.Scenario, BattleFlowManager.Shared.StageManager.Definition.ID, BattleResultReadyScene.isFailed? "FAIL" : "CLEAR");
			EventAnalysisManager.Inst.cgpCheck_scenario(chapterDef.EpisodePriority, (int)chapterDef.SubType < 0 ? 0 : (int)chapterDef.SubType, chapterDef.Priority, chapterDef.ID, stageDef.Priority);
			if(this.ResultVFX != null)
				this.ResultVFX.Dispose(true);
			BattleResultData data = BattleResultData.Get();
			data.isSucceed = !BattleResultReadyScene.isFailed;
			BattleController.Shared.CurrentState = BattleController.State.RESULT;
			if(this.OnFinished != null) { this.OnFinished(); }
		}
	}
}
