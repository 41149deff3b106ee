/*
 * Holds one guardian's upgrade setup read from a remote Hashtable. ParseRemote fills the id, the
 * visual id, a list of skill categories and a list of part groups, and the two Get methods scan
 * that category list for the first entry of a given kind. The interface methods only expose the id
 * as the lookup key. Both lookups read upgradeList, which ParseRemote creates only when the
 * "upgrade" key is present.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 수호정령 종속성 데이터
/// </summary>
public class GuardianData : IKeyDefinitionData 
{
	/// <summary>
	/// One entry of "upgrade_parts": a level and its part names. An entry without one of these keys
	/// leaves parts null or level 0.
	/// </summary>
	public struct PartsData
	{
		public List<string> parts;
		public int level;
	}
	
	public string id;
	public string visualID;
	public List<SisterSkillDefinition.Category> upgradeList;
	public List<PartsData> partsList;
	
	public string GetDefinitionKeyName ()
	{ return id; }
	
	public void DisposeDefinition ()
	{ }
	
	public void UpdateOutsideLink ()
	{ }
	
	/// <summary>
	/// 공용언령 Category 검색.
	/// 일반, 이색
	/// </summary>
	/// <returns>
	/// The common sis category.
	/// NONE := 공용언령 없음
	/// </returns>
	public SisterSkillDefinition.Category GetCommonSisCategory()
	{
		// Returns the first COMMON or UNCOMMON entry in list order, so the list [SIS_SEA,
		// UNCOMMON, COMMON] gives UNCOMMON.
		foreach( SisterSkillDefinition.Category cat in this.upgradeList )
		{
			switch( cat )
			{
			case SisterSkillDefinition.Category.COMMON: // 일반
			case SisterSkillDefinition.Category.UNCOMMON: // 이색
				return cat;
			}
		}
		return SisterSkillDefinition.Category.NONE;
	}
	
	/// <summary>
	/// 고유언령 Category 검색.
	/// NONE := 고유언령 없음
	/// </summary>
	/// <returns>
	/// The private sis category.
	/// </returns>
	public SisterSkillDefinition.Category GetPrivateSisCategory()
	{
		// This is the same first-match scan as the common lookup, but over the six SIS_
		// categories; COMMON and UNCOMMON entries are passed over.
		foreach( SisterSkillDefinition.Category cat in this.upgradeList )
		{
			switch( cat )
			{
			case SisterSkillDefinition.Category.SIS_DOG: // 바킨
			case SisterSkillDefinition.Category.SIS_DESERT: // 사만
			case SisterSkillDefinition.Category.SIS_FOREST: // 실피논
			case SisterSkillDefinition.Category.SIS_SEA: // 이슈라
			case SisterSkillDefinition.Category.SIS_VOLCANO: // 칼드라
			case SisterSkillDefinition.Category.SIS_WINTER: // 캄루시아
				return cat;
			}
		}
		return SisterSkillDefinition.Category.NONE;
	}
	
	public static GuardianData ParseRemote( Hashtable h )
	{
		GuardianData res = new GuardianData( );
		
		foreach( string key in h.Keys )
		{
			switch( key )
			{
			case "id":
				res.id = (string)h[ key ];
				break;
			case "visual_id":
				res.visualID = (string)h[ key ];
				break;
			case "upgrade":
			{
				res.upgradeList = new List<SisterSkillDefinition.Category>( );
				ArrayList c = h[ key ] as ArrayList;
				foreach( string s in c )
				{
					// Only exact enum names are kept, so ["COMMON", "Common", "XYZ"] yields just
					// [COMMON]; the other names are dropped without error.
					if( System.Enum.IsDefined( typeof(SisterSkillDefinition.Category), s ) )
						res.upgradeList.Add( (SisterSkillDefinition.Category)
							System.Enum.Parse( typeof(SisterSkillDefinition.Category), s ) );
				}
				break;
			}
			case "upgrade_parts":
			{
				res.partsList = new List<PartsData>( );
				ArrayList c = h[ key ] as ArrayList;
				foreach( Hashtable item in c )
				{
					PartsData partsData;
					partsData = new PartsData( );
					foreach( string tableKey in item.Keys )
					{
						switch( tableKey )
						{
						case "level":
							// The level must arrive as a boxed float, because unboxing any other
							// numeric type throws. The float is then truncated, so 2.9 becomes 2.
							partsData.level = (int)(float)item[ tableKey ];
							break;
						case "parts":
						{
							partsData.parts = new List<string>( );
							ArrayList _c = item[ tableKey ] as ArrayList;
							foreach( string _s in _c )
								partsData.parts.Add( _s );
							break;
						}
						}
					}
					res.partsList.Add( partsData );
				}
				break;
			}
			}
		}
		return res;
	}
}
