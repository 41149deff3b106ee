/*
 * Declares dash-prefixed option-key strings for room number, player name, game type, controller
 * URL, load balancer URL and test case, plus battle-time and interval constants and fields for the
 * chosen test case and game type.
 */
using LANDERA.Multi;
using UnityEngine;

public class ClientMock:MonoBehaviour {
	public const string kROOM_NUMBER = "-room.number";
	public const string kPLAYER_NAME = "-player.name";
	public const string kGAME_TYPE = "-game.type";
	public const string kCONTROLLER_URL = "-controller.url";
	public const string kLOADBALANCER_URL = "-loadbalancer.url";
	public const string kTEST_CASE = "-test.case";
	/*------------------------------------------
	 *	Constants
	------------------------------------------*/
	private const float _kBATTLE_TIME = 180.0f;
	private const float _kTERM = 0.5f;

	/*------------------------------------------
	 *	Variables
	------------------------------------------*/
	private ETEST_CASE _testCase;
	private EMULTI_GAMETYPE _gameType;
}
