/*
 * Keeps one sound player alive across scene loads, with music on one AudioSource and one-shot
 * effects layered on another. Other scripts reach it through the static instance.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance = null;

    public AudioClip menusBackgroundMusic;
    public AudioClip gameBackgroundMusic;

    public AudioClip buttonSound;
    public AudioClip gameOverSound;
    public AudioClip winSound;

    public AudioSource bgMusicSource, soundSource;

    /// <summary>
    /// A second copy, such as one in a reloaded scene, destroys itself, so the first one and its
    /// playing music survive.
    /// </summary>
    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        PlayMenusBackgroundMusic();
    }

    /// <summary>
    /// Restarts only when a different clip is loaded or nothing plays, so returning to a menu while
    /// menu music already plays does not cut it off. Unlike game music, this ignores info.isMusic.
    /// </summary>
    public void PlayMenusBackgroundMusic()
    {
        if (bgMusicSource.clip != menusBackgroundMusic || !bgMusicSource.isPlaying)
        {
            StopBackgroundMusic();
            bgMusicSource.clip = menusBackgroundMusic;
            bgMusicSource.Play();
            bgMusicSource.volume = 1;
        }
    }

    public void StopBackgroundMusic()
    {
        bgMusicSource.Stop();
    }

    /// <summary>
    /// Always stops the current music first, so with isMusic off the game runs in silence.
    /// </summary>
    public void PlayGameBackgroundMusic()
    {
        StopBackgroundMusic();

        if (OthersManager.instance.info.isMusic)
        {
            bgMusicSource.clip = gameBackgroundMusic;
            bgMusicSource.Play();
            bgMusicSource.volume = .6f;
        }
    }

    public void PlayButton()
    {
        soundSource.PlayOneShot(buttonSound);
        Debug.Log("PlayButton");
    }

    public void PlayGameOver()
    {
        soundSource.PlayOneShot(gameOverSound, 0.7f);
    }

    public void PlayWin()
    {
        soundSource.PlayOneShot(winSound, 0.7f);
    }

    public void PlaySound(AudioClip clip, float volumeScale = 1f)
    {
        soundSource.PlayOneShot(clip, volumeScale);
    }

    public void MuteMusic()
    {

    }
}
