/*
 * Declares a static class holding one private friend-list string, initialised empty.
 */
using UnityEngine;

public static class FBFeed {
	private static string friendlist = string.Empty;
}
