/*
 * Keeps the outcome of the last PvP match as a LocalDatabase definition under one fixed key, and
 * computes league and reward values from the shared PvPPlayerInfo. ParseRemote removes the stored
 * result and builds a new one from the server reply but does not store it; Get and HasData read
 * that key. The static helpers switch on the player's current league. They turn the cumulative
 * league maximums in GlobalSettingData into band widths, positions within a band and reward lookup
 * keys for PvPRoundRewardData.
 */
using System.Collections;

///PvP 결과를 처리하기 위한 클래스.
public class PvPResultData : IKeyDefinitionData {
	/// <summary>
	/// Every instance reports this key, so all results share one slot name.
	/// </summary>
	private const string kPVP_REWRD					= "pvp.reward";
	
	private bool _isWin;
	private int _beforeHonor;
	private int _currentHonor;
	private int _beforeRating;
	private int _currentRating;
	private int _ratingDecrease;
	
	
	public PvPResultData()
	{}
	
	
	public static PvPResultData Get()
	{
		return LocalDatabase.Shared.GetDefinition<PvPResultData>(kPVP_REWRD);
	}
	
	//PvP 결과 데이터가 있는지 체크
	public static bool HasData()
	{
		PvPResultData pvp = LocalDatabase.Shared.GetDefinition<PvPResultData>(kPVP_REWRD);
		
		return pvp != null;
	}
	
	public string GetDefinitionKeyName()
	{
		return kPVP_REWRD;
	}
	
	public void DisposeDefinition(){}
	public void  UpdateOutsideLink(){}
	
	public bool IsWin {get { return _isWin; } set { _isWin = value; } }
	public int BeforeHonor {get { return _beforeHonor; } set { _beforeHonor = value; } }
	public int CurrentHonor {get { return _currentHonor; } set { _currentHonor = value; } }
	public int BeforeRating {get { return _beforeRating; } set { _beforeRating = value; } }
	public int CurrentRating {get { return _currentRating; } set { _currentRating = value; } }
	public int RatingDecrease {get { return _ratingDecrease; } set { _ratingDecrease = value; } }
	public int RewardHeart { get; private set; }
	
	///PvP에 관한 서버측의 대답. 성공, 명예획득 수. 레이팅 변화된 수.
	public static PvPResultData ParseRemote( Hashtable h )
	{
		// Removed first, so after this call a previous result no longer answers Get or HasData.
		LocalDatabase.Shared.RemoveDefinition<PvPResultData>(kPVP_REWRD);
		
		PvPResultData data = new PvPResultData();
		foreach( string key in h.Keys )
		{
			switch( key )
			{
			case "result" :	//결과  win 인지 loss 인지 판정
				string result = (string)h[key];
				// Compared case-insensitively; any value other than win counts as a loss.
				if( result.ToLower() == "win" )
				{
					data.IsWin = true;
				}
				else
				{
					data.IsWin = false;
				}
				break;
			case "reward" : // 보상 레이팅, 명예
				SubParse( h[key], ref data );
				break;
			}
		}
		return data;
	}
	
	private static void SubParse( object o, ref PvPResultData d )
	{
		Hashtable h = o as Hashtable;
		// A reward that is not a Hashtable is ignored, leaving the honor, rating and heart values
		// at zero. RatingDecrease is never set here.
		if( h == null ) return;
		foreach( string key in h.Keys )
		{
			switch( key )
			{
			case "beforehonor" :
				d.BeforeHonor = (int)((float)h[key]);
				break;
			case "currenthonor" :
				d.CurrentHonor = (int)((float)h[key]);
				break;
			case "beforerating" :
				d.BeforeRating = (int)((float)h[key]);
				break;
			case "currentrating" :
				d.CurrentRating = (int)((float)h[key]);
				break;
			case "heartreward" :
				d.RewardHeart = (int)((float)h[key]);
				break;
			}
		}
	}

	//현재 리그와 연승 수에 맞는 보상 데이터 키를 돌려줍니다.
	public static string GetRewardDataKey()
	{
		string s = string.Empty;
		switch( PvPPlayerInfo.Shared.League )
		{
		case ELEAGUE_TYPE.BRONZE :
			s = "BR_{0}";
			break;
		case ELEAGUE_TYPE.SILVER :
			s = "SI_{0}";
			break;
		case ELEAGUE_TYPE.GOLD :
			s = "GO_{0}";
			break;
		case ELEAGUE_TYPE.MASTER :
			s = "MA_{0}";
			break;
		default :
			return string.Empty;
		}
		// The key names the reward for the next win, capped at five: a BRONZE player on 2 straight
		// wins gets BR_3, and one on 7 gets BR_5. A league outside the four returns an empty
		// string before formatting.
		return string.Format( s, PvPPlayerInfo.Shared.StraightWin + 1 > 5 ? 5 : PvPPlayerInfo.Shared.StraightWin + 1 );
	}
	
