using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows a text line by line, each line fading in as fast as it would be typed at kCHARS_PER_SEC.
/// Lines are copies of the line template, stacked downward from this object. A '#' in the text is
/// not shown; it holds the stream for kPAUSE_SEC.
/// </summary>
public class AlphaTextStream : MonoBehaviour
{
	public const float kCHARS_PER_SEC = 40f;
	public const float kPAUSE_SEC = 0.3f;
	private const char kPAUSE_MARK = '#';

	[SerializeField] private AlphaText _lineTemplate;

	private List<AlphaText> _lines = new List<AlphaText>();
	private List<float> _lineDurations = new List<float>();
	private List<float> _linePauses = new List<float>();
	private int _current = 0;
	private float _pauseLeft = 0f;
	private bool _isStreaming = false;
	private int _movedFrame = -1;
	private VoidDelegate _onFinished;

	private AlphaText LineTemplate
	{
		get
		{
			if (_lineTemplate == null)
				_lineTemplate = GetComponentInChildren<AlphaText>();
			return _lineTemplate;
		}
	}

	/// <summary>
	/// Replaces the text; flow types it out (DialogueTalkBox passes its onFlow), else it shows at once, and
	/// on_finished runs once all of it is shown.
	/// speed scales the typing rate (2 streams twice as fast).
	/// </summary>
	public void SetText(string text, bool flow = true, VoidDelegate on_finished = null, float speed = 1f)
	{
		Clear();
		_onFinished = on_finished;

		AlphaText template = LineTemplate;
		if (template == null)
			return;
		template.gameObject.SetActive(false);

		string[] lines = (text ?? string.Empty).Split('\n');
		float y = 0f;
		foreach (string rawLine in lines)
		{
			int pauses = rawLine.Split(kPAUSE_MARK).Length - 1;
			string line = rawLine.Replace(kPAUSE_MARK.ToString(), string.Empty);

			AlphaText lineText = Instantiate(template) as AlphaText;
			lineText.transform.parent = transform;
			lineText.transform.localPosition = new Vector3(0f, y, 0f);
			lineText.transform.localScale = template.transform.localScale;
			lineText.gameObject.SetActive(true);
			lineText.Text = line;
			lineText.Hide();
			y -= lineText.GetHeight();

			_lines.Add(lineText);
			_lineDurations.Add(line.Length / (kCHARS_PER_SEC * speed));
			_linePauses.Add(pauses * kPAUSE_SEC);
		}

		_isStreaming = true;
		if (flow)
			StartLine(0);
		else
			ShowAllText();
	}

	/// <summary>
	/// Moves the stream on; an owner may call it every frame (from its Update). On a frame its owner
	/// did not, the stream moves itself on in LateUpdate, so its text shows at its pace either way.
	/// </summary>
	public void AdvancedTime(float dt)
	{
		_movedFrame = Time.frameCount;
		if (!_isStreaming)
			return;

		if (_pauseLeft > 0f)
		{
			_pauseLeft -= dt;
			if (_pauseLeft <= 0f)
				StartLine(_current + 1);
			return;
		}

		AlphaText line = _lines[_current];
		line.AdvancedTime(dt);
		if (line.IsShown)
		{
			_pauseLeft = _linePauses[_current];
			if (_pauseLeft <= 0f)
				StartLine(_current + 1);
		}
	}

	void LateUpdate()
	{
		if (_movedFrame != Time.frameCount)
			AdvancedTime(Time.deltaTime);
	}

	public void ShowAllText()
	{
		foreach (AlphaText line in _lines)
			line.Show();
		Finish();
	}

	private void StartLine(int index)
	{
		_current = index;
		if (_current >= _lines.Count)
		{
			Finish();
			return;
		}
		_lines[_current].FadeIn(_lineDurations[_current]);
	}

	private void Finish()
	{
		if (!_isStreaming)
			return;
		_isStreaming = false;
		_pauseLeft = 0f;
		VoidDelegate onFinished = _onFinished;
		_onFinished = null;
		if (onFinished != null)
			onFinished();
	}

	private void Clear()
	{
		foreach (AlphaText line in _lines)
		{
			if (line != null)
				Destroy(line.gameObject);
		}
		_lines.Clear();
		_lineDurations.Clear();
		_linePauses.Clear();
		_current = 0;
		_pauseLeft = 0f;
		_isStreaming = false;
	}
}
