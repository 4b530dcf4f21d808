using System;

/// <summary>
/// Easing curves over t in 0..1.
/// </summary>
public static class Ease
{
    public static float sineIn(float t)
    {
        return 1f - (float)Math.Cos(t * Math.PI / 2);
    }

    public static float sineOut(float t)
    {
        return (float)Math.Sin(t * Math.PI / 2);
    }
}
