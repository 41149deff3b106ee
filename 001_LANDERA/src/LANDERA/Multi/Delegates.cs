/*
 * Callback signatures for the multiplayer layer, taking a session, one or two user records, or an
 * endpoint plus an optional message.
 */
using UnityEngine;
using System.Net;
using uLink;

namespace LANDERA.Multi {
	public delegate void SessionCallback(SessionInfo session);

	public delegate void UserInfoDelegate(UserInfo a);
	public delegate void UserInfosDelegate(UserInfo a, UserInfo b);

	public delegate void EndPointCallback(IPEndPoint endPoint);
	public delegate void EndPointMessageCallback(IPEndPoint endPoint, string message);
}
