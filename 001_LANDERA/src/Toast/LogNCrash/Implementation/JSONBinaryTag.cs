/*
 * Tag numbers one through seven for JSON node kinds: array, class and several typed values.
 */
using System;

namespace Toast.LogNCrash.Implementation
{
    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3,
        IntValue = 4,
        DoubleValue = 5,
        BoolValue = 6,
        FloatValue = 7,
    }
}