	//다음 연승의 보상 데이터 키를 돌려줍니다.
	public static string GetNextRewardDataKey()
	{
		string s = string.Empty;
		switch( PvPPlayerInfo.Shared.League )
		{
		case ELEAGUE_TYPE.BRONZE :
			s = "BR_{0}";
			break;
		case ELEAGUE_TYPE.SILVER :
			s = "SI_{0}";
			break;
		case ELEAGUE_TYPE.GOLD :
			s = "GO_{0}";
			break;
		case ELEAGUE_TYPE.MASTER :
			s = "MA_{0}";
			break;
		default :
			return string.Empty;
		}
		// Looks two wins ahead with the same cap: StraightWin 2 gives SI_4 in SILVER, and 3 or
		// more gives SI_5.
		return string.Format( s, PvPPlayerInfo.Shared.StraightWin + 2 > 5 ? 5 : PvPPlayerInfo.Shared.StraightWin + 2 );
	}
	
	//현재 리그의 레이팅 구간 크기를 돌려줍니다.
	public static int GetLeagueTerm()
	{
		// GlobalSettingData holds cumulative upper bounds, so a band's width is its maximum minus
		// the one below. With BronzeMax 1000 and SilverMax 1500, SILVER's term is 500. Unknown
		// leagues give 1.
		switch( PvPPlayerInfo.Shared.League )
		{
		case ELEAGUE_TYPE.BRONZE :
			return GlobalSettingData.Shared.PvPBronzeMax;
			
		case ELEAGUE_TYPE.SILVER :
			return GlobalSettingData.Shared.PvPSilverMax - GlobalSettingData.Shared.PvPBronzeMax;
			
		case ELEAGUE_TYPE.GOLD :
			return GlobalSettingData.Shared.PvPGoldMax - GlobalSettingData.Shared.PvPSilverMax;
			
		case ELEAGUE_TYPE.MASTER :
			return GlobalSettingData.Shared.PvPMasterMax - GlobalSettingData.Shared.PvPGoldMax;
			
		default :
			return 1;
		}
	}
	
	//현재 리그에서의 유저의 레이팅 값을 돌려줍니다. 
	public static int GetLeagueRating()
	{
		// Subtracts the lower league's maximum: a SILVER player at 1200 with BronzeMax 1000 gets
		// 200, and with GetLeagueTerm this gives progress within the band. Unknown leagues give 1.
		switch( PvPPlayerInfo.Shared.League )
		{
		case ELEAGUE_TYPE.BRONZE :
			return PvPPlayerInfo.Shared.Rating;
			
		case ELEAGUE_TYPE.SILVER :
			return PvPPlayerInfo.Shared.Rating - GlobalSettingData.Shared.PvPBronzeMax;
			
		case ELEAGUE_TYPE.GOLD :
			return PvPPlayerInfo.Shared.Rating - GlobalSettingData.Shared.PvPSilverMax;
			
		case ELEAGUE_TYPE.MASTER :
			return PvPPlayerInfo.Shared.Rating - GlobalSettingData.Shared.PvPGoldMax;
			
		default :
			return 1;
		}
	}
	
	//다음 리그의 최대 레이팅을 돌려줍니다.
	public static int GetNextLeagueRating()
	{
		// MASTER has no higher league, so it returns its own maximum; this returns the same values
		// as GetNextLeagueMaxRating.
		switch( PvPPlayerInfo.Shared.League )
		{
		case ELEAGUE_TYPE.BRONZE :
			return GlobalSettingData.Shared.PvPSilverMax;
			
		case ELEAGUE_TYPE.SILVER :
			return GlobalSettingData.Shared.PvPGoldMax;
			
		case ELEAGUE_TYPE.GOLD :
			return GlobalSettingData.Shared.PvPMasterMax;
			
		case ELEAGUE_TYPE.MASTER :
			return GlobalSettingData.Shared.PvPMasterMax;
			
		default :
			return 1;
		}
	}
	
