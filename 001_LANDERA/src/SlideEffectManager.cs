/*
 * Keeps the active slide effects, advances them each tick, and deactivates and drops any that
 * reach HIDDEN. Each new effect is attached to the given object, parented to the moving camera,
 * placed at an edge position plus a margin, and started.
 */
using UnityEngine;
using System.Collections.Generic;


public class SlideEffectManager {

	List<SlideEffect> effects  = new List<SlideEffect>();
	public void AdvanceTime(float dt_sec)
	{
		for(int i =0; i < effects.Count; i++)
		{
			effects[i].AdvanceTime(dt_sec);
	
			if(effects[i].CurrentState == SlideEffectState.HIDDEN)
			{
				effects[i].gameObject.SetActive(false);
				effects.RemoveAt(i);
				// Stepping back after RemoveAt keeps the element that shifted into this index from
				// being skipped.
				i--;
			}
		}
	}
	
	public void newSlideEffect(GameObject o, SlideEffectSide side, float holdtime , Vector2 margin, Vector2 size, float move = 0)
	{
		SlideEffect effect = o.AddComponent<SlideEffect>();
		o.transform.parent = MovingCamera.Shared.gameObject.transform;
		
		o.transform.Reset();
		
		effect.holdtime = holdtime;
		effect.effectSide = side;
		effect.objectSize = size;
		effect.movesize = move;
		
		// Fields and position are set before Setup, because Setup reads objectSize and movesize
		// and shifts from this position; z is fixed at -200.
		effect.transform.localPosition = new Vector3(margin.x,margin.y,-200) + GetBasePosition(side);
		effect.Setup();
		
		effects.Add(effect);
	}
	public void newSlideEffectUnique(GameObject o, SlideEffectSide side, float holdtime , Vector2 margin, Vector2 size, float move = 0)
	{
		for(int i = 0; i < effects.Count; i++)
		{
			// Only the first effect found on the same side is removed.
			if(effects[i].effectSide == side)
			{
				effects[i].gameObject.SetActive(false);
				effects.RemoveAt(i);
				break;
			}
		}
		
		newSlideEffect(o,side,holdtime,margin,size,move);
	}
	
	public Vector3 GetBasePosition(SlideEffectSide side)
	{
		switch(side)
		{
		case SlideEffectSide.TOP:
			return new Vector3(0,MovingCamera.Shared.CameraScreen.yMax);	
		case SlideEffectSide.BOTTOM:
			return new Vector3(0,MovingCamera.Shared.CameraScreen.yMin);	
		case SlideEffectSide.LEFT:
			return new Vector3(-MovingCamera.Shared.CameraScreen.width/2,0);
		case SlideEffectSide.RIGHT:
			return new Vector3(MovingCamera.Shared.CameraScreen.width/2,0);
		default:
			return Vector3.zero;	
		}
	}
}
