/*
 * This per-unit component holds every buff on its BattleUnit. ApplyNewBuff runs resist rolls,
 * interrupt charges and timer triggers, then AddBuff either refreshes a non-stackable buff with
 * the same uniqueID or attaches and begins the new one. AdvanceTime ticks each buff, removes and
 * cleans up DEAD ones, and counts down named limit timers. RemoveBuff and the Clear methods mark
 * buffs DEAD, leaving removal and cleanup to the next AdvanceBuffs.
 */
using UnityEngine;
using System.Collections.Generic;

using CodeStage.AntiCheat.ObscuredTypes;

public class UnitBuffManager : MonoBehaviour
{
	public event PassiveBuffInvokeDelegate OnPassiveTriger;

	private BattleUnit unit;

	public BattleUnit Unit
	{
		get { return unit; }
	}

	private List<BaseBuff> _buffs = new List<BaseBuff>();

	private Dictionary<BaseBuff.BuffNameType, List<BaseBuff>> buffNameTable = new Dictionary<BaseBuff.BuffNameType, List<BaseBuff>>();
	private Dictionary<string, List<BaseBuff>> buffGroupTable = new Dictionary<string, List<BaseBuff>>();

	/// <summary>
	/// Named cooldowns in seconds: a key is running while its value is 0 or more and stops counting
	/// once it drops below zero.
	/// </summary>
	private Dictionary<string, float> limitTimes = new Dictionary<string, float>();

	/// <summary>
	/// Timers keyed by hash; AddTimer keeps the first timer for a hash and ignores later ones.
	/// </summary>
	private Dictionary<uint, TimerBuff> hashTimerDic = new Dictionary<uint, TimerBuff>();

	private void Awake() {
		// Unit stays null when the GameObject has no BattleUnit.
		unit = gameObject.GetComponent<BattleUnit>();
	}

	void Start () {

	}

	public void Dispose()
	{
		// Leaves the list null, which AdvanceBuffs, SetDurationWithSubname and FindBuff test for.
		Reset();
		unit = null;

		_buffs = null;
	}

	public void Reset()
	{
		// Disposes without calling HandleActiveEnded, so subclass end logic, such as HPExtnedBuff
		// taking back HP, does not run.
		foreach (BaseBuff buff in _buffs) buff.Dispose();
		_buffs.Clear();
	}
	

	/** Update manager with given time elapsed. */
	public void AdvanceTime(float dt_sec)
	{
		// advance buffs
		AdvanceBuffs(dt_sec);
		// Limit timers count down after the buffs have advanced.
		AdvanceLimitTime (dt_sec);
	}

	// 새로운 버프를 입력 받은뒤 프로세싱한다.
	// AddBuff()는 내부 프로세싱 담당하고, ApplyNewBuff는 외부 관계를 포함한 프로세싱을 한다
	// return value로 버프가 성공적으로 적용되었는지를 알려준다. 

	public bool ApplyNewBuff_WithUnitAttackSpeed(BaseBuff new_buff, float speed = -1)
	{
		// A positive speed sets effectSpeed directly. Otherwise the unit's MotionSpeed is used
		// when BaseProps exist, and effectSpeed keeps its value when they do not.
		if (speed > 0) {
			new_buff.effectSpeed = speed;
		} else {
			if (Unit.BaseProps != null) {
				new_buff.effectSpeed = Unit.MotionSpeed;
			}
		}

		return ApplyNewBuff (new_buff);
	}

