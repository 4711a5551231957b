/*
 * Holds a min and max pair, fixed at construction, for code that reads the attribute.
 */
using System;

public class MinMaxRangeAttribute : Attribute
{
    public MinMaxRangeAttribute(float min, float max)
    {
        Min = min;
        Max = max;
    }

    public float Min { get; private set; }
    public float Max { get; private set; }
}
