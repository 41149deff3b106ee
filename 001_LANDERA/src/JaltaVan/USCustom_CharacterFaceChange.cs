/*
 * A sequencer event that searches the affected object and its descendants for the first
 * FBXCharacterController and sets the start face when fired. In ProcessEvent it either resets the
 * face or applies the end face, depending on OnFinishReset.
 */
using UnityEngine;
using JaltaVan;

namespace JaltaVan
{
[USequencerFriendlyName("Face Change")]
[USequencerEvent("Custom/Character Face Change")] 
public class USCustom_CharacterFaceChange : USEventBase
{
	[SerializeField]
	private bool OnFinishReset;
	[SerializeField]
	private FBXCharacterController.FaceName _startFace;
	[SerializeField]
	private FBXCharacterController.FaceName _endFace;

	private FBXCharacterController _target;

    public override void FireEvent()
    {
		_target = FindFBXCharacterController (AffectedObject.transform);
		if (_target != null) {
			_target.SetFace (_startFace);
		} else {
			Debug.LogWarning("Cannot found component 'FBXCharacterController'");
		}
	}

	public override void ProcessEvent (float deltaTime)
    {
		// Acts only when the value passed in is greater than Duration; on any other call nothing
		// changes. If no controller was found, it does nothing.
		if (deltaTime > Duration) {
			if (OnFinishReset) {
				if(_target != null)
				{
					_target.ResetFace ();
				}
			} else {
				if(_target != null)
				{
					_target.SetFace (_endFace);
				}
			}
		}
	}

	/// <summary>
	/// A depth-first search: it checks the given transform first, then each child's whole subtree
	/// in order, and returns null when nothing is found.
	/// </summary>
	FBXCharacterController FindFBXCharacterController(Transform trans)
	{
		var child = trans.GetComponent<FBXCharacterController>();
		if(child != null )
		{
			return child;
		}

		foreach(Transform c in trans)
		{
			child = FindFBXCharacterController(c);
			if(child != null )
			{
				return child;
			}
		}

		return null;
	}
}
}
