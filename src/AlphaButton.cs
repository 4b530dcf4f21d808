/*
 * Makes the attached Image ignore clicks on pixels whose alpha is below AlphaThreshold.
 */
using UnityEngine;
using UnityEngine.UI;

public class AlphaButton : MonoBehaviour
{
    public float AlphaThreshold = 0.1f;

    // Use this for initialization
    void Start ()
    {
        GetComponent<Image>().alphaHitTestMinimumThreshold = AlphaThreshold;
	}
}
