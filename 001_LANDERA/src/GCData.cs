/*
 * Holds the string IDs for game-center rankings and achievements as compile-time constants. IDs
 * run from "CQ_achieve_0001" to "CQ_achieve_0060", and the two ranking IDs reuse the first two
 * achievement values. Because these are const, the values are copied into referencing code at
 * compile time, so changing one means rebuilding every assembly that uses it.
 */
using UnityEngine;

public class GCData {
	/// <summary>
	/// Same value as kCREATE.
	/// </summary>
	public const string kRANKING_ID 					= "CQ_achieve_0001";

	/// <summary>
	/// Same value as kLVL10.
	/// </summary>
	public const string kDPSRANKING_ID					= "CQ_achieve_0002";

	// 이하 업적 아이디입니다. 

	public const string kCREATE							= "CQ_achieve_0001";

	/// <summary>
	/// Level achievements run from 0002 to 0007, in steps of ten levels as the names go.
	/// </summary>
	public const string kLVL10							= "CQ_achieve_0002";

	public const string kLVL20							= "CQ_achieve_0003";

	public const string kLVL30							= "CQ_achieve_0004";

	public const string kLVL40							= "CQ_achieve_0005";

	public const string kLVL50							= "CQ_achieve_0006";

	public const string kLVL60							= "CQ_achieve_0007";

	/// <summary>
	/// Game-over count achievements take 0008 to 0011.
	/// </summary>
	public const string	kGAMEOVER1						= "CQ_achieve_0008";

	public const string	kGAMEOVER50						= "CQ_achieve_0009";

	public const string	kGAMEOVER100					= "CQ_achieve_0010";

	public const string	kGAMEOVER444					= "CQ_achieve_0011";

	/// <summary>
	/// Stage achievements take 0012 to 0016; stage 4 has two entries.
	/// </summary>
	public const string	kSTAGE1_24						= "CQ_achieve_0012";

	public const string	kSTAGE2_24						= "CQ_achieve_0013";

	public const string	kSTAGE3_24						= "CQ_achieve_0014";

	public const string	kSTAGE4_16						= "CQ_achieve_0015";

	public const string	kSTAGE4_24						= "CQ_achieve_0016";

	/// <summary>
	/// Sell count achievements take 0017 to 0019.
	/// </summary>
	public const string kSELL1							= "CQ_achieve_0017";

	public const string kSELL30							= "CQ_achieve_0018";

	public const string kSELL50							= "CQ_achieve_0019";

	/// <summary>
	/// Hero upgrade count achievements take 0020 to 0022.
	/// </summary>
	public const string	kHERO_UPGRADE1					= "CQ_achieve_0020";

	public const string	kHERO_UPGRADE30					= "CQ_achieve_0021";

	public const string	kHERO_UPGRADE50					= "CQ_achieve_0022";

	/// <summary>
	/// Per-hero achievements for six names take 0023 to 0028.
	/// </summary>
	public const string kGET_HERO_CHA_WA_6_1			= "CQ_achieve_0023";

	public const string kGET_HERO_CHA_PA_6_5			= "CQ_achieve_0024";

	public const string kGET_HERO_CHA_AR_6_3			= "CQ_achieve_0025";

	public const string kGET_HERO_CHA_HU_6_1			= "CQ_achieve_0026";

	public const string kGET_HERO_CHA_WI_6_3			= "CQ_achieve_0027";

	public const string kGET_HERO_CHA_PR_6_2			= "CQ_achieve_0028";

	public const string kGET_SEASON1_HERO_ALL			= "CQ_achieve_0029";

	public const string kGET_SEASON1_ANIMAL_ALL			= "CQ_achieve_0030";

	/// <summary>
	/// PVP achievements take 0031 to 0033, with kPVP1000 later at 0048.
	/// </summary>
	public const string kPVP1							= "CQ_achieve_0031";

	public const string kPVP50							= "CQ_achieve_0032";

	public const string kPVP100							= "CQ_achieve_0033";

	public const string kGACHA1							= "CQ_achieve_0034";

	/// <summary>
	/// Stage 5 entries come after kGACHA1 at 0035 and 0036.
	/// </summary>
	public const string kSTAGE5_20						= "CQ_achieve_0035";

	public const string kSTAGE5_30						= "CQ_achieve_0036";

	/// <summary>
	/// A second set of six per-hero achievements takes 0037 to 0042.
	/// </summary>
	public const string kGET_HERO_CHA_WA_6_11			= "CQ_achieve_0037";

	public const string kGET_HERO_CHA_PA_6_11			= "CQ_achieve_0038";

	public const string kGET_HERO_CHA_AR_6_11			= "CQ_achieve_0039";

	public const string kGET_HERO_CHA_HU_6_11			= "CQ_achieve_0040";

	public const string kGET_HERO_CHA_WI_6_11			= "CQ_achieve_0041";

	public const string kGET_HERO_CHA_PR_6_11			= "CQ_achieve_0042";

	/// <summary>
	/// The ACCU_100 stage achievements take 0043 to 0047, one for each stage entry above.
	/// </summary>
	public const string kSTAGE1_24_ACCU_100				= "CQ_achieve_0043";

	public const string kSTAGE2_24_ACCU_100				= "CQ_achieve_0044";

	public const string kSTAGE3_24_ACCU_100				= "CQ_achieve_0045";

	public const string kSTAGE4_24_ACCU_100				= "CQ_achieve_0046";

	public const string kSTAGE5_30_ACCU_100				= "CQ_achieve_0047";

	public const string kPVP1000						= "CQ_achieve_0048";

	/// <summary>
	/// Six per-class achievements take 0049 to 0054.
	/// </summary>
	public const string kGET_HERO_WARRIOR_50						= "CQ_achieve_0049";
	public const string kGET_HERO_PALADIN_50						= "CQ_achieve_0050";
	public const string kGET_HERO_ARCHER_50							= "CQ_achieve_0051";
	public const string kGET_HERO_HUNTER_50							= "CQ_achieve_0052";
	public const string kGET_HERO_WIZARD_50							= "CQ_achieve_0053";
	public const string kGET_HERO_PRIEST_50							= "CQ_achieve_0054";


	/// <summary>
	/// The ACCU_5 per-hero achievements take 0055 to 0060, the last IDs in this class.
	/// </summary>
	public const string kGET_HERO_CHA_WA_4_12_ACCU_5	= "CQ_achieve_0055";

	public const string kGET_HERO_CHA_PA_4_6_ACCU_5		= "CQ_achieve_0056";

	public const string kGET_HERO_CHA_AR_4_6_ACCU_5		= "CQ_achieve_0057";

	public const string kGET_HERO_CHA_HU_4_10_ACCU_5	= "CQ_achieve_0058";

	public const string kGET_HERO_CHA_WI_4_2_ACCU_5		= "CQ_achieve_0059";

	public const string kGET_HERO_CHA_PR_4_9_ACCU_5		= "CQ_achieve_0060";
}
