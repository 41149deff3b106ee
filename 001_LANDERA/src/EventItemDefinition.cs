/*
 * Builds event-shop item records from a decoded JSON hashtable and adds each one to a shared
 * static ordered list, with its priority passed as the key. The record's lookup key is its id
 * string. ClearDefinition empties that list. A reload should call it before parsing again, or the
 * earlier items stay next to the new ones.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// serverdb.eventshop
/// 이벤트 상점의 아이템 정의
/// </summary>
public class EventItemDefinition : IKeyDefinitionData {

	static OrderedList<EventItemDefinition> _orderedEventItemShopList = new OrderedList<EventItemDefinition>();
	public static OrderedList<EventItemDefinition> OrderedEventItemShopList {
		get { return _orderedEventItemShopList; }
	}
	string _id;
	float _priority; // 우선순위 (높은 순)
	string _name;
	string _imgURL;
	int _price;
	MailData.EITEM_TYPE _rewardType;
	string _rewardValue;

	#region IKeyDefinitionData
	public string GetDefinitionKeyName() {
		return _id;
	}

	public void DisposeDefinition() {

	}

	public void UpdateOutsideLink() {

	}

	public static void ClearDefinition() {
		_orderedEventItemShopList.ClearAll();
	}
	#endregion

	#region Getter
	public string ID { get { return _id; } }
	public float Priority { get { return _priority; } }
	public string Name { get { return _name; } }
	public string ImgURL { get { return _imgURL; } }
	public int Price { get { return _price; } }
	public MailData.EITEM_TYPE RewardType { get { return _rewardType; } }
	public string RewardValue { get { return _rewardValue; } }
	#endregion

	/// <summary>
	/// JSON 파싱
	/// </summary>
	public static EventItemDefinition ParseRemote(Hashtable h) {

		EventItemDefinition def = new EventItemDefinition();

		foreach (string name in h.Keys) {
			switch (name) {
				// 아래 값들은 JSON으로 받아옴
				case "name": def._name = (string)h[name]; break;
				case "image": def._imgURL = (string)h[name]; break;
				// Priority and cost are cast from float, so the JSON decoder must deliver numbers
				// as float. Cost is truncated toward zero, for example 150.9 becomes 150.
				case "priority": def._priority = (float)h[name]; break;
				case "cost": def._price = (int)(float)h[name]; break;
				case "reward":
					// Only the first element of the reward array is read, and an empty array
					// throws. The rewardType text must match an EITEM_TYPE name exactly or
					// Enum.Parse throws. The reward count is kept as a string.
					Hashtable rewardInfo = ((ArrayList)h[name])[0] as Hashtable;
					def._rewardValue = (string)rewardInfo["rewardCount"];
					def._rewardType = (MailData.EITEM_TYPE)Enum.Parse(typeof(MailData.EITEM_TYPE), (string)rewardInfo["rewardType"]);
					break;
				case "id": def._id = (string)h[name]; break;
			}
		}
		// The item is added inside parsing, so each call adds an entry, even for an id already
		// present.
		_orderedEventItemShopList.Add(def._priority, def);

		return def;
	}
}
