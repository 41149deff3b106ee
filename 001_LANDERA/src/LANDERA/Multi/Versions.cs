/*
 * Version strings for the load balancer and the game server, which currently match.
 */
using UnityEngine;

namespace LANDERA.Multi {
	public static class Versions
	{
		public const string kLOADBALANCER = "1.0.1";
		public const string kGAME_SERVER = "1.0.1";
	}
}
