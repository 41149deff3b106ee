/*
 * Slides this object in from one screen edge, holds it, then slides it back out. It steps once per
 * AdvanceTime call from its owner rather than in Update. The CurrentState setter prepares each
 * phase only when the state really changes: SHOWING sets the per-step distance ppf to a twentieth
 * of the object's size along the slide axis, HOLDING resets the distance moved, and HIDING
 * reverses ppf. Setup must run after effectSide, objectSize and movesize are set.
 */
using UnityEngine;

public class SlideEffect : MonoBehaviour {

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	public SlideEffectState currentState;

	public SlideEffectState CurrentState  {
		get {
			return currentState;
		}
		set {
			if (value != currentState) {
				currentState = value;
				switch(currentState)
				{
				case SlideEffectState.SHOWING:
					if(effectSide == SlideEffectSide.BOTTOM || effectSide == SlideEffectSide.TOP)
					{
						ppf = objectSize.y / 20f;
					}
					else
					{
						ppf = objectSize.x / 20f;
					}
					break;
				case SlideEffectState.HOLDING:
					moved = 0;
					break;
				case SlideEffectState.HIDING:
					ppf = -ppf;
					break;
				}
			}
		}
	}
	public float ppf;
	public float holdtime;
	public float time;
	public float movesize;
	protected float moved;
	public SlideEffectSide effectSide;
	public Vector2 objectSize;
	
	public void Setup()
	{
		switch(effectSide)
		{
		case SlideEffectSide.TOP:
			// The start point is pushed half the object's size past the edge, and a movesize of 0
			// means travelling the full size.
			gameObject.transform.localPosition += new Vector3(0,objectSize.y/2);	
			if(movesize == 0)
				movesize = objectSize.y;
			break;
		case SlideEffectSide.BOTTOM:
			gameObject.transform.localPosition -= new Vector3(0,objectSize.y/2);
			if(movesize == 0)
				movesize = objectSize.y;
			break;
		case SlideEffectSide.LEFT:
			gameObject.transform.localPosition -= new Vector3(objectSize.x/2,0);
			if(movesize == 0)
				movesize = objectSize.x;
			break;
		case SlideEffectSide.RIGHT:
			gameObject.transform.localPosition += new Vector3(objectSize.x/2,0);
			if(movesize == 0)
				movesize = objectSize.x;
			break;
		}
		
		CurrentState = SlideEffectState.SHOWING;	
		time = 0f;
	}
	
	public void AdvanceTime(float dt_sec)
	{
		switch(CurrentState)
		{
		case SlideEffectState.HOLDING:
			time += dt_sec;
			if(time >= holdtime)
			{
				CurrentState = SlideEffectState.HIDING;
			}	
			break;
		case SlideEffectState.SHOWING:
		case SlideEffectState.HIDING:
			
			switch(effectSide)
			{
			case SlideEffectSide.TOP:
				// Positive ppf moves toward the screen centre and negated ppf moves back. For a
				// TOP effect 100 high, each call moves 5 down, so 20 calls reach a movesize of
				// 100.
				gameObject.transform.localPosition = gameObject.transform.localPosition.AddXY(new Vector2(0f,-ppf));
				break;
			case SlideEffectSide.BOTTOM:
				gameObject.transform.localPosition = gameObject.transform.localPosition.AddXY(new Vector2(0f,ppf));
				break;
			case SlideEffectSide.LEFT:
				gameObject.transform.localPosition = gameObject.transform.localPosition.AddXY(new Vector2(ppf,0f));
				break;
			case SlideEffectSide.RIGHT:
				gameObject.transform.localPosition = gameObject.transform.localPosition.AddXY(new Vector2(-ppf,0f));
				break;
			}	
			// moved is reset only on entering HOLDING, so hiding measures its own travel from
			// zero; HIDDEN matches no case here, so the effect stops moving.
			moved += Mathf.Abs(ppf);
			if(moved >= movesize)
			{
				if(CurrentState == SlideEffectState.SHOWING)
				{
					CurrentState = SlideEffectState.HOLDING;	
				}	
				else if(CurrentState == SlideEffectState.HIDING)
				{
					CurrentState = SlideEffectState.HIDDEN;
				}	
			}
			
			break;
		}
	}
}
