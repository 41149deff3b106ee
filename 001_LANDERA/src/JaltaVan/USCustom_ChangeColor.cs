/*
 * A sequencer event that sets the affected object's material colour and its "_Bright" float. It
 * saves the old values first so UndoEvent can restore them. StopEvent always undoes the change;
 * EndEvent undoes it only when isEndUndo is set. Outside play mode it edits sharedMaterial; in
 * play mode it edits the renderer's own material.
 */
using UnityEngine;
using JaltaVan;

namespace JaltaVan
{
[USequencerFriendlyName("Custom Change Color")]
[USequencerEvent("Custom/Change Objects Color")] 
public class USCustom_ChangeColor : USEventBase
{
	public Color newColor = Color.white;
	public float bright;
	/// <summary>
	/// Holds a real value only after FireEvent has run. Undoing before that writes the default
	/// Color (all zero) and a brightness of 0.
	/// </summary>
	private float previousBright;
	private Color previousColor;
	public bool isEndUndo;
	public override void	FireEvent ()
    {
		if (!AffectedObject)
			return;
		// Unity's material property creates a per-renderer copy. Outside play mode the shared
		// asset is edited instead, so no copy is made.
		if (Application.isPlaying == false && Application.isEditor)
        {
			previousColor = AffectedObject.renderer.sharedMaterial.color;
			previousBright= AffectedObject.renderer.sharedMaterial.GetFloat("_Bright");
			AffectedObject.renderer.sharedMaterial.color = newColor;
			AffectedObject.renderer.sharedMaterial.SetFloat("_Bright",bright);
		} 
		else
        {
			previousColor = AffectedObject.renderer.material.color;
			previousBright= AffectedObject.renderer.material.GetFloat("_Bright");
			AffectedObject.renderer.material.color = newColor;
			AffectedObject.renderer.material.SetFloat("_Bright",bright);
		}
	}
    
	public override void	ProcessEvent (float deltaTime)
    {
	}
    public override void StopEvent()
    {
        UndoEvent();
    }
    public override void EndEvent()
    {
		Debug.Log (name+" EndEvent () : " + isEndUndo);
		base.EndEvent ();
        if(isEndUndo)
        {
			UndoEvent ();
        }
    }
	/// <summary>
	/// Uses the same mode test as FireEvent, so it restores the same material that was changed, as
	/// long as play mode has not switched in between.
	/// </summary>
	public override void UndoEvent ()
    {
		if (!AffectedObject)
			return;
		if (Application.isPlaying == false && Application.isEditor)
        {
			AffectedObject.renderer.sharedMaterial.color = previousColor;
			AffectedObject.renderer.sharedMaterial.SetFloat("_Bright",previousBright);
		} else {
			Debug.Log (previousBright+" EndEvent () : " + previousColor);
			AffectedObject.renderer.material.color = previousColor;
			AffectedObject.renderer.material.SetFloat("_Bright",previousBright);
		}
	}
}
}
