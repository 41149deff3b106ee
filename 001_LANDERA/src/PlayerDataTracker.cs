/*
 * Keeps per-player counters, keyed by tracking type and target, and syncs them with the server.
 * AddData adds to both the full totals in PlayerTrackingData and addList, which holds only the
 * deltas not yet sent. AddPlayerTrackingList posts those deltas and empties addList. The
 * UpdatePlayerTrackingList overloads first flush the deltas, then request fresh lists for chosen
 * types and fire OnUpdate and OnUpdateFromServer on success. The single instance is created on
 * demand, kept across scene loads, and also flushes pending deltas when the app resumes or quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Procurios.Public;
using UnityEngine;

[ExecuteInEditMode]
public class PlayerDataTracker:MonoBehaviour
{
	#region vars & delegates

	private string trackingDataSnapshot = string.Empty;
	public event VoidDelegate OnUpdate;
	public event VoidDelegate OnUpdateFromServer;

	public PlayerDataTracker()
	{
	}

	private static PlayerDataTracker _shared = null;

	/// <summary>
	/// Creating the GameObject with the component runs Awake, which already assigns _shared; the
	/// assignment after it yields the same instance.
	/// </summary>
	public static PlayerDataTracker Shared
	{
		get
		{
			if (_shared == null)
			{
				GameObject gameObj = new GameObject("PlayerDataTracker", new Type[]{ typeof(PlayerDataTracker) });
				_shared = gameObj.GetComponent<PlayerDataTracker>();
			}
			return _shared;
		}
	}
	#endregion

	#region base methods

	/// <summary>
	/// Deltas per type and target since the last flush. For example, two AddData(QUEST, "q1", 1)
	/// calls leave {QUEST: {q1: 2}} here.
	/// </summary>
	private Dictionary<PlayerTrackingType, Dictionary<string, int>> addList = new Dictionary<PlayerTrackingType, Dictionary<string, int>>();


	public void Awake()
	{
		_shared = this;
		DontDestroyOnLoad(gameObject);
	}

	private void OnDestroy()
	{
		_shared = null;
	}

	/// <summary>
	/// Nothing is sent while the tracking data is missing. Pausing itself sends nothing; on resume,
	/// the pending deltas are posted and the full data is saved as a JSON string.
	/// </summary>
	void OnApplicationPause(bool pause)
	{
		if(PlayerTrackingData.Get()==null)
		{
			return;
		}
		// 일시정지 됬을때, 앱이 일시정지로 빠지면 게임서버에 접속이 끊김. 그래서 다시 접속해서 데이터 업데이트 함
		if(!pause)// 되돌아 왔을 때
		{
			AddPlayerTrackingList ();
			trackingDataSnapshot = JSON.JsonEncode(PlayerTrackingData.Get().GetJSONData(),false);
		}
	}

	private void OnApplicationQuit()
	{
		AddPlayerTrackingList ();
	}
	
	#endregion

	#region methods


	public void UpdatePlayerTrackingList()
	{
		// Type names are captured before the flush, because AddPlayerTrackingList clears addList.
		// With nothing pending, no request is made and UpdatePlayerPeriodQuest is not called.
		List<string> typeList =new List<string>();
		foreach (PlayerTrackingType pType in addList.Keys)
		{
			typeList.Add(pType.ToString());
		}
		if(addList.Count>0)AddPlayerTrackingList();

		if(typeList.Count>0)
		{
		Hashtable param = NetHelper.PlayerIdParam;
		ArrayList typesArray = new ArrayList();
		foreach (string type in typeList)
		{
				typesArray.Add(type);
		}
		param.Add("typelist", typesArray);
		NetCommunicator.NewRequest("get_playertrackinglist", param, "trackingData_update", null, (NetCommunicator.Response res) =>
		{
			if (res.IsSucceed)
			{
                if (OnUpdate != null)
                    OnUpdate();
                if (OnUpdateFromServer != null)
                    OnUpdateFromServer();
			}
		}).Call(false);

        QuestEventManager.Inst.UpdatePlayerPeriodQuest();

		}
	}

	public void UpdatePlayerTrackingList(params PlayerTrackingType[] types)
	{
		List<PlayerTrackingType> typeList =new List<PlayerTrackingType>();
		foreach (PlayerTrackingType pType in addList.Keys)
			typeList.Add(pType);
		if(addList.Count>0)
			AddPlayerTrackingList();

		Hashtable param = NetHelper.PlayerIdParam;
		ArrayList typesArray = new ArrayList();

		// Requested types come first, then pending ones, each name only once; types (QUEST, QUEST)
		// plus a pending QUEST send ["QUEST"]. Unlike the overload without arguments, this one
		// always sends the request, even with an empty list.
		if(types.Length>0)
		{
			foreach(PlayerTrackingType type in types)
			{
				if(!typesArray.Contains(type.ToString()))
					typesArray.Add(type.ToString());
			}
		}
		if(typeList.Count>0)
		{
			foreach (PlayerTrackingType type in typeList)
			{
				if(!typesArray.Contains(type.ToString()))
					typesArray.Add(type.ToString());
			}
		}

		param.Add("typelist", typesArray);
		NetCommunicator.NewRequest("get_playertrackinglist", param, "trackingData_update", null, (NetCommunicator.Response res) =>
		                   {
			if (res.IsSucceed)
			{
				if (OnUpdate != null)
					OnUpdate();
				if (OnUpdateFromServer != null)
					OnUpdateFromServer();
			}
		}).Call(false);
		
		QuestEventManager.Inst.UpdatePlayerPeriodQuest();
		
	}

	
	public void SetPlayerTrackingList ()
	{
		Hashtable param = NetHelper.PlayerIdParam;
		// Sends the full totals rather than the deltas, with no response handler.
		param.Add("list",PlayerTrackingData.Get().GetJSONData());
		NetCommunicator.NewRequest("set_playertrackinglist", param, "trackingDataSet_Pause", null, null).Call(false);
	}
	
	public void AddPlayerTrackingList ()
	{
        if (addList.Count == 0)
            return;
		Hashtable param = NetHelper.PlayerIdParam;
		param.Add("list",GetJSONData());
		NetCommunicator.NewRequest("add_playertrackinglist", param, "trackingDataSet_Add", null, (NetCommunicator.Response res) =>
		                   {
			if(res.IsSucceed)
			{
                if (OnUpdate != null)
                    OnUpdate();
                if (OnUpdateFromServer != null)
                    OnUpdateFromServer();
			}
		}).Call(false);
		// addList is cleared right after the request is issued, not in its callback.
		addList.Clear ();
	}
	
	public void UpdateData(PlayerTrackingType type,string tracking_target,int add)
	{
		// Each accepted quest with remainTime at or below zero whose goal type and target match
		// also has add counted under QUEST, with the quest ID as target.
		foreach (QuestEventData data in PlayerInfo.Shared.quest)                 //이벤트가 있는 퀘스트가 있을때 
		{
            if (data != null && data.isAccepted && data.remainTime <= 0 && data.GoalType == type && data.GoalTarget == tracking_target)
          
				AddData(PlayerTrackingType.QUEST, data.ID, add);
			
		}
		// OnUpdate fires locally here, while OnUpdateFromServer fires only after a server reply.
		AddData(type, tracking_target, add);
        if (OnUpdate != null)
            OnUpdate();
	}
	
	public void AddData(PlayerTrackingType type,string tracking_target,int add)
	{
		PlayerTrackingData data = PlayerTrackingData.Get();
		
		// A missing type or target starts at add itself, so the first AddData(QUEST, "q1", 3)
		// stores 3.
		if(data.PlayerTrackingList.ContainsKey(type))
		{
			if(data.PlayerTrackingList[type].ContainsKey(tracking_target))
			{
				data.PlayerTrackingList[type][tracking_target] += add;
			}
			else
			{
				data.PlayerTrackingList[type].Add(tracking_target,add);
			}
		}
		else
		{
			data.PlayerTrackingList.Add(type,new Dictionary<string, int>());
			data.PlayerTrackingList[type].Add(tracking_target,add);
		}
		
		if (addList.ContainsKey(type))
		{
			if (addList[type].ContainsKey(tracking_target))
			{
				addList[type][tracking_target] += add;
			}
			else
			{
				addList[type].Add(tracking_target, add);
			}
		}
		else
		{
			addList.Add(type,new Dictionary<string, int>());
			addList[type].Add(tracking_target,add);
		}
        if (Config.IsDebug)
        {
            Debug.Log("Current ADD Data " + type + " : " + add);
            Debug.Log("All Tracking Data : " + JSON.JsonEncode(data.GetJSONData(), false));
        }

	}
	
	/// <summary>
	/// Converts addList into nested Hashtables keyed by the type's enum name, which is the shape
	/// the add request sends as "list".
	/// </summary>
	private Hashtable GetJSONData()
	{
		Hashtable data = new Hashtable();
		foreach(PlayerTrackingType playerType in addList.Keys)
		{
			Hashtable ht = new Hashtable();
			foreach(string target in addList[playerType].Keys)
			{
				ht.Add(target,addList[playerType][target]);
			}
			data.Add(playerType.ToString(),ht);
		}
		return data;
	}
	#endregion
}
