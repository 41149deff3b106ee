/*
 * Describes a limited-time sale on mine-sale items and keeps the active sale and its start time in
 * static state. Parsing registers the sale's platform item id with CashItemManager as a MineSale
 * item. RemainTimeSec derives the seconds left from StartTime plus LastingMinute and clamps the
 * result at zero.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// 한시적 세일: 장터 판매(마인 채굴 후 아이템 판매) 프로모션
/// </summary>
public class MineSaleEventData : IKeyDefinitionData {
	
	#region Singleton
	public static MineSaleEventData EnabledEvent {
		get { return _enabledEvent; }
		set { _enabledEvent = value; }
	}
	static MineSaleEventData _enabledEvent = null;

	public static DateTime StartTime {
		get { return _startTime; }
		set { _startTime = value; }
	}
	static DateTime _startTime;

	public static double RemainTimeSec {
		get {
			if (_enabledEvent == null) {
				return 0;
			}
			// Example: a sale starting at 12:00 UTC and lasting 30 minutes gives 1200 seconds at
			// 12:10 and 0 after 12:30. StartTime must be UTC because it is compared with UtcNow.
			DateTime endTime = _startTime.AddMinutes(EnabledEvent.LastingMinute);
			double remainTimeSec = endTime.Subtract(DateTime.UtcNow).TotalSeconds;
			if (remainTimeSec < 0) {
				return 0;
			}
			return remainTimeSec;
		}
	}
	#endregion




	#region IKeyDefinitionData

	public string GetDefinitionKeyName() {
		return _id;
	}

	public void DisposeDefinition() {

	}

	public void UpdateOutsideLink() {

	}
	#endregion

	#region Field
	string _id;
	int _lastingMinute;
	string _platform_item_id;
	int _costAmount;
	float _salePercent;
	#endregion

	#region Getter
	public string ID { get { return _id; } }
	public int LastingMinute { get { return _lastingMinute; } }
	public string Platform_item_id { get { return _platform_item_id; } }
	public int CostAmount { get { return _costAmount; } }
	public float SalePercent { get { return _salePercent; } }
	#endregion

	public static MineSaleEventData ParseRemote(Hashtable h) {
		MineSaleEventData ret = new MineSaleEventData();
		foreach (string name in h.Keys) {
			switch (name) {
				case "id": ret._id = (string)h[name]; break;
				case "platform_item_id": ret._platform_item_id = (string)h[name]; break;
				// The duration arrives as a float and is truncated to whole minutes.
				case "lastingminute": ret._lastingMinute = (int)((float)h[name]); break;
				case "cost_param": ret._costAmount = (int)((float)h[name]); break;
				case "salepercent": ret._salePercent = (float)h[name]; break;
			}
		}
		// Registration runs even when "platform_item_id" was absent, in which case it passes null.
		CashItemManager.AddItem(ret._platform_item_id, CashItemManager.CashItemType.MineSale);
		return ret;
	}
}
