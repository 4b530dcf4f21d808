using UnityEngine;

/// <summary>
/// Scene-wide single component. Instance finds the one already in the scene, or else creates a
/// GameObject named after T that survives scene loads.
/// </summary>
public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T s_instance;

    public static T Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<T>();

                if (s_instance == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    s_instance = go.AddComponent<T>();
                    DontDestroyOnLoad(go);
                }
            }

            return s_instance;
        }
    }
}
