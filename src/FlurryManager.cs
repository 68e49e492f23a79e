/*
 * Keeps one analytics object alive across scenes; any second copy destroys itself in Awake. Start
 * gives the device a stable user ID stored in PlayerPrefs, then opens a Flurry session and logs
 * that ID. Event forwards named events only while the Flurry instance is active and enabled.
 */
using UnityEngine;

public class FlurryManager : MonoBehaviour
{
	public static FlurryManager instance = null;
	
    [Header("Flurry Settings")]
	[SerializeField]
    string _iosApiKey = string.Empty;
	
    [SerializeField]
    string _androidApiKey = string.Empty;

	void Awake()
	{
		if (instance != null && instance != this) 
        {
			Destroy(gameObject);
			return;
		} 
        else 
        {
			instance = this;
		}
		
		DontDestroyOnLoad(gameObject);
	}

	// Use this for initialization
	void Start () 
    {
        // A fresh candidate is made on every launch, but it is kept only when no "UserID" is saved
        // yet, so the first launch fixes the ID for later sessions.
        string rand = GenerateRandomString(10);

        string id = PlayerPrefs.GetString("UserID", rand);

        PlayerPrefs.SetString("UserID", id);
		
		// Start session
		Analytics.IAnalytics analytics = Analytics.Flurry.Instance;
		analytics.SetLogLevel(Analytics.LogLevel.All);
        analytics.StartSession(_iosApiKey, _androidApiKey);
        analytics.LogUserID(id);
	}
	
    string GenerateRandomString(int lenght)
    {
        string s = string.Empty;

        for(int i = 0; i < lenght; ++i)
        {
            // Picks one of 36 lowercase letters and digits for each character. The integer
            // overload of Random.Range excludes its upper bound, so the index stays inside the
            // string.
            s += "abcdefghijklmnopqrstuvwxyz0123456789"[Random.Range(0, "abcdefghijklmnopqrstuvwxyz0123456789".Length)];    
        }
        return s;
    }

	#region Asserts
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	void Assert(bool condition, string message, UnityEngine.Object context)
	{
		if (condition)
			return;
		
		Debug.LogError(message, context);
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	void AssertNotNull(object target, string message, UnityEngine.Object context)
	{
	}
	#endregion

    public void Event(string name)
    {
        // Any exception from the analytics call is caught here and does not reach the caller.
        try
        {
            if(Analytics.Flurry.Instance && Analytics.Flurry.Instance.isActiveAndEnabled)
            {
                Analytics.Flurry.Instance.LogEvent(name);
            }
        }
        catch(System.Exception)
        {
        }
    }
}
