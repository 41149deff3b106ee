/*
 * Holds passive skill definitions parsed from remote Hashtable data, with nested types for their
 * battle handler functions, unlock conditions, learn costs and saved unlock state. ParseRemote
 * fills a definition key by key and passes nested tables to PassiveSkillHandlerDefinition.Parse,
 * UnlockCondition.Parse and LearnCost.Parse. The static helpers treat definitions as chains linked
 * by Condition.NextID. They walk forward through LocalDatabase lookups and backward by scanning
 * the Passives array. They share static sets: _checkedPassiveList is filled by the chain search
 * and cleared by InitSearchingData, and _checkedSet is reset by each HasNewPassive call.
 * Class-count conditions only pass after RefreshCollectionData has filled _classCount, and
 * unlocked ids persist in PlayerPrefs as a JSON array through PassiveUnlockData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Procurios.Public;
using UnityEngine;

/// <summary>
/// A definition is keyed by its Id: GetDefinitionKeyName returns it, and GetKeynameFromRecord reads
/// the same "id" column from a record.
/// </summary>
public class PassiveSkillDefinition : IKeyDefinitionData
{
	private string id;
	private string vfx;
	private string icon;
	private string name;

	private string desc;
	private string subDesc;
	private string simpleDesc;

	private BuffIcon bufficon;
	private SpeechPanel spanel;

	private int _level;
	private string _class;
	private ETYPE _type;
	/// <summary>
	/// Stays null unless the remote table has "unlockcond"; every static chain helper reads
	/// Condition.NextID, so a definition needs this set before it goes through them.
	/// </summary>
	private UnlockCondition _condition;
	/// <summary>
	/// Null unless "cost" was present in the parsed table.
	/// </summary>
	private List<LearnCost> _cost;
	private EPROPERTY _property;

	/// <summary>
	/// Null unless "skillhandler_json" was present in the parsed table.
	/// </summary>
	private PassiveSkillHandlerDefinition handler;

	/// <summary>
	/// Lazily filled from DataCaches by the Passives getter; the chain helpers scan it.
	/// </summary>
	private static PassiveSkillDefinition[] _passives;


	public PassiveSkillDefinition() {
	}

	public int Level {
		get {
			return _level;
		}
		set {
			_level = value;
		}
	}

	public string Class {
		get {
			return _class;
		}
		set {
			_class = value;
		}
	}

	public ETYPE Type {
		get {
			return _type;
		}
		set {
			_type = value;
		}
	}

	public UnlockCondition Condition {
		get {
			return _condition;
		}
		set {
			_condition = value;
		}
	}

	public List<LearnCost> Cost {
		get {
			return _cost;
		}
		set {
			_cost = value;
		}
	}
#region implemented abstract members of IKeyDefinitionData

	public string GetDefinitionKeyName()
	{
		return Id;
	}

	public void DisposeDefinition()
	{
	}

	public void UpdateOutsideLink()
	{
	}

	public string Id {
		get {
			return id;
		}
		set {
			id = value;
		}
	}

	public string Vfx {
		get {
			return vfx;
		}
		set {
			vfx = value;
		}
	}

	public string Icon {
		get {
			return icon;
		}
		set {
			icon = value;
		}
	}

	public string Name {
		get {
			return name;
		}
		set {
			name = value;
		}
	}

	public string Desc {
		get {
			return desc;
		}
		set {
			desc = value;
		}
	}

	public string SubDesc {
		get {
			return subDesc;
		}
		set {
			subDesc = value;
		}
	}

	public string SimpleDesc {
		get {
			return simpleDesc;
		}
		set {
			simpleDesc = value;
		}
	}

	public BuffIcon Bufficon {
		get {
			return bufficon;
		}
		set {
			bufficon = value;
		}
	}

	public SpeechPanel Spanel {
		get {
			return spanel;
		}
		set {
			spanel = value;
		}
	}

	public PassiveSkillHandlerDefinition Handler {
		get {
			return handler;
		}
		set {
			handler = value;
		}
	}

	public EPROPERTY Property {
		get {
			return _property;
		}
		set {
			_property = value;
		}
	}
#endregion
	public enum BuffIcon {
		UNKNOWN,
		ATK,
		DEF,
		SPD,
	}

	public enum ETYPE {
		NORMAL,
		ULTIMATE,
	}
	/// <summary>
	/// Returns the same value GetDefinitionKeyName later returns, so record-built and remotely
	/// parsed definitions share a key.
	/// </summary>
	public static string GetKeynameFromRecord(Toast.Chameleon.Record r)
	{
		return r.GetString("id");
	}

	/// <summary>
	/// ParseRemote uppercases its input before matching, so "blue" becomes BLUE; an unknown name
	/// leaves the default RED (0).
	/// </summary>
	public enum EPROPERTY {
		RED    = 0,
		BLUE   = 1,
		YELLOW = 2,
	}

	public enum SpeechPanel {
		UNKNOWN,
		BUFF,
		SKILL,
	}


	/// <summary>
	/// Parse given Hashtable to PassiveSkillDefinition Object.
	/// </summary>

	public static PassiveSkillDefinition ParseRemote(Hashtable h)
	{
		// Keys not in the switch are ignored, and absent keys leave defaults: null strings, Level
		// 0, Type NORMAL, Property RED, and null Condition, Cost and Handler.
		PassiveSkillDefinition ret = new PassiveSkillDefinition();
		foreach(string key in h.Keys) {
			switch(key) {
			case "id":
				ret.Id = (string)h[key];
				break;
			case "icon":
				ret.Icon = (string)h[key];
				break;
			case "name":
				ret.Name = (string)h[key];
				break;
			case "desc":
				ret.Desc = (string)h[key];
				break;
			case "class":
				// A null class is skipped, so Class stays null; otherwise it is lowercased, which
				// means HasNewPassive only matches a lowercase battleClass.
				if(h[key] == null) continue;
				ret.Class = ((string)h[key]).ToLower();
				break;
			case "subdesc":
				ret.SubDesc = (string)h[key];
				break;
			case "vfx":
				ret.Vfx = (string)h[key];
				break;
			case "skillhandler_json":
				Hashtable s = h[key] as Hashtable;
				ret.Handler = PassiveSkillHandlerDefinition.Parse(s);
				break;
			case "simpledesc":
				ret.SimpleDesc = (string)h[key];
				break;
			case "bufficon":
				if (h[key] != null)
				{
					// Enum.Parse is case-sensitive and throws ArgumentException for a name that is
					// not a member; only a null value falls back to UNKNOWN.
					ret.Bufficon = (BuffIcon) Enum.Parse(typeof(BuffIcon), (string) h[key]);
				}
				else
				{
					ret.Bufficon = BuffIcon.UNKNOWN;
				}
				break;
			case "speechpanel":
				if(h[key] != null) {
					ret.Spanel = (SpeechPanel)Enum.Parse(typeof(SpeechPanel), (string)h[key]);
				} else {
					ret.Spanel = SpeechPanel.UNKNOWN;
				}
				break;
			case "level":
				// Numbers arrive boxed as float, so the unbox must be to float before truncating
				// to int, for example 3.0f gives 3 and 2.9f gives 2.
				ret.Level = (int)((float)h[key]);
				break;
			case "type":
				string typeStr = (string)h[key];
				// An undefined name leaves Type at NORMAL, its first member.
				if(Enum.IsDefined(typeof(ETYPE), typeStr)) {
					ret.Type = (ETYPE)Enum.Parse(typeof(ETYPE), typeStr);
				}
				break;
			case "unlockcond":
				ret.Condition = UnlockCondition.Parse(h[key] as Hashtable);
				break;
			case "cost":
				ret.Cost = LearnCost.Parse (h [key] as ArrayList);
				break;
			case "property":
				string attrStr = (string)h [key];
				attrStr = attrStr.ToUpper ();
				if (Enum.IsDefined (typeof(EPROPERTY), attrStr)) {
					ret.Property = (EPROPERTY)Enum.Parse (typeof(EPROPERTY), attrStr);
				}
				break;
			}
		}

		return ret;
	}
#region static_helper
	/// <summary>
	/// Clears only _checkedPassiveList, which FindValidPassive and FlushLinkedPassive fill and
	/// AlreadyChecked reads. Call it before a new search pass so ids from the last pass do not read
	/// as already checked.
	/// </summary>
	public static void InitSearchingData()
	{
		_checkedPassiveList.Clear();
	}

	/// <summary>
	/// Ids seen during one HasNewPassive call; that method clears it at its start.
	/// </summary>
	private static HashSet<string> _checkedSet = new HashSet<string>();
	private static HashSet<string> _checkedPassiveList = new HashSet<string>();
	/// <summary>
	/// Snapshot of collected unit ids, rebuilt only by RefreshCollectionData.
	/// </summary>
	private static HashSet<string> _collectedUnitIDList = new HashSet<string>();
	/// <summary>
	/// Empty until RefreshCollectionData runs, and it then holds only the six classes that method
	/// counts; CheckCondition_ClassCount returns false for any class missing here.
	/// </summary>
	private static Dictionary<UnitClassType, int> _classCount = new Dictionary<UnitClassType, int>();

	/// <summary>
	/// The first get loads from DataCaches. Assigning null makes the next get reload.
	/// </summary>
	public static PassiveSkillDefinition[] Passives {
		get {
			if(_passives == null) {
				_passives = DataCaches.Get<PassiveSkillDefinition>();
			}
			return _passives;
		}
		set {
			_passives = value;
		}
	}

	/// <summary>
	/// Walks forward along NextID while each link is available and unlocked, and returns the last
	/// such link. Example: A→B→C, with A and B unlocked and available but C not. The walk adds A, B
	/// and C to _checkedPassiveList, fails at C, and finds B by the backward scan, so resultPSD is
	/// B and isAvailable is true. If B.NextID were "MAX", IsAvailable(B) would fail instead, and
	/// the walk would return A. The recursion depth equals the number of links walked.
	/// </summary>
	public static void FindValidPassive(PassiveSkillDefinition current, ref PassiveSkillDefinition resultPSD, ref bool isAvailable)
	{
		_checkedPassiveList.Add(current.Id);

		if (IsAvailable(current) && PassiveSkillDefinition.PassiveUnlockData.Inst.IsUnlocked(current.id))
		{
			//달성!. 다음 스킬 unlock 조건에 걸렸는지 이후 검색.
			if (!string.IsNullOrEmpty(current.Condition.NextID) && current.Condition.NextID != "MAX")
			{
				// A missing next id makes next null, which ends the walk at current.
				PassiveSkillDefinition next = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(current.Condition.NextID);

				//next_id형 사슬에서 자기자신을 가리키면 종료.
				if (next == null || next == current)
				{
					// Reached when the next id does not resolve or resolves to current itself;
					// current is the end of the walk, and every later link is marked checked.
					resultPSD = current;
					isAvailable = true;
					FlushLinkedPassive(current);
				}
				else
				{
					// Recurses with the same out references, so the deepest call that stops
					// decides both results.
					FindValidPassive(next, ref resultPSD, ref isAvailable);
				}
			}
			else
			{
				//다음 조건이 없으면 자기자신을 반환.
				resultPSD = current;
				isAvailable = true;
				FlushLinkedPassive(current);
			}
		}
		else
		{
			//조건을 달성하지 못해서 앞선 스킬을 찾아본다. 앞선 스킬찾는 비용 꽤 큼...........
			PassiveSkillDefinition prev;
			// TryGetPreviousPassive returns the first entry in Passives whose NextID is
			// current.Id; when several point to current, array order picks one.
			if (TryGetPreviousPassive(current, out prev))
			{
				//존재하면 그걸 넘겨준다.
				resultPSD = prev;
				// Reflects prev's own unlock condition only; whether prev is unlocked is not
				// checked on this path.
				isAvailable = IsAvailable(prev);
				_checkedPassiveList.Add(prev.Id);
				// The flush starts from current, so current itself is not added here; only the
				// links after it are.
				FlushLinkedPassive(current);
			}
			else
			{
				//존재하지 않으면 자기자신을 무효한 상태로 넘겨줌.
				resultPSD = current;
				// With no earlier link, current comes back even though it failed, and isAvailable
				// tells the caller whether only the unlock step is missing.
				isAvailable = IsAvailable(current);
				FlushLinkedPassive(current);
			}
		}
	}

	/// <summary>
	/// Marks every link after current in _checkedSet. It stops at an empty or "MAX" NextID, at an
	/// id that does not resolve, or at a next link whose NextID equals current's, which catches a
	/// definition naming itself.
	/// </summary>
	static void FlushLinks(PassiveSkillDefinition current)
	{
		if(string.IsNullOrEmpty(current.Condition.NextID) || current.Condition.NextID == "MAX") {
			return;
		}
		PassiveSkillDefinition next = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(current.Condition.NextID);
		if(next == null || next.Condition.NextID == current.Condition.NextID) {
			return;
		}
		// Ids added here skip the "new" test in HasNewPassive's loop and go to the flush branch
		// instead.
		_checkedSet.Add(next.Id);
		FlushLinks(next);
	}

	/// <summary>
	/// Returns true on the first passive of the class that is available but not unlocked, or that
	/// is unlocked above level 1 while its next link is available and not unlocked. Unlocked
	/// level-1 passives have their "new" mark cleared as a side effect. Because the method returns
	/// early, level-1 passives later in the array are not cleared in that call.
	/// </summary>
	public static bool HasNewPassive(string battleClass)
	{
		// Returns before clearing _checkedSet, so an empty class leaves the previous call's ids in
		// place.
		if(string.IsNullOrEmpty(battleClass)) return false;
		_checkedSet.Clear();
		int passiveCount = Passives.Length;
		for(int i = 0; i < passiveCount; i++) {
			// Compares against the lowercased Class set by ParseRemote.
			if(Passives[i].Class == battleClass) {
				if(IsAvailable(Passives[i]) && !_checkedSet.Contains(Passives[i].id)) {
					// Marking before the unlock test keeps a later chain flush from revisiting
					// this id.
					_checkedSet.Add(Passives[i].id);
					if(!PassiveUnlockData.Inst.IsUnlocked(Passives[i].Id)) {
						return true;
					}
					else if(Passives[i].Level == 1) {
						// Moves the id from the new list to the old list only when it is still
						// new, so repeated calls do not add it again.
						if(LocalNewController.Shared.IsNew(LocalNewController.NewType.Rune, Passives[i].Id)) {
							LocalNewController.Shared.AddOldList(LocalNewController.NewType.Rune, new string[] { Passives[i].Id });
						}
					}
					else {
						PassiveSkillDefinition prev;
						// prev holds the following link here. TryGetNextPassive returns true even
						// when the lookup gives null, so the null check is needed before
						// IsAvailable.
						if(TryGetNextPassive(Passives[i], out prev) && prev != null && IsAvailable(prev) && !PassiveUnlockData.Inst.IsUnlocked(prev.Id)) {
							return true;
						}
					}
				}
				else {
					// A passive that is unavailable or already seen marks all its later links, so
					// they are not reported as new.
					FlushLinks(Passives[i]);
				}
			}
		}
		return false;
	}

	/// <summary>
	/// True only for ids added since the last InitSearchingData call.
	/// </summary>
	public static bool AlreadyChecked(string id)
	{
		return _checkedPassiveList.Contains(id);
	}

	/// <summary>
	/// Linear scan over Passives; true when any definition names this one as its NextID.
	/// </summary>
	public static bool HasPreviousPassive(PassiveSkillDefinition passive)
	{
		int passiveCount = Passives.Length;
		for(int i = 0; i < passiveCount; i++) {
			if(Passives[i].Condition.NextID == passive.Id) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Same linear scan as HasPreviousPassive, but it returns the first match; prev is null
	/// whenever the result is false.
	/// </summary>
	public static bool TryGetPreviousPassive(PassiveSkillDefinition passive, out PassiveSkillDefinition prev)
	{
		int passiveCount = Passives.Length;
		for(int i = 0; i < passiveCount; i++) {
			if(Passives[i].Condition.NextID == passive.Id) {
				prev = Passives[i];
				return true;
			}
		}

		prev = null;
		return false;
	}

	/// <summary>
	/// A key that exactly names a UnitClassType member (case-sensitive) is checked against
	/// collected class counts. Any other key is looked up as a GET_HERO tracking entry. Example:
	/// "CLA_WARRIOR" with value 3 passes when _classCount holds 3 or more for that class.
	/// </summary>
	static bool CheckCondition(string key, int value)
	{
		if(Enum.IsDefined(typeof(UnitClassType), key)) {
			UnitClassType classType = (UnitClassType)Enum.Parse(typeof(UnitClassType), key);
			return CheckCondition_ClassCount(classType, value);
		}
		return CheckCondition_ClassGet(key, value);
	}

	/// <summary>
	/// Passes when the tracked GET_HERO count for key is at least value, for example value 2
	/// against tracked 2 passes and against 1 fails. A missing tracking type or key gives false.
	/// </summary>
	static bool CheckCondition_ClassGet(string key, int value)
	{
		PlayerTrackingType targetType = PlayerTrackingType.GET_HERO;
		var trackingData = PlayerTrackingData.Get();
		// Only a placeholder; TryGetValue overwrites it, and a miss never reaches the comparison.
		int currentValue = -1;
		if(trackingData.PlayerTrackingList.ContainsKey(targetType)
			&& trackingData.PlayerTrackingList[targetType].TryGetValue(key, out currentValue)) {
			if(value <= currentValue) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Replaces the collected-id set first, because Cache_ClassCount reads it, then overwrites the
	/// count for each of the six listed classes.
	/// </summary>
	public static void RefreshCollectionData()
	{
		_collectedUnitIDList = new HashSet<string>(CollectionData.Get().UnitIDList);

		int count;
		Cache_ClassCount(UnitClassType.CLA_WARRIOR, out count);
		_classCount[UnitClassType.CLA_WARRIOR] = count;
		Cache_ClassCount(UnitClassType.CLA_ARCHER, out count);
		_classCount[UnitClassType.CLA_ARCHER] = count;
		Cache_ClassCount(UnitClassType.CLA_HUNTER, out count);
		_classCount[UnitClassType.CLA_HUNTER] = count;
		Cache_ClassCount(UnitClassType.CLA_PALADIN, out count);
		_classCount[UnitClassType.CLA_PALADIN] = count;
		Cache_ClassCount(UnitClassType.CLA_WIZARD, out count);
		_classCount[UnitClassType.CLA_WIZARD] = count;
		Cache_ClassCount(UnitClassType.CLA_PRIEST, out count);
		_classCount[UnitClassType.CLA_PRIEST] = count;
	}

	/// <summary>
	/// Counts the class's character definitions whose keyname is in _collectedUnitIDList; with 5
	/// definitions of which 2 are collected, value is 2.
	/// </summary>
	static void Cache_ClassCount(UnitClassType type, out int value)
	{
		int count = 0;
		var cachedList = DataCaches.CharacterDefByClass[type];
		for(int i = 0, max = cachedList.Count; i < max; i++) {
			if(_collectedUnitIDList.Contains(cachedList[i].keyname)) {
				++count;
			}
		}
		value = count;
	}

	/// <summary>
	/// Passes when the cached count is at least value; value 0 passes for any counted class, even
	/// with nothing collected.
	/// </summary>
	static bool CheckCondition_ClassCount(UnitClassType type, int value)
	{
		if(!_classCount.ContainsKey(type)) return false;
		if(value <= _classCount[type]) return true;

		return false;
	}

	/// <summary>
	/// Same forward walk and stop rules as FlushLinks, but the ids go into _checkedPassiveList, the
	/// set AlreadyChecked reads.
	/// </summary>
	static void FlushLinkedPassive(PassiveSkillDefinition current)
	{
		if(string.IsNullOrEmpty(current.Condition.NextID) || current.Condition.NextID == "MAX") {
			return;
		}
		PassiveSkillDefinition next = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(current.Condition.NextID);
		if(next == null || next.Condition.NextID == current.Condition.NextID) {
			return;
		}
		_checkedPassiveList.Add(next.Id);
		FlushLinkedPassive(next);
	}

	/// <summary>
	/// A condition counts as absent only when TypeText is empty and TypeValue is 0; otherwise
	/// IsAvailable evaluates TypeTarget against TypeValue.
	/// </summary>
	static bool HasNoCondition(PassiveSkillDefinition psd)
	{
		return string.IsNullOrEmpty(psd.Condition.TypeText) && psd.Condition.TypeValue == 0;
	}

	/// <summary>
	/// Always false for ONLY_HUGE and for a NextID of "MAX"; otherwise it passes when there is no
	/// condition or the class-count or tracking check succeeds.
	/// </summary>
	public static bool IsAvailable(PassiveSkillDefinition psd)
	{
		return psd.Condition.UnlockType != UnlockCondition.ERUNE_UNLOCK_TYPE.ONLY_HUGE
			&& psd.Condition.NextID != "MAX"
			&& (HasNoCondition(psd) || CheckCondition(psd.Condition.TypeTarget, psd.Condition.TypeValue));
	}

	/// <summary>
	/// Compares with "MAX" case-sensitively; the NextID setter only normalizes exactly "max".
	/// </summary>
	public static bool HasNextPassive(PassiveSkillDefinition passive)
	{
		return !string.IsNullOrEmpty(passive.Condition.NextID) && passive.Condition.NextID != "MAX";
	}

	/// <summary>
	/// Returns true whenever a next id is set, even if the lookup returns null, so callers must
	/// null-check next.
	/// </summary>
	public static bool TryGetNextPassive(PassiveSkillDefinition passive, out PassiveSkillDefinition next)
	{
		if(!string.IsNullOrEmpty(passive.Condition.NextID) && passive.Condition.NextID != "MAX") {
			next = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(passive.Condition.NextID);
			return true;
		}
		next = null;
		return false;
	}

	/// <summary>
	/// Returns the level of the last link that can be reached. Example: A(1)→B(2)→C(3), where C has
	/// NextID "MAX". The recursion goes A, B, C, and C returns 3-1 = 2. A link that ends the chain,
	/// or is ONLY_HUGE, counts one level below itself. A link whose next does not resolve, is
	/// ONLY_HUGE, or names itself counts its own level.
	/// </summary>
	public static int FindMaxLevel(PassiveSkillDefinition psd)
	{
		if(string.IsNullOrEmpty(psd.Condition.NextID) || psd.Condition.NextID.ToUpper() == "MAX" || psd.Condition.UnlockType == UnlockCondition.ERUNE_UNLOCK_TYPE.ONLY_HUGE) {
			return psd.Level - 1;
		}
		PassiveSkillDefinition next = LocalDatabase.Shared.GetDefinition<PassiveSkillDefinition>(psd.Condition.NextID);
		if(next == null || next.Condition.NextID == psd.Condition.NextID || next.Condition.UnlockType == UnlockCondition.ERUNE_UNLOCK_TYPE.ONLY_HUGE) {
			return psd.Level;
		}
		return FindMaxLevel(next);
	}
#endregion

	/// <summary>
	/// Holds the trigger condition, its target and value, and the list of functions a passive
	/// applies.
	/// </summary>
	public class PassiveSkillHandlerDefinition
	{
		private PassiveSkillCondition condition;
		private PassiveSkillConditionTarget conditionTarget;
		private float conditionValue;

		public PassiveSkillHandlerDefinition()
		{
			// Created here, so functions is never null after construction, and Parse only appends
			// to it.
			functions = new List<PassiveFunction>();
		}

		public List<PassiveFunction> functions;

		/// <summary>
		/// Mutable settings for one handler function; a key absent from the data leaves the
		/// initializer default, such as prob 1.0, limit_count -1 or summonPosition -150.
		/// </summary>
		public class PassiveFunction
		{
			public string keyId;
			public BaseBuff.BuffType bufftype = BaseBuff.BuffType.OTHERS;
			public BuffIcon Bufficon;

			public float prob = 1.0f;
			public int active_time = -1;
			public PassiveSkillTarget effectFrom = PassiveSkillTarget.ALL;

			private PassiveSkillID id;
			private string skillName;
			private int skillPower = 1;
			/// <summary>
			/// Set only when "skill.power" is a list; SkillPower then keeps its default of 1.
			/// </summary>
			public int[] skillPowerAR;
			public int grade = 1;
			private PassiveSkillTarget target;
			public PassiveSkillTarget effectTarget = PassiveSkillTarget.TARGET;
			public PassiveSkillValueTarget valueTarget;
			public PassiveSkillValueTarget statTarget;
			public PassiveSkillTarget targetstat;

			public bool isOwner;

			private float effectValue;
			private float duration;
			private string vfx;
			public string vfxnode;
			public string avatarCharacter;
			public string avatarWeapon;
			public float avatarSize;

			public bool isMoveLock;
			public bool isResistable;

			public struct SummonStat
			{
				public PassiveSkillValueTarget Base;
				public PassiveSkillValueTarget Target;
				public float val;
			}

			public List<SummonStat> summonStats;

			private string stringValue;
			private string elseStringValue;
			public float valueGreater = -1;
			public float valueLess = -1;
			public string label;
			public float limit_time;
			public int limit_count = -1;
			public float tickDelta = 1.0f;

			public float delayTime;

			public bool isAntiResist;
			public bool isStackable;
			public string targetKey = string.Empty;
			public string inRange;
			public string outRange;
			public float rangeValue = -1;
			public float summonPosition = -150.0f;
			public int summonMax = -1;
			public bool isIgnoreTimeScale;
			public uint hashcode = 0;
			/// <summary>
			/// Set by Parse from AddStateDefinition.GetHashCode(SkillName); hashcode is not set
			/// there.
			/// </summary>
			public uint checkHashcode = 0;

			/// <summary>
			/// MemberwiseClone is shallow, so a clone shares the skillPowerAR array and summonStats
			/// list with the original.
			/// </summary>
			public PassiveFunction Clone()
			{
				PassiveFunction pfun = (PassiveFunction)this.MemberwiseClone();
				return pfun;
			}


			public PassiveSkillID Id {
				get {
					return id;
				}
				set {
					id = value;
				}
			}

			public string SkillName {
				get {
					return skillName;
				}
				set {
					skillName = value;
				}
			}

			public int SkillPower {
				get {
					return skillPower;
				}
				set {
					skillPower = value;
				}
			}

			public PassiveSkillTarget Target {
				get {
					return target;
				}
				set {
					target = value;
				}
			}

			public float EffectValue {
				get {
					return effectValue;
				}
				set {
					effectValue = value;
				}
			}

			public float Duration {
				get {
					return duration;
				}
				set {
					duration = value;
				}
			}

			public string Vfx {
				get {
					return vfx;
				}
				set {
					vfx = value;
				}
			}

			public string StringValue {
				get {
					return stringValue;
				}
				set {
					stringValue = value;
				}
			}

			public string ElseStringValue {
				get {
					return elseStringValue;
				}
				set {
					elseStringValue = value;
				}
			}
		}

		public enum PassiveSkillCondition
		{
			ALWAYS,
			BLOCK_USE,
			BLOCK_USE_HIGHER,
			BLOCK_USE_LOWER,
			HP_LOWER,
			HP_HIGHER,
			ENHANCE,
			ACCEL,
			RESIST,
			HEAL,
			WEAKEN,
			SLOW,
			BLEED,
			STUN,
			EXPOSE,
			DEFENSE,
			STACK_NORMAL_ATTACK,
			PROB_BLOCK_USE_INDP,
			PROB_BLOCK_USE_LINK,
			PROB_NOMAL_ATTACK,
		}

		public enum PassiveSkillConditionTarget {
			ONESELF,
			ENEMY_ONHIT,
			ALLY,
		}

		public enum PassiveSkillID
		{
			UNKNOWN,
			AtkDmg,
			AtkSpd,
			DmgManipulate,
			DmgManipulateNormal,
			DmgManipulateMagic,
			DmgManipulateValue,
			DmgManipulateNeutral,
			DmgManipulateHero,
			HP,
			DmgNormal,
			DmgMagic,
			Stun,
			BlockGen,
			UseSkill,
			UseSkillWithoutAni,
			UseSkillAniCancel,
			Purify,
			SPManipulateIndp,
			SPManipulateLink,
			Barrier,
			Summon,
			Mirror,
			PENETRATE_DEF,
			PENETRATE_RST,
			CRIT_PROB,
			CRIT_DMG,
			VAMP,
			CHECK_BUFF,
			CHECK_BUFF_ALWAYS,
			SPCheckOver,
			SPCheckBelow,
			BuffChecker,
			DebuffChecker,
			TIMER,
			TIMER_ONCE,
			ChainTimer,
			BuffTimer,
			DebuffTimer,
			EnemyBuffTimer,
			EnemyDebuffTimer,
			AttackTimer,
			NormalAttackTimer,
			CritAttackTimer,
			HealTimer,
			Avatar,
			ChangeSkill,
			ChangeBlock,
			ChangePower,
			Def,
			Rst,
			ResistKnockBack,
			ResistDebuff,
			ResistStun,
			InterruptBuff,
			HealAmount,
			Resilience,
			Substitute,
			Resurrection,
			COUNT,
			Purge,
			APPLY,
			Thorns,
			CriticalCheck,
			GenderCheck,
			Entangle,
			Dodge,
			DodgeCount,
			NormalCount,
			MagicCount,
			HitRate,
			Delay,
			NearDeath,
			DeathCheck,
			StunCheck,
			ChangeWorldRule,
			UseChain,
			SisChange,
			SisTimer,
			StatTimer,
			StatTimer_ONCE,
			SisExcept,
			ChangeRoust,
			CheckStat,
			UnlockGuardian,
			SoulBoundBarrier,
			RPManipulate,
			NoReward,
			AURA,
			CHECK_RANGE,
			RangeTimer,
			HP_EXTEND,
			IGNORE_DEF,
			IGNORE_RST,
			CriticalTimer,
			MotionSpeed,
			SET_INVISIBLE,
			VFX,
			Force_Kill,
			BaseAttack_Timer,
			ForceRemoveBuffs,
			Pull,
			Push,
			Fly,
			ModifyDuration
		}

		public enum PassiveSkillTarget {
			ALL,
			ONESELF,
			ALLY,
			ALLY_FRONT,
			ALLY_BACK,
			ENEMY,
			ENEMY_FRONT,
			ENEMY_BACK,
			ENEMY_ONHIT,
			ON_HEAL,
			LEADER,
			TARGET,
			ALLY_EXCEPT,
			ALL_EXCEPT,
			GUARDIAN,
			ADDSTATE_KEY,
			SUMMONER,
			SUMMONED_CREATURES,
			STAT_TARGET,
			OWNER,
		}

		public enum PassiveSkillValueTarget
		{
			UNKNOWN,
			//constant
			AtkDmg,
			CRIT_PROB,
			CRIT_DMG,
			PENETRATE_DEF,
			PENETRATE_RST,
			HP,
			DealtHP,
			MAXHP,
			CurrentHP,
			Def,
			Rst,
			DODGE,
			HITRATE,
			VAMP,

			//base
			BaseAtkDmg,
			BaseDef,
			BaseRst,
		}


		public PassiveSkillCondition Condition {
			get {
				return condition;
			}
			set {
				condition = value;
			}
		}

		public PassiveSkillConditionTarget ConditionTarget {
			get {
				return conditionTarget;
			}
			set {
				conditionTarget = value;
			}
		}

		public float ConditionValue {
			get {
				return conditionValue;
			}
			set {
				conditionValue = value;
			}
		}


		/// <summary>
		/// Reads the table's keys through DashExtension.GetKeyArray. "function" builds one
		/// PassiveFunction per entry, the condition keys fill the handler's own fields, and other
		/// keys are ignored.
		/// </summary>
		public static PassiveSkillHandlerDefinition Parse(Hashtable h)
		{
			PassiveSkillHandlerDefinition ret = new PassiveSkillHandlerDefinition();
			string[] PassiveSkillHandlerDefinitionKeys = DashExtension.GetKeyArray(h);
			int passivekeycount = PassiveSkillHandlerDefinitionKeys.Length;
			for(int i = 0; i < passivekeycount; i++) {
				switch(PassiveSkillHandlerDefinitionKeys[i]) {
				case "function":
					ArrayList passiveParams = h[PassiveSkillHandlerDefinitionKeys[i]] as ArrayList;

					// Each element is cast to Hashtable by the foreach, so an entry of another
					// type throws InvalidCastException.
					foreach(Hashtable passiveparam in passiveParams) {
						PassiveFunction newPassiveFunc = new PassiveFunction();
						foreach(string passiveparamKey in passiveparam.Keys) {
							switch(passiveparamKey) {
							case "id":
								// An undefined id becomes UNKNOWN instead of throwing.
								if(Enum.IsDefined(typeof(PassiveSkillID), (string)passiveparam[passiveparamKey])) {
									newPassiveFunc.Id = (PassiveSkillID)Enum.Parse(typeof(PassiveSkillID), (string)passiveparam[passiveparamKey]);
								} else {
									newPassiveFunc.Id = PassiveSkillID.UNKNOWN;
								}
								break;
							case "label":
								newPassiveFunc.label = (string)passiveparam[passiveparamKey];
								break;
							case "skill.name":
								newPassiveFunc.SkillName = (string)passiveparam[passiveparamKey];
								// The hash is stored next to the name so later matching can
								// compare numbers.
								newPassiveFunc.checkHashcode = AddStateDefinition.GetHashCode(newPassiveFunc.SkillName);
								break;
							case "skill.power":
								object val = passiveparam[passiveparamKey];
								// A single float sets SkillPower, while a list fills skillPowerAR;
								// any other type is ignored.
								if(val is float) {
									newPassiveFunc.SkillPower = (int)((float)passiveparam[passiveparamKey]);
								} else if(val is ArrayList) {
									ArrayList ar = val as ArrayList;
									newPassiveFunc.skillPowerAR = new int[ar.Count];
									for(int j = 0; j < ar.Count; ++j) {
										// Each entry is truncated, so [1.0, 2.0, 3.9] becomes [1,
										// 2, 3].
										newPassiveFunc.skillPowerAR[j] = (int)((float)ar[j]);
									}
								}

								break;
							case "target":
								// An undefined name leaves Target at ALL, its first member.
								if(Enum.IsDefined(typeof(PassiveSkillTarget), (string)passiveparam[passiveparamKey])) {
									newPassiveFunc.Target = (PassiveSkillTarget)Enum.Parse(typeof(PassiveSkillTarget), (string)passiveparam[passiveparamKey]);
								}
								break;
							case "value.target":
								if(Enum.IsDefined(typeof(PassiveSkillValueTarget), (string)passiveparam[passiveparamKey])) {
									newPassiveFunc.valueTarget = (PassiveSkillValueTarget)Enum.Parse(typeof(PassiveSkillValueTarget), (string)passiveparam[passiveparamKey]);
								}
								break;

							case "stat.target":
								if(Enum.IsDefined(typeof(PassiveSkillValueTarget), (string)passiveparam[passiveparamKey])) {
									newPassiveFunc.statTarget = (PassiveSkillValueTarget)Enum.Parse(typeof(PassiveSkillValueTarget), (string)passiveparam[passiveparamKey]);
								}
								break;
							case "target.stat":
								if(Enum.IsDefined(typeof(PassiveSkillTarget), (string)passiveparam[passiveparamKey])) {
									newPassiveFunc.targetstat = (PassiveSkillTarget)Enum.Parse(typeof(PassiveSkillTarget), (string)passiveparam[passiveparamKey]);
								}
								break;
							case "is.owner":
								newPassiveFunc.isOwner = (bool)passiveparam[passiveparamKey];
								break;
							case "effect.target":
								if(Enum.IsDefined(typeof(PassiveSkillTarget), (string)passiveparam[passiveparamKey])) {
									// An undefined name falls back to TARGET, the same as the
									// field's initializer.
									newPassiveFunc.effectTarget = (PassiveSkillTarget)Enum.Parse(typeof(PassiveSkillTarget), (string)passiveparam[passiveparamKey]);
								} else {
									newPassiveFunc.effectTarget = PassiveSkillTarget.TARGET;
								}
								break;
							case "value":
								newPassiveFunc.EffectValue = (float)passiveparam[passiveparamKey];
								break;
							case "value.greater":
								newPassiveFunc.valueGreater = (float)passiveparam[passiveparamKey];
								break;
							case "value.less":
								newPassiveFunc.valueLess = (float)passiveparam[passiveparamKey];
								break;
							case "string.value":
								newPassiveFunc.StringValue = (string)passiveparam[passiveparamKey];
								break;
							case "else.string":
								newPassiveFunc.ElseStringValue = (string)passiveparam[passiveparamKey];
								break;
							case "in.range":
								newPassiveFunc.inRange = (string)passiveparam[passiveparamKey];
								break;
							case "out.range":
								newPassiveFunc.outRange = (string)passiveparam[passiveparamKey];
								break;
							case "range.value":
								newPassiveFunc.rangeValue = (float)passiveparam[passiveparamKey];
								break;
							case "duration":
								newPassiveFunc.Duration = (float)passiveparam[passiveparamKey];
								break;
							case "vfx":
								newPassiveFunc.Vfx = (string)passiveparam[passiveparamKey];
								break;
							case "vfx.node":
								newPassiveFunc.vfxnode = (string)passiveparam[passiveparamKey];
								break;
							case "avatar.character":
								newPassiveFunc.avatarCharacter = (string)passiveparam[passiveparamKey];
								break;
							case "avatar.weapon":
								newPassiveFunc.avatarWeapon = (string)passiveparam[passiveparamKey];
								break;
							case "avatar.size":
								newPassiveFunc.avatarSize = (float)passiveparam[passiveparamKey];
								break;
							case "move.lock":
								newPassiveFunc.isMoveLock = (bool)passiveparam[passiveparamKey];
								break;
							case "active.prob":
								newPassiveFunc.prob = (float)passiveparam[passiveparamKey];
								break;
							case "active.time":
								newPassiveFunc.active_time = (int)((float)passiveparam[passiveparamKey]);
								break;
							case "ResistCleanse":
								newPassiveFunc.isResistable = (bool)passiveparam[passiveparamKey];
								break;
							case "limit.time":
								newPassiveFunc.limit_time = (float)passiveparam[passiveparamKey];
								break;
							case "limit.count":
								newPassiveFunc.limit_count = (int)((float)passiveparam[passiveparamKey]);
								break;
							case "tick":
								newPassiveFunc.tickDelta = (float)passiveparam[passiveparamKey];
								break;
							case "delay.time":
								newPassiveFunc.delayTime = (float)passiveparam[passiveparamKey];
								break;
							case "anti.resist":
								newPassiveFunc.isAntiResist = (bool)passiveparam[passiveparamKey];
								break;
							case "stackable":
								newPassiveFunc.isStackable = (bool)passiveparam[passiveparamKey];
								break;
							case "buff.type":
								if(Enum.IsDefined(typeof(BaseBuff.BuffType), (string)passiveparam[passiveparamKey])) {
									newPassiveFunc.bufftype = (BaseBuff.BuffType)Enum.Parse(typeof(BaseBuff.BuffType), (string)passiveparam[passiveparamKey]);
								}
								break;
							case "effect.from":
								if(Enum.IsDefined(typeof(PassiveSkillTarget), (string)passiveparam[passiveparamKey])) {
									newPassiveFunc.effectFrom = (PassiveSkillTarget)Enum.Parse(typeof(PassiveSkillTarget), (string)passiveparam[passiveparamKey]);
								} else {
									newPassiveFunc.effectFrom = PassiveSkillTarget.ALL;
								}
								break;
							case "summon.stat":
								ArrayList summonparam = passiveparam[passiveparamKey] as ArrayList;
								// A non-list value leaves summonStats null.
								if(summonparam == null) break;
								newPassiveFunc.summonStats = new List<PassiveFunction.SummonStat>();
								foreach(Hashtable statParam in summonparam) {
									PassiveFunction.SummonStat statinfo = new PassiveFunction.SummonStat();
									// statinfo is a struct, so it is filled completely before
									// being copied into the list; unknown stat keys are ignored.
									foreach(string statkey in statParam.Keys) {
										switch(statkey) {
										case "base":
											if(Enum.IsDefined(typeof(PassiveSkillValueTarget), (string)statParam[statkey])) {
												statinfo.Base = (PassiveSkillValueTarget)Enum.Parse(typeof(PassiveSkillValueTarget), (string)statParam[statkey]);
											} else {
												statinfo.Base = PassiveSkillValueTarget.UNKNOWN;
											}
											break;
										case "target":
											if(Enum.IsDefined(typeof(PassiveSkillValueTarget), (string)statParam[statkey])) {
												statinfo.Target = (PassiveSkillValueTarget)Enum.Parse(typeof(PassiveSkillValueTarget), (string)statParam[statkey]);
											} else {
												statinfo.Target = PassiveSkillValueTarget.UNKNOWN;
											}
											break;

										case "value":
											statinfo.val = (float)statParam[statkey];
											break;
										}
									}
									newPassiveFunc.summonStats.Add(statinfo);
								}
								break;
							case "summon_max":
								newPassiveFunc.summonMax = (int)((float)passiveparam[passiveparamKey]);
								break;
							case "grade":
								newPassiveFunc.grade = (int)((float)passiveparam[passiveparamKey]);
								break;
							case "target_key":
								newPassiveFunc.targetKey = (string)passiveparam[passiveparamKey];
								break;
							case "summon_position":
								newPassiveFunc.summonPosition = (float)passiveparam[passiveparamKey];
								break;
							case "Ignore_Time_Scale":
								newPassiveFunc.isIgnoreTimeScale = (bool)passiveparam[passiveparamKey];
								break;
							}
						}

						// After parsing, label is never null or empty.
						if(string.IsNullOrEmpty(newPassiveFunc.label)) {
							newPassiveFunc.label = "_";
						}

						ret.functions.Add(newPassiveFunc);
					}


					break;
				case "condition":
					// An undefined name leaves Condition at ALWAYS.
					if(Enum.IsDefined(typeof(PassiveSkillCondition), (string)h[PassiveSkillHandlerDefinitionKeys[i]])) {
						ret.Condition = (PassiveSkillCondition)Enum.Parse(typeof(PassiveSkillCondition), (string)h[PassiveSkillHandlerDefinitionKeys[i]]);
					}
					break;
				case "condition.target":
					if(Enum.IsDefined(typeof(PassiveSkillConditionTarget), (string)h[PassiveSkillHandlerDefinitionKeys[i]])) {
						ret.ConditionTarget = (PassiveSkillConditionTarget)Enum.Parse(typeof(PassiveSkillConditionTarget), (string)h[PassiveSkillHandlerDefinitionKeys[i]]);
					}
					break;
				case "condition.value":
					ret.ConditionValue = (float)h[PassiveSkillHandlerDefinitionKeys[i]];
					break;
				}
			}
			return ret;
		}
	}

	/// <summary>
	/// Parsed from "unlockcond"; NextID links a definition to the next one in its chain, and "MAX"
	/// marks the end.
	/// </summary>
	public class UnlockCondition
	{
		private ERUNE_UNLOCK_TYPE _unlockType;

		private string _nextID;
		private string _typeText;
		private string _typeTarget;
		private int _typeValue;

		public UnlockCondition() {
		}

		public ERUNE_UNLOCK_TYPE UnlockType {
			get {
				return _unlockType;
			}
			set {
				_unlockType = value;
			}
		}

		public string NextID {
			get {
				return _nextID;
			}
			set {
				// Only exactly lowercase "max" is uppercased; "Max" stays as given, and only
				// FindMaxLevel compares without regard to case.
				if(value == "max") {
					value = value.ToUpper();
				}
				_nextID = value;
			}
		}

		public string TypeText {
			get {
				return _typeText;
			}
			set {
				_typeText = value;
			}
		}

		public int TypeValue {
			get {
				return _typeValue;
			}
			set {
				_typeValue = value;
			}
		}

		public string TypeTarget {
			get {
				return _typeTarget;
			}
			set {
				_typeTarget = value;
			}
		}

		public static UnlockCondition Parse(Hashtable h)
		{
			UnlockCondition ret = new UnlockCondition();
			foreach(string key in h.Keys) {
				switch(key) {
				case "type":
					string typeStr = (string)h[key];
					// An undefined name leaves NONE, which with level 1 counts as a basic skill in
					// LoadDefaultData.
					if(Enum.IsDefined(typeof(ERUNE_UNLOCK_TYPE), typeStr)) {
						ret.UnlockType = (ERUNE_UNLOCK_TYPE)Enum.Parse(typeof(ERUNE_UNLOCK_TYPE), typeStr);
					}
					break;
				case "next_id":
					ret.NextID = (string)h[key];
					break;
				case "type_text":
					ret.TypeText = (string)h[key];
					break;
				case "type_value":
					// Numbers arrive boxed as float, and the cast truncates them.
					ret.TypeValue = (int)((float)h[key]);
					break;
				case "type_target":
					ret.TypeTarget = (string)h[key];
					break;
				}
			}

			return ret;
		}

		public enum ERUNE_UNLOCK_TYPE {
			NONE,
			SEPARATE,
			SPECIFIC,
			ONLY_HUGE,
		}
	}

	/// <summary>
	/// One price entry for learning a passive: a currency type and an amount.
	/// </summary>
	public class LearnCost
	{
		public enum ETYPE {
			HONOR,
			GOLD,
		}

		private ETYPE _type;
		private int _value;

		public ETYPE Type {
			get {
				return _type;
			}
			set {
				_type = value;
			}
		}

		public int Value {
			get {
				return _value;
			}
			set {
				_value = value;
			}
		}

		/// <summary>
		/// Maps the cost type to the icon sprite name shown for it.
		/// </summary>
		public string IconImageName {
			get {
				if(Type == ETYPE.GOLD) {
					return "ui_icon_coin_01";
				} else if(Type == ETYPE.HONOR) {
					return "ui_icon_fame_01";
				}
				return null;
			}
		}

		public static List<LearnCost> Parse(ArrayList arr)
		{
			List<LearnCost> retCost = new List<LearnCost>();
			foreach(Hashtable tbl in arr) {

				LearnCost cost = new LearnCost();
				foreach(string key in tbl.Keys) {

					switch(key) {
					case "type":
						// Uppercased so "gold" matches GOLD; an undefined name leaves HONOR, the
						// first member.
						string typeStr = ((string)tbl[key]).ToUpper();
						if(Enum.IsDefined(typeof(ETYPE), typeStr)) {
							cost.Type = (ETYPE)Enum.Parse(typeof(ETYPE), typeStr);
						}
						break;
					case "value":
						cost.Value = (int)((float)tbl[key]);
						break;
					}
				}
				// Every table yields an entry, so an empty table adds HONOR with value 0.
				retCost.Add(cost);
			}

			return retCost;
		}
	}

	/// <summary>
	/// Lazily created singleton that holds the unlocked passive ids and keeps them in PlayerPrefs.
	/// </summary>
	public class PassiveUnlockData
	{
		private const string kUNLOCK_DATA_FILE_NAME = "passive_skill_unlock_info";

		private static PassiveSkillDefinition.PassiveUnlockData _inst;

		//unlocked saving data

		private ArrayList _info;

		public static PassiveUnlockData Inst {
			get {
				if(_inst == null) {
					_inst = new PassiveUnlockData();
				}
				return _inst;
			}
		}

		private PassiveUnlockData()
		{
		}

		/// <summary>
		/// The first access loads the data and then saves it at once, so defaults computed on a
		/// first run are persisted. _info is set before the save, so the save's read of Info does
		/// not reload.
		/// </summary>
		private ArrayList Info {
			get {
				if(_info == null) {
					_info = LoadUnlockSkillData();
					SaveUnlockSkillData();
				}
				return _info;
			}
		}

		public bool IsUnlocked(string Id)
		{
			// ArrayList.Contains compares with Equals, so ids match as strings.
			return Info.Contains(Id);
		}

		public void SetUnlock(string Id)
		{
			// Avoids duplicates, but the data is saved on every call, even when the id was already
			// present.
			if(!IsUnlocked(Id)) {
				Info.Add(Id);
			}
			SaveUnlockSkillData();
		}


		/// <summary>
		/// Removes the saved key and drops the list, so the next Info access rebuilds defaults from
		/// Passives.
		/// </summary>
		public static void DeleteUnlockSkillData()
		{
			PlayerPrefs.DeleteKey(kUNLOCK_DATA_FILE_NAME);
			if(Inst._info != null) {
				Inst._info.Clear();
			}
			Inst._info = null;
		}

		private ArrayList LoadUnlockSkillData()
		{
			string info = PlayerPrefs.GetString(kUNLOCK_DATA_FILE_NAME, null);
			// A missing or empty saved string falls back to defaults.
			if(string.IsNullOrEmpty(info)) {
				return LoadDefaultData();
			}

			ArrayList decoded = JSON.JsonDecode(info) as ArrayList;
			// An empty saved array is treated like no data, and defaults are rebuilt.
			if(decoded.Count == 0) {
				return LoadDefaultData();
			}
			return decoded;
		}

		private void SaveUnlockSkillData()
		{
			PlayerPrefs.SetString(kUNLOCK_DATA_FILE_NAME, JSON.JsonEncode(Info, false));
		}

		/// <summary>
		/// Unlocks every basic or available passive and marks it old without an alert. Class-count
		/// conditions read _classCount at this moment, so they fail if RefreshCollectionData has
		/// not run yet.
		/// </summary>
		private ArrayList LoadDefaultData()
		{
			int len = Passives.Length;
			ArrayList retAr = new ArrayList();
			for(int i = 0; i < len; i++) {
				if(IsBasicSkill(Passives[i])) {
					retAr.Add(Passives[i].Id);
					LocalNewController.Shared.AddOldListNoAlert(LocalNewController.NewType.Rune, new string[] { Passives[i].Id });
				} else if(IsAvailableSkill(Passives[i])) {
					retAr.Add(Passives[i].Id);
					LocalNewController.Shared.AddOldListNoAlert(LocalNewController.NewType.Rune, new string[] { Passives[i].Id });
				}
			}
			return retAr;
		}

		/// <summary>
		/// Level 1 with unlock type NONE counts as basic, whatever its other conditions.
		/// </summary>
		private bool IsBasicSkill(PassiveSkillDefinition psd)
		{
			return (psd.Level == 1
				&& psd.Condition.UnlockType == PassiveSkillDefinition.UnlockCondition.ERUNE_UNLOCK_TYPE.NONE);
		}

		/// <summary>
		/// Unlike IsAvailable, this has no "MAX" check, so the last link of a chain can be unlocked
		/// by default.
		/// </summary>
		public bool IsAvailableSkill(PassiveSkillDefinition psd)
		{
			return (psd.Condition.UnlockType != UnlockCondition.ERUNE_UNLOCK_TYPE.ONLY_HUGE
				&& (HasNoCondition(psd) || CheckCondition(psd.Condition.TypeTarget, psd.Condition.TypeValue)));
		}
	}
}
