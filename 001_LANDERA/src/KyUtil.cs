using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Static helpers: colours, number formatting, list and array conversion, text fitting, time stamps
/// and small geometry.
/// </summary>
public static class KyUtil
{
	static readonly DateTime kUNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	const string kELLIPSIS = "...";

	/// <summary>
	/// Colour from 0-255 channels, e.g. (255, 255, 255, 128) is half transparent white.
	/// </summary>
	public static Color FromRGBA255(float r, float g, float b, float a)
	{
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}

	/// <summary>
	/// Rounds half away from zero at the given decimal place, so the result keeps one digit less:
	/// (12.345, 2) gives 12.3 and (12.35, 2) gives 12.4.
	/// </summary>
	public static double DecimalRounding(double value, int place)
	{
		int digits = Mathf.Max(place - 1, 0);
		return Math.Round(value, digits, MidpointRounding.AwayFromZero);
	}

	/// <summary>
	/// Writes the value with at most the given number of decimals; fill_zero keeps trailing zeros,
	/// so (10.1, 2, true) gives "10.10" and (10.1, 2, false) gives "10.1".
	/// </summary>
	public static string DecimalToString(double value, int decimals, bool fill_zero = false)
	{
		if (fill_zero) {
			return value.ToString("F" + decimals);
		}
		string format = decimals > 0 ? "0." + new string('#', decimals) : "0";
		return value.ToString(format);
	}

	public static void Swap<T>(ref T a, ref T b)
	{
		T temp = a;
		a = b;
		b = temp;
	}

	public static void SwapList<T>(List<T> list, int i, int j)
	{
		T temp = list[i];
		list[i] = list[j];
		list[j] = temp;
	}

	/// <summary>
	/// Copies a parsed list into a typed array; a number of another type is converted, so a list
	/// of doubles can fill a float array. A null list gives an empty array.
	/// </summary>
	public static T[] ArrayList2Array<T>(ArrayList list)
	{
		if (list == null) {
			return new T[0];
		}
		T[] result = new T[list.Count];
		for (int i = 0; i < list.Count; i++) {
			result[i] = ConvertTo<T>(list[i]);
		}
		return result;
	}

	public static TOut[] ArrayCasting<TIn, TOut>(TIn[] src)
	{
		if (src == null) {
			return new TOut[0];
		}
		TOut[] result = new TOut[src.Length];
		for (int i = 0; i < src.Length; i++) {
			result[i] = ConvertTo<TOut>(src[i]);
		}
		return result;
	}

