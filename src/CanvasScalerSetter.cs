/*
 * Chooses the CanvasScaler match mode by comparing the screen's aspect with the reference
 * resolution's aspect.
 */
using UnityEngine;
using UnityEngine.UI;

public class CanvasScalerSetter : MonoBehaviour 
{
	public CanvasScaler scaler;
	public void Awake()
	{
		float ratio = (float)Screen.width / (float)Screen.height;
		// Screens narrower than the reference match width (0); all others match height (1).
		if( ratio < ( scaler.referenceResolution.x / scaler.referenceResolution.y) )
		{
			scaler.matchWidthOrHeight = 0;
		}
		else
		{
			scaler.matchWidthOrHeight = 1;
		}		
	}
}
