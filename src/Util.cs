using System;
using System.Text;
using UnityEngine;

public static class Util
{
    /// <summary>
    /// Both bounds are included: Rand(1, 3) gives 1, 2 or 3.
    /// </summary>
    public static int Rand(int min, int max)
    {
        return UnityEngine.Random.Range(min, max + 1);
    }

    public static float RandFloat(float min, float max)
    {
        return UnityEngine.Random.Range(min, max);
    }

    /// <summary>
    /// Parses an enum member by its name, e.g. Parse&lt;TBItem.ItemType&gt;("Paint").
    /// </summary>
    public static T Parse<T>(string value) where T : struct
    {
        return (T)Enum.Parse(typeof(T), value);
    }

    /// <summary>
    /// MD5 of the UTF-8 text as lower-case hex.
    /// </summary>
    public static string MD5(string value)
    {
        byte[] hash = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(value));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public static void Active(GameObject go)
    {
        go.SetActive(true);
    }

    public static void Deactive(GameObject go)
    {
        go.SetActive(false);
    }
}
