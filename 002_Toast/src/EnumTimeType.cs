/// <summary>
/// Four time units declared smallest to largest, valued zero through three.
/// </summary>
public enum EnumTimeType
{
    Seconds,
    Minutes,
    Hours,
    Days
}
