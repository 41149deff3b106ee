/*
 * Keeps one HUD counter in step with the player's stored amounts. Each frame, Update calls
 * SetResourceCount, which picks a formatter by the serialized _type and writes through the
 * null-guarded TicketCount, RemainTime and IsVisibleTimeLayer setters. Ticket types show
 * "current/max" plus a refill countdown that is hidden once the count reaches the maximum. The
 * gipsy type shows only a countdown and toggles its own object, and the remaining types show a
 * bare number.
 */
using UnityEngine;

public class GameResourceCount : MonoBehaviour {
	public enum ETYPE {
		PVP,
		DUNGEON,
		GIPSY,
		Iron,
		Powder,
		Piece,
		Crystal,
		Hammer,
		Map,
		Point,
	}

	/// <summary>
	/// Chosen in the inspector and never changed here, so one instance keeps showing the same
	/// resource.
	/// </summary>
	[SerializeField] private ETYPE		_type							= ETYPE.PVP;
	[SerializeField] private tk2dTextMesh _time							= null;
	[SerializeField] private GameObject _timeLayer						= null;
	[SerializeField] private tk2dTextMesh _ticketCount					= null;
	[SerializeField] private tk2dSlicedSprite _timeFrame				= null;
	[SerializeField] private bool		_deactiveOnAwake = true;

	public string TicketCount {
		set {
			if( _ticketCount != null ) {
				_ticketCount.text = value;
			}
		}
	}
	public string RemainTime {
		set {
			if( _time != null ) {
				_time.text = value;
			}
		}
	}

	public bool IsVisibleTimeLayer {
		set {
			if( _timeLayer != null ) {
				_timeLayer.SetActive( value );
			}
		}
	}
	
	private void Awake() {
		// With _deactiveOnAwake set, the object starts hidden and Update will not run until
		// something activates it; the first SetResourceCount still fills the labels so they are
		// correct when it appears.
		gameObject.SetActive(!_deactiveOnAwake);
		SetResourceCount();
	}
	
	private void Update() {
		SetResourceCount();
	}


	#region INTERNAL_OPERATION
	private void SetResourceCount() {
		switch( _type ) {
		case ETYPE.PVP:		SetPvPTicket();
			break;
		case ETYPE.DUNGEON: SetDungeonTicket();
			break;
		case ETYPE.GIPSY:	SetGipsyRemainTime();
			break;
		case ETYPE.Iron:	SetIronCount(); 
			break;
		case ETYPE.Powder:	SetPowderCount();
			break;
		case ETYPE.Piece:	SetPieceCount();
			break;
		case ETYPE.Crystal:	SetCrystalCount();
			break;
		case ETYPE.Hammer:	SetHammerCount();
			break;
		case ETYPE.Map:		SetMapCount();
			break;
		case ETYPE.Point:	SetPointCount();
			break;
		}
	}

	private void SetPvPTicket() {
		float ticket_max	= GlobalSettingData.Shared.TicketMax;
		object vip_val;
		// A VIP benefit value replaces the global maximum; the cast expects the benefit to be
		// stored as a float.
		if( VIPDefinition.IsVIP && VIPDefinition.CurrentVIP.GetBenefit(VIP_BENEFIT_TYPE.PVP_TICKET_MAX, out vip_val) ) {
			ticket_max = (float)vip_val;
		}

		TicketCount	= string.Format("{0}/{1}", PlayerInfo.Shared.PvPTicketCount, ticket_max);

		// At or above the maximum no refill is pending, so the countdown layer is hidden.
		if( PlayerInfo.Shared.PvPTicketCount >= ticket_max ) {
			IsVisibleTimeLayer = false;
		}
		else {
			IsVisibleTimeLayer = true;
			
			int h,m,s;
			EtcUtils.ParseToHMS(PlayerInfo.Shared.PvPTicketRemainTimeSec, out h, out m, out s );
			// The frame widens to 24 when hours are shown and narrows to 16 for the shorter mm:ss
			// text, keeping its height.
			if( h > 0 ) {
				if( _timeFrame != null ) {
					_timeFrame.dimensions = new Vector2( 24f, _timeFrame.dimensions.y);
				}
				RemainTime = string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
			}
			else {
				if( _timeFrame != null ) {
					_timeFrame.dimensions = new Vector2( 16f, _timeFrame.dimensions.y);
				}
				RemainTime = string.Format("{0:00}:{1:00}", m, s);
			}
		}
	}

	private void SetDungeonTicket() {
		TicketCount = string.Format("{0}/{1}", PlayerInfo.Shared.DungeonKeys, GlobalSettingData.Shared.DungeonKeyMax);
		if( PlayerInfo.Shared.DungeonKeys >= GlobalSettingData.Shared.DungeonKeyMax ) {
			IsVisibleTimeLayer = false;
		}
		else {
			IsVisibleTimeLayer = true;
			
			int h,m,s;
			EtcUtils.ParseToHMS(PlayerInfo.Shared.DungeonKeyRemainTime, out h, out m, out s );
			if( h > 0 ) {
				RemainTime = string.Format("{0:00}:{1:00}:{2:00}", h, m, s);
			}
			else {
				RemainTime = string.Format("{0:00}:{1:00}", m, s);
			}
		}
	}

	private void SetGipsyRemainTime() {
		// Deactivating here also stops Update on this object, so the countdown is not refreshed
		// again until something re-enables it.
		if( PlayerInfo.Shared.GipsyLaying == false ) {
			gameObject.SetActive(false);
		}
		else {
			IsVisibleTimeLayer = true;
			gameObject.SetActive(true);
			// For a remaining time of 125 this gives 2 and 5, shown as "02:05"; a negative part is
			// clamped to 0 below.
			int MM = Mathf.FloorToInt(PlayerInfo.Shared.GipsyRemainTime / 60);
			int SS = Mathf.FloorToInt(PlayerInfo.Shared.GipsyRemainTime % 60);
			RemainTime = string.Format("{0:00}:{1:00}",
			                           MM < 0 ? 0 : MM, SS < 0 ? 0 : SS);
		}
	}
	
	/// <summary>
	/// These counters have no maximum or timer, so only the label text is set.
	/// </summary>
	private void SetIronCount()		{
		TicketCount	= string.Format("{0}", PlayerInfo.Shared.Iron);
	}
	private void SetPieceCount()	{
		TicketCount	= string.Format("{0}", PlayerInfo.Shared.Piece);
	}
	private void SetPowderCount()	{
		TicketCount	= string.Format("{0}", PlayerInfo.Shared.Powder);
	}
	private void SetCrystalCount()	{
		TicketCount	= string.Format("{0}", PlayerInfo.Shared.Crystal);
	}
	private void SetHammerCount()	{
		TicketCount	= string.Format("{0}", PlayerInfo.Shared.Hammer);
	}
	private void SetMapCount()	{
		TicketCount	= string.Format("{0}", PlayerInfo.Shared.SecretMapCount);
	}
	
	private void SetPointCount() {
		TicketCount	= string.Format("{0}", PlayerInfo.Shared.Point);
	}
	#endregion INTERNAL_OPERATION
}
