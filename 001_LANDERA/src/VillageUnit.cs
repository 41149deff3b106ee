/*
 * Drives one character in the village scene: it builds the character's visual model, weapon and
 * stats from game definitions, moves it along waypoint sequences and tints or scales its body.
 * Assigning UnitDefinition starts the main path; it sets extra data, costume, character and weapon
 * in that order, and the character setter builds the model that the weapon setter then needs. The
 * unit does not tick itself: an owner must call AdvanceTime each frame, which runs movement, the
 * model animation and the modifiers in turn. Body color and scale are rebuilt from a base value on
 * each update, and event subscribers and modifiers adjust the result before it is applied.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Callback shape shared by the unit's events; the argument is the unit that raised it.
/// </summary>
public delegate void VillageUnitDelegate(VillageUnit m);

public class VillageUnit : CollideObject
{
	/// <summary>
	/// Instance created by the IsQuestNPC setter and parented to this unit; it is null until the
	/// unit is marked as a quest NPC.
	/// </summary>
	[SerializeField] GameObject questIcon;
	[SerializeField] bool isQuestNPC = false;

	// player
	protected bool hasWeapon = false;
	protected GameObject weapon;
	/// <summary>
	/// Animation names used for idle and walking; the HasWeapon setter swaps between the "_home"
	/// pair and the plain pair, and MoveToX can override the walk name.
	/// </summary>
	private string unitIdleAnim = "idle_home";
	private string unitMoveAnim = "move_home";
	
	protected VillageFacedSide facedSide = VillageFacedSide.FACED_RIGHT;
	protected FBXCharacterController fbx = null;

	private BattleUnitProps baseProps;
	private BattleUnitExData unitExData = null;
	protected BattleCharacterDefinition charDefinition = null;
	protected BattleWeaponDefinition weaponDefinition = null;

	protected CostumeDefinition costume;

	private BattleUnitDefinition unitDefinition = null;

	private CharacterPartsDefinition[] parts = null;
	
	public event VillageUnitDelegate OnChangedUnitDefinition = null;
	public event VillageUnitDelegate OnAdvanceTime = null;
	/// <summary>
	/// A negative value means the effective attack has not been computed yet; E_Atk then computes
	/// it on first read.
	/// </summary>
	private float e_Atk = -1;
	
	public NPCQuestIcon QuestIcon
	{
		get
		{
			// Returns null when no icon object exists, so callers must check before use.
			if(questIcon == null) return null;
			return questIcon.GetComponent<NPCQuestIcon>();
		}
	}

	public bool IsQuestNPC
	{
		get
		{
			return isQuestNPC;
		}
		set
		{
			if (value){
				// Setting true while already true creates nothing, so repeated calls never stack
				// icons.
				if (isQuestNPC != value)
				{
					Transform my_tr = transform;
					questIcon = Instantiate(Resources.Load("UI/Common/QuestIcon")
					                        , my_tr.position
					                        , my_tr.rotation) as GameObject;;
					
					// Lifts the new icon 120 units above the unit's origin before parenting, so it
					// keeps that offset as the unit moves.
					questIcon.transform.Translate(0,120,0);
					questIcon.transform.parent = my_tr;
				}
			}
			else
			{
				// Destroys the icon at once, not at frame end, so a following true in the same
				// frame builds a fresh icon.
				if (questIcon != null)
					DestroyImmediate(questIcon);	
			}

			isQuestNPC = value;
		}
	}


	public VillageFacedSide FacedSide
	{
		get
		{
			return facedSide;
		}
		set
		{
			this.facedSide = value;

			// Pushes the new side to the model right away; before a model exists only the field
			// changes, and SetVisual passes it in when the model is built.
			if(Fbx != null)
				Fbx.UpdateSide(this.facedSide);
		}
	}
	public float FacedSideInteger
	{
		get{
			// Gives -1 for left and 1 for every other side, including UNKNOWN, so it can be used
			// as a sign when mirroring x offsets.
			return (FacedSide == VillageFacedSide.FACED_LEFT)? -1 : 1;
		}
	}
	
	public bool HasWeapon
	{
		get
		{
			return this.hasWeapon;
		}
		set
		{
			// Swaps the animation pair and replays idle at once, so the pose follows the armed
			// state even while the unit is still.
			if(value)
			{
				unitIdleAnim = "idle";
				unitMoveAnim = "move";
			}
			else
			{
				unitIdleAnim = "idle_home";
				unitMoveAnim = "move_home";
			}
			
			if(Fbx != null)
				Fbx.Play(unitIdleAnim);
			
			this.hasWeapon = value;
		}
	}

	public string AttackAnimationType { get; set; }
	
	public BoxCollider BodyCollider
	{
		get
		{
			return gameObject.collider as BoxCollider;
		}
	}
	
	public FBXCharacterController Fbx
	{
		get
		{
			return fbx;
		}
		set
		{
			// The old controller is disposed before it is replaced; assigning null therefore frees
			// the current model.
			if(fbx != null)
			{
				fbx.Dispose();
			}
			
			fbx = value;
		}
	}

	public float AttackDamage
	{
		get {
			return BaseProps.attackDamage;
		}
	}
	
	public float MaxHP
	{
		get 
		{
			return BaseProps.maxHp;
		}
	}
	
	public float CriticalRatio
	{
		get 
		{
			// Stored rates are fractions and are returned as percentages, e.g. criticalRate 0.25
			// gives 25; CriticalPower, HitRate and Dodge scale the same way.
			return BaseProps.criticalRate * 100f;
		}
	}
	
	public float Defense
	{
		get 
		{
			return BaseProps.defense;
		}
	}
	
	public float Resist
	{
		get 
		{
			return BaseProps.resist;
		}
	}
	
	public float CriticalPower
	{
		get 
		{
			return BaseProps.criticalPower * 100f;
		}
	}

	public float HitRate
	{
		get 
		{
			return BaseProps.hitRate * 100f;
		}
	}

	public float Dodge
	{
		get 
		{
			return BaseProps.dodge * 100f;
		}
	}

	public float E_Atk {
		get{
			// Works only once UnitDefinition is set; it refreshes base props and reinforcements
			// for the current training step, then SetDPS stores a non-negative value in the usual
			// case, so later reads reuse it.
			if( e_Atk < 0 ){
				UnitDefinition.UpdateBaseProps();
				UnitDefinition.UpdateReinforeces(UnitDefinition.trainingStep);
				baseProps = UnitDefinition.BaseProps;
				SetDPS();
			}
			return e_Atk;
		}
	}

	public BattleUnitProps BaseProps
	{
		get{
			return baseProps;
		}
	}

	public float GetEnchantValue( WeaponEnchantDefinition.ConvertTarget target)
	{
		// Adds up the bonuses from the three enchant slots of the unit's own weapon for one target
		// stat; with no own weapon the result is 0.
		var owDef   = UnitDefinition.OwnWeapon;
		if(owDef == null) return 0;
		
		float retValue  = 0;
		retValue += UnitDefinition.GetAdditionValue(target, owDef.Slot1ID, owDef.Slot1Value);
		retValue += UnitDefinition.GetAdditionValue(target, owDef.Slot2ID, owDef.Slot2Value);
		retValue += UnitDefinition.GetAdditionValue(target, owDef.Slot3ID, owDef.Slot3Value);

		return retValue;
	}
	
	public BattleUnitExData UnitExData
	{
		get
		{
			return unitExData;
		}
		set
		{	
			// Disposes the old data and stores a clone of the new value, so the unit owns a copy
			// independent of the definition it came from.
			if(unitExData != null)
			{
				unitExData.Dispose();
			}
			
			if(value != null)
			{
				unitExData = value.Clone();
			}
		}
	}
	
	public PlayerUnitExData PlayerUnitExData
	{
		get
		{
			return this.UnitExData as PlayerUnitExData;
		}
	}
	
	public BattleCharacterDefinition CharDefinition
	{
		get
		{
			return charDefinition;
		}
		set
		{
			charDefinition = value;

			// Rebuilds the model whenever a character is set; a non-empty costume skin texture
			// takes priority over the character's own skin.
			if (CharDefinition != null)
			{
				if (Costume != null && !string.IsNullOrEmpty(Costume.SkinTexture))
					SetVisual(CharDefinition.battleClass.weaponCategory.fbxName, Costume.SkinTexture);
				else
					SetVisual(CharDefinition.battleClass.weaponCategory.fbxName, CharDefinition.skinTextureName);
			}
		}
	}
	
	public BattleWeaponDefinition WeaponDefinition
	{
		get
		{
			return weaponDefinition;
		}
		set
		{
			this.weaponDefinition = value;
			
			// The previous weapon object is removed before a new one is attached, so weapons do
			// not pile up on the model.
			if(this.weapon != null)
			{
				Destroy(weapon);
			}
				
			
			if(WeaponDefinition != null)
			{
				// Texture priority: the costume weapon texture, then the character's fixed weapon
				// looked up in the local database, and otherwise the assigned weapon's own
				// texture.
				if (Costume != null && !string.IsNullOrEmpty(Costume.WeaponTexture))
				{
					SetWeapon(WeaponDefinition.category.keyname, Costume.WeaponTexture);
				}
				else if (CharDefinition != null && !string.IsNullOrEmpty(CharDefinition.fixedWeaponID))
				{
					var fixed_weapon = LocalDatabase.Shared.GetDefinition<BattleWeaponDefinition>(CharDefinition.fixedWeaponID);
					if (fixed_weapon != null)
						SetWeapon(fixed_weapon.category.keyname, fixed_weapon.textureName);
					else
						SetWeapon(WeaponDefinition.category.keyname, WeaponDefinition.textureName);
				}
				else 
				{
					SetWeapon(WeaponDefinition.category.keyname, WeaponDefinition.textureName);
				}
			}
			else
			{
				// With no weapon the unit falls back to the home animations.
				this.HasWeapon = false;
			}
		}
	}

	public CostumeDefinition Costume
	{
		get
		{
			return costume;
		}
		set
		{
			costume = value;
		}
	}
	
	public BattleUnitDefinition UnitDefinition
	{
		get
		{
			return unitDefinition;
		}
		set
		{
			if (value == null)
			{
				// Clearing order matters: the weapon goes first while the model still exists, then
				// the character and extra data, and auto update is turned off because it requires
				// a definition.
				WeaponDefinition = null;
				CharDefinition = null;
				UnitExData = null;

				this.IsAutoUpdate = false;
				unitDefinition = value;
			}
			else
			{
				unitDefinition = value;
				UnitExData = value.exData;
				// Costume must be set before CharDefinition and WeaponDefinition because both
				// setters read it to pick textures; the character also has to come before the
				// weapon because SetWeapon throws without a model.
				Costume = value.Costume;
				CharDefinition = value.character;
				WeaponDefinition = value.Weapon;
				
				// Stats are refreshed for the current training step before they are copied, then
				// SetDPS recomputes the effective attack from them.
				unitDefinition.UpdateBaseProps();
				unitDefinition.UpdateReinforeces(unitDefinition.trainingStep);
				baseProps = unitDefinition.BaseProps;
				SetDPS();
			}
			
			// Raised for both a new definition and a cleared one.
			if (OnChangedUnitDefinition != null)
				OnChangedUnitDefinition(this);
		}
	}

	public CharacterPartsDefinition[] Parts
	{
		get { return parts; }
		set 
		{
			parts = value; 

			if (parts != null)
			{
				// Replacing parts drops every modifier, including any set up by SetVisual, and
				// then adds only a transcendence modifier when one is created for this unit.
				ClearModifiers();

				var tran = VillageUnitTranscendenceModifier.New(this);		// 초월 컨버터를 추가
				if (tran != null)
					AddModifier(tran);
			}
		}
	}
	
	public void SetDPS(){
		// Time factor for attacks: if the leader block ratio is 2 and the spawn delay is 1 second,
		// the leader unit gets (2+2)/2*1 = 2 and other units get (2+2)*1 = 4.
		float blockRatio = (
			PlayerInfo.Shared.LeaderUnitID == unitDefinition.key ? 
			( BattleSettingData.Shared.LeaderBlockRatio + 2f) / BattleSettingData.Shared.LeaderBlockRatio : 2 + BattleSettingData.Shared.LeaderBlockRatio
		)* ActionBlockSettings.Shared.spawnDelaySec;
		
		// This reduces to AttackDamage*normalAttacks + AttackDamage*avgSkills/(2*blockRatio); the
		// grade indexes both tables, so a grade below 1 would read outside them.
		float all_damage = (this.AttackDamage * BattleSettingData.Shared.battleInfo.normalAttacks[charDefinition.grade - 1] * blockRatio * 2f
		                    + this.AttackDamage * BattleSettingData.Shared.battleInfo.avgSkills[charDefinition.grade - 1])/(blockRatio * 2);
		
		// Expected critical multiplier 1 + rate*power; e.g. rate 0.2 and power 0.5 give 0.8 +
		// 0.2*1.5 = 1.1.
		float critical_ratio = 1 - (float)BaseProps.criticalRate + (float)BaseProps.criticalRate *
				((float)BaseProps.criticalPower + 1);

		e_Atk = all_damage * critical_ratio;
	}

	public void SetVisual( string ani_prefab_name, string skin_texture_name, VillageFacedSide vside = VillageFacedSide.UNKNOWN)
	{
		// Returns quietly if either name is null, leaving any existing model in place.
		if(ani_prefab_name == null || skin_texture_name == null)
		{
			return;
		}

		// Assigning through Fbx disposes the previous model; the new one is built facing the
		// current side.
		this.Fbx = FbxUnitHelper.NewVisualFBX( ani_prefab_name, skin_texture_name
		                                      , this.transform, this.FacedSide
		                                      , "FenvoRa/BlendVertexColorDepth");

		if (this.CharDefinition != null)
		{
			if (Costume != null)
				parts = Costume.Parts;
			else
				parts = this.CharDefinition.parts;

			// 모디파이어 적용
			ClearModifiers();
			// Scale is recomputed right after the modifiers are cleared, and before the
			// character's own modifiers are added back.
			UpdateBodyScale();
			switch (this.CharDefinition.modifierType)
			{
			case BattleUnitModifierType.CORRUPTED_HERO:
				AddModifier(new VillageUnitCorruptedModifier());
				break;
			// Gets no modifier here, because the list has already been cleared above.
			case BattleUnitModifierType.SUPER_HERO:
				break;
			case BattleUnitModifierType.UNKNOWN:
			case BattleUnitModifierType.NONE:
			case BattleUnitModifierType.NORMAL:
				ClearModifiers();
				break;
			}

			// 초월시 예전 복장에 대한 복구를 위해서 컨버터 추가
			if (parts != null)
			{
				var tran = VillageUnitTranscendenceModifier.New(this);
				if (tran != null)
					AddModifier(tran);
			}

			// Gives the model the character's animation prefix before idle is played.
			this.Fbx.aniNamePrefix = this.CharDefinition.aniPrefix;
		}
		

		this.Fbx.Play("idle");
	}
	
	public void SetWeapon( string weapon_category_name, string weapon_texture_name)
	{
		if(this.Fbx == null)
		{
			// A model must exist first; callers set the character or call SetVisual before
			// attaching a weapon.
			throw new Exception();
		}
		
		this.weapon = FbxUnitHelper.SetWeapon(this.Fbx.gameObject, weapon_category_name, weapon_texture_name);
		// The armed state follows whether the helper actually returned a weapon object, which also
		// selects the animation pair.
		this.HasWeapon = this.weapon != null ? true : false;
	}
	
	private static VillageUnit NewBaseGameObject(Transform parent, Vector3 position, string go_name)
	{
		// Falls back to a fixed object name when none is given.
		var villageUnit = new GameObject(go_name == null ? "VallageUnit" : go_name);
		villageUnit.transform.parent = parent;
		villageUnit.transform.localPosition = position;
		
		VillageUnit unit = villageUnit.AddComponent<VillageUnit>();

		return unit;
	}
	
	public static VillageUnit New(BattleUnitDefinition unit_def, Transform parent, Vector3 position, string go_name = null)
	{
		VillageUnit u = NewBaseGameObject(parent, position, go_name);
		// Auto update is turned off after the definition is set, so this unit does not follow
		// later database changes unless a caller enables it.
		u.parentObj = parent.gameObject;
		u.UnitDefinition = unit_def;
		u.IsAutoUpdate = false;
		
		return u;
	}
	
	public static VillageUnit New(BattleCharacterDefinition char_def, BattleWeaponDefinition weapon_def, Transform parent, Vector3 position = default(Vector3), string go_name = null)
	{
		VillageUnit u = NewBaseGameObject(parent, position, go_name);
		// The character is set first so the model exists when the weapon setter attaches the
		// weapon.
		u.CharDefinition = char_def;
		u.WeaponDefinition = weapon_def;
		u.IsAutoUpdate = false;

		return u;
	}
	
	public static VillageUnit NewWithCostume(BattleCharacterDefinition char_def, BattleWeaponDefinition weapon_def, CostumeDefinition costum_def, Transform parent, Vector3 position, string go_name = null)
	{
		VillageUnit u = NewBaseGameObject(parent, position, go_name);
		// Costume is set first so the character and weapon setters pick up its textures.
		u.Costume = costum_def;
		u.CharDefinition = char_def;
		u.WeaponDefinition = weapon_def;
		u.IsAutoUpdate = false;
		
		return u;
	}
	
	public static VillageUnit New( string ani_prefab_name, string skin_texture_name
	                              , string weapon_category_name, string weapon_texture_name
	                              , Transform parent, Vector3 position, string go_name = null)
	{
		VillageUnit u = NewBaseGameObject(parent, position, go_name);
		u.SetVisual(ani_prefab_name, skin_texture_name);
		// Passes the weapon names straight to the helper; the five-argument overload passes nulls
		// here.
		u.SetWeapon(weapon_category_name, weapon_texture_name);
		
		return u;
	}
	
	public static VillageUnit New(string ani_prefab_name, string skin_texture_name, Transform parent, Vector3 localPosition)
	{
		return New(ani_prefab_name, skin_texture_name, null, null, parent, localPosition);
	}
	
	void Awake()
	{
		// Tags this object's collision category before other scripts can query it.
		this.collisionType = LcCollisionType.VILLAGE_UNIT_CHARACTER;
	}

	void Start()
	{
		// 외형 defaultbase를 정해준다.
		UpdateBodyScale();
	}
	
	/// <summary>
	/// Order per tick: position first, then the model animation, then modifiers, and finally
	/// OnAdvanceTime subscribers, who see the already updated state.
	/// </summary>
	public virtual void AdvanceTime(float dt_sec)
	{
		// advance move
		AdvanceMove(dt_sec);
		
		// advance fbx
		if(Fbx != null)
		{
			Fbx.AdvanceTime(dt_sec);
		}

		// advance modifier
		AdvanceModifiers(dt_sec);
		
		if (OnAdvanceTime != null)
			OnAdvanceTime(this);
	}

	void OnDestroy()
	{
		// Also runs after Dispose has called Free, so Free can be reached twice for one unit.
		this.Free();
	}
	
	public void Dispose()
	{
		this.Free();
		
		if(gameObject != null)
		{
			// Free runs first so the handlers and the model are released before the game object is
			// destroyed.
			UnityEngine.Object.Destroy(this.gameObject);
		}
	}
	
	public void Free()
	{
		// The collision events are cleared too, so no outside handler keeps being called after
		// release.
		OnChangedUnitDefinition = null;
		OnCollisionBegan = null;
		OnCollisionEnded = null;
		
		IsAutoUpdate = false;		// 이벤트 해제시킴
		
		Fbx = null;
		// Clearing the definition also removes the weapon, the character data and the extra data.
		UnitDefinition = null;
	}
	
	private bool isAutoUpdate;
	public bool IsAutoUpdate
	{
		get
		{
			return isAutoUpdate;
		}
		set
		{
			isAutoUpdate = value;
			
			// auto update인 경우에는 업데이트 정보를 받아오도록 변경시킨다.
			LocalDatabase.Shared.OnUpdatedDefinition -= HandleUpdatedDefinition;
			
			if(UnitDefinition != null && LocalDatabase.Shared != null)
			{
				if(isAutoUpdate)
				{
					LocalDatabase.Shared.OnUpdatedDefinition += HandleUpdatedDefinition;
				}
			}
			else
			{
				// Without a definition or a database the flag is forced back to false, so reading
				// it shows whether the handler is really attached.
				isAutoUpdate = false;
			}
		}
	}
	
	private void HandleUpdatedDefinition (Type definition_type, string keyname, object definition)
	{
		// Updates are ignored while the object is inactive.
		if(gameObject.activeSelf == false)
		{
			return;
		}
		
		if(UnitDefinition == null)
		{
			return;
		}
		
		BattleUnitDefinition unitDef = definition as BattleUnitDefinition;
		
		// Matches by definition key name; on a match the whole definition is reassigned, which
		// rebuilds the visuals, weapon and stats and raises OnChangedUnitDefinition.
		if(unitDef != null && unitDef.GetDefinitionKeyName() == UnitDefinition.GetDefinitionKeyName())
		{
			UnitDefinition = unitDef;
		}
	}
	
	public Vector2 Position
	{
		get
		{
			return gameObject.LocalXY();
		}
		set
		{
			// Only x and y change; the current local z is kept.
			transform.localPosition = value.ToXYN(gameObject.LocalZ());
		}
	}
	
	//
	private PatternActionManager moveActor;
	/// <summary>
	/// Walking speed in units per second used for newly created move actions.
	/// </summary>
	protected float movePerSec = 192;
	
	public PatternActionManager MoveActor
	{
		get
		{
			return moveActor;
		}
		set
		{
			// The previous manager is disposed when replaced or set to null.
			if(moveActor != null)
			{
				moveActor.Dispose();
			}
			moveActor = value;
		}
	}
	
	public float MovePerSec
	{
		get
		{
			return movePerSec;
		}
		set
		{
			movePerSec = value;
			
			if(MoveActor != null)
			{
				// Only a PatternActionMoveSequence picks up the new speed; the single move actions
				// built by Move2Point keep the speed they were created with.
				PatternActionMoveSequence moveAction = this.MoveActor.CurrentActiveAction as PatternActionMoveSequence;
				if(moveAction != null)
				{
					moveAction.movePerSec = this.MovePerSec;
				}
			}
		}
	}
	
	public void MoveTo(Vector2[] dest_positions, bool auto_direction = true, int run_count = 1, VillageUnitDelegate finish_handler  = null)
	{
		// A null array does nothing and keeps any current movement.
		if(dest_positions == null)
		{
			return;
		}

		// Any ongoing movement is replaced.
		MoveActor = new PatternActionManager();
		MoveActor.OnCompleteAllActions += (o)=>
		{
			// On completion the idle animation of the current armed state plays before the
			// caller's handler runs.
			Fbx.Play(unitIdleAnim);
			
			if(finish_handler != null)
				finish_handler(this);
		};

		{
			PatternActionMoveSequence move = new PatternActionMoveSequence(gameObject);
			move.movePerSec = this.MovePerSec;
			// run_count is the number of passes over the waypoint list.
			move.repeatMax = run_count;
			move.positions = new List<Vector2>(dest_positions);
			
			if(auto_direction)
			{
				move.OnBeforeAdvanceTime += (dt_sec) => 
				{
					// A step with zero or negative x direction faces left, so purely vertical
					// moves turn the unit left.
					if(move.lastMoveDirection.x > 0)
					{
						this.FacedSide = VillageFacedSide.FACED_RIGHT;
					}
					else
					{
						this.FacedSide = VillageFacedSide.FACED_LEFT;
					}
					
				};
			}
			
			MoveActor.Add(move);
		}

		MoveActor.ResetSequence();

		// Plays the walk animation at once; this and the completion handler assume a model exists.
		Fbx.Play(unitMoveAnim);
	}
	
	public void MoveToX(float x, string ani = null,  bool auto_direction = true, int run_count = 1, VillageUnitDelegate finish_handler = null)
	{
		// Keeps y fixed at -152, so this walk is horizontal at a set height.
		Vector2[] dst = {new Vector2(x , -152f)};
		if(string.IsNullOrEmpty(ani) == false)
		{
			// The custom walk name stays in effect for later moves until the HasWeapon setter
			// resets the pair.
			unitMoveAnim = ani;
		}
		MoveTo(dst, auto_direction, run_count, finish_handler);
	}

	public void Move2Point(Vector2 pos1, Vector2 pos2, bool auto_direction = true, int run_count = 1, float after_moving_wait_sec = 1f, VillageUnitDelegate finish_handler = null)
	{
		// Builds four actions, walk to pos1, wait, walk to pos2, wait, and repeats the whole set
		// run_count times.
		MoveActor = new PatternActionManager();
		MoveActor.OnCompleteAllActions += (o)=>
		{
			// Completion is handled through OnFinishedRepeat below instead.
			return;
		};
		MoveActor.OnFinishedRepeat += (PatternActionManager am2) =>
		{
			Fbx.Play(unitIdleAnim);
			
			if(finish_handler != null)
			{
				finish_handler(this);
			}
		};
		{
			// 이동
			PatternActionMove action1 = new PatternActionMove (gameObject);
			action1.movePerSec = this.MovePerSec;
			action1.destPosition = pos1;

			if(auto_direction)
			{
				// The walk animation is only started here, so with auto_direction false these
				// steps play no walk animation.
				action1.OnActivated += (o) =>
				{
					Fbx.Play(unitMoveAnim);
				};

				action1.OnBeforeAdvanceTime += (dt_sec) => 
				{
					if(action1.lastMoveDirection.x > 0)
					{
						this.FacedSide = VillageFacedSide.FACED_RIGHT;
					}
					else
					{
						this.FacedSide = VillageFacedSide.FACED_LEFT;
					}
				};
			}
			MoveActor.Add(action1);
		}

		{
			// 대기
			PatternActionWait wait1 = new PatternActionWait(gameObject);
			wait1.waitDurationSec = after_moving_wait_sec;
			// Each wait switches to idle when it becomes active.
			wait1.OnActivated += (dt_sec)=>
			{
				Fbx.Play(unitIdleAnim);
			};
			MoveActor.Add(wait1);
		}
		
		{
			// 이동
			PatternActionMove action2 = new PatternActionMove (gameObject);
			action2.movePerSec = this.MovePerSec;
			action2.destPosition = pos2;

			if(auto_direction)
			{
				action2.OnActivated += (o) =>
				{
					Fbx.Play(unitMoveAnim);
				};
				action2.OnBeforeAdvanceTime += (dt_sec) => 
				{
					if(action2.lastMoveDirection.x > 0)
					{
						this.FacedSide = VillageFacedSide.FACED_RIGHT;
					}
					else
					{
						this.FacedSide = VillageFacedSide.FACED_LEFT;
					}
				
				};
			}
			MoveActor.Add(action2);	
		}
		
		{
			// 대기
			PatternActionWait wait2 = new PatternActionWait (gameObject);
			wait2.waitDurationSec = after_moving_wait_sec;
			wait2.OnActivated += (dt_sec)=>
			{
				Fbx.Play(unitIdleAnim);
			};
			MoveActor.Add(wait2);
		}

		MoveActor.ResetSequence();
		// Set after ResetSequence, with the same run_count meaning as in MoveTo.
		MoveActor.RepeatCount = run_count;

		// Starts idle; the first walk animation comes when action1 activates.
		if(Fbx != null)
			Fbx.Play(unitIdleAnim);
	}
	
	private bool isMoveActorPause = false;
	public bool IsMoveActorPause
	{
		get
		{
			return isMoveActorPause;
		}
		protected set
		{
			this.isMoveActorPause = value;
		}
	}

	public virtual void PauseMove()
	{
		this.IsMoveActorPause = true;
		// The manager is not advanced while paused; see AdvanceMove.
		Fbx.Play(unitIdleAnim);
	}

	public virtual void ResumeMove()
	{
		this.IsMoveActorPause = false;

		// The walk animation resumes only if movement work remains.
		if (this.MoveActor != null && !this.MoveActor.IsComplete)
			Fbx.Play(unitMoveAnim);
	}

	public void StopMove()
	{
		// Drops and disposes the manager without raising any finish handler.
		MoveActor = null;
		Fbx.Play(unitIdleAnim);
	}
	
	protected void AdvanceMove(float dt_sec)
	{
		if(this.MoveActor != null && this.IsMoveActorPause == false)
		{
			this.MoveActor.AdvanceTime(dt_sec);
			
			// A finished manager is dropped and disposed, so MoveActor reads null after a move
			// ends.
			if(this.MoveActor.IsComplete)
			{
				MoveActor = null;
			}
		}
	}
	
	//// Collision 처리
	public event CollideObjectDelegate OnCollisionBegan = null;
	public event CollideObjectDelegate OnCollisionEnded = null;



	protected void OnTriggerEnter(Collider c)
	{
		// Colliders without a CollideObject component raise no event.
		CollideObject obj = c.gameObject.GetComponent<CollideObject>();
		if(obj == null){
			return;
		}
		
		if(OnCollisionBegan != null)
			OnCollisionBegan.Invoke(obj);
	}
	
	
	protected void OnTriggerExit(Collider c)
	{
		// Same filter as on enter, so began and ended events come in pairs for the same objects.
		CollideObject obj = c.gameObject.GetComponent<CollideObject>();
		if(obj == null)
		{
			return;
		}
		
		if(OnCollisionEnded != null)
			OnCollisionEnded.Invoke(obj);
	}

	////////////////////////////////////////////////////////////////////////////
	/// modifier

	public event VillageUnitDelegate OnRebuildBodyColor = null;
	public event VillageUnitDelegate OnChangedBodyColor = null;
	public event VillageUnitDelegate OnRebuildBodyScale = null;
	public event VillageUnitDelegate OnChangedBodyScale = null;

	/// <summary>
	/// The modifiers this unit owns; AdvanceTime ticks them and ClearModifiers disposes them.
	/// </summary>
	protected List<VillageUnitModifier> modifiers = new List<VillageUnitModifier>();
	
	public List<VillageUnitModifier> GetModifiers()
	{
		// Returns the live list, not a copy.
		return modifiers;
	}
	
	public void AddModifier(VillageUnitModifier m)
	{
		m.Unit = this;
		// Sets the owner first, then adds only if the modifier is not already in the list.
		modifiers.AddUnique(m);
	}
	
	public void RemoveModifier(VillageUnitModifier m)
	{
		modifiers.Remove(m);
		
		// Clears the owner only when it still points to this unit.
		if(m.Unit == this)
		{
			m.Unit = null;
		}
	}
	
	protected void AdvanceModifiers(float dt_sec)
	{
		foreach (var m in modifiers)
		{
			m.AdvanceTime(dt_sec);
		}
	}
	
	protected void ClearModifiers()
	{
		foreach (var m in modifiers)
		{
			// Each modifier is disposed before the list is emptied.
			m.Dispose();
		}
		
		modifiers.Clear();
	}

	////////// 색상 조절
	Color baseBodyColor = Color.white;
	Color bodyFinalColor;

	public Color BodyBaseColor {
		get{
			return baseBodyColor;
		}
		set{
			baseBodyColor = value;
			// Changing the base rebuilds and applies the final color at once.
			UpdateBodyColor();
		}
	}

	public void UpdateBodyColor()
	{
		// Starts again from the base each time so modifier tints never build up across updates;
		// OnRebuildBodyColor subscribers then multiply into it through AddBodyModifyColor.
		bodyFinalColor = baseBodyColor;
		
		if (OnRebuildBodyColor != null)
			OnRebuildBodyColor(this);
		
		ApplyBodyColor(bodyFinalColor);
	}
	
	public Color BodyFinalColor
	{
		get {
			return bodyFinalColor;
		}
	}
	
	// 최소모듈로써 기본 바디컬러를 인덱스컬러로 조합한 것만 건들 수 있다.
	// 그렇기 때문에 baseBodyColor에 계산된 것을 적용시키면 실제 컬러 값이 변경된다.
	public void AddBodyModifyColor(Color color)
	{
		// Component-wise, e.g. white times (1, 0.5, 0.5, 1) gives (1, 0.5, 0.5, 1).
		bodyFinalColor *= color; // * has been overloaded in UnityEngine.Color
	}
	
	protected void ApplyBodyColor(Color c)
	{
		// Needs a model; only renderers and sprites under the model are tinted.
		GameObject villageBody = this.Fbx.gameObject;
		
		var renderers = villageBody.GetComponentsInChildren<Renderer>();
		// 스킨 컬러 변경
		foreach (var r in renderers)
		{
			// Reading material gives each renderer its own material instance, so the tint does not
			// spread to other objects using the shared material.
			Material mat = r.material;
			
			mat.SetColor("_TintColor", c);
			mat.SetColor("_Color", c);
		}
		
		// spr 컬러 변경
		var sprites = villageBody.GetComponentsInChildren<tk2dSprite>();
		foreach (var s in sprites)
			s.color = c;
		
		// 변경 되었다고 알림
		if (OnChangedBodyColor != null)
			OnChangedBodyColor(this);
	}
	
	////////// 스케일 조절
	Vector2 baseBodyScale = Vector2.one;
	Vector2 bodyFinalScale;

	public Vector2 BaseBodyScale {
		get{
			return baseBodyScale;
		}
		set{
			baseBodyScale = value;
			// Changing the base rebuilds and applies the final scale at once.
			UpdateBodyScale();
		}
	}

	public void UpdateBodyScale()
	{
		// base값 구하기
		bodyFinalScale = BaseBodyScale;
		
		if (OnRebuildBodyScale != null)
			OnRebuildBodyScale(this);

		// Applied to this unit's own transform, so the model, the weapon and the quest icon are
		// all scaled with it.
		transform.localScale = bodyFinalScale.ToXYN(1f);
		
		// 변경 되었다고 알림
		if (OnChangedBodyScale != null)
			OnChangedBodyScale(this);
	}
	
	public Vector2 BodyFinalScale
	{
		get {
			return bodyFinalScale;
		}
	}
	
	// 최소모듈로써 기본 바디스케일을 조합한 것만 건들 수 있다.
	// 그렇기 때문에 baseBodyScale에 계산된 것을 적용시키면 실제 스케일 값이 변경된다.
	public void AddBodyModifyScale(Vector2 scale)
	{
		// Only meaningful during an OnRebuildBodyScale callback, because UpdateBodyScale
		// overwrites the final scale from the base.
		bodyFinalScale = bodyFinalScale.MulEach(scale);
	}


	public string GetByeAnimation(){
		// Without a character the basic farewell animation is used.
		if(charDefinition == null){
			return "basic_bye";
		}

		// Several job types share one animation; any job not listed falls back to the basic one.
		switch(charDefinition.jobType){
		case UnitJobType.ManKing:
			return "king_bye";
		case UnitJobType.WomanKing:
			return "king_bye";
		case UnitJobType.ManKnight:
			return "knight_bye";
		case UnitJobType.WomanKnight:
			return "knight_bye";
		case UnitJobType.Woman:
			return "girl_bye";
		case UnitJobType.Man:
			return "basic_bye";
		case UnitJobType.Animal:
			return "pleasure_bye";
		case UnitJobType.Hero:
			return "king_bye";
		case UnitJobType.Ninja:
			return "king_bye";
		case UnitJobType.Robot:
			return "vertical_bye";
		case UnitJobType.Monster:
			return "basic_bye";
		default:
			return "basic_bye";
		}
	}

	public void SetSilhouetteColors(Color32 color)
	{
		// Works on every renderer under the unit, not only the model, and swaps the shader, so the
		// normal look comes back only when the model is rebuilt.
		GameObject villageBody = this.gameObject;
		
		var renderers = villageBody.GetComponentsInChildren<Renderer>();
		// Fbx
		foreach (var r in renderers)
		{
			r.material.shader = Shader.Find("FenvoRa/SingleVertexColor");
			
			r.material.SetColor("_Color", color);
		}

		FbxFxController[] fxcontrollers = villageBody.GetComponentsInChildren<FbxFxController>();
		foreach(var fx in fxcontrollers){
			fx.BaseColor = color;
		}
	}

	public void SetColors_Darken()
	{
		GameObject villageBody = this.gameObject;
		
		var renderers = villageBody.GetComponentsInChildren<Renderer>();
		// Fbx
		foreach (var r in renderers)
		{
			// The parameterless form uses grey 1 and darken 0; the overload below takes both
			// values.
			r.material.shader = Shader.Find("FenvoRa/BlendVertexColor_Darken");
			
			r.material.SetFloat("_Grey", 1);
			r.material.SetFloat("_DarkenValue", 0);
		}

		FbxFxController[] fxcontrollers = villageBody.GetComponentsInChildren<FbxFxController>();
		foreach(var fx in fxcontrollers){
			fx.BaseColor = Color.gray;
		}
	}
	public void SetColors_Darken(float grey, float darken)
	{
		GameObject villageBody = this.gameObject;
		
		var renderers = villageBody.GetComponentsInChildren<Renderer>();
		// Fbx
		foreach (var r in renderers)
		{
			r.material.shader = Shader.Find("FenvoRa/BlendVertexColor_Darken");
			
			r.material.SetFloat("_Grey", grey);
			r.material.SetFloat("_DarkenValue", darken);
		}
		
		FbxFxController[] fxcontrollers = villageBody.GetComponentsInChildren<FbxFxController>();
		foreach(var fx in fxcontrollers){
			fx.BaseColor = Color.gray;
		}
	}

	public void StopAllAnimation(){
		Animation[] anims = this.gameObject.GetComponentsInChildren<Animation>();
		// Disables every legacy Animation component under the unit; nothing here turns them back
		// on.
		foreach(var anim in anims){
			anim.enabled = false;
		}
	}
}
