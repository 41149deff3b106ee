/*
 * Keeps the client's in-memory store of server data and routes each network response into it.
 * HandleOnResponse first applies any server request to refresh definitions. It then splits the
 * response into its top-level fields. Fields registered in the field-to-type table are parsed by
 * that type's static ParseRemote and stored per type and key through UpdateDefinition; the
 * remaining fields go to a fixed set of player, PvP, shop and settings parsers. Definitions can
 * also arrive as raw Records cached by key and parsed only when first requested. When
 * NetCommunicator raises OnRecieved, UpdateDefinitionDataLink refreshes the links between stored
 * definitions, but only if something was stored since the last pass.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Reflection;
using Toast.Chameleon;
using Procurios.Public;

public class LocalDatabase  
{
	//--------------------------------------------------//
	//                      PROPERTIES                  //
	//--------------------------------------------------//
	public const string kPROTOCOL_LOGIC_ERROR 						= "error";
	/// <summary>
	/// Key inside the error object that holds the list of field names whose definitions the server
	/// asks the client to refresh.
	/// </summary>
	public const string kPROTOCOL_LOGIC_ERROR_FIXED_DEFINITIONS		= "refresh_db";
	/// <summary>
	/// 서버에 사용자 정보가 있는지 여부 
	/// </summary>
	bool				isServerLogged			= false;	
	/// <summary>
	/// Every type that gets a parsed table, a record cache and a reflection entry: each distinct
	/// type from the field table, plus types that have no field name.
	/// </summary>
	List<System.Type>	defintionTypes			= null;
	/// <summary>
	/// definition type -> netKeyname -> definition 캐시 hash
	/// </summary>
	Dictionary<System.Type, Dictionary<string, IKeyDefinitionData> >	definitionTables = new Dictionary<System.Type, Dictionary<string, IKeyDefinitionData> > ();
	/// <summary>
	/// definition type -> netKeyname -> definition record 캐시 hash
	/// </summary>
	Dictionary<System.Type, Dictionary<string, Toast.Chameleon.Record> >	definitionRecords = new Dictionary<System.Type, Dictionary<string, Record> > ();
	/// <summary>
	/// Maps a top-level response field name to the definition type it is parsed into. Several names
	/// may share one type.
	/// </summary>
	Dictionary<string, System.Type>	dataFieldDefinitionTable = new Dictionary<string, System.Type>();
	

	/// <summary>
	/// Result of classifying one response field. When isDefinition is false, dataType holds the
	/// Missing sentinel.
	/// </summary>
	public struct ResponseDataDescription
	{
		public bool isDefinition;
		public System.Type dataType;
		public string	  fieldName;
	}
	/// <summary>
	/// Reflection handles for the static methods of each registered type, filled once in
	/// BuildDefinitionVars.
	/// </summary>
	Dictionary<System.Type, StaticMethodInfo> defintionStaticMethodTable = null;
	static Dictionary<string, int> coo;
	static Dictionary<string, int> cop;
	/// <summary>
	/// MethodInfo handles of the generic helpers. Each call closes them over a concrete type with
	/// MakeGenericMethod, because the definition type is known only from the data.
	/// </summary>
	public MethodInfo miDispatchDefinitionData;
	public MethodInfo miDispatchDefinitionDataByFieldValue;
	public MethodInfo miMakeRecordCacheFromRecord;

    Dictionary<string, string> _dynamicLoadDictionary                   = new Dictionary<string, string>();
    /// <summary>
    /// Set copy of DefinitionTypes, used for membership checks.
    /// </summary>
    HashSet<Type> _defintionTypes;
    /// <summary>
    /// Starts true so the first link pass runs. UpdateDefinition sets it and
    /// UpdateDefinitionDataLink clears it.
    /// </summary>
    bool isDirtyDefinitionLink                                          = true;
	//--------------------------------------------------//
	//                      CONSTRUCTORS                //


	//--------------------------------------------------//
	protected LocalDatabase()
	// default constructor
	{
		Log ("LocalDatabase.ctor()");
		// The helpers are looked up by name once, non-public ones included. Renaming
		// DispatchDefnitionData, DispatchDefnitionDataByFieldValue or RecordCacheFromRecord leaves
		// these fields null.
		miDispatchDefinitionData = base.GetType ().GetMethod ("DispatchDefnitionData", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
		miDispatchDefinitionDataByFieldValue = base.GetType().GetMethod("DispatchDefnitionDataByFieldValue", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance );
		miMakeRecordCacheFromRecord = base.GetType().GetMethod("RecordCacheFromRecord", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
		// Both builders use Dictionary.Add, which throws on a duplicate name, so a repeated entry
		// in either list makes construction fail.
		BuildDefinitionVars ();
		BuildDynamicLoadDictionary();
	}
	
	
	//--------------------------------------------------//
	#region PUBLIC_INTERFACE
	protected static LocalDatabase _shared = null;
	
	public event VoidDelegate OnCompleteLogin;
	
	/// <summary>
	/// Created lazily on first access, with no locking. PurgeAllData empties this instance but does
	/// not replace it.
	/// </summary>
	public static LocalDatabase Shared
	{
		get
		{ 
			if( _shared == null )
			{
				_shared = new LocalDatabase();
			}
			return _shared;
		}
	}

	public static string UUID { get { return LSHSPController.Shared.SNO.ToString(); } }
	
	public bool IsServerLogged 
	{ 
		get
		{
			return isServerLogged;
		}
		// OnCompleteLogin fires only on a change from false to true. Setting true while already
		// true, or setting false, raises nothing. For example, false→true raises it once, and a
		// second true does not raise it again.
		protected set
		{
			var old = IsServerLogged;
			isServerLogged = value;
			if( Config.IsDebug ) { UnityEngine.Debug.Log(string.Format("{0}->{1}", old, value)); }
			if( IsServerLogged == true && old != IsServerLogged )
			{
				if( OnCompleteLogin != null ) 
				{ 
					OnCompleteLogin();
				}
			}
		}
	}
	

	/// <summary>
	/// Handles the init field of a response. It stores the server's session id for later requests,
	/// then marks the client as logged in.
	/// </summary>
	protected void HandleLogged(object o)
	{
		Hashtable rt = o as Hashtable;
		// The unboxing cast requires the value to be a Hashtable with exist_playername present as
		// a bool. Otherwise this throws, the session id is not stored and the client stays logged
		// out.
		if( (bool)rt[ "exist_playername" ] == true )
		{
		}

		if( rt.Contains( "sessionid" ) ){
			NetCommunicator.SessionKey = rt[ "sessionid" ] as string;
		}
		
		IsServerLogged = true;
		Log("SERVER.LOGIN:"+IsServerLogged);
	}

	/// <summary>
	/// Returns the client to its pre-login state. It purges the other managers and caches, clears
	/// each definition type through its static ClearDefinition and by disposing the entries held
	/// here, disposes every cached raw Record, and drops the subscribers of three events. The
	/// field-to-type tables and the reflection handles stay in place, so the instance keeps
	/// accepting responses.
	/// </summary>
	public void PurgeAllData()
	{
		MacroManager.Shared.Purge();
		AttendanceManager.Shared.Purge();
		AttendanceEventManager.Shared.Purge ();
		DataCaches.PurgeAll();
		foreach( var defType in definitionTables.Keys )
		{
			if( defType != Type.Missing.GetType() )
			{
				var si = DefinitionStaticMethodTable[defType];
				if( si.clearDefinition != null )
				{
					si.clearDefinition.Invoke( null, new object[] {} );
				}
			}
			// RemoveDefinitions<T> is reached by reflection because defType is known only at run
			// time. It disposes every stored entry of that type and empties the table.
			GetType().GetMethod( "RemoveDefinitions", BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance ).MakeGenericMethod( defType ).Invoke( this, null );
		}
		
		// Each cached Record is disposed before its dictionary is cleared.
		foreach( var defType in definitionRecords.Keys )
		{
			if( defType == Type.Missing.GetType() )	continue;
			foreach( var key in definitionRecords[defType].Keys )
			{
				definitionRecords[defType][key].Dispose();
			}
			definitionRecords[defType].Clear();
		}
		// The field is written directly, so the setter's logging and event logic do not run.
		isServerLogged = false;
		
		// OnAddedNewDefinition, OnUpdatedDefinition and OnFinishedUpdateDefinitions keep their
		// subscribers. Listeners of the three events cleared here must subscribe again, while the
		// NetCommunicator subscriptions made by Init stay.
		OnCompleteLogin = null;
		OnEndedDispatchResponseData = null;
		OnRefreshDefinitionResponse = null;
	}
	public event NetCommunicator.ResponseDelegate OnEndedDispatchResponseData;
	
	/// <summary>
	/// Removing each handler before adding it leaves exactly one subscription per handler, however
	/// often Init is called. Removing a handler that is not subscribed does nothing.
	/// </summary>
	public void Init()
	{
		NetCommunicator.Shared.OnResponse -= HandleOnResponse;
		NetCommunicator.Shared.OnRecieved -= HandleOnFinishDispatchRecievedResponse;
		NetCommunicator.Shared.OnResponse += HandleOnResponse;
		NetCommunicator.Shared.OnRecieved += HandleOnFinishDispatchRecievedResponse;
	}
	

	
	
	/// <summary>
	/// Writes only when Config.ShouldLogNet is on. Messages under 1000 characters go out whole.
	/// Messages under 10000 characters are cut into 1000-character pieces, each logged as its own
	/// entry. Longer messages are replaced by a fixed notice.
	/// </summary>
	private void Log( string msg )
	{
		if( Config.ShouldLogNet == false )	return;
		if( msg.Length < 1000 )
		{
			Debug.Log( msg );
		}else if( msg.Length < 10000 )
		{
			var chopped = Chop( msg, 1000 );
			foreach( var strs in chopped )
			{
				Debug.Log( strs );
			}
		}else{
			Debug.Log( "string length is too long" );
		}
	}

	/// <summary>
	/// The part count is a ceiling division. A 2500-character value with length 1000 gives (2500 +
	/// 999) / 1000 = 3 parts, starting at 0, 1000 and 2000. remain drops to 500 before the last
	/// Substring, so Mathf.Min keeps that part inside the string. An empty value gives an empty
	/// array.
	/// </summary>
	string[] Chop( string value, int length )
	{
		int numParts = ( value.Length + length -  1 ) / length;
		string[] parts = new string[numParts];

		int remain = value.Length;
		for( int i = 0; i < numParts; i++ )
		{
			parts[i] = value.Substring( i * length, Mathf.Min( length, remain ) );
			remain -= length;
		}
		return parts;
	}

	
	/// <summary>
	/// Same pattern as Log, but the cut-off for splitting is 5000 characters.
	/// </summary>
	private void LogWarning( string msg )
	{
		if( Config.ShouldLogNet == false )	return;
		if( msg.Length < 1000 )
		{
			Debug.LogWarning( msg );
		}else if( msg.Length < 5000 )
		{
			var chopped = Chop( msg, 1000 );
			foreach( var strs in chopped )
			{
				Debug.LogWarning( strs );
			}
		}else{
			Debug.LogWarning( "string length is too long" );
		}
	}
	
	
	/// <summary>
	/// Runs on NetCommunicator's OnRecieved. The link pass inside is skipped unless a definition
	/// was stored since the last pass.
	/// </summary>
	private void HandleOnFinishDispatchRecievedResponse()
	{
		UpdateDefinitionDataLink();
	}
	
	
	/// <summary>
	/// Handles every response once Init has subscribed it. Fields are handled one at a time, and
	/// OnEndedDispatchResponseData is raised at the end.
	/// </summary>
	public void HandleOnResponse( NetCommunicator.Response res )
	{
		// The refresh list inside the error field is applied before any field is dispatched. So
		// the named types are cleared, and OnRefreshDefinitionResponse listeners notified, before
		// new data from this same response is stored.
		var bLogicError = HandleLogicErrorResponse( res );
		if( bLogicError )
		{
		}

		try
		{
			var doo = CheckResponseDataType( res );
			foreach( var data_desc in doo )
			{
				// For a field that has a local save action, the type's static ClearDefinition runs
				// before the field's new data is applied.
				ClearLocalData(data_desc.fieldName);
				if( data_desc.isDefinition && data_desc.dataType != Type.Missing.GetType() )
				{
					// DispatchDefnitionData takes its description by ref. Passing it in an object
					// array works because reflection copies the boxed struct into and out of the
					// array, so data_desc itself is not changed.
					var miGeneric = miDispatchDefinitionData.MakeGenericMethod( data_desc.dataType );
					miGeneric.Invoke( this, new object[] { res, data_desc } );
				}
				else
				{
					// Field names that are neither registered definitions nor one of these cases
					// are skipped without a log entry. Cases wrapped in GetAnyHashtable accept
					// either an object or an array whose first element is that object.
					switch( data_desc.fieldName )
					{
					
					case "battlesettings":
						BattleSettingData.ParseRemote( GetAnyHashtable( res.JsonHash[ data_desc.fieldName ] ) );
						break;
					case "globalsettings":
						GlobalSettingData.ParseRemote( GetAnyHashtable( res.JsonHash[ data_desc.fieldName ] ) );
						break;
					case "playerinfo":
						PlayerInfo.ParseRemote( GetAnyHashtable( res.JsonHash[ data_desc.fieldName ] ) );
						break;
					case "playerinfodagger":
						PlayerInfo.ParseRemote_PrevAccount( GetAnyHashtable( res.JsonHash[ data_desc.fieldName ] ) );
						break;
					case "playercharacters":
						PlayerInfo.ParseOwnUnits( res.JsonHash[data_desc.fieldName ] );
						break;
					case "update_playercharacters":
						PlayerInfo.ParseUpdateOwnUnits( res.JsonHash[data_desc.fieldName ] );
						break;
					case "playerparty":
						PlayerInfo.Shared.ParseParty( res.JsonHash[data_desc.fieldName ] );
						break;
					case "playerweapons":
						PlayerInfo.ParseOwnWeapons( res.JsonHash[data_desc.fieldName ] );
						break;
					case "update_playerweapons":
						PlayerInfo.ParseUpdateOwnWeapons( res.JsonHash[data_desc.fieldName ] );
						break;
					case "playerrings":
						PlayerInfo.ParseOwnRings( res.JsonHash[data_desc.fieldName ] );
						break;
					case "update_playerrings":
						PlayerInfo.ParseUpdateOwnRings( res.JsonHash[data_desc.fieldName ] );
						break;
					case "playerbreads":
						PlayerInfo.ParseOwnBreads( res.JsonHash[data_desc.fieldName ] );
						break;
					case "update_playerbreads":
						PlayerInfo.ParseUpdateOwnBreads( res.JsonHash[data_desc.fieldName ] );
						break;
					case "playercostumes":
						PlayerInfo.ParseOwnCostumes( res.JsonHash[data_desc.fieldName ] );
						break;
					case "update_playercostume":
						PlayerInfo.ParseUpdateOwnCostumes( res.JsonHash[data_desc.fieldName ] );
						break;
					case "playerpreset":
						PlayerInfo.ParsePreset( res.JsonHash[data_desc.fieldName] );
						break;
					case "namedpresets":
						PlayerInfo.ParseNamedPreset( res.JsonHash[data_desc.fieldName] );
						break;
					case "playerpreset_3wave"://pvp
						PlayerInfo.ParsePresetPvPWaves( res.JsonHash[data_desc.fieldName] );
						break;
					case "init":
						HandleLogged( res.JsonHash[data_desc.fieldName] );
						break;
					case "changeweapon":
						PlayerInfo.ParseUnit( res.JsonHash[data_desc.fieldName] );
						break;
					case "playerfriends":
						PlayerInfo.ParseFriendList( res.JsonHash[data_desc.fieldName]);
						break;
					case "player_friendrequest":
						PlayerInfo.ParseRequestFriendList(res.JsonHash[data_desc.fieldName]);
						break;
					case "player_friendrequest_from_me":
						PlayerInfo.ParseFromMeRequestFriendList(res.JsonHash[data_desc.fieldName]);
						break;
					case "recommend_friends":
						PlayerInfo.ParseRecommendFriendList(res.JsonHash[data_desc.fieldName]);
						break;
					case "recommend_friends_ingame":
						PlayerInfo.ParseRecommendFriendIngameList(res.JsonHash[data_desc.fieldName]);
						break;
					case "pvp_playerinfo":
						PvPPlayerInfo.ParseRemote( GetAnyHashtable( res.JsonHash[ data_desc.fieldName ] ) );
						break;
					case "pvpmatching":
					case "pvprefresh":
						PvPEnemyData.ParseRemote( res.JsonHash[ data_desc.fieldName ] );
						break;
					case "playercutscene":
						PlayerCutsceneData.ParseRemote( res.JsonHash[ data_desc.fieldName ] );
						break;
					case "playable_dungeon":
						PlayerDungeonData.Parse( res.JsonHash[ data_desc.fieldName ]);
						break;
					// The error field reaches this switch because it is not a registered
					// definition name. The refresh list inside it was already handled before the
					// loop.
					case kPROTOCOL_LOGIC_ERROR:
						ServerError.ParseRemote( GetAnyHashtable( res.JsonHash[ data_desc.fieldName ] ) );
						break;
					case "oven_remain_time":
						BakeryData.ParseRemainTime(GetAnyHashtable(res.JsonHash[data_desc.fieldName]));
						break;
					case "bread_status":
						BakeryData.ParseBakeImmediateRemainTime(GetAnyHashtable(res.JsonHash[data_desc.fieldName]));
						break;
					case "purchasable_items":
						ShopCategoryDefinition.ParsePurchaseableItems(res.JsonHash[data_desc.fieldName]);
						break;
					case "rewarded_items":
						PlayerInfo.ParseRewardedItem(res.JsonHash[data_desc.fieldName]);
						break;
					case "reward_results":
						// reward_results is not in the field table (that table has reward_result),
						// so it is routed into MailResultData here by hand.
						Shared.UpdateDefinitionDataWithFieldValue<MailResultData>(res.JsonHash[data_desc.fieldName]);
						break;
					case "link_status":
						// The value must be a JSON boolean. Any other type throws and ends the
						// handling of this response.
						PlayerInfoBar.isLinkRewarded = (bool)res.JsonHash[data_desc.fieldName];
						break;
					case "novice_time":
						// Expects exactly "yyyy-MM-dd HH:mm:ss" with the invariant culture. Any
						// other format throws, which aborts the rest of this response.
						PlayerInfo.Shared.NoviceDateTime = DateTime.ParseExact((string)res.JsonHash[data_desc.fieldName], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
						break;
					case "player_countrygroups":
						PlayerInfo.ParsePlayerCountryGroups(res.JsonHash[data_desc.fieldName]);
						break;
					case "player_buff":
						PlayerInfo.ParseBuff(LocalDatabase.GetAnyHashtable(res.JsonHash[data_desc.fieldName]));
						break;
					}
				}
			}
		}
		catch( System.Exception e )
		{
			// An exception from any field ends the loop, so later fields of this response are not
			// applied, and the whole response is logged as JSON. Exceptions thrown inside
			// reflection-invoked dispatch arrive wrapped in TargetInvocationException, whose
			// Message is generic; the cause is in its InnerException.
			LogWarning( "[NET]Response Handling Error" );
			LogWarning( e.Message );
			LogWarning( JSON.JsonEncode( res.JsonHash, false ) );
		}
		// Listeners are notified even when handling failed part way.
		if( this.OnEndedDispatchResponseData != null )
		{
			OnEndedDispatchResponseData( res );
		}
	}
	

	/// <summary>
	/// Applies one named player-data object outside of a response. It uses the same parsers as
	/// HandleOnResponse for a subset of its field names. Any other name is ignored, and no
	/// ClearLocalData step runs first.
	/// </summary>
	public void HandleHash( object obj, string name )
	{
		switch( name )
		{
		case "playerinfo":
			PlayerInfo.ParseRemote( GetAnyHashtable( obj ) );
			break;
		case "playercharacters":
			PlayerInfo.ParseOwnUnits(obj);
			break;
		case "update_playercharacters":
			PlayerInfo.ParseUpdateOwnUnits(obj);
			break;
		case "playerparty":
			PlayerInfo.Shared.ParseParty(obj);
			break;
		case "playerweapons":
			PlayerInfo.ParseOwnWeapons(obj);
			break;
		case "update_playerweapons":
			PlayerInfo.ParseUpdateOwnWeapons(obj);
			break;
		case "playerrings":
			PlayerInfo.ParseOwnRings(obj);
			break;
		case "update_playerrings":
			PlayerInfo.ParseUpdateOwnRings(obj);
			break;
		case "playerbreads":
			PlayerInfo.ParseOwnBreads(obj);
			break;
		case "update_playerbreads":
			PlayerInfo.ParseUpdateOwnBreads(obj);
			break;
		case "playercostumes":
			PlayerInfo.ParseOwnCostumes(obj);
			break;
		case "update_playercostume":
			PlayerInfo.ParseUpdateOwnCostumes(obj);
			break;
		case "playerpreset":
			PlayerInfo.ParsePreset( obj );
			break;
		}
	}
	
	/// <summary>
	/// Does something only for a field name that has a local save action in RemoteDataLoader and
	/// maps to a registered type; that type's static ClearDefinition runs if it has one. The lookup
	/// into DefinitionStaticMethodTable cannot miss, because every mapped type got an entry in
	/// BuildDefinitionVars.
	/// </summary>
	public void ClearLocalData(string name)
	{
		if( RemoteDataLoader.Shared.LocalSaveActionByData.ContainsKey(name) )
		{
			Type dataType = GetDefinitionType( name );
			if( dataType != Type.Missing.GetType() )
			{
				var si = DefinitionStaticMethodTable[dataType];
				if( si.clearDefinition != null )
				{
					si.clearDefinition.Invoke( null, new object[] {} );
				}
			}
		}
	}
	/// <summary>
	/// Returns true when the response carries an error field whose refresh list was processed
	/// without exceptions. For each listed name with a registered type, it first notifies
	/// OnRefreshDefinitionResponse and then runs the type's ClearDefinition. Example: error
	/// {refresh_db: [weapon, xyz]} clears BattleWeaponDefinition, skips xyz as unknown, and returns
	/// true.
	/// </summary>
	bool HandleLogicErrorResponse( NetCommunicator.Response res )
	{
		if( res == null || res.JsonHash == null)
			return false;
		var hasError = res.JsonHash.ContainsKey( kPROTOCOL_LOGIC_ERROR );
		if( hasError )
		{
			try
			{
				var error = res.JsonHash[ kPROTOCOL_LOGIC_ERROR ] as Hashtable;
				// If error is not a Hashtable, or has no refresh_db array, a null reference throws
				// inside the try, and the method logs it and returns false.
				var fixed_over_def = error[ kPROTOCOL_LOGIC_ERROR_FIXED_DEFINITIONS ] as ArrayList;
				foreach( var def_name in fixed_over_def )
				{
					// A null entry stops processing of the remaining names and reports false.
					if( def_name == null )	return false;
					var defType = GetDefinitionType( def_name as string );
					if( defType == null )	return false;

					if( defType != Type.Missing.GetType() )
					{
						if( OnRefreshDefinitionResponse != null )
						{
							OnRefreshDefinitionResponse( res, defType );
						}
						
						var si = DefinitionStaticMethodTable[defType];
						if( si.clearDefinition != null )
						{
							si.clearDefinition.Invoke( null, new object[] {} );
						}
					}

				}
				
			}catch( Exception e )
			{
				LogWarning( e.ToString() );
				return false;
			}
		}
		return hasError;
	}

	/// <summary>
	/// Turns a JSON value into one object. A Hashtable is returned as is. An array yields its first
	/// element if that is a Hashtable, and later elements are ignored. Anything else gives null. An
	/// empty array throws ArgumentOutOfRangeException.
	/// </summary>
	public static Hashtable GetAnyHashtable( object o )
	{
		if( o is Hashtable )
		{
			return o as Hashtable;
		}
		else if( o is ArrayList )
		{
			var l = o as ArrayList;
			return l[0] as Hashtable;
		}
		return null;
	}
	
	/// <summary>
	/// Returns the live raw-record cache for the type, or null when the type is not registered.
	/// </summary>
	public Dictionary<string, Record> GetDefinitionRecords( System.Type recordType )
	{
		Dictionary<string, Record> res = null;
		definitionRecords.TryGetValue( recordType, out res );
		return res;
	}

	/// <summary>
	/// Finds the definition type for dataname and calls RecordCacheFromRecord&lt;T&gt; for it by
	/// reflection. A dataname not registered in BuildDefinitionVars throws KeyNotFoundException.
	/// </summary>
	public void BuildRecordCacheFromRecord( string dataname, Record r )
	{
		var mi = miMakeRecordCacheFromRecord.MakeGenericMethod( dataFieldDefinitionTable[ dataname ] );
		mi.Invoke( this, new object[] { dataname, r } );
	}
	/// <summary>
	/// Reads the sub-record named dataname and caches each element, unparsed, under the key given
	/// by the type's static GetKeynameFromRecord. Elements with an empty key, or a key already
	/// cached, are not added, so the first record seen for a key is kept until it is consumed.
	/// </summary>
	void RecordCacheFromRecord<T>( string dataname, Record r) where T : IKeyDefinitionData
	{
		var defs = r.GetRecord( dataname );
		for( int i = 0; i < defs.Count; ++i )
		{
			var getKeynameFromRecord = DefinitionStaticMethodTable[ typeof(T) ].getKeynameFromRecord;
			var def = new Record( defs.GetRecord(i) );
			var defKey = (string)getKeynameFromRecord.Invoke( null, new object[] { def } );
			// Keys already parsed into definitionTables are not checked. A record can therefore
			// sit in the cache next to a parsed definition with the same key: GetDefinition
			// returns the parsed one, while GetDefinitions parses the record and overwrites it.
			if( string.IsNullOrEmpty(defKey) == false && definitionRecords[typeof(T)].ContainsKey( defKey ) == false )
				definitionRecords[typeof(T)].Add( defKey, def );
		}	
	}

	/// <summary>
	/// Converts the record to a Hashtable, passes it to the type's static ParseRemote and stores
	/// the result under its own key name. The record is neither removed from the cache nor disposed
	/// here; the callers do both.
	/// </summary>
	public T GetDefinitionFromRecordCache<T>( Record r ) where T : IKeyDefinitionData
	{
		MethodInfo miParseRemote = DefinitionStaticMethodTable[ typeof(T) ].parseRemote;
		var obj = miParseRemote.Invoke( null, new object[] { UBundleManager.RecordToHashtable( r ) } );
		T r_result = (T)obj;
		if( r_result != null )
			this.UpdateDefinition( r_result.GetDefinitionKeyName(), r_result );
		return r_result;
	}

	/// <summary>
	/// Entries exist for every registered type, so indexing by a registered type never misses.
	/// </summary>
	Dictionary<System.Type, StaticMethodInfo>	DefinitionStaticMethodTable
	{
		get{return defintionStaticMethodTable;}
		set
		{
			defintionStaticMethodTable = value;	
		}
	}
	
	/// <summary>
	/// Unknown names yield typeof(System.Reflection.Missing), taken from the Type.Missing instance,
	/// rather than null. Callers compare the result against that sentinel.
	/// </summary>
	public Type GetDefinitionType( string net_data_name )
	{
		if( dataFieldDefinitionTable.ContainsKey( net_data_name ) == false )	return Type.Missing.GetType();
		return dataFieldDefinitionTable[ net_data_name ];
	}
	
	/// <summary>
	/// Checks the HashSet built at construction, so types appended to DefinitionTypes later are not
	/// seen here.
	/// </summary>
	public bool IsDefinitionType( Type type )
	{
	    return _defintionTypes.Contains(type);
	}

	/// <summary>
	/// Returns the live parsed table, not a copy, so changes made by a caller bypass
	/// UpdateDefinition and its events. Null means the type is not registered.
	/// </summary>
	public Dictionary<string,IKeyDefinitionData> GetDefinitionTable<T>()  where T : IKeyDefinitionData
	{
		Type type = typeof(T) as Type;
		if( IsDefinitionType( type ) == false )	return null;
		
		return definitionTables[ type ];
	}
	
	/// <summary>
	/// Parses every raw record still cached for T before reading the table. Each record is stored
	/// through UpdateDefinition and disposed, then the cache is cleared. Example: three parsed
	/// entries plus two cached records with distinct new keys give five results, and a later call
	/// has nothing left to parse.
	/// </summary>
	public T[] GetDefinitions<T>()  where T : IKeyDefinitionData
	{
		var table = this.GetDefinitionTable<T>();
		if( table == null )	return null;

		var typedTable = definitionRecords[typeof(T)];
		if( typedTable.Count > 0 )
		{
			foreach( Record def in typedTable.Values )
			{
				GetDefinitionFromRecordCache<T>( def );
				def.Dispose();
			}
			typedTable.Clear();
		}

		List<T> res = new List<T>() ;
		foreach( IKeyDefinitionData defData in table.Values )
		{
			// For a value that does not implement IConvertible, Convert.ChangeType returns it
			// unchanged only when its runtime type is exactly T; otherwise it throws
			// InvalidCastException. No ordering is applied to the result.
			var casted_def = (T)Convert.ChangeType( defData, typeof(T) );
			res.Add( casted_def );
		}
		return res.ToArray();
	}

	/// <summary>
	/// Unlike GetDefinitions, skips the raw-record cache. Definitions held only as records are not
	/// returned, and the cache is left as it is.
	/// </summary>
	public T[] GetDefinitionsWithoutCache<T>() where T : IKeyDefinitionData
	{
		var table = this.GetDefinitionTable<T>();
		if( table == null )	return null;
		
		List<T> res = new List<T>() ;
		foreach( IKeyDefinitionData defData in table.Values )
		{
			var casted_def = (T)Convert.ChangeType( defData, typeof(T) );
			res.Add( casted_def );
		}
		return res.ToArray();
	}
	
	/// <summary>
	/// Stores a definition of T under keyname, replacing any entry with that key. It raises
	/// OnUpdatedDefinition for a replacement and OnAddedNewDefinition for a new key. A null key, a
	/// key rejected by IsNullStr, or an unregistered T only logs a warning.
	/// </summary>
	public void UpdateDefinition<T>( string keyname, T definition ) where T : IKeyDefinitionData
	{
		if( keyname == null || keyname.IsNullStr() ) 
		{
			LogWarning("DEFINITION.KEY is NULL");
			return ;
		}
		var table = this.GetDefinitionTable<T>();
		if( table == null )	
		{	
			LogWarning("DEFINITION.TABLE is NULL");
			return ;
		}

		// Every store marks the links dirty, so the next UpdateDefinitionDataLink pass will run.
		isDirtyDefinitionLink = true;
		if( table.ContainsKey( keyname) )
		{
			table[ keyname ] = definition;
			if( OnUpdatedDefinition != null )
			{
				OnUpdatedDefinition( typeof(T), keyname, definition);
			}
		}
		else
		{
			table.Add( keyname, definition );
			if( OnAddedNewDefinition != null )
			{
				OnAddedNewDefinition( typeof(T), keyname, definition );
			}
		}
	}

	/// <summary>
	///  DataField relation update.
	/// </summary>
	public void UpdateDefinitionDataLink()
	{
		// Calls UpdateOutsideLink on every stored definition of every type, but only when
		// something was stored since the last pass.
		if( isDirtyDefinitionLink == false )
		{
			return ;
		}
		// The tables and their values are copied into arrays before the calls, so
		// UpdateOutsideLink can add or replace entries without breaking enumeration; entries added
		// during the pass are not visited. The flag is cleared after the pass, so stores made from
		// inside UpdateOutsideLink do not schedule another pass.
		var tableCopy = new Dictionary<string,IKeyDefinitionData>[ definitionTables.Values.Count ];
		definitionTables.Values.CopyTo( tableCopy,0 );
		foreach( var table in tableCopy )
		{
			var valueCopy = new IKeyDefinitionData[ table.Values.Count ];
			table.Values.CopyTo( valueCopy, 0 );
			for( int j = 0, jLen = table.Values.Count; j < jLen; j++ )
			{
				valueCopy[j].UpdateOutsideLink();
			}
		}
		isDirtyDefinitionLink = false;
	}
	
	/// <summary>
	/// Looks in the parsed table first and falls back to the raw-record cache. A record found there
	/// is parsed, stored, removed from the cache and disposed, so each cached record is parsed at
	/// most once. Returns default(T) for an unregistered type or for a key found in neither place.
	/// </summary>
	public T GetDefinition<T>( string keyname ) where T : IKeyDefinitionData
	{
		Type type = typeof(T);
		if( IsDefinitionType( type ) == false )	return default(T);

		if( definitionTables.ContainsKey( type ) == false )
		{
			return default(T);
		}
		var table = definitionTables[ type ];
		if( table.ContainsKey( keyname ) == true )
		{
			return (T)table[ keyname ];
		}

		var recordTable = definitionRecords[ type ];
		if( recordTable.ContainsKey( keyname ) == true )
		{
			// The parsed result is stored under its own GetDefinitionKeyName, which need not equal
			// keyname.
			var res = GetDefinitionFromRecordCache<T>( recordTable[ keyname ] );
			var record = recordTable[keyname];
			recordTable.Remove( keyname );
			record.Dispose();
			return res;
		}
		return default(T);
	}
	
	/// <summary>
	/// Calls DisposeDefinition on each stored definition of T and empties the table. The raw-record
	/// cache for T is untouched, and the type's ClearDefinition is not called.
	/// </summary>
	public void RemoveDefinitions<T>() where T : IKeyDefinitionData
	{
		Type type = typeof(T);
		if( IsDefinitionType( type ) == false )	return ;
		
		var table = definitionTables[ type ];
		foreach( var k in table.Keys )
		{
			table[k].DisposeDefinition();
		}
		table.Clear();
	}
	
	/// <summary>
	/// Removes one entry without calling DisposeDefinition on it and without raising any event.
	/// Returns false for an unregistered type or a missing key. A cached record with the same key
	/// can still be parsed by a later GetDefinition.
	/// </summary>
	public bool RemoveDefinition<T>( string keyname ) where T : IKeyDefinitionData
	{
		Type type = typeof(T);
		if( IsDefinitionType( type ) == false )	return false;
		
		var table = definitionTables[ type ];
		if( table.ContainsKey( keyname ) )
		{
			table.Remove( keyname );
			return true;
		}
		return false;
	}

	
	/// <summary>
	/// Describes each top-level field of a response except the envelope keys action, id and status.
	/// Registered names carry their type with isDefinition set to true; others carry the Missing
	/// sentinel. res and its JsonHash must be non-null.
	/// </summary>
	ResponseDataDescription[] CheckResponseDataType( NetCommunicator.Response res )
	{
		List<ResponseDataDescription> doo = new List<ResponseDataDescription>();
		foreach( string key in res.JsonHash.Keys )
		{
			if( key == "action" || key=="id" || key == "status" ) continue;
			ResponseDataDescription description = new ResponseDataDescription();
			description.fieldName = key;
			if( dataFieldDefinitionTable.ContainsKey( description.fieldName ) == true )
			{
				description.dataType = dataFieldDefinitionTable[ description.fieldName ];
				description.isDefinition = true;
			}
			else{
				description.dataType = Type.Missing.GetType();
				description.isDefinition = false;
			}
			doo.Add( description );
		}
		return doo.ToArray();
	}

	

	/// <summary>
	/// Registers each network field name that is handled as a definition, with the type it parses
	/// into. Each name may appear only once.
	/// </summary>
	private void BuildDefinitionVars()
	{
		dataFieldDefinitionTable.Add("character_visual", typeof(BattleCharacterDefinition) );
		dataFieldDefinitionTable.Add( "character_stat", typeof(CharacterStatDefinition) );
		dataFieldDefinitionTable.Add( "characterclass", typeof(BattleClassDefinition) );
		dataFieldDefinitionTable.Add( "weapon", typeof(BattleWeaponDefinition) );
		dataFieldDefinitionTable.Add( "bread", typeof(BreadDefinition) );
		dataFieldDefinitionTable.Add( "weaponcategory", typeof(BattleWeaponCategoryDefinition) );
		dataFieldDefinitionTable.Add( "skill", typeof(CharacterSkillDefinition) );
		dataFieldDefinitionTable.Add( "projectile", typeof(SkillProjectileDefinitionHash) );
		dataFieldDefinitionTable.Add( "charweapon_binder", typeof(CharacterDefaultWeaponDefinition) );
		
		dataFieldDefinitionTable.Add( "visualeffect", typeof(VFXDefinition) );
		dataFieldDefinitionTable.Add( "buff", typeof(BuffDefinition) );
		dataFieldDefinitionTable.Add( "pattern", typeof(BattleActionDefinition) );
		dataFieldDefinitionTable.Add( "bosspassive", typeof(AdditionalPatternDefinition) );

		dataFieldDefinitionTable.Add( "stage", typeof(StageDefinition) );
		dataFieldDefinitionTable.Add( "chapter", typeof(ChapterDefinition) );
		dataFieldDefinitionTable.Add( "battlestage", typeof(BattleStageDefinition) );
		dataFieldDefinitionTable.Add( "gamedone", typeof(BattleResultData) );
		dataFieldDefinitionTable.Add( "levelup_gold", typeof(LevelupGoldDefinition) );
		dataFieldDefinitionTable.Add( "textlocale", typeof(TextLocaleDefinition) );
		dataFieldDefinitionTable.Add( "shop", typeof(ShopCategoryDefinition) );
		dataFieldDefinitionTable.Add( "shop_event", typeof(ShopCategoryEventDefinition) );
		dataFieldDefinitionTable.Add( "starterpackage", typeof(PackageCashItemData) );
		dataFieldDefinitionTable.Add( "custom_package", typeof(CustomPackageCashItemData) );
		dataFieldDefinitionTable.Add( "tip", typeof(TipDefinition) );
		dataFieldDefinitionTable.Add( "sound", typeof(AudioDefinition) );
		dataFieldDefinitionTable.Add( "sister", typeof(SisterSkillDefinition) );
		dataFieldDefinitionTable.Add( "notice", typeof(NoticeDefinition) );
		//Asset
		dataFieldDefinitionTable.Add("passive", typeof(PassiveSkillDefinition) );
		dataFieldDefinitionTable.Add( "addstate", typeof(AddStateDefinition) );
		dataFieldDefinitionTable.Add( "weapon_trainpoint", typeof(WeaponTrainingPointDefinition) );
		dataFieldDefinitionTable.Add( "weapon_convert_exclusive_option", typeof(WeaponOptionDefinition) );
		dataFieldDefinitionTable.Add( "hero_trainingpoint", typeof(UnitTrainingStepPointDefinition) );
		dataFieldDefinitionTable.Add( "hero_upgrade_cost", typeof(UnitUpgradeCostData) );
		dataFieldDefinitionTable.Add( "hero_sell_cost", typeof(UnitSellCostData) );
		dataFieldDefinitionTable.Add( "weapon_sell_cost", typeof(WeaponSellCostData) );
		dataFieldDefinitionTable.Add( "ring_sell_cost", typeof(RingSellCostData) );
		dataFieldDefinitionTable.Add( "weapon_convert_cost", typeof(WeaponEnchantCostData) );
		dataFieldDefinitionTable.Add( "weapon_convert_list", typeof(WeaponEnchantDefinition) );
		dataFieldDefinitionTable.Add( "herocollection", typeof(CollectionData) );
		//sister
		dataFieldDefinitionTable.Add( "playersister", typeof(PlayerSisterData) );
		dataFieldDefinitionTable.Add( "dialogues", typeof(DialogueData) );
		dataFieldDefinitionTable.Add( "dialogues_category", typeof(DialogueCategoryData) );
		dataFieldDefinitionTable.Add( "pvp_roundreward", typeof(PvPRoundRewardData) );
		dataFieldDefinitionTable.Add( "pvp_weekreward", typeof(PvPWeekRewardData) );
		dataFieldDefinitionTable.Add( "pvpranking", typeof(PvPRankingData) );
		dataFieldDefinitionTable.Add( "dungeon", typeof(DungeonData) );
		dataFieldDefinitionTable.Add( "raid", typeof(RaidListData) );
		dataFieldDefinitionTable.Add( "secret", typeof(SecretDungeonData) );
		dataFieldDefinitionTable.Add( "dungeondone", typeof(DungeonResultData));
		dataFieldDefinitionTable.Add( "raiddone", typeof(RaidResult));
		dataFieldDefinitionTable.Add( "subscenariodone", typeof (SoulResultData));
		dataFieldDefinitionTable.Add( "smashdone", typeof (TWRewardData));
		dataFieldDefinitionTable.Add( "pvpdone", typeof(PvPResultData) );
		dataFieldDefinitionTable.Add( "playertracking", typeof(PlayerTrackingData) );
		dataFieldDefinitionTable.Add( "dialogueevent", typeof(DialogueEventData) );
		dataFieldDefinitionTable.Add( "questevent", typeof(QuestEventData) );
		dataFieldDefinitionTable.Add( "rune", typeof(RuneData) );
		dataFieldDefinitionTable.Add( "cutscene", typeof(CutsceneData) );
		dataFieldDefinitionTable.Add( "npccharacter", typeof(NpcDefinition) );
		dataFieldDefinitionTable.Add( "portraitdata", typeof(PortraitDatas) );

		//mail
		dataFieldDefinitionTable.Add("playermails", typeof(MailData) );
		dataFieldDefinitionTable.Add("reward_result", typeof(MailResultData) );

		//friend
		dataFieldDefinitionTable.Add("friendinfo", typeof(VisitFriendInfo));

		//gipsy
		dataFieldDefinitionTable.Add("gypsishop", typeof(GipsyShopData));
		dataFieldDefinitionTable.Add("gacha", typeof(GachaData));
		dataFieldDefinitionTable.Add("oven", typeof(BakeryData));
		dataFieldDefinitionTable.Add("userlevel_props", typeof(UserLevelProps));
		dataFieldDefinitionTable.Add("pvp_itemlist", typeof(PvPItemData));
		dataFieldDefinitionTable.Add("pvpranking_friend", typeof(PvPFriendRankingData));
		dataFieldDefinitionTable.Add("tip_new", typeof(ToolTipDefinition));
		dataFieldDefinitionTable.Add("textlocaledynamic", typeof(DynamicTextLocaleDefinition));
		dataFieldDefinitionTable.Add("pvpranking_prev", typeof(PvPWeeklyResult));
		dataFieldDefinitionTable.Add("update_textlocaledynamic", typeof(DynamicTextLocaleDefinition));
		dataFieldDefinitionTable.Add("retentionreward", typeof(RetentionRewardDefinition));
		dataFieldDefinitionTable.Add("worldrules", typeof(WorldRuleDefinition));
		dataFieldDefinitionTable.Add("weapon_dismantle_props", typeof(WeaponDismantlePropsData));
		dataFieldDefinitionTable.Add("weaponcollection", typeof(WeaponCollectionData));
		dataFieldDefinitionTable.Add("weapon_gradeup_cost", typeof(WeaponUpgradeCostData));
		dataFieldDefinitionTable.Add("promotionitems", typeof(PromotionShopData));
		dataFieldDefinitionTable.Add("pointdrop", typeof(PointDropData));
		dataFieldDefinitionTable.Add("minesaleevent", typeof(MineSaleEventData));

		//CutSceneViewer
		dataFieldDefinitionTable.Add("cutscene_viewer_main", typeof(CutsceneViewerDefinition));
		dataFieldDefinitionTable.Add("cutscene_viewer_sub", typeof(CutsceneViewerInnerDefinition));
		dataFieldDefinitionTable.Add("hero_bookroom_main", typeof(HeroStoryCategoryDefinition));
		dataFieldDefinitionTable.Add("hero_bookroom_sub", typeof(HeroStoryContentDefinition));
		dataFieldDefinitionTable.Add("library", typeof(LibraryDefinition));
		dataFieldDefinitionTable.Add("hero_bookunlock", typeof(HeroStoryUnlockDefinition));
		dataFieldDefinitionTable.Add("episodereward", typeof(EpisodeBonusData));
		dataFieldDefinitionTable.Add("novicesupportreward", typeof(NoviceSupportRewardDefinition));
		dataFieldDefinitionTable.Add("guardiandata", typeof(GuardianData));
		dataFieldDefinitionTable.Add("guardianupgrade", typeof(GuardianUpgradeDefinition));
		dataFieldDefinitionTable.Add("eventitem", typeof(EventItemDefinition));
		dataFieldDefinitionTable.Add("eventinfo", typeof(EventItemInfo));
		dataFieldDefinitionTable.Add("cutscene_bgm", typeof(CutsceneBGMData));
		dataFieldDefinitionTable.Add("pvp_smashreward_daily", typeof(TWRewardDailyData));
		dataFieldDefinitionTable.Add("pvp_smashreward_rating", typeof(TWRewardRatingData));

		dataFieldDefinitionTable.Add("addstatitem", typeof(AddStatItemDefinition));
		dataFieldDefinitionTable.Add("character_addstatmax", typeof(AddStatMaxDefinition));
		dataFieldDefinitionTable.Add("playercharacters_addstat", typeof(AddStatData));
		dataFieldDefinitionTable.Add("update_playercharacters_addstat", typeof(AddStatData));
		dataFieldDefinitionTable.Add("player_addstat_items", typeof(AddStatItemData));
		dataFieldDefinitionTable.Add("update_addstatitems", typeof(AddStatItemData));
		dataFieldDefinitionTable.Add("specialshop", typeof(ShopCategorySpecialGoods));
		dataFieldDefinitionTable.Add("specialshop_status", typeof(ShopCategorySpecialStatus));
		dataFieldDefinitionTable.Add("choicegacha", typeof(ShopChoiceGachaDefinition));
		dataFieldDefinitionTable.Add("costume", typeof(CostumeDefinition));

		dataFieldDefinitionTable.Add("player_shop_limit", typeof(PlayerShopLimitData));
		dataFieldDefinitionTable.Add("vip", typeof(VIPDefinition));
		dataFieldDefinitionTable.Add("dailyquestevent", typeof(QuestEventData));
		dataFieldDefinitionTable.Add("weeklyquestevent", typeof(QuestEventData));
		dataFieldDefinitionTable.Add("playerperiodquests", typeof(PlayerPeriodQuestData));

		dataFieldDefinitionTable.Add( "abilitybuff", typeof(AbilityBuffDefinition) );
		dataFieldDefinitionTable.Add( "sisroom_dialogue_group", typeof(SisterDialogueGroupData) );
		
		dataFieldDefinitionTable.Add( "ring", typeof(RingDefinition) );
		dataFieldDefinitionTable.Add( "ringoption", typeof(RingOptionDefinition) );
		dataFieldDefinitionTable.Add( "ringoptionhelp", typeof(RingOptionHelpDefinition) );
		// Several names share a type; QuestEventData, for example, is registered under questevent,
		// dailyquestevent and weeklyquestevent. This loop keeps each distinct type once. The types
		// appended after it have no field name, so response dispatch by field name never reaches
		// them. None of them may also be in the field table, or the per-type Add below throws.
		DefinitionTypes = new List<Type>();
		foreach( var type in dataFieldDefinitionTable.Values )
		{
			if( DefinitionTypes.Contains( type ) )	continue;
			DefinitionTypes.Add(type);
		}
		DefinitionTypes.Add( typeof(BattleUnitDefinition) );
        DefinitionTypes.Add(typeof(OwnedWeaponDefinition));
        DefinitionTypes.Add(typeof(OwnedBreadDefinition));
        DefinitionTypes.Add(typeof(OwnedCostumeDefinition));
        DefinitionTypes.Add(typeof(OwnedRingDefinition));
        DefinitionTypes.Add(  typeof(PvPData) );
        DefinitionTypes.Add( typeof(RaidData) );
        DefinitionTypes.Add(typeof(TWData));

        DefinitionTypes.Add( typeof(RPvPData) );

        // Built once, so later changes to DefinitionTypes do not reach it.
        _defintionTypes = new HashSet<Type>(DefinitionTypes);
		int count = DefinitionTypes.Count;
		for( int i = 0; i < count; ++i )
		{
			definitionTables.Add( DefinitionTypes[i], new Dictionary<string, IKeyDefinitionData>() );
			definitionRecords.Add( DefinitionTypes[i], new Dictionary<string, Record>() );
		}
		
		count = DefinitionTypes.Count;
		defintionStaticMethodTable = new Dictionary<Type, StaticMethodInfo>();
		for( int i = 0; i < count; ++i )
		{
			var smi = new StaticMethodInfo();
			// Type.GetMethod(string) finds only public methods, returns null when none has the
			// name, and throws AmbiguousMatchException for overloads. parseRemote and
			// getKeynameFromRecord are later invoked with a null target and without a null check,
			// so they must be public and static. clearDefinition is optional.
			smi.parseRemote = DefinitionTypes[i].GetMethod( "ParseRemote" );
			smi.getKeynameFromRecord = DefinitionTypes[i].GetMethod( "GetKeynameFromRecord" );
			smi.clearDefinition = DefinitionTypes[i].GetMethod( "ClearDefinition" );
			defintionStaticMethodTable.Add(DefinitionTypes[i], smi);
		}
	}

	/// <summary>
	/// Assigning a new list does not rebuild the HashSet, the per-type tables or the reflection
	/// entries.
	/// </summary>
	public List<System.Type> DefinitionTypes
	{
		get{return defintionTypes;}
		protected set{defintionTypes = value;}
	}

	/// <summary>
	/// Exposes the live field table. A name added here must map to an already registered type,
	/// because the per-type tables and reflection entries are built only in the constructor.
	/// </summary>
	public Dictionary<string, System.Type>	DataFieldDefinitionTable
	{
		get{return dataFieldDefinitionTable;}
	}

	/// <summary>
	/// Reflection handles for one definition type's static methods. A field is null when the type
	/// has no public method of that name.
	/// </summary>
	private struct StaticMethodInfo
	{
		public System.Reflection.MethodInfo	parseRemote;
		public System.Reflection.MethodInfo getKeynameFromRecord;
		public System.Reflection.MethodInfo clearDefinition;
	}


	/// <summary>
	/// Maps request names to the definition field each one loads, for example get_weapon to weapon.
	/// Every value is a field name registered in BuildDefinitionVars.
	/// </summary>
	public Dictionary<string, string> DynamicLoadDictionary
	{
		get{ return _dynamicLoadDictionary; }
	}
	/// <summary>
	/// Already called by the constructor, so a second call throws, because the keys are already
	/// present.
	/// </summary>
	public void BuildDynamicLoadDictionary()
	{
		_dynamicLoadDictionary.Add("get_stage","stage");
		_dynamicLoadDictionary.Add("get_character_stat","character_stat");
		_dynamicLoadDictionary.Add("get_character_visual","character_visual");
		_dynamicLoadDictionary.Add("get_dialogues","dialogues");
		_dynamicLoadDictionary.Add("get_addstate","addstate");
		_dynamicLoadDictionary.Add("get_passive","passive");
		_dynamicLoadDictionary.Add("get_skill","skill");
		_dynamicLoadDictionary.Add("get_pattern","pattern");
		_dynamicLoadDictionary.Add("get_questevent","questevent");
		_dynamicLoadDictionary.Add("get_weapon","weapon");
		_dynamicLoadDictionary.Add("get_ring","ring");
		_dynamicLoadDictionary.Add("get_projectile","projectile");
        _dynamicLoadDictionary.Add("get_sound", "sound");
        _dynamicLoadDictionary.Add("get_weapon_convert_exclusive_option", "weapon_convert_exclusive_option");
    }

	#endregion PUBLIC_INTERFACE
	
	//--------------------------------------------------//
	#region PRIVATE_INTERFACE

	#endregion PRIVATE_INTERFACE
	
	//--------------------------------------------------//
	#region EVENT_HANDLERS

	// NetCommunicator 이벤트 
	
	protected void DispatchDefnitionData<T>( NetCommunicator.Response res, ref ResponseDataDescription data_desc ) where T : IKeyDefinitionData
	{
		if( data_desc.dataType == typeof( BattleStageDefinition ) )
		{
		}
		// Within this class it is reached through reflection from HandleOnResponse. It takes the
		// field's raw JSON value and passes it on for parsing and storage.
		var data_json = res.JsonHash[data_desc.fieldName];
		this.UpdateDefinitionDataWithFieldValue<T>( data_json );
	}

	/// <summary>
	/// Runs the same update for a value that has already been extracted. Its MethodInfo is kept in
	/// miDispatchDefinitionDataByFieldValue.
	/// </summary>
	protected void DispatchDefnitionDataByFieldValue<T>( object field_value ) where T : IKeyDefinitionData
	{
		this.UpdateDefinitionDataWithFieldValue<T>( field_value );
	}
	

	
	
	/// <summary>
	/// An array is taken element by element, a single object is taken as one element, and any other
	/// value, including null, throws. Null elements and null parse results are skipped. Example: an
	/// array of three objects, one of them null, gives two ParseRemote calls, two UpdateDefinition
	/// calls, one OnFinishedUpdateDefinitions event with two objects, and a two-element result.
	/// </summary>
	public T[] UpdateDefinitionDataWithFieldValue<T>( object json_field_value ) where T : IKeyDefinitionData
	{
		List<System.Collections.Hashtable> hashList = new List<System.Collections.Hashtable>();
		if( json_field_value is System.Collections.ArrayList )
			hashList.AddRange( KyUtil.ArrayList2Array<System.Collections.Hashtable>( json_field_value as System.Collections.ArrayList ) );
		else if( json_field_value is System.Collections.Hashtable )
			hashList.Add( json_field_value as System.Collections.Hashtable );
		else throw new Exception("처리할 수 없는 데이터 타입");
		
		List<T> updateList = new List<T>();
		for( int i = 0, iLen = hashList.Count; i < iLen; i++ )
		{
			if( hashList[i] == null )	continue;
			MethodInfo miParseRemote = DefinitionStaticMethodTable[typeof(T)].parseRemote;
			var obj = miParseRemote.Invoke( null, new object[] { hashList[i] } );
			T r_result = (T)obj;
			if( r_result != null )
			{
				this.UpdateDefinition( r_result.GetDefinitionKeyName(), r_result );
				updateList.Add(r_result);
			}
		}
		// Raised once per call, after all results are stored, and only when at least one
		// definition was stored.
		if( updateList.Count > 0 && OnFinishedUpdateDefinitions != null )
		{
			OnFinishedUpdateDefinitions( KyExtension.ToObjectArray<T>( updateList ) );
		}
		return updateList.ToArray();
	}

	/// <summary>
	/// Raised by UpdateDefinition with the definition's type and key, for a new key here and for a
	/// replaced key on the next line.
	/// </summary>
	public event DefinitionDataDelegate OnAddedNewDefinition;
	public event DefinitionDataDelegate OnUpdatedDefinition;
	public event DefinitionListDelegate OnFinishedUpdateDefinitions;
	/// <summary>
	/// Raised by HandleLogicErrorResponse for each refreshed type, before that type's
	/// ClearDefinition runs. PurgeAllData removes its subscribers.
	/// </summary>
	public event LogicRefreshDefinitionResponseDelegate OnRefreshDefinitionResponse;
	public delegate void LogicRefreshDefinitionResponseDelegate( NetCommunicator.Response res, System.Type definition_type );
	public delegate void DefinitionDataDelegate( System.Type definition_type, string keyname, object definition );
	public delegate void DefinitionListDelegate( object[] definitions );
	#endregion EVENT_HANDLERS
}
