/*
 * Builds and parses join links whose query passes through the Cryptography helper, and holds the
 * parsed type and numbered params for the game to read. MakeURL writes
 * "type=X&param0=..&param1=..", encrypts it and puts it after the redirect host.
 * ParseFromNativeJava and ParsefromXcode reverse this: they clear old state, decrypt, split on
 * '&', fill _type and _params, and set _isExist.
 */
using UnityEngine;
using System.Text;

public class NativeURIParser : MonoBehaviour
{
	public const string _kHOST = "join";
	
	public enum TYPE
	{
		UNKNOWN,
		JOIN_RAID
	}
	
	private static NativeURIParser _shared;
	//-- params
	public bool _isExist = false;

	private TYPE _type;
	private OrderedList<string> _params = new OrderedList<string>();
	//-- instance
	private NativeURIParser()
	{
	}
	public void DoNothing()
	{
	}
	public static NativeURIParser Shared
	{
		get
		{
			if (_shared == null)
			{
				_shared = new GameObject("NativeURIParser").AddComponent<NativeURIParser>();
			}

			return _shared;
		}
	}
	public TYPE Type
	{
		get
		{
			return _type;
		}
	}
	public OrderedList<string> Params
	{
		get
		{
			return _params;
		}
	}
	public void Awake()
	{
		DontDestroyOnLoad(this);
	}
	public void OnDestroy()
	{
		_shared = null;
	}
	public void Clear()
	{
		_type = TYPE.UNKNOWN;
		_params.ClearAll();
	}
	public string MakeURL(TYPE type, params string[] _params)
	{
		StringBuilder sb = new StringBuilder();
		// The type is written by enum name, e.g. "type=JOIN_RAID&param0=abc" for one param;
		// parsing reads it back ignoring case.
		sb.Append(string.Format("type={0}", type.ToString()));
		
		for(int i = 0; i < _params.Length; i++)
		{
			// Param indices follow argument order starting at 0, and the parser uses them as list
			// indices.
			sb.Append(string.Format("&param{0}={1}", i, _params[i]));	
		}
		
		//-- no query for join raid
		return string.Format("http://{0}?{1}", Config.RedirectURI, WELROFEN.Security.Cryptography.Inst.Encrypt_3DES(sb.ToString()));
	}
	private void ParseFromNativeJava(string encodedQueries)
	{
		if(Config.IsDebug)
		{
			Debug.LogError("NativeURIParser.ParseFromNativeJava() Called : " + encodedQueries);
		}
		Clear();
		
		encodedQueries = WELROFEN.Security.Cryptography.Inst.Decrypt_3DES(encodedQueries);
		
		if(Config.IsDebug)
		{
			Debug.LogError("Decrypt : " + encodedQueries);
		}

		string[] decodedQueries = encodedQueries.Split('&');
		
		for(int i = 0; i < decodedQueries.Length; i++)
		{
			if(Config.IsDebug)
			{
				Debug.LogError(decodedQueries[i]);
			}
			
			// ex type=join_raid
			// ex param0=AD54AE4245C22GEK - raid id for join
			// ex param2=HighSchool778 - site id
			string key = decodedQueries[i].Remove(decodedQueries[i].IndexOf('='));
			// The key is the text before the first '=' and the value is everything after it, so a
			// value may itself contain '='. An entry with no '=' makes IndexOf return -1, and
			// Remove then throws.
			string value = decodedQueries[i].Remove(0, decodedQueries[i].IndexOf('=') + 1);
			
			// Matched with Contains, not equality, so any key holding "type" sets the type.
			if(key.Contains("type"))
			{
				_type = (TYPE)System.Enum.Parse(typeof(TYPE), value, true);
			}
			else if(key.Contains("param"))
			{
				// The digits after "param" become the ordered-list index, so "param2=x" is stored
				// under 2.
				_params.Add(System.Int32.Parse(key.Replace("param", string.Empty), System.Globalization.NumberStyles.Number), value);
			}	
		}
		
		_isExist = true;
	}

	private void ParsefromXcode()
	{
		Clear();
		
		//-- start by url scheme
		string url = PlayerPrefs.GetString("url");
		
		Debug.LogError("PARSINGPARSINGPARSINGPARSINGPARSINGPARSINGPARSING");
		Debug.LogError("URLURLURL" + url);
		
		//-- data exist?
		if(KyExtension.IsNullStr(url) || !url.Contains("kakaoYOUR_KAKAO_APP_KEY"))
		{
			return;
		}
		
		//-- parsing
		url = url.Replace("kakaoYOUR_KAKAO_APP_KEY://join?", string.Empty);
		url = WELROFEN.Security.Cryptography.Inst.Decrypt_3DES(url);
		
		string[] videos = url.Split('&');
		
		foreach (string str in videos)
		{
			int positionOfEqual = str.IndexOf('=');
			
			// Here `key` holds the text after '=' and `value` the text before it. The type branch
			// therefore parses `key`, and the param branch takes its index from the digits in
			// `value`.
			string key = str.Substring(positionOfEqual + 1);
			string value = str.Substring(0, positionOfEqual);
			
			// This tests the whole entry, e.g. "type=JOIN_RAID".
			if(str.Contains("type"))
			{
				_type = (TYPE)System.Enum.Parse(typeof(TYPE), key, true);
			}
			
			if(value.Contains("param"))
			{
				_params.Add(System.Int32.Parse(
					KyUtil.StringFilterToInclude(value, "0123456789"), System.Globalization.NumberStyles.Number), 
					key);
			}
		}
		
		// The stored URL is deleted only after a successful parse, so the same link is not handled
		// twice.
		PlayerPrefs.DeleteKey("url");
		
		_isExist = true;
	}
}
