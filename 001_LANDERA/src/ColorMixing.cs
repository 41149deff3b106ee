/*
 * Converts between RGB and two subtractive models, RYB and CMYK, and mixes several RGB colours in
 * one of them. RYB and CMYK are small value structs whose Color constructors and ToRGB call the
 * static converters in ColorMixing. Each mix converts every input, combines the channels and
 * converts back. Null or empty input yields black, and a single colour is returned unchanged.
 */
using UnityEngine;

public struct RYB
{
	public float r, y, b;

	public RYB(float r, float y, float b)
	{
		this.r = r; this.y = y; this.b = b;
	}

	public RYB(Color rgb)
	{
		RYB ryb = ColorMixing.RGB2RYB(rgb.r, rgb.g, rgb.b);
		r = ryb.r;
		y = ryb.y;
		b = ryb.b;
	}

	public float[] ToArray()
	{
		return new float[] { r, y, b };
	}

	public Color ToRGB()
	{
		return ColorMixing.RYB2RGB(r, y, b);
	}
}

public struct CMYK
{
	public float c, m, y, k;

	public CMYK(float cyan, float magenta, float yellow, float black)
	{
		c = cyan;
		m = magenta;
		y = yellow;
		k = black;
	}

	public CMYK(Color rgb)
	{
		CMYK cmyk = ColorMixing.RGB2CMYK(rgb);
		c = cmyk.c;
		m = cmyk.m;
		y = cmyk.y;
		k = cmyk.k;
	}

	public Color ToRGB()
	{
		return ColorMixing.CMYK2RGB(c, m, y, k);
	}
}

public static class ColorMixing
{
	public static Color CMYKMixWithRGBs(Color[] rgbs)
	{
		if (rgbs == null)
			return Color.black;
		int count = rgbs.Length;
		if (count == 0)
			return Color.black;
		float c, m, y, k;
		if (count == 1)
			return rgbs[0];

		k = m = y = c = 0f;
		foreach (var rgb in rgbs)
		{
			CMYK cmyk = ColorMixing.RGB2CMYK(rgb);
			c += cmyk.c;
			m += cmyk.m;
			y += cmyk.y;
			k += cmyk.k;
		}
		// CMY sums are divided by sqrt(count + 1) and K by the fourth root of count. For two
		// colours, CMY is divided by about 1.73 and K by about 1.19.
		float r_c = c / Mathf.Sqrt(count + 1);
		float r_m = m / Mathf.Sqrt(count + 1);
		float r_y = y / Mathf.Sqrt(count + 1);
		float r_k = k / Mathf.Sqrt(Mathf.Sqrt(count));
		return ColorMixing.CMYK2RGB(r_c, r_m, r_y, r_k);
	}

	public static Color RYBMixWithRGBs(Color[] rgbs)
	{
		if (rgbs == null)
			return Color.black;
		int count = rgbs.Length;
		if (count == 0)
			return Color.black;
		float r, y, b, r_sum, y_sum, b_sum;
		if (count == 1)
			return rgbs[0];

		r_sum = y_sum = b_sum = 0f;
		foreach (var rgb in rgbs)
		{
			RYB ryb = new RYB(rgb);
			r_sum += ryb.r;
			y_sum += ryb.y;
			b_sum += ryb.b;
		}

		// A plain per-channel average; for example, RYB yellow (0,1,0) and blue (0,0,1) average to
		// (0,0.5,0.5), which RYB2RGB turns into green.
		r = r_sum / count;
		y = y_sum / count;
		b = b_sum / count;
		return ColorMixing.RYB2RGB(r, y, b);
	}