	public bool ApplyNewBuff(BaseBuff new_buff, bool supress_update_group = false) {
		// The countdown speed always follows the unit's current motion speed.
		new_buff.buffSpeed = Unit.GetSaftyMotionSpeed ();

		// 기상력 체크
		if (new_buff.IsDebuff) {
			// ResistDebuff acts as a probability: 0.3 rejects about 30% of debuffs unless
			// isAntiResist is set. On rejection, each active RESIST_DEBUFF buff's stringValue is
			// invoked.
			float r = Random.Range (0f, 1f);

			if (r <= Unit.ResistDebuff && !new_buff.isAntiResist) {
				List<BaseBuff> debuffs = this.GetBuffwithName(BaseBuff.BuffNameType.RESIST_DEBUFF);

				if (debuffs.Count > 0) {
					foreach (StatBuff buff in debuffs) {
						PassiveSkillHandler.InvokeOtherAddstate (buff.stringValue, unit);
					}
				}

				return false;
			}
		}

		if (new_buff.IsBuff) {
			List<BaseBuff> buffs = this.GetBuffwithName(BaseBuff.BuffNameType.INTERRUPT_BUFF);

			if (buffs.Count > 0) {
				foreach (StatBuff buff in buffs) {
					// An INTERRUPT_BUFF with time left or unlimited duration and a nonzero
					// activeCount blocks the new buff. A count of -1 is unlimited; otherwise one
					// charge is spent and the interrupt is removed at zero. The return means only
					// the first eligible interrupt is consumed.
					if (buff.leftActiveDurationSec > 0 || buff.leftActiveDurationSec == -1) {
						if (buff.activeCount != 0) {
							buff.activeCount = buff.activeCount == -1 ? -1 : --buff.activeCount;

							if (buff.activeCount == 0) {
								unit.BuffManager.RemoveBuff (buff.uniqueID);
							}

							return false;
						}
					}
				}
			}
		}

		//경직 기상체크
		if (new_buff.GetType() == typeof(StunDebuff)) {
			// The type match is exact, so subclasses of StunDebuff skip this roll against
			// ResistStun.
			float r = Random.Range (0f, 1f);

			if (r <= Unit.ResistStun) {
				List<BaseBuff> stunguards = this.GetBuffwithName(BaseBuff.BuffNameType.RESIST_STUN);

				if (stunguards.Count > 0) {
					foreach (StatBuff buff in stunguards) {
						PassiveSkillHandler.InvokeOtherAddstate (buff.stringValue, unit);
					}
				}

				return false;
			}
		}

		// This unit's BUFF_TIMER buffs fire on new buffs when isBuff is set and on new debuffs
		// otherwise, gated by GetIsActable. An activeTime of -1 is unlimited; otherwise each
		// firing counts down, and the timer is removed at zero.
		List<BaseBuff> buffTimers = this.GetBuffwithName(BaseBuff.BuffNameType.BUFF_TIMER);

		if (buffTimers.Count > 0) {
			foreach (BuffTimerBuff timer in buffTimers) {
				if (new_buff.IsBuff && timer.isBuff || new_buff.IsDebuff && !timer.isBuff) {
					if (timer.GetIsActable ()) {
						PassiveSkillHandler.InvokeOtherAddstate (timer.stringValue, unit);
	
						if (timer.activeTime != -1) {
							timer.activeTime--;

							if (timer.activeTime == 0) {
								unit.BuffManager.RemoveBuff (timer.uniqueID);
							}
						}
					}
				}
			}
		}

		if (new_buff.IsBuff) {
			// ENEMY_BUFF_TIMER buffs held by opposing units fire on that enemy whenever this unit
			// gains a buff.
			List<BattleUnit> units = BattleWorldManager.Shared.GetUnits (Unit.OppositeArmySide, true);

			foreach (BattleUnit u in units) {
				var enemyBuffTimers = u.BuffManager.GetBuffwithName (BaseBuff.BuffNameType.ENEMY_BUFF_TIMER);

				if (enemyBuffTimers.Count > 0) {
					foreach (EnemyBuffTimerBuff timer in enemyBuffTimers) {
						if (timer.GetIsActable () && timer.isBuff) {
							PassiveSkillHandler.InvokeOtherAddstate (timer.stringValue, u);
	
							if (timer.activeTime != -1) {
								timer.activeTime--;

								if (timer.activeTime == 0) {
									u.BuffManager.RemoveBuff (timer.uniqueID);
								}
							}
						}
					}
				}
			}
		}

		// The triggers above and OnPassiveTriger run even when AddBuff only refreshes an existing
		// buff and returns false.
		bool rt = AddBuff(new_buff, supress_update_group);

		if (OnPassiveTriger != null) OnPassiveTriger(new_buff);

		return rt;
	}

	void UpdateUnitAction(BaseBuff new_buff)
	{
		// Only MOTION_SPEED buffs refresh the skill state, both when added and when cleaned up.
		if (new_buff.BuffName == BaseBuff.BuffNameType.MOTION_SPEED) {
			Unit.ActionManager.UpdateSkillState ();
		}
	}

	/// <summary>
	/// Marks every entry with the id DEAD at zero duration. Only entries of exactly TimerBuff type
	/// end at once; the rest end when AdvanceBuffs cleans them up.
	/// </summary>
	public void RemoveBuff(string unique_id) {
		int count = _buffs.Count;
		int i = 0;

		// j only bounds the number of passes and i indexes; nothing leaves the list here, so i
		// moves on after each entry, a match included.
		for (int j = 0; j < count; ++j) {
			BaseBuff buff = _buffs[i];

			if (buff.uniqueID == unique_id) {
				_buffs[i].leftActiveDurationSec = 0;
				_buffs[i].currentState = BaseBuff.State.DEAD;

				if (_buffs[i].GetType() == typeof(TimerBuff)) {
					_buffs[i].HandleActiveEnded();
				}
			}
			i++;
		}
	}

