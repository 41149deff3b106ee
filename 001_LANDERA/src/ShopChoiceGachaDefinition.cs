/*
 * Describes one free-choice gacha list parsed from a server Hashtable and keyed by its id.
 * ParseRemote turns the "class" and "rarity" string arrays into enum lists for heroes and weapons.
 * It also turns "van_list" into a list with duplicates removed, and "gacha_golden" into a GOLDEN
 * value. A list stays null when no string in the record matched its enum.
 */
using System;
using System.Collections;
using System.Collections.Generic;

//  자유선택식 뽑기 리스트
public class ShopChoiceGachaDefinition : IKeyDefinitionData
{
	string	key;
	public	string	Key {
		get { return key; }
		set { key = value; }
	}
	
	string	name;
	public	string	Name {
		get { return name; }
		set { name = value; }
	}
	
	string	desc;
	public	string	Desc {
		get { return desc; }
		set { desc = value; }
	}

	string	help;
	public	string	Help {
		get { return help; }
		set { help = value; }
	}

	string	image;
	public	string	Image {
		get { return image; }
		set { image = value; }
	}

	GoodsType	rewardType;
	public	GoodsType	RewardType {
		get { return rewardType; }
		set { rewardType = value; }
	}


	//Remote  ----------
	public enum GOLDEN
	{
		ONLY_GACHA = 0,
		NORMAL_LEGEND,
		ALL,
	};
	
	List<UnitClassType>	heroClassType;
	public	List<UnitClassType>	HeroClassType {
		get { return heroClassType; }
	}

	List<UnitWeaponCategory>	weaponClassType;
	public	List<UnitWeaponCategory>	WeaponClassType {
		get { return weaponClassType; }
	}

	List<UnitRarityType>	heroRarity;
	public	List<UnitRarityType>	HeroRarity {
		get { return heroRarity; }
	}

	List<EWEAPON_RARITY_TYPE>	weaponRarity;
	public	List<EWEAPON_RARITY_TYPE>	WeaponRarity {
		get { return weaponRarity; }
	}

	int	grade;
	public	int	Grade {
		get { return grade; }
		set { grade = value; }
	}
	
	/// <summary>
	/// ALL is also kept when gacha_golden holds a string it does not recognise.
	/// </summary>
	GOLDEN	goldenType = GOLDEN.ALL;
	public	GOLDEN	GoldenType {
		get { return goldenType; }
		set { goldenType = value; }
	}

	List<string>	bannedList;
	public	List<string>	BannedList {
		get { return bannedList; }
	}
	
	public	string	GetDefinitionKeyName()
	{
		return Key;
	}
	public	void	DisposeDefinition() {}
	public	void	UpdateOutsideLink() {}

