/*
 * Shows one line of dialogue: a speaker name with an arrow beside it, body text fed to an
 * AlphaTextStream, and an enter marker. The text is shown at once or revealed over time.
 * SetContent starts a line after replacing keywords. With flow on, the stream's completion
 * callback starts Co_Enter, which fades the marker in and bobs it. GoToEnd shows all text
 * immediately and bobs the marker without a fade. IsDone tells whether the current line is fully
 * shown, and AdvancedTime passes time on to the stream.
 */
using UnityEngine;
using System.Collections;
using System;

public class DialogueTalkBox : MonoBehaviour
{
    [SerializeField] tk2dTextMesh _name = null;
    [SerializeField] AlphaTextStream _content = null;
    [SerializeField] tk2dSprite _rightArrow = null;
    [SerializeField] tk2dSprite _enter = null;

    string _text = string.Empty;

    /// <summary>
    /// Write-only, and it toggles just the marker's renderer, leaving its color and coroutines
    /// alone.
    /// </summary>
    public bool OnEnter
    {
        set 
		{
			_enter.renderer.enabled = value;
		}
    }

    public bool IsDone { get; set; }

    /// <summary>
    /// Reset on enable and on awake so a freshly shown box reports no pending line.
    /// </summary>
    void OnEnable()
    {
        IsDone = true;
    }

    void Awake()
    {
        IsDone = true;
    }

    /// <summary>
    /// Commit rebuilds the mesh before its renderer bounds are read, so the arrow is placed from
    /// the new name's width.
    /// </summary>
    public void SetName(string name)
    {
        _name.text = name;
        _name.Commit();
        float gap = 10f;        
        float sign = 1f;
        // Left-anchored text grows rightward, so the arrow goes to +x; right-anchored text goes to
        // -x. The factor 2 turns the half-width extents into a full width. Centered anchors keep
        // 1.
        if (_name.anchor == TextAnchor.MiddleLeft || _name.anchor == TextAnchor.LowerLeft || _name.anchor == TextAnchor.UpperLeft)
        {
            sign = 2f;
        }
        else if (_name.anchor == TextAnchor.MiddleRight || _name.anchor == TextAnchor.LowerRight || _name.anchor == TextAnchor.UpperRight)
        {
            sign = -2f;
        }
        float scale = 1f;
        // Outside the lobby on narrow screens, scale is the aspect ratio times 2/3. At 4:3 that
        // gives 1.333 * 0.667 = 0.889, and gap becomes 10 / 0.889 = 11.25.
        if (GlobalSceneManager.Shared.CurrentSceneType != SceneType.LOBBY && (float)Screen.width / (float)Screen.height < 1.5f) // 1.5 는 9:6
        {
            scale = (float)Screen.width / (float)Screen.height * 0.6666667f;
            gap /= scale;
        }
        // Example: left anchor, extents 40, scale 1, gap 10 gives name x + (40 + 10) * 2, which is
        // 100 to the right.
        _rightArrow.transform.SetLocalX(_name.transform.localPosition.x + (_name.renderer.bounds.extents.x / scale + gap) * sign);
    }

  
    public string Content { get; private set; }

    public void SetContent(string content, bool onFlow = false)
    {
        this.Content = content;
        _text = ConvertKeyword(content);
        
        // Stopping by name works because both coroutines are started by name; this ends any marker
        // animation left from the previous line.
        StopCoroutine("Co_Enter");
        StopCoroutine("Co_Enter2");

        IsDone = false;
        // Without flow the text appears at once, the marker is opaque at its rest y of -42 and the
        // line counts as done. With flow the marker is hidden and IsDone stays false until the
        // stream finishes.
        if (false == onFlow)
        {
            _enter.color = new Color(1f, 1f, 1f, 1f);
            _enter.transform.SetLocalY(-42f);
            _content.SetText(_text, onFlow, null);
            IsDone = true;
        }
        else
        {
            _enter.color = new Color(1f, 1f, 1f, 0f);
            _content.SetText(_text, onFlow, delegate()
            {
                // The check skips the fade when GoToEnd already completed the line before the
                // stream finished.
                if (false == IsDone)
                {
                    StartCoroutine("Co_Enter");
                }
            });
        }
    }

