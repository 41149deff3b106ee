// Stand-in for the sign-in platform's (HSP) core: one instance made by CreateInstance, login and
// logout, the member number and login type. Login answers as the guest of this machine: a fixed
// member number derived from the machine's name (another guest's, when HSPCore.Guest names one). Account mapping
// maps that guest to the Google or Facebook account of this machine (same member number), kept in the app's data
// folder; that provider's login then signs the mapped account in. Other providers (and unmapped ones) are not
// available here and answer failure. Every answer comes on a later frame.
using System;
using System.IO;
using System.Linq;
using System.Text;

public class HSPCore
{
	public enum HSPLoginType
	{
		UNKNOWN,
		AUTO,
		GUEST,
		GOOGLE,
		FACEBOOK
	}

	public enum HSPOAuthProviderType
	{
		GUEST,
		GOOGLE,
		FACEBOOK,
		XIAOMI
	}

	public enum HSPMappingType
	{
		FACEBOOK,
		GOOGLE
	}

	public enum HSPState
	{
		HSP_STATE_INIT,
		HSP_STATE_ONLINE
	}

	public interface HSPLoginCB
	{
		void OnLogin(HSPResult result, bool isPlayable);
	}

	public interface HSPLogoutCB
	{
		void OnLogout(HSPResult result);
	}

	public interface HSPWithdrawAccountCB
	{
		void OnAccountWithdraw(HSPResult result);
	}

	public interface HSPReMappingAndMemberNoCB
	{
		void OnIdpIDMap(HSPResult result, long prevMemberNo);
	}

	public interface HSPResetAccountCB
	{
	}

	public interface HSPRequestMappingToAccountCB
	{
	}

	public interface HSPRequestServerUTCCB
	{
	}

	public interface HSPRequestChangeGuestMemberNoCB
	{
	}

	public interface HSPAfterLoginListener
	{
	}

	// Read by name through reflection by the game (LSHSPController resets it after a failed start).
	private static HSPCore instance;

	bool _loggedIn;
	int _gameNo;
	string _gameId;
	string _gameVersion;
	HSPLoginType _loginType = HSPLoginType.UNKNOWN;
	HSPState _state = HSPState.HSP_STATE_INIT;

	public static bool CreateInstance(int gameNo, string gameId, string gameVersion)
	{
		SdkCalls.Record("HSPCore.CreateInstance(" + gameNo + ", " + gameId + ", " + gameVersion + ")");
		instance = new HSPCore();
		instance._gameNo = gameNo;
		instance._gameId = gameId;
		instance._gameVersion = gameVersion;
		return true;
	}

	public static HSPCore GetInstance()
	{
		return instance;
	}

	public static bool IsLoggedIn
	{
		get { return instance != null && instance._loggedIn; }
	}

	/// <summary>Not an HSP name: which guest of this machine signs in (0, the first; another number, another
	/// guest, so a second client on this machine is a second player). A host or test sets it before login.</summary>
	public static int Guest;

	/// <summary>The guest member number of this machine: the same on every run, made from the machine's name
	/// (and the guest's number when it is not the first).</summary>
	public static long GuestMemberNo
	{
		get
		{
			ulong hash = 14695981039346656037UL;
			foreach (byte b in Encoding.UTF8.GetBytes(Environment.MachineName + (Guest == 0 ? string.Empty : "#" + Guest)))
			{
				hash ^= b;
				hash *= 1099511628211UL;
			}
			return 1000000000L + (long)(hash % 9000000000UL);
		}
	}

	public long GetMemberNo()
	{
		return _loggedIn ? GuestMemberNo : 0;
	}

	public HSPLoginType GetLoginType()
	{
		return _loginType;
	}

	public HSPState GetState()
	{
		return _state;
	}

	public string GetTicket()
	{
		return _loggedIn ? "guest-" + GuestMemberNo : string.Empty;
	}

	public HSPServiceProperties GetServiceProperties()
	{
		return string.IsNullOrEmpty(HSPServiceProperties.GameServerAddress) ? null : new HSPServiceProperties();
	}

	/// <summary>Automatic login (manual == false) or a login the player asked for: both log in as the guest.</summary>
	public void Login(bool manual, HSPLoginCB callback)
	{
		SdkCalls.Record("HSPCore.Login(" + manual + ")");
		LoginAsGuest(callback);
	}

	public void Login(HSPOAuthProviderType provider, HSPLoginCB callback)
	{
		SdkCalls.Record("HSPCore.Login(" + provider + ")");
		if (provider == HSPOAuthProviderType.GUEST || Mapped(provider.ToString()))
		{
			LoginAsGuest(callback, (HSPLoginType)Enum.Parse(typeof(HSPLoginType), provider.ToString()));
			return;
		}
		SdkCalls.Answer(delegate() { callback.OnLogin(HSPResult.NotAvailable(provider + " login"), false); });
	}

	void LoginAsGuest(HSPLoginCB callback, HSPLoginType loginType = HSPLoginType.GUEST)
	{
		SdkCalls.Answer(delegate()
		{
			_loggedIn = true;
			_loginType = loginType;
			_state = HSPState.HSP_STATE_ONLINE;
			callback.OnLogin(HSPResult.Success(), true);
		});
	}

	public void Logout(HSPLogoutCB callback)
	{
		SdkCalls.Record("HSPCore.Logout()");
		SdkCalls.Answer(delegate()
		{
			LogOff();
			callback.OnLogout(HSPResult.Success());
		});
	}

	public void WithdrawAccount(HSPWithdrawAccountCB callback)
	{
		SdkCalls.Record("HSPCore.WithdrawAccount()");
		SdkCalls.Answer(delegate()
		{
			LogOff();
			callback.OnAccountWithdraw(HSPResult.Success());
		});
	}

	void LogOff()
	{
		_loggedIn = false;
		_loginType = HSPLoginType.UNKNOWN;
		_state = HSPState.HSP_STATE_INIT;
	}

	public void RequestMappingToAccount(HSPMappingType type, bool overwrite, HSPReMappingAndMemberNoCB callback)
	{
		SdkCalls.Record("HSPCore.RequestMappingToAccount(" + type + ", " + overwrite + ")");
		SdkCalls.Answer(delegate()
		{
			if (!Mapped(type.ToString())) File.AppendAllText(MappingFile, GuestMemberNo + " " + type + "\n");
			_loginType = (HSPLoginType)Enum.Parse(typeof(HSPLoginType), type.ToString());
			callback.OnIdpIDMap(HSPResult.Success(), 0);
		});
	}

	/// <summary>Not an HSP name: the file of this machine's mappings, one "member service" a line.</summary>
	static string MappingFile
	{
		get { return Path.Combine(UnityEngine.Application.persistentDataPath, "hsp.mapping"); }
	}

	static bool Mapped(string service)
	{
		return File.Exists(MappingFile) && File.ReadAllLines(MappingFile).Contains(GuestMemberNo + " " + service);
	}
}
