/*
 * Lazily creates one persistent game object whose per-frame Update measures unscaled time since
 * startup and exposes it through the static time and deltaTime properties. Each frame it then uses
 * that delta to count down shared timers held in PlayerInfo and other static tables. Hearts, PvP
 * tickets and dungeon keys regenerate up to a cap, and the other timers stop at zero or jump to a
 * sentinel value. Nothing counts down until some code first reads time or deltaTime, because that
 * read is what spawns the instance.
 */
using UnityEngine;

public class RealTime : UnityEngine.MonoBehaviour
{
	private static RealTime mInst = null;

	private float mRealTime = 0f;
	private float mRealDelta = 0f;

	/// <summary>
	/// Before the first Update runs, time holds the value captured at spawn and deltaTime is 0.
	/// </summary>
	public static float time { get { if (mInst == null) Spawn(); return mInst.mRealTime; } }
	public static float deltaTime { get { if (mInst == null) Spawn(); return mInst.mRealDelta; } }
	
	private static void Spawn ()
	{
		// Create a game object
		GameObject go = new GameObject("_RealTime");
		DontDestroyOnLoad(go);
		
		mInst = go.AddComponent<RealTime>();
		
		// Seeding here makes the first frame's delta the time since spawn instead of the whole
		// time since startup.
		mInst.mRealTime = Time.realtimeSinceStartup;
	}

	private void Update()
	{
		float rt = Time.realtimeSinceStartup;
		// For example, rt 12.50 and a previous value of 12.48 give a delta of 0.02 seconds.
		// realtimeSinceStartup ignores Time.timeScale, so these timers keep running while the game
		// is paused.
		mRealDelta = rt - mRealTime;
		mRealTime = rt;

		// A heart is added only while below the cap. On expiry the timer resets to a full interval
		// and drops any overshoot. For example, with 3 of 5 hearts and 0.01 s left, a 0.02 s frame
		// gives -0.01, which resets the timer and raises the count to 4.
		if (PlayerInfo.Shared.HeartsCount < PlayerInfo.Shared.HeartsMax) {
			PlayerInfo.Shared.RemainTimeSec -= deltaTime;
			if (PlayerInfo.Shared.RemainTimeSec < 0f) {
				PlayerInfo.Shared.RemainTimeSec = GlobalSettingData.Shared.HeartRemainTime;
				++PlayerInfo.Shared.HeartsCount;
			}
		}

		this.UpdatePVPInfo();
		this.UpdateDungeonInfo();
		this.UpdateQuestInfo();
		this.UpdateFriendInfo();

		UpdateGipsyInfo();
		UpdateBakeryInfo();

		UpdateMonthlyItem();
		UpdateMilk();

		UpdateChatPunishTime();
		UpdateShopItemTime();
	}

	void UpdatePVPInfo() {
		float maxTicket = GlobalSettingData.Shared.TicketMax;

		object count;
		// The VIP value replaces the cap. The out object is unboxed straight to float, so it must
		// hold a boxed float or the cast throws.
		if (VIPDefinition.IsVIP && VIPDefinition.CurrentVIP.GetBenefit(VIP_BENEFIT_TYPE.PVP_TICKET_MAX, out count)) {
			maxTicket = (float)count;
		}

		if (PlayerInfo.Shared.PvPTicketCount < maxTicket) {
			PlayerInfo.Shared.PvPTicketRemainTimeSec -= deltaTime;
			if (PlayerInfo.Shared.PvPTicketRemainTimeSec < 0f) {
				PlayerInfo.Shared.PvPTicketRemainTimeSec = GlobalSettingData.Shared.TicketRemainTime;
				
				++PlayerInfo.Shared.PvPTicketCount;
			}
		}

		// This timer stops on the first frame it reaches zero or below, so it can end slightly
		// negative.
		if (PvPPlayerInfo.Shared.RemainTimeSec > 0f) {
			PvPPlayerInfo.Shared.RemainTimeSec -= deltaTime;
		}
	}

	void UpdateDungeonInfo() {
		// 일일 던전 초과 회복
		if (PlayerInfo.Shared.DungeonKeys < GlobalSettingData.Shared.DungeonKeyMax) {
			PlayerInfo.Shared.DungeonKeyRemainTime -= deltaTime;
			if (PlayerInfo.Shared.DungeonKeyRemainTime < 0f) {
				++PlayerInfo.Shared.DungeonKeys;
				PlayerInfo.Shared.DungeonKeyRemainTime = GlobalSettingData.Shared.DungeonKeyRegenTime;
			}
		}
	}

	public void UpdateQuestInfo() {
		foreach (QuestEventData each in PlayerInfo.Shared.quest) {
			// Expiry is signalled once through a sentinel. A value at or below 0 but above -10
			// triggers one Refresh and is set to -100, so this branch never fires again for that
			// entry.
			if (each != null && each.remainTime > 0) {
				each.remainTime -= deltaTime;
			}
			else if (each != null && each.remainTime > -10) {
				LocalNewController.Shared.Refresh();

				each.remainTime = -100f;
			}
		}
	}

