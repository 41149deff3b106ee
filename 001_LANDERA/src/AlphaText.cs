using UnityEngine;

/// <summary>
/// A piece of text that can fade in: the base of the tk2d and system font versions, which say how
/// their text, alpha, spacing, anchor, size and font are set.
/// </summary>
public abstract class AlphaText : MonoBehaviour
{
	private float _fadeDuration = 0f;
	private float _fadeElapsed = 0f;
	private bool _isFading = false;

	public abstract string Text { get; set; }
	protected abstract float Alpha { get; set; }
	public abstract float LineSpacing { set; }
	public abstract TextAnchor Anchor { get; set; }

	public abstract float GetWidth();
	public abstract float GetHeight();
	public abstract void SetFont(object font);
	public abstract void SetFontStyle(object fontStyle);

	protected virtual void Awake()
	{
	}

	/// <summary>
	/// True once the text is fully shown.
	/// </summary>
	public bool IsShown
	{
		get { return !_isFading && Alpha >= 1f; }
	}

	public void Hide()
	{
		_isFading = false;
		Alpha = 0f;
	}

	public void Show()
	{
		_isFading = false;
		Alpha = 1f;
	}

	/// <summary>
	/// Starts from transparent and reaches full alpha after duration seconds of AdvancedTime.
	/// </summary>
	public void FadeIn(float duration)
	{
		if (duration <= 0f)
		{
			Show();
			return;
		}
		_fadeDuration = duration;
		_fadeElapsed = 0f;
		_isFading = true;
		Alpha = 0f;
	}

	public void AdvancedTime(float dt)
	{
		if (!_isFading)
			return;
		_fadeElapsed += dt;
		if (_fadeElapsed >= _fadeDuration)
			Show();
		else
			Alpha = _fadeElapsed / _fadeDuration;
	}
}
