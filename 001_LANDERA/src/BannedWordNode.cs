/*
 * Pairs a word with an asterisk string of equal length.
 */
using UnityEngine;

public struct BannedWordNode {
	public string text;
	public string starString;

	public BannedWordNode( string t )
	{
		text = t;
		starString = new string( '*', t.Length );
	}
}
