/*
 * Holds the GUI and state fields for a mock test controller, with states for the host, the test
 * process, the load balancer URL check and each client. Setting UrlState to Connect resets _timer.
 * Clients are kept in two dictionaries keyed by string, one for those in progress and one for
 * those done.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using LANDERA.Multi;

public class MockController : MonoBehaviour
{
	/// <summary>
	/// GUISkin 자료형
	/// </summary>
	[SerializeField]
	private GUISkin _skin;

	/// <summary>
	/// GUI Index
	/// </summary>
	private enum EGUI_INDEX
	{
		TestCase,
		Url,
		UrlTest,
		ClientState,
		Result,
		Green,
		Red,
		Yellow,
		White,
	}

	/// <summary>
	/// 서버 상태
	/// 초기화->진행중->대기중(멈춤)
	/// 				->에러
	/// </summary>
	private enum EHOST_STATE
	{
		Initialize,
		Processing,
		Listening,
		Error,
	}

	/// <summary>
	/// 테스트 케이스 상태
	/// Ready->Testing->Done
	/// </summary>
	private enum EPROCESS_STATE
	{
		Ready,
		Testing,
		Done,
	}
	private enum ELOADBALANCER_STATE
	{
		Connect,
		Processing,
		Invalid,
		Valid,
	}

	/// <summary>
	/// Layout constants in GUI pixels: a horizontal margin and the height of the URL row.
	/// </summary>
	private const int _kMARGIN_X = 60;
	private const int _kURL_SIZE_Y = 40;

	/// <summary>
	/// One client's mock state and result text, stamped with the local time when it is created.
	/// </summary>
	private class ClientState
	{
		public EMOCKING_STATE State;
		public string Result;
		public DateTime GenerateTime = DateTime.Now;
	}

	private EHOST_STATE _hostState;
	private EHOST_STATE HostState
	{
		get { return _hostState; }
		set { _hostState = value; }
	}
	private EPROCESS_STATE _processState;
	private EPROCESS_STATE ProcessState
	{
		get { return _processState; }
		set
		{
			_processState = value;
		}
	}
	private ETEST_CASE _testCase;
	private ELOADBALANCER_STATE _urlState;
	private ELOADBALANCER_STATE UrlState
	{
		get { return _urlState; }
		set
		{
			_urlState = value;
			switch( value )
			{
				case ELOADBALANCER_STATE.Connect:
					{
						// Only Connect resets the timer; the other states keep its value.
						_timer = 0f;
					}
				break;
			}
		}
	}

	/// <summary>
	/// Two clients by default, with listening port 10000.
	/// </summary>
	private int _numOfClient = 2;
	private int _listenPort = 10000;

	private string _localHost = "localhost";
	/// <summary>
	/// Default load balancer endpoint as a host:port string.
	/// </summary>
	private string _loadBalancerUrl = "203.0.113.10:30002";

	private Vector2 _testingScorllPosition;
	private Vector2 _resultScorllPosition;

	private Dictionary<string, ClientState> _processingClientList = new Dictionary<string, ClientState>();
	private Dictionary<string, ClientState> _doneClientList = new Dictionary<string, ClientState>();

	/// <summary>
	/// Reset to zero only by the Connect case of UrlState.
	/// </summary>
	private float _timer;
}
