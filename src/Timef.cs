using System;

/// <summary>
/// The game's clock.
/// </summary>
public static class Timef
{
    public static DateTime time { get { return DateTime.Now; } }

    /// <summary>
    /// Unix time in seconds.
    /// </summary>
    public static long timestamp { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

    /// <summary>
    /// Unix seconds to a UTC DateTime.
    /// </summary>
    public static DateTime ToDateTime(long unixSeconds)
    {
        return DateTimeOffset.FromUnixTimeSeconds(unixSeconds).UtcDateTime;
    }
}
