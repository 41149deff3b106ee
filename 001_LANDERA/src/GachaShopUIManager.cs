/*
 * Runs a shop popup scene with three randomly chosen wandering characters, an NPC and the player's
 * leader unit, all placed under topBG with IsAutoUpdate off, so Update must advance their
 * animation time each frame. The wandering characters are drawn from UnitListForRandom, a table
 * built on first use that groups character definitions into three buckets by grade. GachaEffect
 * starts a coroutine that blocks UI input, plays a VFX retextured with the given texture, then
 * after two seconds shows and restarts the tweens of gachaEffectGroupObj. Input is turned back on
 * only by GachaEffectEnd, which also fires EffectEndEvent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GachaShopUIManager : Popup
{
	readonly string kNPC_FBX_NAME     = "PC/PC@SWORD";
	readonly string kNPC_TEXTURE_NAME = "NPC/texture_npc_guildleader";

	readonly Vector2 kNPC_POSITION          = new Vector2( -210f,  -62f);
	readonly Vector2 kPLAYER_POSITION_START = new Vector2(  -90f,  -62f);
	readonly Vector2 kPLAYER_POSITION_END   = new Vector2(  150f,  -62f);

	/// <summary>
	/// Built once, on the first read of UnitListForRandom, and never rebuilt. Grade 1 goes to key
	/// 0, grades 2 to 4 to key 1 and grade 5 to key 2. Grade 0 and any other grade are skipped. A
	/// key exists only if at least one definition landed in it.
	/// </summary>
	Dictionary< int,List< BattleCharacterDefinition > > unitListForRandom;
	
	public Dictionary< int,List< BattleCharacterDefinition > > UnitListForRandom
	{
		get{
			if( unitListForRandom == null )
			{
				unitListForRandom = new Dictionary<int, List<BattleCharacterDefinition>>();
				foreach( BattleCharacterDefinition def in LocalDatabase.Shared.GetDefinitionTable<BattleCharacterDefinition>().Values )
				{
					switch( def.grade)
					{
					case 0:
						break;
					case 1:
						if( !unitListForRandom.ContainsKey( 0 ) )
							unitListForRandom.Add(0, new List<BattleCharacterDefinition>());
						unitListForRandom[ 0 ].Add( def );
						break;
					case 2:
					case 3:
					case 4:
						if( !unitListForRandom.ContainsKey( 1 ) )
							unitListForRandom.Add(1, new List<BattleCharacterDefinition>());
						unitListForRandom[ 1 ].Add( def );
						break;
					case 5:
						if( !unitListForRandom.ContainsKey( 2 ) )
							unitListForRandom.Add(2, new List<BattleCharacterDefinition>());
						unitListForRandom[ 2 ].Add( def );
						break;
					}
				}
			}
			return unitListForRandom;
		}
	}

	public Transform topBG;
	public VillageUnit playerUnit;
	public VillageUnit npcUnit;
	public Texture texture;
	
	/// <summary>
	/// The slot index doubles as the UnitListForRandom key, so slot 0 gets a grade 1 character,
	/// slot 1 a grade 2 to 4 one and slot 2 a grade 5 one.
	/// </summary>
	VillageUnit[] units = new VillageUnit[ kGACHA_ITEM_COUNT ];

	/// <summary>
	/// Per-slot timers for Update. waitTime starts at 0, so on the first frame with a positive
	/// deltaTime every slot toggles its pause state once and picks a real wait.
	/// </summary>
	float[] durationTime = new float[ kGACHA_ITEM_COUNT ];
	float[] waitTime     = new float[ kGACHA_ITEM_COUNT ];

	const int kGACHA_ITEM_COUNT = 3;

	public GameObject gachaEffectGroupObj;

	const float kGACHA_EFFECT_WAIT_TIME = 2f;

	public VoidDelegate EffectEndEvent;

	public override void Init()
	{
		this.SetUnits();

		if( this.npcUnit == null )
		{
			npcUnit = VillageUnit.New( this.kNPC_FBX_NAME, this.kNPC_TEXTURE_NAME, null, null, this.topBG, this.kNPC_POSITION.ToXYN(-50) );
			npcUnit.IsAutoUpdate = false;
		}
		else
		{
			npcUnit.SetVisual( this.kNPC_FBX_NAME, this.kNPC_TEXTURE_NAME );
		}

		if( this.playerUnit == null )
		{
			playerUnit = VillageUnit.New( LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>( PlayerInfo.Shared.LeaderUnitID ).character, null, this.topBG, new Vector3(350f,-62f,-50f));
			playerUnit.IsAutoUpdate = false;
		}
		else
		{
			playerUnit.CharDefinition = LocalDatabase.Shared.GetDefinition<BattleUnitDefinition>( PlayerInfo.Shared.LeaderUnitID ).character;
			playerUnit.transform.localPosition = new Vector3(350f,-62f,-50f);
		}

		playerUnit.MovePerSec = 100f;

		this.npcUnit.Fbx.Play( "idle_home" );
		// Walks the leader from its x 350 start to x 270 at 100 units per second, about 0.8
		// seconds.
		this.playerUnit.MoveTo( new Vector2[]{ new Vector2( 270f, -62f ) }, true );

	}
	public override void Exit()
	{
		for( int i = 0; i < kGACHA_ITEM_COUNT; ++i )
		{
			if( this.units[ i ] != null )
			{
				this.units[ i ].Dispose();
			}
		}

		// Dropping the callback here means a later GachaEffectEnd no longer calls back into
		// whoever subscribed.
		this.EffectEndEvent = null;

		AudioManager.Shared.Play("SND_SHOP_GACHA_EXIT", false);

		PopupUIManager.Shared.ListPop( this, true );

		Destroy( this.gameObject );
	}

	public void SetUnits()
	{
		for( int i = 0; i < this.units.Length; ++i )
		{
			BattleCharacterDefinition def = this.GetRandomDefinition( i );
			
			// Each unit starts at a random point on the line from x -90 to x 150 at y -62. Its
			// depth is -50 plus -5 times (3 - i): slot 0 is at -65, slot 1 at -60 and slot 2 at
			// -55.
			this.units[ i ] = VillageUnit.New( def, null, this.topBG, (Vector2.Lerp( this.kPLAYER_POSITION_START, this.kPLAYER_POSITION_END, Random.Range( 0, 1f ) ).ToXYN( -50f + ( GachaShopUIManager.kNPC_POSITION_LAYER * ( units.Length - i ) ) ) ));
			this.units[ i ].IsAutoUpdate = false;
			this.units[ i ].MovePerSec = 100f;
			this.units[ i ].Move2Point( this.kPLAYER_POSITION_START, this.kPLAYER_POSITION_END);
		}
	}

	public BattleCharacterDefinition GetRandomDefinition( int num )
	{
		// Random.Range with int arguments excludes the upper bound, so the index stays within 0 to
		// Count - 1. A grade bucket with no definitions has no key, and the dictionary lookup then
		// throws KeyNotFoundException.
		return UnitListForRandom[ num ][ Random.Range( 0, UnitListForRandom[ num ].Count ) ];
	}

	public override void Dispose()
	{
		base.Dispose();

		if( this.npcUnit != null )
		{
			this.npcUnit.Dispose();
		}
		if( this.playerUnit != null )
		{
			this.playerUnit.Dispose();
		}

		for( int i = 0; i < kGACHA_ITEM_COUNT; ++i )
		{
			if( this.units[ i ] != null )
			{
				this.units[ i ].Dispose();
			}
		}

	}

	void Update()
	{
		if( this.playerUnit != null )
		{
			this.playerUnit.AdvanceTime( Time.deltaTime );

			if( this.npcUnit != null )
				this.npcUnit.AdvanceTime( Time.deltaTime );

			for( int i = 0; i < kGACHA_ITEM_COUNT; ++i )
			{
				this.durationTime[ i ] += Time.deltaTime;
				this.units[ i ].AdvanceTime( Time.deltaTime );

				// Each time a slot's random wait runs out, the unit flips between walking and
				// standing still, then waits a new 1 to 5 seconds.
				if( waitTime[ i ] < this.durationTime[ i ] )
				{
					if( this.units[ i ].IsMoveActorPause )
					{
						this.units[ i ].ResumeMove();
					}
					else
					{
						this.units[ i ].PauseMove();
					}

					this.waitTime[ i ] = Random.Range( 1f, 5f );
					this.durationTime[ i ] = 0f;
				}
			}
		}
	}

	public GachaShopItem[] items = new GachaShopItem[ kGACHA_ITEM_COUNT ];

	const float kGACHA_EFFECT_LAYER = -100f;
	const float kNPC_POSITION_LAYER = -5f;

	public void GachaEffect( Texture texture)
	{
		this.texture = texture;
		// Started by name, so the string must match the coroutine's method name. A second call
		// while one is running starts another coroutine alongside it.
		StartCoroutine( "Co_GachaEffect" );
	}

	public void GachaEffectEnd()
	{
		if( this.EffectEndEvent != null )
		{
			EffectEndEvent();
		}
		this.gachaEffectGroupObj.SetActive( false );
		tk2dUIManager.Instance.InputEnabled = true;
	}

	IEnumerator Co_GachaEffect()
	{
		tk2dUIManager.Instance.InputEnabled = false;

		VFXObject vfx;
		
		vfx = VFXObject.NewGlobalPositionVFX( LocalDatabase.Shared.GetDefinition<VFXDefinition>( "VFX_ITEM_GACHA" ), 1f, Vector2.zero, this.topBG );
		// Depth -100 puts the effect in front of the units, which sit between -50 and -65.
		vfx.transform.SetLocalZ( kGACHA_EFFECT_LAYER );

		Renderer[] render_children = vfx.gameObject.GetComponentsInChildren<Renderer>();
		foreach( Renderer r in render_children )
		{
			// Writing through sharedMaterial changes the material asset itself, so every renderer
			// sharing that material shows this texture too.
			r.sharedMaterial.mainTexture = this.texture;
		}

		yield return new WaitForSeconds( kGACHA_EFFECT_WAIT_TIME );

		this.gachaEffectGroupObj.SetActive( true );

		UITweener[] tweens = this.gachaEffectGroupObj.GetComponentsInChildren<UITweener>();

		foreach( UITweener tween in tweens )
		{
			// Reset before Play makes each tween start from its beginning on every gacha, not
			// continue from where the last one ended.
			tween.Reset();
			tween.Play( true );
		}
	}
}
