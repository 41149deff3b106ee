/*
 * Holds the settings of one shop promotion and the player's purchase count, both filled from the
 * server. Refresh clears the promotion item definitions, sends two RPCs with the player id and
 * keeps the callback. Only the promotioninfo request has a handler. HandleResponse parses that
 * reply into the singleton's fields, starts the promotion texture load and then calls the kept
 * callback. The CurrentPurchaseCnt setter tells the open shop UI when the count changes, and
 * CheckIsValidNowByUTCTime tests a moment against the parsed start and end times.
 */
using System;
using System.Collections;

public class PromotionShopManager  //싱글톤 매니저입니다.
{
	private static PromotionShopManager _shared = null;
	private string _id;								//프로모션 ID
	private string _titleDynamicID;					//제목 타이틀
	private string _descriptionDynamicID;			//첫번째 설명 DynamicID
	private string _description2DynamicID;			//두번째 설명 DynamicID
	private DateTime _startTime;					//프로모션 시작 시간
	private DateTime _endTime;						//프로모션 종료 시간
	private int _limitPurchaseableCnt = 0;			//제한 구매 가능 수
	private int _userLevelLimit = 0;				//플레이어 레벨제한
	private int _currentPurchaseCnt = 0;			//현재까지 구매 횟수
	
	private PromotionShopManager()
	{
	}
	
	/// <summary>
	/// Set by each Refresh call and invoked after the promotioninfo reply is handled; a second
	/// Refresh before that reply replaces the first callback.
	/// </summary>
	private VoidDelegate _OnFinished;
	
	public static bool OpenedOnce = false;
	
	public static PromotionShopManager Shared {
		get {
			if (_shared == null) {
				_shared = new PromotionShopManager();
			}
			
			return _shared;
		}
	}
	
	public string ID {
		get { return _id; }
	}
	
	public string TitleDynamicID {
		get { return _titleDynamicID; }
	}
	
	public string DescriptionDynamicID {
		get { return _descriptionDynamicID; }
	}
	
	public string Description2DynamicID {
		get { return _description2DynamicID; }
	}
	
	public DateTime StartTime {
		get { return _startTime; }
	}
	
	public DateTime EndTime {
		get { return _endTime; }
	}
	
	public int LimitPurchaseableCnt {
		get { return _limitPurchaseableCnt; }
	}
	
	public int UserLevelLimit {
		get { return _userLevelLimit; }
	}
	
	public int CurrentPurchaseCnt {
		get { return _currentPurchaseCnt; }
		set
		{
			// Only a real change notifies the UI, so setting the same count twice calls
			// OnChangedLeftCount once; with no PromotionShopUI.Shared the value is just stored.
			if (_currentPurchaseCnt != value) {
				_currentPurchaseCnt = value;
				
				if (PromotionShopUI.Shared != null)
				{
					PromotionShopUI.Shared.OnChangedLeftCount();
				}
			}
		}
	}
	
	public void Refresh(VoidDelegate OnFinished = null)
	{
		_OnFinished = OnFinished;
		
		PromotionShopData.ClearDefinition();
		
		Hashtable args = NetHelper.PlayerIdParam;
		
		// No handler is passed for this request; completion is tied only to the next one.
		NetCommunicator.NewRequest("get_promotionitems", args, "get_promotionitems", null, null).Call(true);	//RPC 호출
		NetCommunicator.NewRequest("get_promotioninfo", args, "get_promotioninfo", null,
			new NetCommunicator.ResponseDelegate(HandleResponse)).Call(true);												//RPC 호출
	}
	
	private void HandleResponse(NetCommunicator.Response res)
	{
		// On failure the fields keep their previous values, but the texture load and the callback
		// below still run.
		if(res.IsSucceed == true)
		{
			ArrayList parsedata = res.JsonHash["promotioninfo"] as ArrayList;
			// Only the first element of the promotioninfo array is read.
			Hashtable data = parsedata[0] as Hashtable;
			
			//파싱 작업
			foreach (string key in data.Keys)
			{
				switch (key)
				{
				case "desc1":		//설명 타이틀 DynamicID
					Shared._descriptionDynamicID = data[key] as string;
					break;
					
				case "desc2":		//설명 내용 DynamicID
					Shared._description2DynamicID = data[key] as string;
					break;
					
				case "title":		//제목 타이틀 DynamicID
					Shared._titleDynamicID = data[key] as string;
					break;
					
				case "starttime":	//시작 시간
					// Parsed with the current culture and no time zone conversion; text in another
					// layout throws FormatException.
					Shared._startTime = DateTime.ParseExact(data[key] as string, "yyyy-MM-dd HH:mm:ss", null);
					break;
					
				case "endtime":		//종료 시간
					Shared._endTime = DateTime.ParseExact(data[key] as string, "yyyy-MM-dd HH:mm:ss", null);
					break;
					
				case "buylimit":	//구매 제한 횟수
					// Numbers arrive boxed as float, so they are unboxed to float and then
					// truncated to int, e.g. 3.0 becomes 3.
					Shared._limitPurchaseableCnt = (int)((float)data[key]);
					break;
					
				case "buycount":	//현재까지 구매 횟수
					// Writes the field directly, so the setter's UI notification does not fire
					// during parsing.
					Shared._currentPurchaseCnt = (int)((float)data[key]);
					break;
					
				case "id":			//프로모션 ID
					Shared._id = data[key] as string;
					break;
					
				case "userlevellimit":	//플레이어 레벨 제한
					Shared._userLevelLimit = (int)((float)data[key]);
					break;
				}
			}
		}
		
		//이미지 파일 다운로드를 위해서 로드
		TextureCache.Inst.LoadData(TextureCache.ECACHE_TYPE.PromotionShop);
		
		if (_OnFinished != null)
		{
			_OnFinished();
		}
	}
	
	public bool CheckIsValidNowByUTCTime(DateTime utc)
	{
		// Both bounds are exclusive: with start 10:00 and end 12:00, 11:00 returns true, while
		// exactly 10:00 or 12:00 returns false. The argument is compared as given, with no
		// conversion between kinds.
		if (utc.Subtract(_startTime).TotalSeconds > 0)
		{
			if (utc.Subtract(_endTime).TotalSeconds < 0)
			{
				return true;
			}
		}
		
		return false;
	}
}
