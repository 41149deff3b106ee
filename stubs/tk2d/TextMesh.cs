// Stand-in for 2D Toolkit's text mesh and font (tk2dTextMesh, tk2dFontData): the text keeps its string,
// font, colours, scale, anchor and spacing and raises OnChangeText when its string changes; with no
// glyphs here, a character counts one unit wide and a line one unit high, and its MeshRenderer's
// bounds are set to that size around it. Nothing is drawn.
using System;
using UnityEngine;

public class tk2dFontData : MonoBehaviour
{
	public Material materialInst;

	/// <summary>The font for this platform: the font itself, its material instance made on first use.</summary>
	public tk2dFontData inst
	{
		get
		{
			if (materialInst == null) materialInst = new Material((Shader)null);
			return this;
		}
	}
}

[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour
{
	/// <summary>The shared font, set once the fonts are ready (LoadFont).</summary>
	public static tk2dFontData FontData;
	public static bool WasLoaded;

	/// <summary>Makes the shared font ready; it is kept across scene loads.</summary>
	public static void LoadFont()
	{
		if (FontData == null)
		{
			var go = new GameObject("tk2dFontData");
			DontDestroyOnLoad(go);
			FontData = go.AddComponent<tk2dFontData>();
		}
		WasLoaded = true;
	}

	[SerializeField] private string _text = "";
	/// <summary>A text mesh of a view has its font set: the shared font once it is ready.</summary>
	public tk2dFontData font = FontData;
	public Color color = Color.white;
	public Color color2 = Color.white;
	public bool useGradient;
	public Vector3 scale = Vector3.one;
	public TextAnchor anchor = TextAnchor.LowerLeft;
	public int wordWrapWidth;
	public float Spacing;
	public float LineSpacing;
	public bool formatting;

	public event Action OnChangeText;

	public string text
	{
		get { return _text; }
		set
		{
			string old = _text;
			_text = value;
			Renderer r = GetComponent<Renderer>();
			if (r != null)
			{
				Bounds b = GetEstimatedMeshBoundsForString(_text);
				b.center = transform.position;
				r.bounds = b;
			}
			if (old != value && OnChangeText != null) OnChangeText();
		}
	}

	public string FormattedText
	{
		get { return FormatText(_text); }
	}

	/// <summary>Lines are broken only where the string breaks them: there are no glyph widths to wrap by.</summary>
	public string FormatText(string unformattedString)
	{
		return unformattedString ?? "";
	}

	/// <summary>Formats the text again after its settings changed; with no glyphs nothing changes.</summary>
	public void FormatText()
	{
	}

	public int LineCount
	{
		get { return FormattedText.Split('\n').Length; }
	}

	public Bounds GetEstimatedMeshBoundsForString(string str)
	{
		string[] lines = FormatText(str).Split('\n');
		int longest = 0;
		foreach (string line in lines) longest = Math.Max(longest, line.Length);
		return new Bounds(Vector3.zero, new Vector3(longest * Math.Abs(scale.x), lines.Length * Math.Abs(scale.y), 0));
	}

	public void Commit()
	{
	}
}
