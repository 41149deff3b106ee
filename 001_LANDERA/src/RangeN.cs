/// <summary>
/// A number range from begin to end, mapping a ratio (0 at begin, 1 at end) to a value and back.
/// </summary>
public struct RangeN
{
	public float begin;
	public float end;

	public RangeN(float begin, float end)
	{
		this.begin = begin;
		this.end = end;
	}

	/// <summary>
	/// Ratio to value: with begin 10 and end 20, 0.5 gives 15.
	/// </summary>
	public float GetR2V(float ratio)
	{
		return begin + (end - begin) * ratio;
	}

	/// <summary>
	/// Value to ratio: with begin 10 and end 20, 15 gives 0.5. An empty range gives 0.
	/// </summary>
	public float GetV2R(float value)
	{
		if (end == begin) {
			return 0f;
		}
		return (value - begin) / (end - begin);
	}
}