	static T ConvertTo<T>(object o)
	{
		if (o == null || o is T) {
			return o == null ? default(T) : (T)o;
		}
		return (T)Convert.ChangeType(o, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Moves the object out of sight instead of deactivating it, as pooled objects are hidden:
	/// its local x becomes factor times kDEACTIVE_DISTANCE.
	/// </summary>
	public static void SetDeactive(GameObject go, float factor = -1f)
	{
		KyExtension.SetDeactive(go, factor);
	}

	/// <summary>
	/// True when a ray from the main camera through the screen position hits the collider.
	/// </summary>
	public static bool IsRayHit(Collider collider, Vector2 screen_pos)
	{
		if (collider == null || Camera.main == null) {
			return false;
		}
		Ray ray = Camera.main.ScreenPointToRay(screen_pos);
		RaycastHit hit;
		return Physics.Raycast(ray, out hit) && hit.collider == collider;
	}

	/// <summary>
	/// Keeps only the characters found in chars, e.g. ("STAGE_FOREST_6", "0123456789") gives "6".
	/// </summary>
	public static string StringFilterToInclude(string value, string chars)
	{
		StringBuilder sb = new StringBuilder();
		foreach (char c in value) {
			if (chars.IndexOf(c) >= 0) {
				sb.Append(c);
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Drops the characters found in chars, e.g. ("Gold 1,000", "0123456789,") gives "Gold ".
	/// </summary>
	public static string StringFilterToExclude(string value, string chars)
	{
		StringBuilder sb = new StringBuilder();
		foreach (char c in value) {
			if (chars.IndexOf(c) < 0) {
				sb.Append(c);
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Sets the text, shortened with "..." until it is no wider than width.
	/// </summary>
	public static void tk2dTextDetruncationByPixelWidth(string text, tk2dTextMesh text_mesh, float width)
	{
		text_mesh.text = text;
		if (string.IsNullOrEmpty(text) || text_mesh.GetEstimatedMeshBoundsForString(text).size.x <= width) {
			return;
		}
		for (int len = text.Length - 1; len > 0; len--) {
			string cut = text.Substring(0, len) + kELLIPSIS;
			if (text_mesh.GetEstimatedMeshBoundsForString(cut).size.x <= width) {
				text_mesh.text = cut;
				return;
			}
		}
		text_mesh.text = kELLIPSIS;
	}

	/// <summary>
	/// Returns the text, shortened with "..." until the text mesh wraps it into at most line_cnt
	/// lines.
	/// </summary>
	public static string tk2dTextFormattedDetruncationByLineCntLimit(string text, tk2dTextMesh text_mesh, int line_cnt)
	{
		if (string.IsNullOrEmpty(text) || CountLines(text_mesh.FormatText(text)) <= line_cnt) {
			return text;
		}
		for (int len = text.Length - 1; len > 0; len--) {
			string cut = text.Substring(0, len) + kELLIPSIS;
			if (CountLines(text_mesh.FormatText(cut)) <= line_cnt) {
				return cut;
			}
		}
		return kELLIPSIS;
	}

	static int CountLines(string formatted)
	{
		return formatted.Split('\n').Length;
	}

	/// <summary>
	/// Catmull-Rom spline through pts; the first and last points only steer the ends, and t runs
	/// from 0 (pts[1]) to 1 (the second last point).
	/// </summary>
	public static Vector2 CSplineInterp(Vector2[] pts, float t)
	{
		int sections = pts.Length - 3;
		int current = Mathf.Min(Mathf.FloorToInt(t * sections), sections - 1);
		current = Mathf.Max(current, 0);
		float u = t * sections - current;

		Vector2 a = pts[current];
		Vector2 b = pts[current + 1];
		Vector2 c = pts[current + 2];
		Vector2 d = pts[current + 3];

		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u)
			+ (2f * a - 5f * b + 4f * c - d) * (u * u)
			+ (-a + c) * u
			+ 2f * b);
	}

	/// <summary>
	/// Picks an index at random, each weighted by its ratio: { 1, 3 } gives 1 three times as often
	/// as 0.
	/// </summary>
	public static int SelectRandomWithRatio(float[] ratios)
	{
		float total = 0f;
		foreach (float r in ratios) {
			total += r;
		}
		float pick = UnityEngine.Random.Range(0f, total);
		for (int i = 0; i < ratios.Length; i++) {
			if (pick < ratios[i]) {
				return i;
			}
			pick -= ratios[i];
		}
		return ratios.Length - 1;
	}

	/// <summary>
	/// Where the two segments cross; success is false, and the result zero, when they do not.
	/// </summary>
	public static Vector2 GetLineIntersectionPoint(Line2d a, Line2d b, out bool success)
	{
		Vector2 r = a.p2 - a.p1;
		Vector2 s = b.p2 - b.p1;
		float denom = r.x * s.y - r.y * s.x;
		success = false;
		if (Mathf.Approximately(denom, 0f)) {
			return Vector2.zero;
		}
		Vector2 qp = b.p1 - a.p1;
		float t = (qp.x * s.y - qp.y * s.x) / denom;
		float u = (qp.x * r.y - qp.y * r.x) / denom;
		if (t < 0f || t > 1f || u < 0f || u > 1f) {
			return Vector2.zero;
		}
		success = true;
		return a.p1 + r * t;
	}

	/// <summary>
	/// The pivot as a share of the size measured from the top left: UPPER_LEFT is (0, 0),
	/// MIDDLE_CENTER (0.5, 0.5), LOWER_RIGHT (1, 1). Other values count as MIDDLE_CENTER.
	/// </summary>
	public static Vector2 GetLTBasisPivotSizeMultiplier(PivotType pivot)
	{
		switch (pivot) {
		case PivotType.UPPER_LEFT:		return new Vector2(0f, 0f);
		case PivotType.UPPER_CENTER:	return new Vector2(0.5f, 0f);
		case PivotType.UPPER_RIGHT:		return new Vector2(1f, 0f);
		case PivotType.MIDDLE_LEFT:		return new Vector2(0f, 0.5f);
		case PivotType.MIDDLE_RIGHT:	return new Vector2(1f, 0.5f);
		case PivotType.LOWER_LEFT:		return new Vector2(0f, 1f);
		case PivotType.LOWER_CENTER:	return new Vector2(0.5f, 1f);
		case PivotType.LOWER_RIGHT:		return new Vector2(1f, 1f);
		default:						return new Vector2(0.5f, 0.5f);
		}
	}

	/// <summary>
	/// Seconds since 1970-01-01 UTC to local time.
	/// </summary>
	public static DateTime UnixTimeStampToDateTime(double unix_time_stamp)
	{
		return kUNIX_EPOCH.AddSeconds(unix_time_stamp).ToLocalTime();
	}

	public static double DateTimeToUnixTimeStamp(DateTime date_time)
	{
		return (date_time.ToUniversalTime() - kUNIX_EPOCH).TotalSeconds;
	}
}
