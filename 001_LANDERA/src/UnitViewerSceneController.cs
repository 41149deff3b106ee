/*
 * Drives a unit-viewer test scene. Start waits for the service JSON, binds the info labels and
 * starts loading all definitions. When that load finishes, bundles start downloading, hero and
 * monster definitions are built, and StartTest creates the IMGUI combo boxes, the battle world, a
 * FOREST background and the first unit. After that, Update advances the bundle manager, world,
 * camera and tap-move controller each frame, while OnGUI turns combo and button input into unit
 * swaps, animations, skills, modifiers and background changes. All of these act on unitLeft, which
 * SetChar replaces and hands to TestUnitMoveController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitViewerSceneController : MonoBehaviour {

	public Transform tmUnitInfo;
	
	/// <summary>
	/// SetSkillAction passes this value to RunSkill as the skill level, and the Level 1 to 3
	/// buttons set it.
	/// </summary>
	public int level = 1;
	/// <summary>
	/// SetChar spawns the viewed unit on this side.
	/// </summary>
	public BattleArmySide side = BattleArmySide.LEFT_SIDE;
	
	
	
	private ComboBox cbUnitCategory1;
	private List<GUIContent> unitCategory1Contents = new List<GUIContent>();
	
	private ComboBox cbUnits;
	private List<GUIContent> monsterUnitContents = new List<GUIContent>();
	private List<GUIContent> heroUnitContents = new List<GUIContent>();
	
	private BattleUnit unitLeft;
	private BattleUnit unitRight;

	private ComboBox cbCommonAction;
	private List<GUIContent> commonActionContents = new List<GUIContent>();
	
	private ComboBox cbClassAction;
	private List<GUIContent> classActionContents = new List<GUIContent>();

	private ComboBox cbSkill;
	private List<GUIContent> skillContents = new List<GUIContent>();

	private ComboBox cbTheme;
	private List<GUIContent> themeContents = new List<GUIContent>();
	
	/// <summary>
	/// This is a single shared instance, so the NORMAL button removes exactly the modifier that
	/// CORRUPTION added.
	/// </summary>
	private BattleUnitCorruptedModifier corruptedMod = new BattleUnitCorruptedModifier();
	
	private UILabel lblInfo;
	private UILabel lblAction;
	
	
	private void DownloadBundles()
	{
		UBundleManager.Inst.Init();
		// Without a CDN the download starts at once. With a CDN it waits until the CDN check calls
		// OnCompleteCheckCDN.
		if (!Config.IsCDN)
		{
			this.StartBundleDownload();
		}
		else
		{
			UBundleManager.Inst.CheckCDN();
			UBundleManager.Inst.OnCompleteCheckCDN = this.StartBundleDownload;
		}
	}
	
	private void StartBundleDownload()
	{
		// Only the bundle job is queued before the download starts.
		UBundleManager.Inst.RegisterJob(new UBundleManager.EJOB[]
		{
			UBundleManager.EJOB.Bundle
		});
		UBundleManager.Inst.Download();
	}
	
	void Awake()
	{
		// The scene type is set in Awake, before Start's coroutine begins.
		BattleWorldManager.CurrentSceneType = SceneType.BATTLE;
	}
	
	IEnumerator Start() 
	{
		// Everything below waits until the service JSON request has completed.
		yield return StartCoroutine(LSHSPController.Shared.GetServiceJson(Config.ServiceJsonURL));
		
		InitUnitInfo();
		
		// The handler is attached before the load begins, so a load that finishes inside this call
		// still reaches it.
		RemoteDataLoader.Shared.OnFinishedRemoteDataLoad += HandleOnFinishedRemoteDataLoad;
		RemoteDataLoader.Shared.OnlyLoadAllDefinition();
		
		CameraTouchHelper.OnTouchMoved += CameraTouchHelper_OnTouchMoved;
		TestUnitMoveController.Shared.Run();
	}

	void CameraTouchHelper_OnTouchMoved (TouchFinger finger)
	{
		// Dragging pans the camera opposite to the finger's horizontal movement; vertical drag is
		// ignored.
		MovingCamera.Shared.TargetPosition += new Vector2(-finger.WorldDelta.x, 0f);
	}
	
	void HandleOnFinishedRemoteDataLoad ()
	{
		// This runs when the remote data loader reports completion. The bundle download and
		// definition building start here, and StartTest runs afterwards through
		// MuInterval.NextFrameOnceUnique.
		this.DownloadBundles();
		BattleCharacterDefinition.BuildAllHeroUnitDefinitions();
		BattleCharacterDefinition.BuildMonsterUnitDefinition();
		
		MuInterval.NextFrameOnceUnique(() => { 
			Debug.Log("[FINISHED] LOGIN AND LOAD"); 
			
			//进入战斗中，　展示怪物和英雄
			StartTest();
		
		}
		, false);
	}

	void Update() 
	{
		if (UBundleManager.Inst.AllDone == false)
		{
			UBundleManager.Inst.AdvancedTime(Time.deltaTime);
		}
		
		float dt_sec = Time.deltaTime;

		BattleWorldManager.Shared.AdvanceTime(dt_sec);
		
		
		// The arrow keys pan 5 units per frame, so the pan speed depends on the frame rate.
		if (Input.GetKey(KeyCode.LeftArrow))
		{
			MovingCamera.Shared.TargetPosition += new Vector2(-5f, 0f);
		}
		
		if (Input.GetKey(KeyCode.RightArrow))
		{
			MovingCamera.Shared.TargetPosition += new Vector2(5f, 0f);
		}
		
		// Up and down step through the unit list, stopping at the first and last entries, and
		// respawn the unit on each step.
		if (Input.GetKeyDown(KeyCode.UpArrow) && cbUnits.SelectedItemIndex != 0)
		{
			cbUnits.SelectedItemIndex--;
			SetChar(cbUnits.SelectedText);
		}
		
		if (Input.GetKeyDown(KeyCode.DownArrow) && cbUnits.SelectedItemIndex != (cbUnits.ListContent.Length - 1))
		{
			cbUnits.SelectedItemIndex++;
			SetChar(cbUnits.SelectedText);
		}
		
		MovingCamera.Shared.AdvanceTime(dt_sec);
		
		if (lblInfo != null && unitLeft != null)
		{
			try 
			{ 
				// Shows the unit's localized name and its final horizontal scale as a truncated
				// percent, so 1.257 gives "125%". Any exception while building the text is
				// swallowed and the label keeps its old text.
				lblInfo.text = string.Format("{0} {1}%", 
					TextLocaleDefinition.GetCurrentLocaleText(unitLeft.CharacterDefinition.name),
					(int)(unitLeft.BodyFinalScale.x * 100.0f) 
					);
			} 
			catch {}
		}
		
		if (TestUnitMoveController.Shared != null)
		{
			// The move controller runs after the world and the camera have advanced.
			TestUnitMoveController.Shared.AdvanceTime(dt_sec);
		}
	}
	
	void StartTest()
	{
		unitCategory1Contents.Add(new GUIContent("MONSTER"));
		unitCategory1Contents.Add(new GUIContent("HERO"));
		// The category combo starts on MONSTER, which matches the list that cbUnits starts with.
		cbUnitCategory1 = new ComboBox(new Rect(10, 50, 100, 25), unitCategory1Contents[0], unitCategory1Contents.ToArray(), "button", "box", ComboBox.GetDefaultStyle()); 
		
		BattleUnitDefinition[] ds = LocalDatabase.Shared.GetDefinitions<BattleUnitDefinition>();
		foreach (BattleUnitDefinition d in ds)
		{
			// Every non-HERO type counts as a monster. Heroes get a face icon when one is found.
			if (d.character.Type != BattleUnitType.HERO)
			{
				monsterUnitContents.Add(new GUIContent(d.GetDefinitionKeyName()));
			}
			else // HERO UNIT
			{
				Texture2D t = GetHeroFace(d);
				if (t != null)
				{
					heroUnitContents.Add(new GUIContent(d.GetDefinitionKeyName(), t));
				}
				else {
					heroUnitContents.Add(new GUIContent(d.GetDefinitionKeyName()));
				}
			} 
		}

		// At least one monster definition is needed, because the first monster entry is read by
		// index.
		cbUnits = new ComboBox(new Rect(120, 50, 200, 25), monsterUnitContents[0], monsterUnitContents.ToArray(), "button", "box", ComboBox.GetDefaultStyle());
		
		commonActionContents.Add(new GUIContent("idle_home"));
		commonActionContents.Add(new GUIContent("move_home"));
		
		commonActionContents.Add(new GUIContent("idle"));
		commonActionContents.Add(new GUIContent("move"));
		commonActionContents.Add(new GUIContent("groggy"));
		commonActionContents.Add(new GUIContent("tada"));
		commonActionContents.Add(new GUIContent("ceremony"));
		commonActionContents.Add(new GUIContent("death"));
		commonActionContents.Add(new GUIContent("attack1"));
		commonActionContents.Add(new GUIContent("attack2"));
		commonActionContents.Add(new GUIContent("critattack"));
		commonActionContents.Add(new GUIContent("precharge"));
		commonActionContents.Add(new GUIContent("charge"));
		commonActionContents.Add(new GUIContent("action"));
		// SetCommonAction plays these names as animation keys.
		cbCommonAction = new ComboBox(new Rect(350, 50, 200, 25), commonActionContents.ToArray()); 
		// The class action and skill lists start empty; SetChar fills them for the selected unit.
		cbClassAction = new ComboBox(new Rect(560, 50, 200, 25)); 
		cbSkill = new ComboBox(new Rect(770, 50, 200, 25)); 
		
		themeContents.Add(new GUIContent("FOREST"));
		themeContents.Add(new GUIContent("DESERT"));
		themeContents.Add(new GUIContent("SEA"));
		themeContents.Add(new GUIContent("VOLCANO"));
		themeContents.Add(new GUIContent("SOUL"));
		cbTheme = new ComboBox(new Rect(650, 600, 200, 25), themeContents[0], themeContents.ToArray(), "button", "box", ComboBox.GetDefaultStyle());
		
		BattleWorldManager.Shared.Run();
		
		SetBg("FOREST");
		
		// Spawns the selected unit of the current category, which also fills the class action and
		// skill lists.
		SetUnitCategory(cbUnitCategory1.SelectedText);
		
		// Puts the stage run state into RUNNING and hides the stage transition object.
		BattleFlowManager.Shared.StageManager.CurrentRunState = BattleStageManager.RunState.RUNNING;
		BattleWorldManager.Shared.tmStageTransition.gameObject.SetActive(false);
	}
	
	Texture2D GetHeroFace(BattleUnitDefinition d)
	{
		string file_name = d.character.FaceImageResourceName;
		// Returns null when the definition has no face name or when no Texture2D exists at
		// "Face/<name>" under Resources.
		if (file_name == null) return null;
		
		Texture2D t = Resources.Load(string.Format("Face/{0}", file_name), typeof(Texture2D)) as Texture2D;
		return t;
	}
	
	void SetUnitCategory(string category)
	{
		// Matching ignores case, and any other name keeps the current list. In every case the
		// selected entry is respawned.
		switch (category.ToUpper())
		{
		case "MONSTER":
			cbUnits.ListContent = monsterUnitContents.ToArray();
			break;
		case "HERO":
			cbUnits.ListContent = heroUnitContents.ToArray();
			break;
		}
		SetChar(cbUnits.SelectedText);
	}
	
	void SetChar(string unit_key)
	{	
		// An unknown key leaves the current unit in place.
		BattleUnitDefinition d = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>(unit_key);
		if (d == null) return;

		if (unitLeft != null)
		{
			BattleWorldManager.Shared.RemoveUnit(unitLeft);
			unitLeft.Dispose();
		}
		if (unitRight != null)
		{
			BattleWorldManager.Shared.RemoveUnit(unitRight);
			unitRight.Dispose();
		}
		
		// The new unit spawns at x 500 on y -152, the same ground line the move controller lands
		// on.
		unitLeft = BattleUnit.New(BattleArmySide.UNKNOWN);
		unitLeft.Setup(d, 1f);
		BattleWorldManager.Shared.SpawnUnitOnSide(unitLeft, side, "def.p_foe.party");
		unitLeft.PosX = 500f;
		unitLeft.PosY = -152f;
		
		unitLeft.ActionManager.ForceCustom(true);
		this.SetSequencialPatternActive(unitLeft, false);
		
		
		this.classActionContents.Clear();
		this.classActionContents = new List<GUIContent>();
		// If reading the weapon's skill animation names fails for any reason, the list falls back
		// to a single NONE entry.
		try
		{
			string[] skillAniNames = d.Weapon.category.skillAniNames;
			foreach (string sAniKey in skillAniNames)
			{
				this.classActionContents.Add(new GUIContent(sAniKey));
			}
		} 
		catch 
		{
			this.classActionContents.Add(new GUIContent("NONE"));
		}
		this.cbClassAction.ListContent = this.classActionContents.ToArray();
		
		
		this.skillContents.Clear();
		this.skillContents = new List<GUIContent>();
		try
		{
			foreach (UnitActionManager.SkillSlotData slot in unitLeft.ActionManager.skillSlots)
			{
				// Passive skills are left out and the rest are listed by key. A failure while
				// reading the slots falls back to NONE.
				if (slot.invoketype == SkillInvokeType.PASSIVE) continue;
				this.skillContents.Add(new GUIContent(slot.definition.KeyName));
			}
		} 
		catch 
		{
			this.skillContents.Add(new GUIContent("NONE"));
		}
		this.cbSkill.ListContent = this.skillContents.ToArray();
		
		
		if (unitLeft.SpManager != null)
		{
			unitLeft.SpManager.Dispose();
			unitLeft.SpManager = null;
		}
		
		
		
		// Handing the unit to the move controller starts its custom move, so taps now move this
		// unit.
		TestUnitMoveController.Shared.Unit = unitLeft;
	}
	
	protected void SetCommonAction(BattleUnit u, string ani_key)
	{	
		this.SetSequencialPatternActive(unitLeft, false);
		u.ActionManager.ForceCustom(true);
		u.FBXCharacter.Reset();
		// The label changes only when PlayLoop reports success; an animation key it rejects leaves
		// the previous label.
		if (u.FBXCharacter.PlayLoop(ani_key, 0.1f, 9999, 0.7f, 1.0f))
		{
			lblAction.text = ani_key;
		}
	}
	
	/// <summary>
	/// The steps are the same as in SetCommonAction. The class combo and both PLAY ANI buttons use
	/// this method.
	/// </summary>
	protected void SetClassAction(BattleUnit u, string ani_key)
	{	
		this.SetSequencialPatternActive(unitLeft, false);
		u.ActionManager.ForceCustom(true);
		u.FBXCharacter.Reset();
		if (u.FBXCharacter.PlayLoop(ani_key, 0.1f, 9999, 0.7f, 1.0f))
		{
			lblAction.text = ani_key;
		}
	}
	
	protected void SetSkillAction(BattleUnit u, string skill_key)
	{	
		this.SetSequencialPatternActive(unitLeft, false);
		// An unknown skill key does nothing. Otherwise the skill runs at the current level, and
		// the completion callback releases the forced custom mode.
		UnitActionManager.SkillSlotData slot = u.ActionManager.GetSkillSlot(skill_key);
		if (slot != null)
		{
			u.ActionManager.ForceCustom(true);
			u.ActionManager.RunSkill(slot.invoketype, level, false, false, delegate { u.ActionManager.ForceCustom(false); }, null, null);
		}
	}
	
	protected void StartSequencialPatternAction(BattleUnit u)
	{
		// Only units whose action manager is a BattleActionSequentialPatternRunner can start a
		// pattern, and their state is set to IDLE first.
		if (this.HasSequencialPattern(u))
		{
			u.ActionManager.CurrentActionState = UnitActionManager.ActionState.IDLE;
			this.SetSequencialPatternActive(unitLeft, true);
		}
	}
	
	protected bool HasSequencialPattern(BattleUnit u)
	{
		return u.ActionManager is BattleActionSequentialPatternRunner;
	}
	protected void SetSequencialPatternActive(BattleUnit u, bool active)
	{
		BattleActionSequentialPatternRunner b = u.ActionManager as BattleActionSequentialPatternRunner;
	}
	
	protected void SetBg(string theme_name)
	{
		// Theme names map to prefabs under Resources, such as "BG/BG_FOREST" for FOREST.
		string bg_path = string.Format("BG/BG_{0}", theme_name.ToUpper());
		
		GameObject g = Instantiate(UnityEngine.Resources.Load(bg_path)) as GameObject;
		g.transform.parent = BattleWorldManager.Shared.tmLayerBg;
		g.transform.Reset();
		

		ParallaxBgManager bg = g.GetComponent<ParallaxBgManager>();
		bg.BgLength = 7000f;
		// ShowGroundNormalMode is deferred to the next frame rather than run right after
		// instantiation.
		MuInterval.NextFrameOnceUnique(() => { bg.ShowGroundNormalMode(); }, false);
		
		BattleWorldManager.Shared.PlayerSide = BattleArmySide.LEFT_SIDE;
		
		// Limits the camera centre to half a view width inside each end of the background. With a
		// 1280-wide view and a length of 7000, the centre ranges from 640 to 6360.
		MovingCamera.Shared.MinCameraPosX = 0.0f + (ScreenHelper.Shared.CameraViewSize.x / 2f);
        MovingCamera.Shared.MaxCameraPosX = ParallaxBgManager.Shared.BgLength - (ScreenHelper.Shared.CameraViewSize.x / 2f);
	}
	
	void OnGUI()
	{
		// Each combo box is drawn, and then its IsChanged flag triggers the matching action. The
		// PLAY buttons sit 50 pixels above their combos and replay the current selection.
		if (cbUnitCategory1 != null)
		{
			cbUnitCategory1.Show();
			if (cbUnitCategory1.IsChanged)
			{
				SetUnitCategory(cbUnitCategory1.SelectedText);
			}
		}
		
		if (cbUnits != null)
		{
			cbUnits.Show();
			if (cbUnits.IsChanged)
			{
				SetChar(cbUnits.SelectedText);
			}
		}
	
		if (cbCommonAction != null)
		{
			cbCommonAction.Show();
			if (cbCommonAction.IsChanged)
			{
				SetCommonAction(unitLeft, cbCommonAction.SelectedText);
			}
	
			Rect r = cbCommonAction.Rect;
			r.y -= 50;
			if (GUI.Button(r, "PLAY ANI"))
			{
				SetClassAction(unitLeft, cbCommonAction.SelectedText);
			}
		}
		
		if (cbClassAction != null)
		{
			cbClassAction.Show();
			if (cbClassAction.IsChanged)
			{
				SetClassAction(unitLeft, cbClassAction.SelectedText);
			}
	
			Rect r = cbClassAction.Rect;
			r.y -= 50;
			if (GUI.Button(r, "PLAY ANI"))
			{
				SetClassAction(unitLeft, cbClassAction.SelectedText);
			}
		}
		
		if (cbSkill != null)
		{
			cbSkill.Show();
			if (cbSkill.IsChanged)
			{
				SetSkillAction(unitLeft, cbSkill.SelectedText);
			}
			
			Rect r = cbSkill.Rect;
			r.y -= 50;
			if (GUI.Button(r, "PLAY SKILL"))
			{
				SetSkillAction(unitLeft, cbSkill.SelectedText);
			}
			
			// The PLAY PATTERN button appears only for units that have a pattern runner.
			if (this.HasSequencialPattern(unitLeft))
			{
				r.y = 500;
				if (GUI.Button(r, "PLAY PATTERN"))
				{
					StartSequencialPatternAction(unitLeft);
				}
			}
		}
		
		if (cbTheme != null)
		{
			cbTheme.Show();
			if (cbTheme.IsChanged)
			{
				SetBg(cbTheme.SelectedText);
			}
		}

		// 부식 상태 UI
		Rect btnCorruption = new Rect(600f, 550f, 100f, 25f);
		if( GUI.Button( btnCorruption, "CORRUPTION" ) )
		{
			this.unitLeft.AddModifier( this.corruptedMod );
		}
		Rect btnNotCorruption = new Rect(600f, 600f, 100f, 25f);
		if( GUI.Button( btnNotCorruption, "NORMAL" ) )
		{
			this.unitLeft.RemoveModifier( this.corruptedMod );
		}
		
		
		// 레벨 버튼 UI
		Rect btnLevel1 = new Rect( 600f, 500f, 75f, 25f );
		if( GUI.Button( btnLevel1, "Level 1" ) )
		{
			this.level = 1;
		}
		Rect btnLevel2 = new Rect( 700f, 500f, 75f, 25f );
		if( GUI.Button( btnLevel2, "Level 2" ) )
		{
			this.level = 2;
		}
		Rect btnLevel3 = new Rect( 800f, 500f, 75f, 25f );
		if( GUI.Button( btnLevel3, "Level 3" ) )
		{
			this.level = 3;
		}

		if (unitLeft != null)
		{
			// The slider writes a uniform base scale between 0.01 and 5 on every OnGUI pass, so
			// both axes always take the x value.
			Rect scaleSliderRect = new Rect(10, 500, 400, 25);
			float scl = unitLeft.BaseBodyScale.x;
			scl = GUI.HorizontalSlider(scaleSliderRect, scl, 0.01f, 5f);
			unitLeft.BaseBodyScale = new Vector2(scl, scl);
		}
	}

	void InitUnitInfo()
	{
		// Looks up the Info and Action labels among the children of tmUnitInfo; Update and the
		// action setters write to them.
		lblInfo = this.tmUnitInfo.gameObject.GetChildComponent<UILabel>("Info");
		lblAction = this.tmUnitInfo.gameObject.GetChildComponent<UILabel>("Action");

		BattleWorldManager.CurrentSceneType = SceneType.BATTLE;
	}
}
