/*
 * Turns a decoded JSON hashtable describing an event into an EventItemInfo. As a side effect of
 * parsing, it installs the result as EventItemShopManager.Shared.CurrEventItemInfo, which the
 * manager's time checks read. Only the most recently parsed event stays current. Unknown keys are
 * skipped. Missing keys keep their defaults, so an absent start_time leaves DateTime.MinValue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;

/// <summary>
/// serverdb.event
/// 이벤트 정보
/// </summary>
public class EventItemInfo : IKeyDefinitionData {
	public enum TYPE {
		SHOP,
		LINEAR
	}
	
	string _id;
	TYPE _type;
	string _title;
	DateTime _startTime;
	DateTime _endTime;

	string _descImgURLDynamicTextID;
	string _desciption;
	string _subDesciption;
	/// <summary>
	/// Starts as an empty string rather than null, so the getter returns empty text when
	/// "lobby_icon_skin" is absent.
	/// </summary>
	string _lobbyIconURLDynamicTextID = string.Empty;
    string _eventItemURLDynamicTextID;
    int _requiredLevel;
    /// <summary>
    /// Filled only from "event_chapter". It stays empty when that key is null or missing.
    /// </summary>
    List<string> _eventChapter = new List<string>();


	#region IKeyDefinitionData
	public string GetDefinitionKeyName() {
		return _id;
	}

	public void DisposeDefinition() {

	}

	public void UpdateOutsideLink() {

	}
	#endregion

	#region Getter
	public string ID { get { return _id; } }
	public TYPE Type { get { return _type; } }
	public string Title { get { return _title; } }
	public DateTime StartTime { get { return _startTime; } }
	public DateTime EndTime { get { return _endTime; } }
	public string DescImgURLDynamicTextID { get { return _descImgURLDynamicTextID; } }
	public string Desciption { get { return _desciption; } }
	public string SubDesciption { get { return _subDesciption; } }
	public string LobbyIconURLDynamicTextID { get { return _lobbyIconURLDynamicTextID; } }
    public string EventItemURLDynamicTextID { get { return _eventItemURLDynamicTextID; } }
    public int RequiredLevel { get { return _requiredLevel; } }
    public List<string> EventChapter { get { return _eventChapter; } }


	#endregion
	/// <summary>
	/// JSON 파싱
	/// </summary>
	public static EventItemInfo ParseRemote(Hashtable h) {

		EventItemInfo def = new EventItemInfo();

		foreach (string name in h.Keys) {
			switch (name) {
				// 아래 값들은 JSON으로 받아옴
				case "desc_img": def._descImgURLDynamicTextID = (string)h[name]; break;
				// The value must be exactly "SHOP" or "LINEAR" (case-sensitive), or Enum.Parse
				// throws.
				case "event_type": def._type = (TYPE)Enum.Parse(typeof(TYPE), (string)h[name]); break;
				// The text must match "yyyy-MM-dd HH:mm:ss" exactly or ParseExact throws. The
				// result has an unspecified Kind, and the manager compares it with
				// DateTime.UtcNow, so these times are treated as UTC.
				case "start_time": def._startTime = DateTime.ParseExact(h[name] as string, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); break;
				case "end_time": def._endTime = DateTime.ParseExact(h[name] as string, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture); break;
				// The level arrives as a float and is truncated to an int.
				case "user_level_limit": def._requiredLevel = (int)(float)h[name]; break;
                case "event_item_skin": def._eventItemURLDynamicTextID = (string)h[name]; break;
				case "id": def._id = (string)h[name]; break;
				case "lobby_icon_skin": def._lobbyIconURLDynamicTextID = (string)h[name]; break;
				case "desc1": def._desciption = (string)h[name]; break;
				case "desc2": def._subDesciption = (string)h[name]; break;
				case "title": def._title = (string)h[name]; break;

                case "event_chapter":
                    if (h[name] == null)
                        break;
                    // Each element is cast to string in the foreach, so a non-string element
                    // throws InvalidCastException.
                    ArrayList retArray = h[name] as ArrayList;
                    foreach (string strRet in retArray)
                    {
                        def._eventChapter.Add(strRet);
                    }
                    break;
            }
        }
		// Each parse overwrites the manager's current event, so the last parsed event wins.
		EventItemShopManager.Shared.CurrEventItemInfo = def;

		return def;
	}

}
