/*
 * Builds display data for one stage entry. It reads a name, a level and a list of enemy entries
 * from a server Hashtable. When the table is null it uses the local stage definition at the given
 * index in the selected chapter instead, with level 0 and no characters.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoulListData
{
	public class SoulEnemyData 
	{
		public string	id;	
		public string	stat;	
		public string	passive;	
		
		public SoulEnemyData()
		{
		}	
		
		/// <summary>
		/// Unknown keys are ignored and missing ones leave the fields null; a non-string value
		/// makes the cast throw.
		/// </summary>
		public static SoulEnemyData Parse(Hashtable h)
		{
			SoulEnemyData enemy_data = new SoulEnemyData();
			
			foreach( string key in h.Keys )
			{
				switch( key )
				{		
					case "characterkey":				enemy_data.id = (string)h[key];			break;
					case "statkey":						enemy_data.stat = (string)h[key];			break;
					case "normalpassive":						enemy_data.passive = (string)h[key];			break;
				}
			}
			
			return enemy_data;
		}
	}
	
	public string	name;
	public int		level = 1;
	public List< SoulEnemyData >		characters;
	
	public SoulListData()
	{
		
	}
	
	/// <summary>
	/// idx is used only when h is null.
	/// </summary>
	public static SoulListData Parse(Hashtable h, int idx)
	{
		SoulListData data = new SoulListData();
		
		if( h == null )
		{
			var defi = StageDefinition.GetStageList(SoulSelectUI.chapterID)[idx];
			data.name = defi.Name;
			data.level = 0;
			data.characters = null;
		}
		else
		{
			foreach( string key in h.Keys )
			{
				switch( key )
				{
					case "name":					data.name 					= ( string )h[ key ];				break;
					// The level arrives as a boxed float, so it is unboxed as float and truncated:
					// 3.0 becomes 3.
					case "level":					data.level 					= ( int	)( float )h[ key ];		break;
					case "characters":
					{
						// A value that is not a list is skipped and characters stays null; an
						// empty list yields an empty List. Each element is cast to Hashtable by
						// the foreach.
						var l = (h[key] as ArrayList);
						if( l != null )
						{
							if( data.characters == null)
								data.characters = new List< SoulEnemyData >();
							foreach(Hashtable ht in l)
							{
								data.characters.Add( SoulEnemyData.Parse(ht) );
							}
						}
					}
					break;				
				}
			}
		}
		
		return data;
	}
}
