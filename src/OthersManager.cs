/*
 * Keeps settings in a persistent singleton, saved as JSON in the app's persistent data folder.
 * Awake sets the game language and loads the settings; each setter changes one field and writes
 * the file at once. Loading applies the sound and music mute flags to the SoundManager, which must
 * already exist.
 */
using System.Collections.Generic;
using System.IO;
using SmartLocalization;
using UnityEngine;

public class OthersManager : MonoBehaviour
{
    public static OthersManager instance = null;
    public OthersInfo info;
    public LanguageManager languageManager;

    void Awake()
    {
        // A second copy is destroyed so that the first one, kept across scenes, stays the only
        // instance.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        InitStartLanguage();
        Load();
    }

    void Start()
    {
        InitStartLanguage();
    }

    public void Save()
    {
        // Writes the whole info object each time, replacing the previous file.
        string json = JsonUtility.ToJson(info);
        File.WriteAllText(GetSavedFilename(), json);
    }

    void InitStartLanguage()
    {
        languageManager = LanguageManager.Instance;
        // Keeps the language manager alive across scene loads along with this object.
        DontDestroyOnLoad(languageManager);
        string _systemLanguage = languageManager.GetSystemLanguageEnglishName();
        List<SmartCultureInfo> _supportedLanguages = languageManager.GetSupportedLanguages();
        foreach (SmartCultureInfo _ci in _supportedLanguages)
        {
            // Picks the first supported language whose English name contains the system language
            // name. If none matches, the current language is left unchanged.
            if (_ci.englishName.Contains(_systemLanguage))
            {
                languageManager.ChangeLanguage(_ci.languageCode);
                return;
            }
        }
    }

    void Load()
    {
        if (File.Exists(GetSavedFilename()))
        {
            // Starts from default values so that fields missing from the file keep their defaults
            // after the overwrite.
            info = new OthersInfo(0);
            try
            {
                JsonUtility.FromJsonOverwrite(File.ReadAllText(GetSavedFilename()), info);
            }
            catch (System.ArgumentException)
            {
                // Unreadable JSON is replaced on disk with the current info.
                Save();
            }
            Debug.Log("load OthersInfo");
            Debug.Log("2. isSound = " + info.isSound);
            // The stored flags are true when the sound is on, so they are negated to get the mute
            // values.
            SoundManager.instance.soundSource.mute = !info.isSound;
            Debug.Log("2. isMusic = " + info.isMusic);
            SoundManager.instance.bgMusicSource.mute = !info.isMusic;
        }
        else
        {
            // On first run, defaults are written to disk; the mute flags are not applied in this
            // branch.
            info = new OthersInfo(0);
            Save();
        }
    }

    string GetSavedFilename()
    {
        return Application.persistentDataPath + "/OtherInfo.gd";
    }

    public void ResetData()
    {
        info = new OthersInfo(0);
        // Saving before loading makes Load take its file-exists branch, which also applies the
        // default mute flags.
        Save();
        Load();
    }

    public void UseControlLeftHand(bool value)
    {
        info.useControlLeftHand = value;
        Save();
    }

    public void SetTypeControl(string type)
    {
        info.typeControl = type;
        if (FlurryManager.instance)
        {
            FlurryManager.instance.Event("Control = " + type);
        }
        Save();
    }

    public void SetQualityLevel(string quality)
    {
        info.quality = quality;
        Save();
    }

    public static bool IsTouchControl()
    {
        // Returns true on every platform except the Windows editor, the macOS editor and the macOS
        // player.
        if (Application.platform != RuntimePlatform.WindowsEditor &&
            Application.platform != RuntimePlatform.OSXEditor &&
            Application.platform != RuntimePlatform.OSXPlayer)
            return true;
        return false;
    }
}
