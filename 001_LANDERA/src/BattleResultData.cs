/*
 * Turns a remote battle-result Hashtable into a BattleResultData holding gold and exp gained,
 * sister id lists, seven kinds of chest results, hero and player level-up results, blessed heroes
 * and a selected hero. ParseRemote first hands the whole table to PlayerInfo.ParseRemote. It then
 * walks every key, ignores keys it does not know, and sends each chest or level-up entry to the
 * nested Parse method for that kind, which reads its own subkeys the same way. Numeric values must
 * arrive as boxed floats; they are unboxed and truncated to int. Get and Clear reach an instance
 * through LocalDatabase.Shared by kRESULT_DATA_KEY, and a player level-up can also leave a pending
 * novice reward key in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Implements IKeyDefinitionData so LocalDatabase can hold it as a definition under the key
/// returned by GetDefinitionKeyName.
/// </summary>
public class BattleResultData : IKeyDefinitionData
{
	/// <summary>
	/// The key the result is kept under; GetDefinitionKeyName, Get and Clear all use it.
	/// </summary>
	public const string kRESULT_DATA_KEY = "battle.result.data";
	/// <summary>
	/// ParseRemote never sets this, so a parsed result keeps the default false.
	/// </summary>
	public bool isSucceed;
	private int gainGoldAmount;
	private int gainExpAmount;
	/// <summary>
	/// Stays null unless the remote table has a "userlevelup" entry that is a Hashtable.
	/// </summary>
	private BattleResultData.PlayerLevelupResult playerLevelupResult;
	/// <summary>
	/// Stays null unless "bless_heros" holds an ArrayList; an empty ArrayList gives an empty list
	/// instead.
	/// </summary>
	public List<string> blessed_heroes;
	public string selected_hero;
	/// <summary>
	/// Starts empty; ParseRemote swaps in a fresh list whenever "unlock_goddess" is present, even
	/// when its value is null or not a list.
	/// </summary>
	private List<string> unlockSisterIDList = new List<string>();
	private List<string> lockSisterIDList = new List<string>();
	/// <summary>
	/// The chest and level-up lists start empty and only grow by appending in ParseRemote; their
	/// getters hand out these same list objects, so callers that add or remove entries change this
	/// result.
	/// </summary>
	private List<BattleResultData.WeaponChestResult> weaponChestResults = new List<BattleResultData.WeaponChestResult>();
	private List<BattleResultData.HeroChestResult> heroChestResults = new List<BattleResultData.HeroChestResult>();
	private List<BattleResultData.BreadChestResult> breadChestResults = new List<BattleResultData.BreadChestResult>();
	private List<BattleResultData.EventChestResult> eventChestResults = new List<BattleResultData.EventChestResult>();
	private List<BattleResultData.SecretChestResult> secretChestResults = new List<BattleResultData.SecretChestResult>();
	private List<BattleResultData.TreasureChestResult> treasureChestResults = new List<BattleResultData.TreasureChestResult>();
	private List<BattleResultData.RingChestResult> ringChestResults = new List<BattleResultData.RingChestResult>();
	private List<BattleResultData.HeroLevelupResult> heroLevelupResults = new List<BattleResultData.HeroLevelupResult>();
	public int GainGoldAmount
	{
		get
		{
			return this.gainGoldAmount;
		}
		// Protected, yet ParseRemote can still assign it because it runs inside the class.
		protected set
		{
			this.gainGoldAmount = value;
		}
	}
	public int GainExpAmount
	{
		get
		{
			return this.gainExpAmount;
		}
		set
		{
			this.gainExpAmount = value;
		}
	}
	public List<string> UnlockSisterIDList
	{
		get
		{
			return this.unlockSisterIDList;
		}
		set
		{
			this.unlockSisterIDList = value;
		}
	}
	public List<string> LockSisterIDList
	{
		get
		{
			return this.lockSisterIDList;
		}
		set
		{
			this.lockSisterIDList = value;
		}
	}
	/// <summary>
	/// Sums six chest lists; ring chest and hero level-up results are not counted. For example, 2
	/// weapon chests, 1 bread chest and 1 secret chest give 4.
	/// </summary>
	public int TotalChest
	{
		get
		{
			return this.BreadChestResults.Count + this.EventChestResults.Count + this.HeroChestResults.Count + this.SecretChestResults.Count + this.TreasureChestResults.Count + this.WeaponChestResults.Count;
		}
	}
	public List<BattleResultData.WeaponChestResult> WeaponChestResults
	{
		get
		{
			return this.weaponChestResults;
		}
	}
	public List<BattleResultData.HeroChestResult> HeroChestResults
	{
		get
		{
			return this.heroChestResults;
		}
	}
	public List<BattleResultData.BreadChestResult> BreadChestResults
	{
		get
		{
			return this.breadChestResults;
		}
	}
	public List<BattleResultData.EventChestResult> EventChestResults
	{
		get
		{
			return this.eventChestResults;
		}
	}
	public List<BattleResultData.SecretChestResult> SecretChestResults
	{
		get
		{
			return this.secretChestResults;
		}
	}
	public List<BattleResultData.TreasureChestResult> TreasureChestResults
	{
		get
		{
			return this.treasureChestResults;
		}
	}
	public List<BattleResultData.RingChestResult> RingChestResults
	{
		get
		{
			return this.ringChestResults;
		}
	}
	public List<BattleResultData.HeroLevelupResult> HeroLevelupResults
	{
		get
		{
			return this.heroLevelupResults;
		}
	}
	/// <summary>
	/// Null when the battle had no "userlevelup" Hashtable, so callers must check before reading
	/// levels.
	/// </summary>
	public BattleResultData.PlayerLevelupResult PlayerLevelupResultData
	{
		get
		{
			return this.playerLevelupResult;
		}
	}
	/// <summary>
	/// Returns kRESULT_DATA_KEY, the key Get and Clear look the entry up by.
	/// </summary>
	public string GetDefinitionKeyName()
	{
		return kRESULT_DATA_KEY;
	}
	/// <summary>
	/// Empty: this type holds no links or resources for the definition interface to release or
	/// refresh.
	/// </summary>
	public void DisposeDefinition()
	{
	}
	public void UpdateOutsideLink()
	{
	}
	/// <summary>
	/// Reads whatever LocalDatabase.Shared holds under kRESULT_DATA_KEY; ParseRemote does not store
	/// its result there itself.
	/// </summary>
	public static BattleResultData Get()
	{
		BattleResultData definition = LocalDatabase.Shared.GetDefinition<BattleResultData>(kRESULT_DATA_KEY);
		return definition;
	}
	public static void Clear()
	{
		LocalDatabase.Shared.RemoveDefinition<BattleResultData>(kRESULT_DATA_KEY);
	}
	/// <summary>
	/// Builds a new result on each call; keys not matched by a case are skipped, and a value of the
	/// wrong type either throws on a cast or is dropped where an "as" cast yields null.
	/// </summary>
	public static BattleResultData ParseRemote(Hashtable h)
	{
		BattleResultData battleResultData = new BattleResultData();
		// Runs before the key loop, so the "userlevelup" branch below reads PlayerInfo.Shared only
		// after this call has seen the same table.
		PlayerInfo.ParseRemote(h);
		// Each key is cast to string, and each branch writes only its own field, so Hashtable key
		// order does not change the result.
		foreach (string text in h.Keys)
		{
			switch (text)
			{
			case "golds":
				// Unboxing needs an actual boxed float; a boxed int or double throws
				// InvalidCastException. 150.9f becomes 150, because the cast truncates.
				battleResultData.GainGoldAmount = (int)((float)h[text]);
				break;
			case "exp":
				battleResultData.GainExpAmount = (int)((float)h[text]);
				break;
			case "unlock_goddess":
			{
				battleResultData.UnlockSisterIDList = new List<string>();
				if (h[text] != null)
				{
					// A value that is not an ArrayList leaves the fresh empty list; each element
					// must be a string or the foreach cast throws.
					ArrayList arrayList = h[text] as ArrayList;
					if (arrayList != null)
					{
						foreach (string sisterId in arrayList)
						{
							battleResultData.UnlockSisterIDList.Add(sisterId);
						}
					}
				}
				break;
			}
			case "lock_goddess":
			{
				battleResultData.LockSisterIDList = new List<string>();
				if (h[text] != null)
				{
					ArrayList arrayList = h[text] as ArrayList;
					if (arrayList != null)
					{
						foreach (string sisterId in arrayList)
						{
							battleResultData.LockSisterIDList.Add(sisterId);
						}
					}
				}
				break;
			}
			case "weapon_chest":
			{
				// Each element must be a Hashtable, because the foreach casts it; a missing or
				// non-list value adds nothing.
				ArrayList arrayList = h[text] as ArrayList;
				if (arrayList != null)
				{
					foreach (Hashtable weaponChest in arrayList)
					{
						battleResultData.weaponChestResults.Add(BattleResultData.WeaponChestResult.Parse(weaponChest));
					}
				}
				break;
			}
			case "hero_chest":
			{
				ArrayList arrayList = h[text] as ArrayList;
				if (arrayList != null)
				{
					// Elements stay untyped here because HeroChestResult.Parse takes a bare id
					// string and turns anything else into a result with a null heroId.
					foreach (object heroChest in arrayList)
					{
						battleResultData.heroChestResults.Add(BattleResultData.HeroChestResult.Parse(heroChest));
					}
				}
				break;
			}
			case "bread_chest":
			{
				ArrayList arrayList = h[text] as ArrayList;
				if (arrayList != null)
				{
					foreach (Hashtable breadChest in arrayList)
					{
						battleResultData.breadChestResults.Add(BattleResultData.BreadChestResult.Parse(breadChest));
					}
				}
				break;
			}
			// The key is "event_item_chest", while the item count inside each entry is read from
			// "event_item".
			case "event_item_chest":
			{
				ArrayList arrayList = h[text] as ArrayList;
				if (arrayList != null)
				{
					foreach (Hashtable eventChest in arrayList)
					{
						battleResultData.eventChestResults.Add(BattleResultData.EventChestResult.Parse(eventChest));
					}
				}
				break;
			}
			case "secret_chest":
			{
				ArrayList arrayList = h[text] as ArrayList;
				if (arrayList != null)
				{
					foreach (Hashtable secretChest in arrayList)
					{
						battleResultData.secretChestResults.Add(BattleResultData.SecretChestResult.Parse(secretChest));
					}
				}
				break;
			}
			case "treasure_chest":
			{
				ArrayList arrayList = h[text] as ArrayList;
				if (arrayList != null)
				{
					foreach (Hashtable treasureChest in arrayList)
					{
						battleResultData.treasureChestResults.Add(BattleResultData.TreasureChestResult.Parse(treasureChest));
					}
				}
				break;
			}
			case "ring_chest":
			{
				ArrayList arrayList = h[text] as ArrayList;
				if (arrayList != null)
				{
					foreach (Hashtable ringChest in arrayList)
					{
						battleResultData.ringChestResults.Add(BattleResultData.RingChestResult.Parse(ringChest));
					}
				}
				break;
			}
			case "partylevelup":
			{
				ArrayList arrayList = h[text] as ArrayList;
				if (arrayList != null)
				{
					foreach (Hashtable heroLevelup in arrayList)
					{
						battleResultData.heroLevelupResults.Add(BattleResultData.HeroLevelupResult.Parse(heroLevelup));
					}
				}
				break;
			}
			case "userlevelup":
			{
				Hashtable hashtable = h[text] as Hashtable;
				if (hashtable != null)
				{
					battleResultData.playerLevelupResult = BattleResultData.PlayerLevelupResult.Parse(hashtable);
					// Acts only if the level went up and the account's created time is later than
					// the novice time. With prevLevel 4 and currentLevel 5, a definition whose
					// RewardReachLevel is 5 matches; only the reached level is compared, so going
					// from 4 to 6 matches a definition at 6 but not one at 5.
					if (battleResultData.playerLevelupResult.currentLevel > battleResultData.playerLevelupResult.prevLevel && PlayerInfo.Shared.CreatedDateTime > PlayerInfo.Shared.NoviceDateTime)
					{
						NoviceSupportRewardDefinition[] definitions = LocalDatabase.Shared.GetDefinitions<NoviceSupportRewardDefinition>();
						for (int i = 0; i < definitions.Length; i++)
						{
							NoviceSupportRewardDefinition noviceSupportRewardDefinition = definitions[i];
							if (battleResultData.playerLevelupResult.currentLevel == noviceSupportRewardDefinition.RewardReachLevel)
							{
								// Overwrites any earlier pending key, and the break keeps the
								// first matching definition in array order.
								UnityEngine.PlayerPrefs.SetString("pending_reward_char_key", noviceSupportRewardDefinition.GetDefinitionKeyName());
								break;
							}
						}
					}
				}
				break;
			}
			case "bless_heros":
			{
				ArrayList arrayList = h[text] as ArrayList;
				if (arrayList != null)
				{
					// The list is created only here, so a result with no "bless_heros" key keeps
					// blessed_heroes null.
					battleResultData.blessed_heroes = new List<string>();
					foreach (string heroId in arrayList)
					{
						battleResultData.blessed_heroes.Add(heroId);
					}
				}
				break;
			}
			case "selected_hero":
				// A direct cast: null stays null, but a non-string value throws
				// InvalidCastException.
				battleResultData.selected_hero = (string)h[text];
				break;
			}
		}
		return battleResultData;
	}
	public class WeaponChestResult
	{
		public int goldAmount;
		public string weaponId;
		public bool HasGold
		{
			get
			{
				return this.goldAmount > 0;
			}
		}
		public bool HasWeapon
		{
			get
			{
				return !string.IsNullOrEmpty(this.weaponId);
			}
		}
		/// <summary>
		/// Maps "gold" to goldAmount and "weapon" to weaponId; missing keys leave 0 and null, which
		/// HasGold and HasWeapon then report as false.
		/// </summary>
		public static BattleResultData.WeaponChestResult Parse(Hashtable h)
		{
			BattleResultData.WeaponChestResult weaponChestResult = new BattleResultData.WeaponChestResult();
			foreach (string text in h.Keys)
			{
				if (text != null)
				{
					if (!(text == "gold"))
					{
						if (text == "weapon")
						{
							// The "as" cast gives null for a non-string value, so HasWeapon is
							// false rather than an exception being thrown.
							weaponChestResult.weaponId = (h[text] as string);
						}
					}
					else
					{
						weaponChestResult.goldAmount = (int)((float)h[text]);
					}
				}
			}
			return weaponChestResult;
		}
	}
	public class HeroChestResult
	{
		public string heroId;
		/// <summary>
		/// Takes the raw list element; only a string becomes heroId.
		/// </summary>
		public static BattleResultData.HeroChestResult Parse(object o)
		{
			BattleResultData.HeroChestResult heroChestResult = new BattleResultData.HeroChestResult();
			if (o is string)
			{
				heroChestResult.heroId = (o as string);
			}
			return heroChestResult;
		}
	}
	public class BreadChestResult
	{
		public string breadId;
		public static BattleResultData.BreadChestResult Parse(Hashtable h)
		{
			BattleResultData.BreadChestResult breadChestResult = new BattleResultData.BreadChestResult();
			foreach (string text in h.Keys)
			{
				if (text != null)
				{
					if (text == "bread")
					{
						// Unlike the weapon and ring parsers, this is a direct cast, so a
						// non-string "bread" value throws.
						breadChestResult.breadId = (string)h[text];
					}
				}
			}
			return breadChestResult;
		}
	}
	public class EventChestResult
	{
		public int eventNum;
		public static BattleResultData.EventChestResult Parse(Hashtable h)
		{
			BattleResultData.EventChestResult eventChestResult = new BattleResultData.EventChestResult();
			foreach (string text in h.Keys)
			{
				if (text != null)
				{
					if (text == "event_item")
					{
						eventChestResult.eventNum = (int)((float)h[text]);
					}
				}
			}
			return eventChestResult;
		}
	}
	public class SecretChestResult
	{
		/// <summary>
		/// Defaults to empty rather than null, so a chest without "addstatitem" still has a
		/// non-null fruitId.
		/// </summary>
		public string fruitId = string.Empty;
		public int fruitAmount;
		public int mapAmount;
		public static BattleResultData.SecretChestResult Parse(Hashtable h)
		{
			BattleResultData.SecretChestResult secretChestResult = new BattleResultData.SecretChestResult();
			foreach (string text in h.Keys)
			{
				if (text != null)
				{
					// "addstatitem" sets fruitId, "addstatitem_count" sets fruitAmount and "map"
					// sets mapAmount; any other key is ignored.
					if (!(text == "addstatitem"))
					{
						if (!(text == "addstatitem_count"))
						{
							if (text == "map")
							{
								secretChestResult.mapAmount = (int)((float)h[text]);
							}
						}
						else
						{
							secretChestResult.fruitAmount = (int)((float)h[text]);
						}
					}
					else
					{
						secretChestResult.fruitId = (string)h[text];
					}
				}
			}
			return secretChestResult;
		}
	}
	public class TreasureChestResult
	{
		/// <summary>
		/// Parse never fills secretId or secretAmount, so they keep null and 0.
		/// </summary>
		public string secretId;
		public int secretAmount;
		public string breadId;
		public string weaponId;
		public int goldAmount;
		public int honor;
		/// <summary>
		/// Reads "bread", "weapon", "gold" and "honor"; the string values use direct casts, so
		/// non-string values throw.
		/// </summary>
		public static BattleResultData.TreasureChestResult Parse(Hashtable h)
		{
			BattleResultData.TreasureChestResult treasureChestResult = new BattleResultData.TreasureChestResult();
			foreach (string text in h.Keys)
			{
				if (text != null)
				{
					if (!(text == "bread"))
					{
						if (!(text == "weapon"))
						{
							if (!(text == "gold"))
							{
								if (text == "honor")
								{
									treasureChestResult.honor = (int)((float)h[text]);
								}
							}
							else
							{
								treasureChestResult.goldAmount = (int)((float)h[text]);
							}
						}
						else
						{
							treasureChestResult.weaponId = (string)h[text];
						}
					}
					else
					{
						treasureChestResult.breadId = (string)h[text];
					}
				}
			}
			return treasureChestResult;
		}
	}
	public class RingChestResult
	{
		public int goldAmount;
		public string ringId;
		public bool HasGold
		{
			get
			{
				// True only for positive amounts; 0 and negative values both count as no gold.
				return this.goldAmount > 0;
			}
		}
		public bool HasRing
		{
			get
			{
				return !string.IsNullOrEmpty(this.ringId);
			}
		}
		public static BattleResultData.RingChestResult Parse(Hashtable h)
		{
			BattleResultData.RingChestResult ringChestResult = new BattleResultData.RingChestResult();
			foreach (string text in h.Keys)
			{
				if (text != null)
				{
					if (!(text == "gold"))
					{
						if (text == "ring")
						{
							// A non-string "ring" value gives null, which HasRing reports as
							// false.
							ringChestResult.ringId = (h[text] as string);
						}
					}
					else
					{
						ringChestResult.goldAmount = (int)((float)h[text]);
					}
				}
			}
			return ringChestResult;
		}
	}
	public class HeroLevelupResult
	{
		public string id;
		public int currentExp;
		public int maxExp;
		public int prevExp;
		/// <summary>
		/// Percent values are truncated as well, so 66.7f is stored as 66.
		/// </summary>
		public int currentExpPercent;
		public int prevExpPercent;
		public int currentLevel;
		public int prevLevel;
		public int levelupCount;
		public List<int> maxExpList;
		/// <summary>
		/// Same scheme as PlayerLevelupResult.Parse, plus "id" and "max_exp"; keys that are absent
		/// leave 0 or null.
		/// </summary>
		public static BattleResultData.HeroLevelupResult Parse(Hashtable h)
		{
			BattleResultData.HeroLevelupResult heroLevelupResult = new BattleResultData.HeroLevelupResult();
			foreach (string text in h.Keys)
			{
				switch (text)
				{
				case "id":
					heroLevelupResult.id = (h[text] as string);
					break;
				case "cur_exp":
					heroLevelupResult.currentExp = (int)((float)h[text]);
					break;
				case "max_exp":
					heroLevelupResult.maxExp = (int)((float)h[text]);
					break;
				case "prev_exp":
					heroLevelupResult.prevExp = (int)((float)h[text]);
					break;
				case "cur_exp_percent":
					heroLevelupResult.currentExpPercent = (int)((float)h[text]);
					break;
				case "prev_exp_percent":
					heroLevelupResult.prevExpPercent = (int)((float)h[text]);
					break;
				case "cur_level":
					heroLevelupResult.currentLevel = (int)((float)h[text]);
					break;
				case "prev_level":
					heroLevelupResult.prevLevel = (int)((float)h[text]);
					break;
				case "levelup_count":
					heroLevelupResult.levelupCount = (int)((float)h[text]);
					break;
				case "max_exp_list":
				{
					heroLevelupResult.maxExpList = new List<int>();
					ArrayList arrayList = h[text] as ArrayList;
					// Each element must be a boxed float and is truncated to int, so 1200.5f is
					// added as 1200.
					foreach (float num in arrayList)
					{
						heroLevelupResult.maxExpList.Add((int)num);
					}
					break;
				}
				}
			}
			return heroLevelupResult;
		}
	}
	public class PlayerLevelupResult
	{
		public int currentExp;
		public int prevExp;
		public int currentExpPercent;
		public int prevExpPercent;
		public int currentLevel;
		public int prevLevel;
		public int levelupCount;
		public List<int> maxExpList;
		/// <summary>
		/// currentLevel and prevLevel feed the novice reward check in ParseRemote; if both keys are
		/// missing, both stay 0 and that check is skipped.
		/// </summary>
		public static BattleResultData.PlayerLevelupResult Parse(Hashtable h)
		{
			BattleResultData.PlayerLevelupResult playerLevelupResult = new BattleResultData.PlayerLevelupResult();
			foreach (string text in h.Keys)
			{
				switch (text)
				{
				case "cur_exp":
					playerLevelupResult.currentExp = (int)((float)h[text]);
					break;
				case "prev_exp":
					playerLevelupResult.prevExp = (int)((float)h[text]);
					break;
				case "cur_exp_percent":
					playerLevelupResult.currentExpPercent = (int)((float)h[text]);
					break;
				case "prev_exp_percent":
					playerLevelupResult.prevExpPercent = (int)((float)h[text]);
					break;
				case "cur_level":
					playerLevelupResult.currentLevel = (int)((float)h[text]);
					break;
				case "prev_level":
					playerLevelupResult.prevLevel = (int)((float)h[text]);
					break;
				case "levelup_count":
					playerLevelupResult.levelupCount = (int)((float)h[text]);
					break;
				case "max_exp_list":
				{
					playerLevelupResult.maxExpList = new List<int>();
					ArrayList arrayList = h[text] as ArrayList;
					foreach (float num in arrayList)
					{
						playerLevelupResult.maxExpList.Add((int)num);
					}
					break;
				}
				}
			}
			return playerLevelupResult;
		}
	}
}
