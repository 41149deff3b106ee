using UnityEngine;
using uLink;

namespace LANDERA.Multi {
	public enum ENETWORK_ERROR_CODE
	{
		/// <summary>
		/// Codes start at 129 and count up by one: INVALID_USER is 130 and MATCH_TIMEOUT is 133.
		/// </summary>
		SERVER_IS_FULL = 129,	// 서버가 풀.
		INVALID_USER,			// 유효하지 않은 유저
		GROUP_ALREADY_EXIST,	// 만들려는 그룹이 존재
		GROUP_IS_FULL,			// 그룹이 풀이라 접속 불가능.
		MATCH_TIMEOUT,			// 매칭 타임아웃.
	}


	public delegate void NetworkError(ENETWORK_ERROR_CODE error);
	public delegate void SendNetworkError(ENETWORK_ERROR_CODE error, NetworkPlayer receiver);

	public delegate void SendHostPort(string host, int port, NetworkPlayer receiver);
	public delegate void SetHostPort(string host, int port);
}
