/*
 * Parses one novice support reward tier: an id, the level at which the tier is reached, and its
 * rewards. Each object in "reward_json" goes through ParseJSON into a RewardInfo and is appended
 * in array order. Nothing is stored in shared state, so the caller keeps the returned object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// serverdb.starterpackdrop
/// 스타터팩 획득량 정의
/// </summary>
public class NoviceSupportRewardDefinition : IKeyDefinitionData {
    List<RewardInfo> _rewardList = new List<RewardInfo>();
    string _id;
    int _rewardReachLevel;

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
    public int RewardReachLevel { get { return _rewardReachLevel; } }
    public List<RewardInfo> RewardList { get { return _rewardList; } }
    #endregion

    /// <summary>
    /// JSON 파싱
    /// </summary>
    public static NoviceSupportRewardDefinition ParseRemote(Hashtable h) {

        NoviceSupportRewardDefinition def = new NoviceSupportRewardDefinition();
        foreach (string name in h.Keys) {
            switch (name) {
                // 아래 값들은 JSON으로 받아옴
                case "id": def._id = (string)h[name]; break;
                case "user_level": def._rewardReachLevel = (int)(float)h[name]; break;
                case "reward_json":
                    // If the value is not an array, rewardInfoList is null and Count throws. A
                    // non-hashtable element becomes null, and ParseJSON then throws on h.Keys.
                    ArrayList rewardInfoList = h[name] as ArrayList;
                    for (int i = 0; i < rewardInfoList.Count; i++) {
                        Hashtable info = rewardInfoList[i] as Hashtable;
                        def._rewardList.Add(ParseJSON(info));
                    }
                    break;
            }
        }
        return def;
    }

    /// <summary>
    /// JSON 파싱
    /// </summary>
    static RewardInfo ParseJSON(Hashtable h) {
        RewardInfo info = new RewardInfo();
        foreach (string name in h.Keys) {
            switch (name) {
                case "rewardType":
                    // The type text must match an EITEM_TYPE name exactly or Enum.Parse throws.
                    info._type = (MailData.EITEM_TYPE)Enum.Parse(typeof(MailData.EITEM_TYPE), (string)h[name]); break;
                case "rewardCount":
                    // The count is kept as a string, not converted to a number.
                    info._value = (string)h[name]; break;
                case "rewardName":
                    info._name = (string)h[name]; break;
            }
        }
        return info;
    }

    /// <summary>
    /// RewardInfo is a struct, so reading an element from RewardList gives a copy. To change an
    /// entry, replace it in the list.
    /// </summary>
    public struct RewardInfo {
        public MailData.EITEM_TYPE _type;
        public string _value;
        public string _name;
    }
}