	public void UpdateFriendInfo() {
		
		// These use the same sentinel pattern without calling Refresh.
		foreach (FriendData each in PlayerInfo.Shared.friendList) {
			if (each != null && each.AccompanyRemainTime > 0) {
				each.AccompanyRemainTime -= deltaTime;
			}
			else if (each != null && each.AccompanyRemainTime > -10) {
				// refresh flag
				each.AccompanyRemainTime = -100f;
			}
			
			if (each != null && each.HeartGiftRemainTime > 0) {
				each.HeartGiftRemainTime -= deltaTime;
			}
			else if (each != null && each.HeartGiftRemainTime > -10) {
				// refresh flag
				each.HeartGiftRemainTime = -100f;
			}
		}
		
		foreach (FriendData each in PlayerInfo.Shared.recommendIngamefriendList) {
			if (each != null && each.AccompanyRemainTime > 0) {
				each.AccompanyRemainTime -= deltaTime;
			}
			else if (each != null && each.AccompanyRemainTime > -10) {
				// refresh flag
				each.AccompanyRemainTime = -100f;
			}
		}
		
	}

	void UpdateGipsyInfo() {
		// Expiry clears GipsyLaying and updates the lobby once. Afterwards the value is negative
		// and is skipped, but an exact 0 still enters this branch.
		if (PlayerInfo.Shared.GipsyRemainTime >= 0)
		{
			PlayerInfo.Shared.GipsyRemainTime -= deltaTime;
			if (PlayerInfo.Shared.GipsyRemainTime <= 0)
			{
				PlayerInfo.Shared.GipsyLaying = false;
				if (LobbyUIManager.Shared != null)
				{
					LobbyUIManager.Shared.SetGipsy();
				}
			}
		}
	}
	
	void UpdateBakeryInfo() {
		//굽기
		if (string.IsNullOrEmpty(PlayerInfo.Shared.BakingID) == false)
		{
			if (PlayerInfo.Shared.bakingRemainTime > 0.0f)
			{
				PlayerInfo.Shared.bakingRemainTime -= deltaTime;
			}
			else if (PlayerInfo.Shared.bakingRemainTime > -10.0f)
			{
				LocalNewController.Shared.Refresh();
				// Subtracting 100 pushes the value below -10. For example, -0.02 becomes -100.02,
				// so Refresh runs once per bake.
				PlayerInfo.Shared.bakingRemainTime -= 100;
			}
		}
		
		if (PlayerInfo.Shared.bakeImmediateResetRemainTime > 0.0f)
		{
			PlayerInfo.Shared.bakeImmediateResetRemainTime -= deltaTime;
			if (PlayerInfo.Shared.bakeImmediateResetRemainTime < 0.0)
			{
				PlayerInfo.Shared.bakeImmediateResetRemainTime = 0;
			}
		}
	}

	void UpdateMonthlyItem() {
		// Once the timer expires it restarts at 86400 seconds, so it cycles daily. A value already
		// at or below -10 stays frozen.
		if (Googlepriceinfo.TimeForNext > 0) {
			Googlepriceinfo.TimeForNext -= deltaTime;
		}
		else if (Googlepriceinfo.TimeForNext > -10) {
			// 24h
			Googlepriceinfo.TimeForNext = 24 * 60 * 60;
		}
	}

	void UpdateSoulTime() {

		if (PlayerInfo.Shared.soulResetRemainTime > 0) {
			PlayerInfo.Shared.soulResetRemainTime -= deltaTime;
			
			if(PlayerInfo.Shared.soulResetRemainTime < 0.0) {
				PlayerInfo.Shared.soulResetRemainTime = 0.0;
				foreach(BattleUnitDefinition each in PlayerInfo.Shared.ownUnits) {
					each.lockDate = System.DateTime.UtcNow.AddDays(-1);
				}
			}
		}
	}
	
	void UpdateMilk() {
		if (PlayerInfo.Shared.ExpBUffRemainTime_secs > 0) {
			PlayerInfo.Shared.ExpBUffRemainTime_secs -= deltaTime;
			
			if (PlayerInfo.Shared.ExpBUffRemainTime_secs <= 0) {
				
				if(PlayerInfoBar.Shared != null) {
					
					PlayerInfoBar.Shared.DeactivateExpBuff();
				}
			}
		}
		
		// This deactivates the buff on every frame with no time left, so on the expiry frame
		// DeactivateExpBuff is called twice.
		if(PlayerInfo.Shared.ExpBUffRemainTime_secs <= 0) {
			if(PlayerInfoBar.Shared != null) {
				
				PlayerInfoBar.Shared.DeactivateExpBuff();
			}
		}
	}
	
	void UpdateChatPunishTime() {
		if (ChatManager.CHAT_PUNISH_REMAIN_TIME > 0f) {
			ChatManager.CHAT_PUNISH_REMAIN_TIME -= deltaTime;
			if (ChatManager.CHAT_PUNISH_REMAIN_TIME < 0) {
				ChatManager.CHAT_PUNISH_REMAIN_TIME = 0f;
			}
		}
	}

	void UpdateShopItemTime() {
		// Both tables only count down positive values and clamp them at zero.
		foreach(ShopCategorySpecialStatus each in ShopCategorySpecialStatus.StatusTable.Values) {
			if(each.RemainSeconds > 0f) {
				each.RemainSeconds -= deltaTime;

				if(each.RemainSeconds < 0f) {
					each.RemainSeconds = 0f;
				}
			}
		}

		foreach(ShopCategoryGoods each in ShopCategoryGoods.LimitedGoodsTable.Values) {
			if(each.LimitRemainSec > 0f) {
				each.LimitRemainSec -= deltaTime;

				if(each.LimitRemainSec < 0f) {
					each.LimitRemainSec = 0f;
				}
			}
		}
	}
}
