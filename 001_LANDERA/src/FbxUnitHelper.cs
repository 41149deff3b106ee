/*
 * Builds and dresses FBX unit visuals. NewVisualFBX creates a controller through
 * FBXCharacterController.New and then applies a skin with SetSkin. SetSkin gives one material to
 * every renderer except eye, weapon, effect and particle nodes. SetWeapon separately instantiates
 * a sprite weapon and hangs it under the character's weapon node, rotated by weapon category.
 */
using UnityEngine;
using System.Collections.Generic;


public static class FbxUnitHelper
{
	public const string kWEAPON_NODE_NAME 			= "weapon_L_temp";
	public const string kWEAPON_NODE_LEGACY 		= "weapon";
	
	public const string kDARK_EYE_L = "darkeye_L";
	public const string kDARK_EYE_R = "darkeye_R";
	
	public const string kWEAPON_GAMEOBJECT_NAME		= "UnitWeaponObj";
	private static Dictionary<string,int>		ccw;

	public static FBXCharacterController NewVisualFBX( string ani_prefab_name , string skin_texture_name , Transform tm_parent , VillageFacedSide vside = VillageFacedSide.FACED_LEFT , string shader_name = null )
	{
		// A null name returns null before anything is loaded.
		if( ani_prefab_name == null || skin_texture_name == null ){ return null; }
		
		FBXCharacterController fbx = FBXCharacterController.New( ani_prefab_name , tm_parent , vside );
		
		SetSkin( fbx , skin_texture_name , shader_name , vside.ToBattleArmySide() );
		
		return fbx;
	}

	/// <summary>
	/// The material is loaded once and shared by every matching renderer; fbx.sharedMaterial holds
	/// it once any renderer matches.
	/// </summary>
	public static void SetSkin( FBXCharacterController fbx , string skin_texture_name , string shader_name=null , BattleArmySide side=BattleArmySide.UNKNOWN )
	{
		bool texSet = false;
		
	    Material new_material = ResourceManager.Shared.GetUnitSkinMaterial( skin_texture_name , shader_name , side );
		
		Renderer[] rs = fbx.gameObject.GetComponentsInChildren<Renderer>();
		
		foreach( Renderer r in rs )
		{
			if( r.gameObject.name == kDARK_EYE_R || r.gameObject.name == kDARK_EYE_L )
			{
				continue;
			}
			
			if( r.gameObject.name == kWEAPON_NODE_NAME )
			{
				continue;
			}

			if( r.gameObject.name == kWEAPON_NODE_LEGACY )
			{
				// The legacy weapon mesh is hidden rather than skinned.
				r.enabled = false;
				continue;
			}
			else if( r.gameObject.name.Contains( "fx" ) )
			{
				continue;
			}
			else if( r.gameObject.name.Contains( "Particle" ) )
			{
				continue;
			}

			texSet = true;
			
			r.sharedMaterial = new_material;
			
			fbx.sharedMaterial = r.sharedMaterial;
			
			// Zeroes the bounds' Z center and extent, e.g. extents (1, 2, 0.5) become (1, 2, 0).
			if( r is SkinnedMeshRenderer )
			{
				Bounds b = ( r as SkinnedMeshRenderer ).localBounds;

				b.center = new Vector3( b.center.x , b.center.y , 0 );
				b.extents = new Vector3( b.extents.x , b.extents.y , 0 );

				( r as SkinnedMeshRenderer ).localBounds = b;
			}
		}
	}
	
	/// <summary>
	/// Returns null when either name is null, the category has no sprite collection, or the prefab
	/// lacks a tk2dSprite. The category is upper-cased, so "bow" and "cat_bow" both match the
	/// switch, and unknown categories keep the reset rotation.
	/// </summary>
	public static GameObject SetWeapon( GameObject go_fbx , string weapon_category_name , string weapon_texture_name )
	{
		if( weapon_category_name == null || weapon_texture_name == null ){ return null; }
		
		weapon_category_name = weapon_category_name.ToUpper();

		tk2dSpriteCollection weaponSpriteCollection = ResourceManager.Shared.GetWeaponSpriteCollection( weapon_category_name );
		
		GameObject go_weapon_node = Object.Instantiate( Resources.Load( "Battle/UnitWeapon" ) ) as GameObject;

		tk2dSprite ts_weapon_sprite = go_weapon_node.GetComponent<tk2dSprite>();

		if( ts_weapon_sprite == null || weaponSpriteCollection == null )
		{
			Object.DestroyImmediate( go_weapon_node );

			return null;
		}	

		ts_weapon_sprite.SetSprite( weaponSpriteCollection.spriteCollection , weapon_texture_name );
		
		Transform[] ts = go_fbx.GetComponentsInChildren<Transform>();
		
		foreach( Transform t in ts )
		{
			if( t.gameObject.name == kWEAPON_GAMEOBJECT_NAME )
			{
				// This destroys the earlier weapon GameObject.
				Object.DestroyImmediate(t.gameObject);
			}
			else if( t.gameObject.name == kWEAPON_NODE_NAME )
			{
				if( t.renderer != null )
				{
					t.renderer.enabled = false;
					
					t.renderer.material = null;
				}
				
				go_weapon_node.transform.parent = t;
				
				go_weapon_node.transform.Reset();
				
				switch( weapon_category_name )
				{
				case "CAT_BOW": case "BOW": 
					go_weapon_node.transform.localRotation = Quaternion.Euler( 0 , 180 , 313  );
					break;
				case "CAT_SWORD": case "SWORD": 
					go_weapon_node.transform.localRotation = Quaternion.Euler( 0 , 180 , 247 );
					break;
				case "CAT_STAFF": case "STAFF": 
					go_weapon_node.transform.localRotation = Quaternion.Euler( 0 , 180 , 320 );
					break;
				case "CAT_HAMMER": case "HAMMER": 
					go_weapon_node.transform.localRotation = Quaternion.Euler( 0 , 180 , 314 );
					break;
				case "CAT_ORB": case "ORB": 
					// 오브는 그대로 
					go_weapon_node.transform.localRotation = Quaternion.Euler( 0 , 180 , 0   );
					break;
				case "CAT_GUN": case "GUN": 
					go_weapon_node.transform.localRotation = Quaternion.Euler( 0 , 180 , 283 );
					break;
				}
				// Leaves the loop, so only the first weapon node gets the weapon.
				break;
			}
		}
		
		// Without a weapon node the weapon goes under ts[0], the FBX root itself, at local Z
		// -3000.
		if( go_weapon_node.transform.parent == null )
		{
			go_weapon_node.transform.parent = ts[0];
			go_weapon_node.transform.SetLocalZ( -3000 );
		}
	
		go_weapon_node.name = kWEAPON_GAMEOBJECT_NAME;
		
		return go_weapon_node;
	}
}
