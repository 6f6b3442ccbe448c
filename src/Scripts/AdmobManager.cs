/*
 * On Android only, Start loads a Java class and calls its static setupAds method once; other
 * platforms skip the plugin, and OnGUI draws nothing.
 */
using UnityEngine;

public class AdmobManager : MonoBehaviour
{
    public static AndroidJavaClass adMobJavaClass;

    private void Start()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            adMobJavaClass = new AndroidJavaClass("com.kii.kiitochina.sample.MainActivity");
            
            // Call plugin only when running on real device
            adMobJavaClass.CallStatic("setupAds", new object[] {});
        }
    }

    private void OnGUI()
    {

    }
}
