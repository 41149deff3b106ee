/*
 * Plays scripted portrait actions for one dialogue slot. Each DialogueActionHandler carries an
 * action, an optional texture and a side. Action turns the handler into a new or reused
 * PortraitMaker child, plus a coroutine that fades, moves or dims it. Positions come from the
 * static Sides array, indexed by EUNIT_SIDE, with MAX meaning no side. Before a different action
 * starts, GoToEnd stops the running coroutines and snaps the portrait to the finished state of the
 * previous handler. New builds the game object and component, and Release frees both portraits'
 * resources.
 */
using UnityEngine;
using System.Collections;

public class DialogueUnit : MonoBehaviour
{
    public enum EACTION
    {
        MOVE = 0,
        MOVEBLINDON,
        FADEIN,
        FADEOUT,
		BLINDIN,
        BLINDON,
		BLINDOFF,
        CHANGE,
        APPEARFROMLEFT,
        APPEARFROMRIGHT,
        DISAPPEARTOLEFT,
        DISAPPEARTORIGHT,
        UNKNOWN,
    }

	public enum EUNIT_SIDE
    {
		LEFT = 0,
		CENTER, 
		RIGHT,	
        MAX
    }

    PortraitMaker PortraitUnit { get; set; }
    PortraitMaker PortraitDummy { get; set; }
    string Key { get; set; }

	/// <summary>
	/// Gray tint with full alpha used for the dimmed (blind) look; fades keep its rgb and change
	/// only alpha.
	/// </summary>
	readonly Color _kBlindOnColor = new Color(0.47058824f, 0.47058824f, 0.47058824f, 1f);
    /// <summary>
    /// Fades advance by 3 per second, so they finish in about 0.33 s.
    /// </summary>
    readonly float _kActionSpeed = 3f;
	/// <summary>
	/// Shared by every unit: index 0, 1 and 2 hold the LEFT, CENTER and RIGHT positions. MAX has no
	/// slot, so callers check Side against MAX, or use 0 and 2 directly for the disappear actions.
	/// </summary>
	public static Vector2[] Sides = new Vector2[3];

    public void Init(string key)
    {
        Key = key;   
    }

	/// <summary>
	/// Finishes the current action, then forgets the handler so the next Action call is never
	/// skipped as a repeat.
	/// </summary>
	public void Clear()
	{
		GoToEnd();
		Handler = null;
	}

    /// <summary>
    /// Frees the portraits' resources but does not destroy their objects or clear the references.
    /// </summary>
    public void Release()
    {
        if (null != PortraitUnit)
        {
            PortraitUnit.Release();
        }
        if (null != PortraitDummy)
        {
            PortraitDummy.Release();
        }
    }

