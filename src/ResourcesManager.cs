/*
 * Thin wrapper that loads a T by path through Unity's Resources.Load.
 */
using UnityEngine;

public class ResourcesManager
{
    public static T LoadAsset<T>(string path) where T : Object
    {
        return Resources.Load<T>(path);
    }
}