	/// <summary>
	/// Sets the duration of every buff whose id contains sub_id; the default 0 makes them DEAD on
	/// the next tick, and -1 makes them unlimited. Stops at the first null buff or null id.
	/// </summary>
	public void SetDurationWithSubname(string sub_id, float newDuration = 0f) {
		if (_buffs == null) return;

		int count = _buffs.Count;
		int i = 0;

		for (int j = 0; j < count; ++j) {
			BaseBuff buff = _buffs[i];

			if (buff == null || buff.uniqueID == null) return;

			if (buff.uniqueID.Contains(sub_id)) {
				buff.leftActiveDurationSec = newDuration;
			}

			i++;
		}
	}

	// 현재 보유한 버프 중 찾는 것이 있는가 ?
	public bool FindBuff (string unique_id)
	{
		// Exact id match that still finds DEAD entries not yet removed by AdvanceBuffs.
		if (_buffs == null) return false;

		int count = _buffs.Count;
		int i = 0;


		for (int j = 0; j < count; ++j) {
			BaseBuff buff = _buffs[i];

			if (buff.uniqueID == unique_id) {
				return true;
			}

			i++;
		}

		return false;
	}


	/// <summary>
	/// Substring match on uniqueID, filtered by the sign of effectRatio; a zero ratio matches
	/// neither sign.
	/// </summary>
	public bool FindBuffWithSubname(string sub_id, bool isPositive)
	{
		int count = _buffs.Count;
		int i = 0;


		for (int j = 0; j < count; ++j) {
			BaseBuff buff = _buffs[i];

			if (buff == null || buff.uniqueID == null) {
				continue;
			}

			if (buff.uniqueID.Contains(sub_id)) {
				if (isPositive && buff.effectRatio > 0) {
					return true;
				} else if (!isPositive && buff.effectRatio < 0) {
					return true;
				}
			}

			i++;
		}

		return false;
	}

	/// <summary>
	/// Substring match, so "TIMER" finds both "RANGE_TIMER_BUFF…" and "CRITICAL_TIMER_BUFF…" ids.
	/// </summary>
	public bool FindBuffWithSubname(string sub_id)
	{
		int count = _buffs.Count;
		int i = 0;


		for (int j = 0; j < count; ++j) {
			BaseBuff buff = _buffs[i];

			if (buff == null || buff.uniqueID == null) {
				continue;
			}

			if (buff.uniqueID.Contains(sub_id)) {
				return true;
			}

			i++;
		}

		return false;
	}

	// 특정 종류의 버프를 찾는다. 
	public List<BaseBuff> GetBuffwithName (BaseBuff.BuffNameType name)
	{
		// A fresh list holding only active buffs, so buffs that have ended are excluded even
		// before removal.
		List<BaseBuff> buffs = new List<BaseBuff>();

		foreach (BaseBuff buff in _buffs) {
			if (buff.isActive && buff.BuffName == name) {
				buffs.Add(buff);
			}
		}

		return buffs;
	}

	/// <summary>
	/// Returns the live list, not a copy.
	/// </summary>
	public List<BaseBuff> GetBuffs() {
		return _buffs;
	}

	// 실제 버프를 더한다
	protected bool AddBuff (BaseBuff newbuff, bool supress_update_group)
	{
		// A live, non-stackable entry with the same uniqueID is refreshed instead of added. Its
		// duration takes the new one only when that is longer: 2 s left against a new 5 s gives 5
		// s, and -1 against 5 also gives 5, while 5 against -1 keeps 5. The visual restarts,
		// elapsed time resets, and the new object is dropped.
		if (!newbuff.isStackable) {
			foreach (BaseBuff buff in _buffs) {
				if (buff.currentState != BaseBuff.State.DEAD && buff.uniqueID == newbuff.uniqueID) {
					if (buff.leftActiveDurationSec < newbuff.leftActiveDurationSec) {
						buff.leftActiveDurationSec = newbuff.leftActiveDurationSec;
					}

					buff.FinishEffect();
					buff.ShowEffect();

					buff.elapsedActiveSec = 0f;
					return false;
				}
			}
		}
	
		_buffs.Add (newbuff);
		// HandleAttached sets the unit and shows the visual before the buff begins.
		newbuff.HandleAttached(Unit);

		newbuff.HandleActiveBegan();

		UpdateUnitAction(newbuff);

		return true;
	}

	// 버프를 청소한다.
	protected void CleanupBuff (BaseBuff target, bool supress_update_unique = false)
	{
		// Ends an active buff, refreshes the skill state, then disposes it.
		if (target.isActive) {
			target.HandleActiveEnded ();
		}

		UpdateUnitAction(target);

		target.Dispose ();
	}
	