	public static Color RYB2RGB(float red, float yellow, float blue)
	{
		float iRed = red;
		float iYellow = yellow;
		float iBlue = blue;
		float iGreen;


		// Removes the shared white, splits green out as min(yellow, blue), folds the remaining
		// yellow into red and green, then rescales so the largest channel matches the largest
		// chromatic input, and adds the white back. For example, RYB (0,0.5,0.5) gives green 0.5,
		// which is rescaled to RGB (0,0.5,0).
		float iMaxWhiteness = Mathf.Min(iRed, Mathf.Min(iYellow, iBlue));
		iRed -= iMaxWhiteness;
		iYellow -= iMaxWhiteness;
		iBlue -= iMaxWhiteness;
		float iMaxGreen = Mathf.Max(iRed, Mathf.Max(iYellow, iBlue));

		// Green is yellow and blue mixed
		iGreen = Mathf.Min(iYellow, iBlue);
		iYellow -= iGreen;
		iBlue -= iGreen;


		// Doubling applies only when both blue and green survive; the rescale below brings the
		// result back to the input's strength.
		if (iBlue != 0.0 && iGreen != 0.0)
		{
			iBlue *= 2.0f;
			iGreen *= 2.0f;
		}

		// Redistribute Colors
		iRed += iYellow;
		iGreen += iYellow;
		float iFinalGreen = Mathf.Max(iRed, Mathf.Max(iGreen, iBlue));

		// A zero maximum means every channel equalled the whiteness (a grey), so the rescale is
		// skipped to avoid dividing by zero.
		if (iFinalGreen != 0.0)
		{
			float iNormalizeColors = iMaxGreen / iFinalGreen;
			iRed *= iNormalizeColors;
			iGreen *= iNormalizeColors;
			iBlue *= iNormalizeColors;
		}

		// blend in whiteness
		iRed += iMaxWhiteness;
		iGreen += iMaxWhiteness;
		iBlue += iMaxWhiteness;

		return new Color(iRed, iGreen, iBlue, 1.0f);
	}

	public static RYB RGB2RYB(Color rgb)
	{
		return RGB2RYB(rgb.r, rgb.g, rgb.b);
	}
	public static RYB RGB2RYB(float r, float g, float b)
	{
		float iRed, iGreen, iBlue, iMaxGreen, iBlueYellow, iMaxBlueYellow, iNormalizeColors, iYellow;
		float iMaxWhiteness = 1.0f;

		// Mirrors RYB2RGB: it removes white, pulls yellow out of red and green, halves leftover
		// green and blue when both are present, and splits the green into yellow and blue. For
		// example, RGB (1,1,0) becomes RYB (0,1,0).
		iMaxWhiteness = Mathf.Min(r, Mathf.Min(g, b));
		r -= iMaxWhiteness;
		g -= iMaxWhiteness;
		b -= iMaxWhiteness;
		iMaxGreen = Mathf.Max(r, Mathf.Max(g, b));

		// Green + Red = Yellow
		iBlueYellow = Mathf.Min(r, g);
		r -= iBlueYellow;
		g -= iBlueYellow;

		if (b != 0.0f && g != 0.0f)
		{
			b /= 2.0f;
			g /= 2.0f;
		}

		iBlueYellow += g;
		b += g;

		iMaxBlueYellow = Mathf.Max(r, Mathf.Max(iBlueYellow, b));
		if (iMaxBlueYellow != 0.0f)
		{
			iNormalizeColors = iMaxGreen / iMaxBlueYellow;
			r *= iNormalizeColors;
			iBlueYellow *= iNormalizeColors;
			b *= iNormalizeColors;
		}

		r += iMaxWhiteness;
		iBlueYellow += iMaxWhiteness;
		b += iMaxWhiteness;

		iRed = r;
		iYellow = iBlueYellow;
		iBlue = b;
		return new RYB(iRed, iYellow, iBlue);
	}

	public static CMYK RGB2CMYK(Color rgb)
	{
		return RGB2CMYK(rgb.r, rgb.g, rgb.b);
	}

	public static CMYK RGB2CMYK(float r, float g, float b)
	{
		//CMY 0~1
		float computedC, computedM, computedY;
		// K is the smallest of 1-r, 1-g and 1-b. For black, K is 1 and the else branch avoids
		// dividing by 1 - K = 0. RGB (1,0.5,0) gives K 0, C 0, M 0.5 and Y 1.
		float minCMY = Mathf.Min(1 - r, Mathf.Min(1 - g, 1 - b));
		if (minCMY < 1)
		{
			computedC = (1 - r - minCMY) / (1 - minCMY);
			computedM = (1 - g - minCMY) / (1 - minCMY);
			computedY = (1 - b - minCMY) / (1 - minCMY);
		}
		else
		{
			computedC = 0f;
			computedM = 0f;
			computedY = 0f;
		}

		return new CMYK(computedC, computedM, computedY, minCMY);
		
	}

	public static Color CMYK2RGB(float c, float m, float y, float k)
	{
		float r, g, b;
		// Each channel equals (1 - K)(1 - ink), which undoes RGB2CMYK whenever K < 1.
		r = 1 - k - (1 - k) * c;
		g = 1 - k - (1 - k) * m;
		b = 1 - k - (1 - k) * y;

		return new Color(r, g, b, 1f);
	}
}
