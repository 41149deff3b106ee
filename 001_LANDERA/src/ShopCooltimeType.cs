/*
 * Lists the kinds of shop cooldown; NONE is the default value, zero.
 */
using UnityEngine;

public enum ShopCooltimeType
{
	NONE,
	BUY,
	COUNT3,
	CUSTOM,
	MONTH,
	WEEK,
}
