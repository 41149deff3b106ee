/*
 * Shows one collected-chest icon and keeps a pool of them. Awake caches the child sprite named
 * "Chest". Set looks up that sprite's resource for a chest type in the current stage definition.
 * The static Pooling registers a pool that builds instances from the "Battle/ScoredChest" prefab
 * and detaches each one from its parent when it is returned.
 */
using UnityEngine;

public class BattleScoredChestItem : MonoBehaviour
{
	/// <summary>
	/// Matches the 63-unit column step hard-coded in BattleScoredChestUI.GetItemPosition.
	/// </summary>
	public const float		kWIDTH		= 63f;
	public const string		kPOOL_KEY	= "pool.scored.chestitem";

	tk2dSprite				sprChest;

	void Awake()
	{
		this.sprChest	= this.gameObject.GetChildComponent< tk2dSprite >( "Chest" );
	}

	void Start()
	{

	}

	void OnDestroy()
	{
		this.sprChest	= null;
	}

	public void Set( BattleChestType chest_type )
	{
		// Types with no case here, such as UNKNOWN, keep the sprite they already show but still
		// get the half scale below.
		switch ( chest_type ) {
			case BattleChestType.HERO:
				this.sprChest.SetSprite( BattleController.Shared.StageDefinition.HeroChestResourceID );
				break;
			case BattleChestType.WEAPON:
				this.sprChest.SetSprite( BattleController.Shared.StageDefinition.WeaponChestResourceID );
				break;
			case BattleChestType.BREAD:
				this.sprChest.SetSprite( BattleController.Shared.StageDefinition.breadChestResourceID );
				break;
			case BattleChestType.EVENT:
				this.sprChest.SetSprite( BattleController.Shared.StageDefinition.eventChestResourceID );
				break;
			case BattleChestType.SECRET:
				this.sprChest.SetSprite( BattleController.Shared.StageDefinition.secretChestResourceID );
				break;
			case BattleChestType.TRESURE:
				this.sprChest.SetSprite( BattleController.Shared.StageDefinition.treasureChestResourceID );
				break;
			case BattleChestType.RING:
				this.sprChest.SetSprite( BattleController.Shared.StageDefinition.ringChestResourceID );
				break;
		}

		this.sprChest.scale	= new Vector3( 0.5f, 0.5f, 1f );
	}

	static GameObjectPoolManager.GameObjectNewDelegate cbp = null;

	public static void Pooling( GameObjectPoolManager pool_manager )
	{
		// Registration happens once per manager and key, so later calls return before the grab and
		// release handlers could be added a second time.
		if ( pool_manager.ExistPoolContext( kPOOL_KEY ) ) return;

		GameObjectPoolManager.PoolContext context = pool_manager.GetOrNewPoolContext( kPOOL_KEY, null, null );
		{
			context.ResourceKey 		= "Battle/ScoredChest";
			context.UserTag 			= null;
			context.OnGrabItem 			+= HandlePool_OnGrabItem;
			context.OnReleaseItem 		+= HandlePool_OnReleaseItem;

			context.InstantiateFunc 	= ( GameObjectPoolManager.PoolContext _c ) => {
				GameObject go	= Object.Instantiate( Resources.Load( _c.ResourceKey ) ) as GameObject;
				return go;
			};

			// Creates five instances up front so the first grabs need no load.
			context.Pooling( 5 );
		}
	}

	static void HandlePool_OnReleaseItem( GameObject go ) {
		// Detaching means a returned item no longer follows its old parent's transform and is not
		// destroyed along with it.
		go.transform.parent		= null;
	}

	static void HandlePool_OnGrabItem( GameObject go ) {
	}
}
