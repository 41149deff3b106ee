// Stand-in for the SysFont plugin (system-font text rendered to a texture): SysFontText keeps its
// text, size, wrap width, pivot and colour. Nothing is drawn; Update measures the text as the plugin
// re-renders it there, each character taken as half the font size wide and each line (wrapped at
// MaxWidthPixels when it is set) as one font size high.
using System;
using UnityEngine;

public class SysFontText : MonoBehaviour
{
	public enum PivotAlignment
	{
		TopLeft,
		TopCenter,
		TopRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		BottomLeft,
		BottomCenter,
		BottomRight,
		UpperLeft = TopLeft,
		UpperRight = TopRight,
		LowerLeft = BottomLeft,
		LowerRight = BottomRight,
	}

	public string Text = string.Empty;
	public int FontSize;
	public int MaxWidthPixels;
	public PivotAlignment Pivot;
	public Color FontColor;

	int _textWidthPixels;
	int _textHeightPixels;

	public int TextWidthPixels { get { return _textWidthPixels; } }
	public int TextHeightPixels { get { return _textHeightPixels; } }

	void Update()
	{
		float charWidth = FontSize * 0.5f;
		float width = 0f;
		int lines = 0;
		foreach (string line in (Text ?? string.Empty).Split('\n'))
		{
			float w = line.Length * charWidth;
			int count = 1;
			if (MaxWidthPixels > 0 && w > MaxWidthPixels)
			{
				count = (int)Math.Ceiling(w / MaxWidthPixels);
				w = MaxWidthPixels;
			}
			width = Math.Max(width, w);
			lines += count;
		}
		_textWidthPixels = (int)Math.Ceiling(width);
		_textHeightPixels = lines * FontSize;
	}
}
