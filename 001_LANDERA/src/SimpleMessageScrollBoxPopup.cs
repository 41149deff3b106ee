using UnityEngine;

/// <summary>
/// The message box for long texts: the same box in a frame whose message scrolls, with its button
/// labels open to the caller.
/// </summary>
public class SimpleMessageScrollBoxPopup : SimpleMessageBoxPopup
{
	public tk2dTextMesh txtOk;
	public tk2dTextMesh txtCancel;
}
