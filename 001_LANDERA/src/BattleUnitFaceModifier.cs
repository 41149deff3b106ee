/*
 * Moves the model's groggy node under its head node at local position (0, 0, 100), and does
 * nothing if the groggy node is missing. ApplyModification skips base.ApplyModification, and the
 * other overrides only defer to the base class.
 */
using UnityEngine;
public class BattleUnitFaceModifier : BattleUnitModifier
{
	Shader baseShader;

	SkinnedMeshRenderer ren;

	public int colorNumber = -1;

	public BattleUnitFaceModifier () : base ()
	{
	}
	
	public override void Dispose ()
	{
		base.Dispose ();
	}
	
	public override void ApplyModification ()
	{
		Transform groggy = Unit.FBXCharacter.GetNode ("groggy");
		if (groggy == null)
			return;
		GameObject obj = groggy.gameObject;
		
		if (obj == null)
			return;
		
		Transform head = Unit.FBXCharacter.GetNode ("head");
		
		obj.transform.parent = head;
		obj.transform.localPosition = new Vector3 (0, 0, 100);
	}

	public override void AdvanceTime (float dt_sec)
	{
		base.AdvanceTime (dt_sec);
	}

	public override void ClearModification ()
	{
		base.ClearModification ();
	}
}
