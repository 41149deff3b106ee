/*
 * Holds the scripting define symbol strings used for builds, with ";" as the separator between
 * symbols.
 */
using System.Collections.Generic;

public static class DefineSymbols
{
	public const string kSEPARATOR = ";";
	/// <summary>
	/// Constants that start with the separator can be appended straight onto an existing define
	/// list, e.g. "DEBUG" + kMCDF gives "DEBUG;MCDF"; kMCDF_SERVER and the channel symbols carry no
	/// separator.
	/// </summary>
	public const string kBUNDLE_TEST = kSEPARATOR + "BUNDLE_TEST";
	public const string kMCDF = kSEPARATOR + "MCDF";
	public const string kMCDF_SERVER = "MCDF_SERVER";
	

	#region CN Defines {

	/// <summary>
	/// The leading underscore is needed because a define symbol cannot start with a digit.
	/// </summary>
	public const string k360 = "_360";
	public const string kBAIDU = "BAIDU";
	public const string kXIAOMI = "XIAOMI";
	public const string kUC = "UC";
	public const string kBILIBILI = "BILIBILI";
	public const string kFLYME = "FLYME";
	public const string k37GAME = "_37GAME";
	public const string kOTAKU = "OTAKU";
	public const string kANZHI = "ANZHI";
	public const string kHUAWEI = "HUAWEI";
	public const string kOPPO = "OPPO";
	public const string kWANDOU = "WANDOU";
	public const string kOTAKUCHANNEL = "OTAKUCHANNEL";
	/// <summary>
	/// Groups the channel symbols for membership tests.
	/// </summary>
	public readonly static HashSet<string> kCN_SYMBOLS = new HashSet<string> () {
		k360, kBAIDU, kXIAOMI, kUC,
		kBILIBILI, kFLYME, k37GAME, kOTAKU,
		kANZHI, kHUAWEI, kOPPO, kWANDOU,
		kOTAKUCHANNEL,
	};
	#endregion


	public static string kOFFLINE_MODE = ";OFFLINE_MODE";
}
