/*
 * Enums for a mocking state that runs from Ready to Error, and three test cases, each starting at
 * zero.
 */
using UnityEngine;

namespace LANDERA.Multi {
	public enum EMOCKING_STATE
	{
		Ready = 0,
		Processing,
		Fail,
		Succeed,
		Error,
	}

	internal enum ETEST_CASE
	{
		Connection = 0,
		Matching,
		Play,
	}
}
