using UnityEngine;

/// <summary>
/// Throttles button input: after an accepted input every other one is refused until its delay has
/// passed in game time, so a double tap runs a handler once.
/// </summary>
public class TBInputManager : MonoBehaviour
{
    public static TBInputManager instance;

    private float m_nextInputTime = 0f;

    void Awake()
    {
        instance = this;
    }

    public bool canInput(float delay = 0.1f)
    {
        if (Time.time < m_nextInputTime)
        {
            return false;
        }

        m_nextInputTime = Time.time + delay;
        return true;
    }
}