	protected void AdvanceBuffs (float dt_sec)
	{
		if (unit == null || _buffs == null) return;

		int removeCount = 0;

		// count is fixed at the start, and i advances only when the entry stays, because RemoveAt
		// shifts the next entry into slot i. For A, B, C with B dead, C is read at index 1 after
		// B's removal. Buffs added during the pass wait for the next call.
		int count = _buffs.Count;
		int i = 0;

		for (int j = 0; j < count; ++j) {
			BaseBuff buff = _buffs[i];

			buff.AdvanceTime(dt_sec);
	
			// check dead
			if (buff.currentState == BaseBuff.State.DEAD)
			{
				// Removed before cleanup, so lookups made from its end handlers no longer see it.
				_buffs.RemoveAt(i);
				CleanupBuff(buff, true);
				removeCount++;
			} else {
				i++;
			}
		}
	}

	public void ClearDebuffs()
	{
	
		for (int i = 0; i < _buffs.Count; i++) {
			// isResistable buffs survive clearing; the rest are removed on the next AdvanceBuffs.
			if (_buffs[i].IsDebuff == true && !_buffs[i].isResistable) {
				_buffs[i].leftActiveDurationSec = 0;
				_buffs[i].currentState = BaseBuff.State.DEAD;
			}
		}
	}


	public void ClearBuffs()
	{
		
		for (int i = 0; i < _buffs.Count; i++) {
			if (_buffs[i].IsBuff == true && !_buffs[i].isResistable) {
				_buffs[i].leftActiveDurationSec = 0;
				_buffs[i].currentState = BaseBuff.State.DEAD;
			}
		}
	}

	public void ClearAllBuffs() {
		// Ignores isResistable, unlike ClearDebuffs and ClearBuffs.
		for (int i = 0; i < _buffs.Count; i++) {
			_buffs[i].leftActiveDurationSec = 0;
			_buffs[i].currentState = BaseBuff.State.DEAD;
		}
	}

	public void EnforceBuffs(float time, float mul) {
		for (int i = 0; i < _buffs.Count; i++) {
			// Each positive, timed buff is enforced only once: it gains time seconds, and its
			// ratio is scaled by 1 + mul, so 0.2 with mul 0.5 becomes 0.3. An exact StatBuff is
			// ended and begun again around the change so its effect is reapplied at the new ratio.
			if (_buffs[i].effectRatio > 0 && !_buffs[i].isEnforced && _buffs[i].leftActiveDurationSec != -1) {
				_buffs[i].leftActiveDurationSec += time;
				_buffs[i].isEnforced = true;

				if (_buffs[i].GetType() == typeof(StatBuff)) {
					StatBuff buff = _buffs[i] as StatBuff;

					buff.HandleActiveEnded();

					buff.effectRatio = buff.effectRatio * (1.0f + mul);
					buff.HandleActiveBegan();

					buff.ShowEffect();
				} else {
					_buffs[i].effectRatio = _buffs[i].effectRatio * (1.0f + mul);
				}
			}
		}
	}

	public void AdvanceLimitTime(float dt_sec) {
		// Works on a copied key array so values can be written during the loop. A timer stops
		// below zero: 0.1 minus a 0.3 step gives -0.2, which then stays.
		string[] keys = DashExtension.GetKeyArray(limitTimes);

		for (int i = 0; i < keys.Length; i++) {
			if (limitTimes[keys[i]] >= 0) {
				limitTimes[keys[i]] -= dt_sec;
			}
		}
	}

	public void AddLimitTime(string s, float f) {
		// Adds a new key; an existing key restarts only after expiring, so a running timer is not
		// extended.
		if (!limitTimes.ContainsKey(s)) {
			limitTimes.Add (s, f);
		} else {
			if (limitTimes [s] < 0) {
				limitTimes [s] = f;
			}
		}
	}

	public bool IsLimitTime(string s) {
		// Unknown keys and expired timers both report false.
		if (!limitTimes.ContainsKey(s)) {
			return false;
		} else {
			if (limitTimes [s] < 0) {
				return false;
			} else {
				return true;
			}
		}
	}

	public void UpdateMotionSpeed(float newSpeed) {
		foreach (BaseBuff buff in _buffs) {
			buff.UpdateSpeed(newSpeed);
		}
	}

	public void AddTimer(uint hash, TimerBuff timer) {
		if (!hashTimerDic.ContainsKey(hash)) {
			hashTimerDic.Add(hash, timer);
		}
	}

	public void RemoveTimer(uint hash) {
		if (hashTimerDic.ContainsKey(hash)) {
			hashTimerDic.Remove(hash);
		}
	}

	public TimerBuff GetTimer(uint hash) {
		if (hashTimerDic.ContainsKey(hash)) {
			return hashTimerDic[hash];
		} else {
			return null;
		}
	}

	public List<BaseBuff> GetBuffsWithHash(uint hash) {
		List<BaseBuff> ret = new List<BaseBuff>();

		foreach (BaseBuff buff in _buffs) {
			if (buff.hashcode == hash) {
				ret.Add(buff);
			}
		}

		return ret;
	}
}
