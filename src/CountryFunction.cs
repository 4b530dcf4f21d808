/*
 * Asks the Android activity class named by CLASS_NAME for the device country through a static Java
 * call; it works only on Android.
 */
using UnityEngine;


public class CountryFunction
{
    // Class Name(FQN)
    private const string CLASS_NAME = "com.synorio.catris.UnityPlayerNativeActivity";
    public static string GetCountry()
    {
        using (AndroidJavaClass clsPlugin = new AndroidJavaClass(CLASS_NAME))
            return clsPlugin.CallStatic<string>("GetCountry");
    }
}