    /// <summary>
    /// The fade is stopped and the marker made opaque at once, but the bobbing is kept. Setting
    /// IsDone keeps a late stream callback from starting Co_Enter.
    /// </summary>
    public void GoToEnd()
    {
        StopCoroutine("Co_Enter");
        _enter.color = new Color(1f, 1f, 1f, 1f);
        StartCoroutine("Co_Enter2");
        _content.ShowAllText();
        IsDone = true;
    }

    /// <summary>
    /// time advances 3 per second, so alpha reaches 1 after about 0.33 s. The y offset is -32 - 10
    /// * frac(time / 2), sliding from -32 to -42 every 2 time units (about 0.67 s) and then jumping
    /// back. The loop never ends on its own, so it must be stopped.
    /// </summary>
    IEnumerator Co_Enter()
    {
        IsDone = true;
        _enter.color = new Color(1f, 1f, 1f, 0f);
        float time = 0f;
        while (true)
        {
            _enter.color = new Color(1f, 1f, 1f, (time > 1f) ? 1f : time);
            time += Time.smoothDeltaTime * 3;
            _enter.transform.SetLocalY(-32f - 10 * (time / 2f - (int)(time / 2f)));
            yield return null;
        }
    }

    /// <summary>
    /// Same endless bob as Co_Enter but without touching alpha.
    /// </summary>
    IEnumerator Co_Enter2()
    {
        IsDone = true;        
        float time = 0f;
        while (true)
        {
            time += Time.smoothDeltaTime * 3;
            _enter.transform.SetLocalY(-32f - 10 * (time / 2f - (int)(time / 2f)));
            yield return null;
        }
    }

	string ConvertKeyword(string input)
	{
		// The upper-case token is checked first and only one of the two forms is replaced per
		// call. The nickname is passed through EtcUtils.AddDynamicMark.
		if (input.ToUpper().Contains("{PLAYER_NAME}"))
		{
            if (input.Contains("{PLAYER_NAME}"))
            {
                input = input.Replace("{PLAYER_NAME}", EtcUtils.AddDynamicMark(PlayerInfo.Shared.NickName));
            }
            else if (input.Contains("{player_name}"))
            {
                input = input.Replace("{player_name}", EtcUtils.AddDynamicMark(PlayerInfo.Shared.NickName));
            }
		}
		// The ranking tokens 1st to 3rd take the weekly nickname for that rank, or "-" when it is
		// null or empty.
		if (input.Contains("{PLAYER_1st}"))
		{
			if (false == string.IsNullOrEmpty(PvPWeeklyResult.GetNickName(1)))
			{
				input = input.Replace("{PLAYER_1st}", EtcUtils.AddDynamicMark(PvPWeeklyResult.GetNickName(1)));
			}
			else
			{
				input = input.Replace("{PLAYER_1st}", "-");;
			}

		}
		if (input.Contains("{PLAYER_2nd}"))
		{
			if (false == string.IsNullOrEmpty(PvPWeeklyResult.GetNickName(2)))
			{
				input = input.Replace("{PLAYER_2nd}", EtcUtils.AddDynamicMark(PvPWeeklyResult.GetNickName(2)));
			}
			else
			{
				input = input.Replace("{PLAYER_2nd}", "-");;
			}
		}
		if (input.Contains("{PLAYER_3rd}"))
		{
			if (false == string.IsNullOrEmpty(PvPWeeklyResult.GetNickName(3)))
			{
				input = input.Replace("{PLAYER_3rd}", EtcUtils.AddDynamicMark(PvPWeeklyResult.GetNickName(3)));
			}
			else
			{
				input = input.Replace("{PLAYER_3rd}", "-");;
			}
		}
		return input;
	}

	public void AdvancedTime(float delta)
	{
		_content.AdvancedTime(delta);
	}

    /// <summary>
    /// Needed because both enter coroutines loop forever.
    /// </summary>
    public void Dispose()
    {
        StopAllCoroutines();
    }

    
}