	//다음 리그의 레이팅 구간 크기를 돌려줍니다.
	public static int GetNextLeagueTerm()
	{
		switch( PvPPlayerInfo.Shared.League )
		{
		case ELEAGUE_TYPE.BRONZE :
			return GlobalSettingData.Shared.PvPSilverMax - GlobalSettingData.Shared.PvPBronzeMax;
			
		case ELEAGUE_TYPE.SILVER :
			return GlobalSettingData.Shared.PvPGoldMax - GlobalSettingData.Shared.PvPSilverMax;
			
		case ELEAGUE_TYPE.GOLD :
			return GlobalSettingData.Shared.PvPMasterMax - GlobalSettingData.Shared.PvPGoldMax;
			
		case ELEAGUE_TYPE.MASTER :
			// For MASTER the next term repeats the master band's own width.
			return GlobalSettingData.Shared.PvPMasterMax - GlobalSettingData.Shared.PvPGoldMax;
			
		default :
			return 1;
		}
	}
	
	//현재 리그의 최대 레이팅을 돌려줍니다.
	public static int GetLeagueMaxRating()
	{
		switch( PvPPlayerInfo.Shared.League )
		{
		case ELEAGUE_TYPE.BRONZE :
			return GlobalSettingData.Shared.PvPBronzeMax;
			
		case ELEAGUE_TYPE.SILVER :
			return GlobalSettingData.Shared.PvPSilverMax;
			
		case ELEAGUE_TYPE.GOLD :
			return GlobalSettingData.Shared.PvPGoldMax;
			
		case ELEAGUE_TYPE.MASTER :
			return GlobalSettingData.Shared.PvPMasterMax;
			
		default :
			return 1;
		}
	}
	
	//다음 리그의 최대 레이팅을 돌려줍니다.
	public static int GetNextLeagueMaxRating()
	{
		switch( PvPPlayerInfo.Shared.League )
		{
		case ELEAGUE_TYPE.BRONZE :
			return GlobalSettingData.Shared.PvPSilverMax;
			
		case ELEAGUE_TYPE.SILVER :
			return GlobalSettingData.Shared.PvPGoldMax;
			
		case ELEAGUE_TYPE.GOLD :
			return GlobalSettingData.Shared.PvPMasterMax;
			
		case ELEAGUE_TYPE.MASTER :
			return GlobalSettingData.Shared.PvPMasterMax;
			
		default :
			return 1;
		}
	}
	
	public static PvPRoundRewardData GetPrevRewardData()
	{
		string key = string.Empty;
		switch( PvPPlayerInfo.Shared.League )
		{
		case ELEAGUE_TYPE.BRONZE :
			key = "BR_{0}";
			break;
		case ELEAGUE_TYPE.SILVER :
			key = "SI_{0}";
			break;
		case ELEAGUE_TYPE.GOLD :
			key = "GO_{0}";
			break;
		case ELEAGUE_TYPE.MASTER :
			key = "MA_{0}";
			break;
		}
		// Uses StraightWin as is, with no +1 and no cap, so 0 straight wins in GOLD looks up GO_0
		// and 7 looks up GO_7.
		return PvPRoundRewardData.GetValue( string.Format( key, PvPPlayerInfo.Shared.StraightWin ) );
	}
	
	public static ELEAGUE_TYPE GetNextLeague()
	{
		// Moves up one step; MASTER stays MASTER and any other value falls back to BRONZE.
		switch( PvPPlayerInfo.Shared.League )
		{
		case ELEAGUE_TYPE.BRONZE :
			return ELEAGUE_TYPE.SILVER;
		case ELEAGUE_TYPE.SILVER :
			return ELEAGUE_TYPE.GOLD;
		case ELEAGUE_TYPE.GOLD :
			return ELEAGUE_TYPE.MASTER;
		case ELEAGUE_TYPE.MASTER :
			return ELEAGUE_TYPE.MASTER;
		}
		return ELEAGUE_TYPE.BRONZE;
	}
	
	public static string GetLeagueName( ELEAGUE_TYPE type )
	{
		// Reads the localized name for each league; an unknown value gives an empty string.
		switch( type )
		{
		case ELEAGUE_TYPE.BRONZE :
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPGRADE_BRONZE");
		case ELEAGUE_TYPE.SILVER :
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPGRADE_SILVER");
		case ELEAGUE_TYPE.GOLD :
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPGRADE_GOLD");
		case ELEAGUE_TYPE.MASTER :
			return TextLocaleDefinition.GetCurrentLocaleText("TEXT_PVPGRADE_MASTER");
		default :
			return string.Empty;
		}
	}
}