	public static ShopChoiceGachaDefinition ParseRemote(Hashtable h)
	{
		ShopChoiceGachaDefinition choiceGachaDef = new ShopChoiceGachaDefinition();

		foreach (string s in h.Keys)
		{
			switch (s)
			{
				case "id":
					choiceGachaDef.Key = h[s] as string;
					break;

				case "name":
					choiceGachaDef.Name = h[s] as string;
					break;

				case "desc":
					choiceGachaDef.Desc = h[s] as string;
					break;

				case "help":
					choiceGachaDef.Help = h[s] as string;
					break;

				case "image":
					choiceGachaDef.Image = h[s] as string;
					break;

				case "grade":
					// Goes through ToString so both numbers and numeric strings are accepted: a
					// boxed 3 gives "3", which parses to 3. Text that is not an integer, such as
					// "3.5", makes int.Parse throw.
					choiceGachaDef.Grade = int.Parse( h[s].ToString() );
					break;

				case "type":
					string typeStr = h[s] as string;
					// A type string that is not a GoodsType member leaves RewardType at its
					// default value.
					if( Enum.IsDefined( typeof(GoodsType), typeStr ) )
					{
						choiceGachaDef.RewardType = (GoodsType)Enum.Parse( typeof(GoodsType), typeStr );
					}
					break;

				case "class":
					// Both lists are reset first. Each string is then tested against both enums,
					// so a name defined in both lands in both lists, and duplicates are skipped.
					choiceGachaDef.heroClassType = null;
					choiceGachaDef.weaponClassType = null;
					ArrayList classArray = h[s] as ArrayList;
					
					if( classArray != null )
					{
						foreach(string str in classArray)
						{
							if( Enum.IsDefined( typeof(UnitClassType), str ) )
							{
								UnitClassType type = (UnitClassType)Enum.Parse( typeof(UnitClassType), str );
								if( choiceGachaDef.heroClassType == null )
								{
									choiceGachaDef.heroClassType = new List<UnitClassType>();
								}
								if( choiceGachaDef.heroClassType.Contains( type ) == false )
								{
									choiceGachaDef.heroClassType.Add( type );
								}
							}

							if( Enum.IsDefined( typeof(UnitWeaponCategory), str ) )
							{
								UnitWeaponCategory type = (UnitWeaponCategory)Enum.Parse( typeof(UnitWeaponCategory), str );
								if( choiceGachaDef.weaponClassType == null ){
									choiceGachaDef.weaponClassType = new List<UnitWeaponCategory>();
								}
								if( choiceGachaDef.weaponClassType.Contains( type ) == false ){
									choiceGachaDef.weaponClassType.Add( type );
								}
							}
						}
					}
					break;

				case "rarity":
					// Works the same way as "class": one rarity string may fill both the hero and
					// the weapon list, and a list stays null when nothing matched.
					choiceGachaDef.heroRarity = null;
					choiceGachaDef.weaponRarity = null;
					ArrayList rarityArray = h[s] as ArrayList;
					if( rarityArray != null )
					{
						foreach( string str in rarityArray )
						{
							if( Enum.IsDefined( typeof(UnitRarityType), str ) )
							{
								UnitRarityType type = (UnitRarityType)Enum.Parse( typeof(UnitRarityType), str );
								if( choiceGachaDef.heroRarity == null ){
									choiceGachaDef.heroRarity = new List<UnitRarityType>();
								}
								if( choiceGachaDef.heroRarity.Contains( type ) == false ){
									choiceGachaDef.heroRarity.Add( type );
								}
							}
							if( Enum.IsDefined( typeof(EWEAPON_RARITY_TYPE), str ) )
							{
								EWEAPON_RARITY_TYPE type = (EWEAPON_RARITY_TYPE)Enum.Parse( typeof(EWEAPON_RARITY_TYPE), str );
								if( choiceGachaDef.weaponRarity == null ){
									choiceGachaDef.weaponRarity = new List<EWEAPON_RARITY_TYPE>();
								}
								if( choiceGachaDef.weaponRarity.Contains( type ) == false ){
									choiceGachaDef.weaponRarity.Add( type );
								}
							}
						}
					}
					break;

				case "van_list":
					// The list is created and emptied even when the value is not an ArrayList, so
					// BannedList ends up empty rather than null once the key is present.
					if( choiceGachaDef.bannedList == null ){
						choiceGachaDef.bannedList = new List<string>();
					}
					choiceGachaDef.BannedList.Clear();
					ArrayList bannedArray = h[s] as ArrayList;
					if( bannedArray != null )
					{
						foreach( string str in bannedArray )
						{
							if( choiceGachaDef.BannedList.Contains( str ) == false ){
								choiceGachaDef.BannedList.Add( str );
							}
						}
					}
					break;

				case "gacha_golden":
					string typestr = h[s] as string;

					if( typestr == null )
					{
						choiceGachaDef.GoldenType = GOLDEN.ALL;
					}else {
						// The comparison ignores case, so "TRUE" and "True" also map to
						// ONLY_GACHA.
						switch( typestr.ToLower() ){
							case "true":
							choiceGachaDef.GoldenType = GOLDEN.ONLY_GACHA;
							break;
							case "false":
							choiceGachaDef.GoldenType = GOLDEN.NORMAL_LEGEND;
							break;
							case "none":
							choiceGachaDef.GoldenType = GOLDEN.ALL;
							break;
						}
						break;
					}
					break;
			}		
		}
		
		return choiceGachaDef;
	}

}
