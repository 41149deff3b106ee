using UnityEngine;
using uLobby;
using uLink;

namespace LANDERA.Multi
{
	/// <summary>
	/// This component has no members, so attaching it adds no behaviour.
	/// </summary>
	public class uLobbyServerInitializer : UnityEngine.MonoBehaviour
	{
	}
}