    DialogueData.DialogueActionHandler _handler = null;
    DialogueData.DialogueActionHandler Handler
	{
		get { return _handler; }
		// Blind actions push the unit to z 10 and other actions to z 0. MOVE and null keep the
		// current z.
		set 
		{ 
			_handler = value;
			if(value != null)
			{
				if (Handler.Action == EACTION.BLINDIN || Handler.Action == EACTION.BLINDON ||
					Handler.Action == EACTION.MOVEBLINDON)
				{
					transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 10);
					return;
				}
				else if (Handler.Action != EACTION.MOVE)
				{
					transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, 0f);
					return;
				}
				
			}
		}
	}		

    public void Action(DialogueData.DialogueActionHandler dad)
    {
		// A handler equal to the current one in action, texture and side is ignored, so a running
		// animation is not restarted. GoToEnd runs before the assignment because it reads the old
		// handler.
		if(Handler == null || Handler.Action != dad.Action || Handler.Texture != dad.Texture || Handler.Side != dad.Side)
		{
			GoToEnd();
			Handler = dad;
		    switch (Handler.Action)
		    {
                case EACTION.FADEIN:
                    Action_FadeIn();
                    break;
                case EACTION.FADEOUT:
                    Action_FadeOut();
					break;
				case EACTION.BLINDIN:
					Action_BlindIn();
					break;
				case EACTION.BLINDON:
					Action_BlindOn();
					break;
				case EACTION.BLINDOFF:
					Action_BlindOff();
					break;
		        case EACTION.MOVE:
		            Action_Move();
		            break;
		        case EACTION.MOVEBLINDON:
		            Action_MoveBlindOn();
		            break;
                case EACTION.CHANGE:
                    Action_Change();
                    break;
                case EACTION.APPEARFROMLEFT:
                    Action_AppearFromLeft();
                    break;
                case EACTION.APPEARFROMRIGHT:
                    Action_AppearFromRight();
                    break;
                case EACTION.DISAPPEARTOLEFT:
                    Action_DisappearToLeft();
                    break;
                case EACTION.DISAPPEARTORIGHT:
                    Action_DisappearToRight();
                    break;
		    }
		}
    }
    void Action_FadeIn()
    {
        // A non-empty texture always replaces the current portrait with a new one. An empty
        // texture keeps and animates the existing portrait.
        if (false == string.IsNullOrEmpty(Handler.Texture))
        {
            if (null != PortraitUnit)
            {
                PortraitUnit.Release();
                Destroy(PortraitUnit.gameObject);
                PortraitUnit = null;
            }
            PortraitUnit = PortraitMaker.New(Handler.Texture, transform);
        }
		if(Handler.Side != EUNIT_SIDE.MAX && null != PortraitUnit)
		{
	        PortraitUnit.transform.localPosition = Sides[(int)Handler.Side];
		}

        if (null != PortraitUnit)
        {
            StartCoroutine(Co_FadeIn(PortraitUnit));
        }


    }

	/// <summary>
	/// The tint is applied before the fade. Co_FadeIn keeps rgb, so the portrait fades in already
	/// dimmed.
	/// </summary>
	void Action_BlindIn()
	{
		if (false == string.IsNullOrEmpty(Handler.Texture))
		{
			if (null != PortraitUnit)
			{
				PortraitUnit.Release();
				Destroy(PortraitUnit.gameObject);
				PortraitUnit = null;
			}
			PortraitUnit = PortraitMaker.New(Handler.Texture, transform);
		}
		
		if(Handler.Side != EUNIT_SIDE.MAX && null != PortraitUnit)
		{
			PortraitUnit.transform.localPosition = Sides[(int)Handler.Side];
		}
	
		Action_BlindOn();

		if (null != PortraitUnit)
		{
			StartCoroutine(Co_FadeIn(PortraitUnit));
		}
	}

    /// <summary>
    /// Co_FadeOut destroys the portrait object when alpha reaches 0.
    /// </summary>
    void Action_FadeOut()
    {
        if (false == string.IsNullOrEmpty(Handler.Texture))
        {
            if (null != PortraitUnit)
            {
                PortraitUnit.Release();
                Destroy(PortraitUnit.gameObject);
                PortraitUnit = null;
            }
            PortraitUnit = PortraitMaker.New(Handler.Texture, transform);
        }
		if (Handler.Side != EUNIT_SIDE.MAX)
		{
			PortraitUnit.transform.localPosition = Sides[(int)Handler.Side];
		}

        if (null != PortraitUnit)
        {
            StartCoroutine(Co_FadeOut(PortraitUnit));
        }
    }

	void Action_Move()
	{
        // Without a target side there is nothing to move to, so the action does nothing.
        if (Handler.Side == EUNIT_SIDE.MAX)
        {
            if(Config.IsDebug)
                Debug.LogError("Dest Parsing Error:"+Handler.Name+","+Handler.Texture);
            return;
        }
		if (false == string.IsNullOrEmpty(Handler.Texture))
		{
			if (null != PortraitUnit)
			{
				PortraitUnit.Release();
				Destroy(PortraitUnit.gameObject);
				PortraitUnit = null;
			}
			PortraitUnit = PortraitMaker.New(Handler.Texture, transform);
		}
	
		StartCoroutine(Co_Move(Sides[(int)Handler.Side]));
	}

    /// <summary>
    /// Moving and dimming run together; both advance by 2 per second and finish in 0.5 s.
    /// </summary>
    void Action_MoveBlindOn()
    {
        if (Handler.Side == EUNIT_SIDE.MAX)
        {
            Debug.LogError("Dest Parsing Error");
            return;
        }
		if (false == string.IsNullOrEmpty(Handler.Texture))
		{
			if (null != PortraitUnit)
			{
				PortraitUnit.Release();
				Destroy(PortraitUnit.gameObject);
				PortraitUnit = null;
			}
			PortraitUnit = PortraitMaker.New(Handler.Texture, transform);
		}

		StartCoroutine(Co_Move(Sides[(int)Handler.Side]));
		StartCoroutine(Co_Blind(true));
    }

	void Action_BlindOn()
	{
        if (null != PortraitUnit)
        {
			PortraitUnit.Color = _kBlindOnColor;
        }
	}

	void Action_BlindOff()
	{
        if (null != PortraitUnit)
        {
            PortraitUnit.Color = Color.white;
        }
	}

    /// <summary>
    /// An instant swap with no coroutine. Replacing the unit also destroys any dummy portrait.
    /// </summary>
    void Action_Change()
    {
        if (false == string.IsNullOrEmpty(Handler.Texture))
        {
            if (null != PortraitUnit)
            {
                PortraitUnit.Release();
                Destroy(PortraitUnit.gameObject);
                PortraitUnit = null;

                if (null != PortraitDummy)
                {
                    PortraitDummy.Release();
                    Destroy(PortraitDummy.gameObject);
                    PortraitDummy = null;
                }
            }
            PortraitUnit = PortraitMaker.New(Handler.Texture, transform);
        }
		if(Handler.Side != EUNIT_SIDE.MAX)
		{
	        PortraitUnit.transform.localPosition = Sides[(int)Handler.Side];
		}
    }

    void Action_AppearFromLeft()
    {
        if (Handler.Side == EUNIT_SIDE.MAX)
        {
            Debug.LogError("Dest Parsing Error");
            return;
        }
        if (false == string.IsNullOrEmpty(Handler.Texture))
        {
            if (null != PortraitUnit)
            {
                PortraitUnit.Release();
                Destroy(PortraitUnit.gameObject);
                PortraitUnit = null;
            }
            PortraitUnit = PortraitMaker.New(Handler.Texture, transform);
        }

		// The portrait starts 500 units left of its slot and slides in. For example, a slot at
		// (-300, 0) starts at (-800, 0).
		LocalPos = Sides[(int)Handler.Side] - Vector2.right * 500f;
		StartCoroutine(Co_Move(Sides[(int)Handler.Side]));
    }

    void Action_AppearFromRight()
    {
        if (Handler.Side == EUNIT_SIDE.MAX)
        {
            Debug.LogError("Dest Parsing Error");
            return;
        }
        if (false == string.IsNullOrEmpty(Handler.Texture))
        {
            if (null != PortraitUnit)
            {
                PortraitUnit.Release();
                Destroy(PortraitUnit.gameObject);
                PortraitUnit = null;
            }
            PortraitUnit = PortraitMaker.New(Handler.Texture, transform);
        }
		// Mirror of the left case: the portrait starts 500 units right of its slot.
		LocalPos = Sides[(int)Handler.Side] + Vector2.right * 500f;
		StartCoroutine(Co_Move(Sides[(int)Handler.Side]));

    }

    void Action_DisappearToLeft()
    {
        if (false == string.IsNullOrEmpty(Handler.Texture))
        {
            if (null != PortraitUnit)
            {
                PortraitUnit.Release();
                Destroy(PortraitUnit.gameObject);
                PortraitUnit = null;
            }
            PortraitUnit = PortraitMaker.New(Handler.Texture, transform);
        }

		// Slides 500 units beyond the LEFT slot whatever Side says, then destroys the portrait
		// when the move completes.
		StartCoroutine(Co_Move(Sides[0] - Vector2.right * 500f, delegate()
        {
            if (null != PortraitUnit)
            {
                PortraitUnit.Release();
                Destroy(PortraitUnit.gameObject);
            }
            PortraitUnit = null;
        }));
    }

    void Action_DisappearToRight()
    {
        if (false == string.IsNullOrEmpty(Handler.Texture))
        {
            if (null != PortraitUnit)
            {
                PortraitUnit.Release();
                Destroy(PortraitUnit.gameObject);
                PortraitUnit = null;
            }
            PortraitUnit = PortraitMaker.New(Handler.Texture, transform);
        }
		// Slides 500 units beyond the RIGHT slot, then destroys the portrait when the move
		// completes.
		StartCoroutine(Co_Move(Sides[2] + Vector2.right * 500f, delegate()
        {
            if (null != PortraitUnit)
            {
                PortraitUnit.Release();
                Destroy(PortraitUnit.gameObject);
            }
            PortraitUnit = null;
        }));
    }

    /// <summary>
    /// Stopping all coroutines leaves each animation mid-way, so the rest of the method sets the
    /// end state directly.
    /// </summary>
    public void GoToEnd()
    {
        StopAllCoroutines();

        if (null != PortraitDummy)
        {
            PortraitUnit.Release();
            Destroy(PortraitDummy.gameObject);
            PortraitDummy = null;
        }

        if (null != PortraitUnit)
        {
            // The final color depends on the previous action: opaque for a fade-in, transparent
            // for a fade-out, gray for any blind action. Other actions keep the current color.
            if (Handler.Action == EACTION.FADEIN) PortraitUnit.Color = new Color(1f, 1f, 1f, 1f);
            else if (Handler.Action == EACTION.FADEOUT) PortraitUnit.Color = new Color(1f, 1f, 1f, 0f);
            else if (Handler.Action == EACTION.BLINDIN || Handler.Action == EACTION.BLINDON || Handler.Action == EACTION.MOVEBLINDON) PortraitUnit.Color = _kBlindOnColor;

            if (Handler.Side != EUNIT_SIDE.MAX)
			{
				PortraitUnit.transform.localPosition = Sides[(int)Handler.Side];
			}

            // A disappear that is cut short still ends with the portrait gone, as its completion
            // callback would have done.
            if (Handler.Action == EACTION.DISAPPEARTOLEFT || Handler.Action == EACTION.DISAPPEARTORIGHT)
            {
                PortraitUnit.Release();
                Destroy(PortraitUnit.gameObject);
                PortraitUnit = null;
            }
        }
    }

	/// <summary>
	/// Sets x and y but keeps the portrait's own z, so moves do not change depth.
	/// </summary>
	Vector2 LocalPos
	{
		get { return PortraitUnit.transform.localPosition; }
		set { PortraitUnit.transform.localPosition = new Vector3(value.x, value.y, PortraitUnit.transform.localPosition.z); }
	}

    IEnumerator Co_FadeIn(PortraitMaker sp)
    {
        float time = 0f;
        while (time < 1f)
        {
            // Alpha ramps up from 0 while rgb is kept, so a blind tint set beforehand survives.
            sp.Color = new Color(sp.Color.r, sp.Color.g, sp.Color.b, time);
            time += Time.smoothDeltaTime * _kActionSpeed;
            yield return null;
        }
        sp.Color = new Color(sp.Color.r, sp.Color.g, sp.Color.b, 1f);
    }
    IEnumerator Co_FadeOut(PortraitMaker sp)
    {
        float time = 0f;
        while (time < 1f)
        {
            // Alpha falls from 1 to 0 over about 0.33 s, and the portrait is then released and
            // destroyed.
            sp.Color = new Color(sp.Color.r, sp.Color.g, sp.Color.b, 1f - time);
            time += Time.smoothDeltaTime * _kActionSpeed;
            yield return null;
        }
        sp.Color = new Color(sp.Color.r, sp.Color.g, sp.Color.b, 0f);
        sp.Release();
        Destroy(sp.gameObject);
    }
    IEnumerator Co_Move(Vector2 dest, VoidDelegate del = null)
    {
        float time = 0f;
        // The start point is captured once. Lerp over 0.5 s then moves linearly to dest, snaps to
        // dest exactly and runs the optional callback.
        Vector2 start = LocalPos;
        while (time < 1f)
        {
			LocalPos = Vector2.Lerp(start, dest, time);
            time += Time.smoothDeltaTime * 2;
            yield return null;
        }
		LocalPos = dest;
        if (null != del) del();
    }
    IEnumerator Co_Blind(bool isOn)
    {
        float time = 0f;
        // With isOn true the color goes from white to the gray tint, and with false it goes back,
        // over 0.5 s.
        Color from = (isOn) ? Color.white : _kBlindOnColor;
        Color to = (isOn) ? _kBlindOnColor : Color.white;
        while (time < 1f)
        {
            if (null != PortraitUnit)
            {
                PortraitUnit.Color = Color.Lerp(from, to, time);
            }
            time += Time.smoothDeltaTime * 2;
            yield return null;
        }
        PortraitUnit.Color = to;
    }

    /// <summary>
    /// Creates an empty object named by key under parent, resets its transform and attaches an
    /// initialized unit.
    /// </summary>
    public static DialogueUnit New(string key, Transform parent)
    {
        GameObject go = new GameObject(key);
        go.transform.parent = parent;
        go.transform.Reset();
        DialogueUnit unit = go.AddComponent<DialogueUnit>();
        unit.Init(key);
        return unit;
    }
}
