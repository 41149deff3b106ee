// Stand-in for the sign-in platform's (HSP) operation result: a code (0 is success), a detail code
// and a message. The purchase callback receives the NE.Hsp form of it.
using System;

public class HSPResult : IDisposable
{
	public const int kSUCCESS = 0;
	/// <summary>Code of every answer this stand-in cannot give: no such service on this machine.</summary>
	public const int kNOT_AVAILABLE = -1;

	readonly int _code;
	readonly string _message;

	public HSPResult(int code, string message)
	{
		_code = code;
		_message = message;
	}

	public static HSPResult Success()
	{
		return new HSPResult(kSUCCESS, "success");
	}

	public static HSPResult NotAvailable(string what)
	{
		return new HSPResult(kNOT_AVAILABLE, what + " is not available on this machine");
	}

	public bool IsSuccess()
	{
		return _code == kSUCCESS;
	}

	public int GetCode()
	{
		return _code;
	}

	public int GetDetailCode()
	{
		return 0;
	}

	public string GetMessage()
	{
		return _message;
	}

	public void Dispose()
	{
	}
}

namespace NE.Hsp
{
	/// <summary>The result handed to HSPPayment.HSPPurchaseCB.OnPurchase.</summary>
	public class HSPResult : global::HSPResult
	{
		public HSPResult(int code, string message) : base(code, message)
		{
		}
	}
}
