/*
 * Both switches live in PlayerPrefsObscured under SoundEnabled and MusicEnabled, default on, and
 * are read from there on every use rather than cached. One AudioSource plays interface sounds as
 * one-shots, each loaded from Resources by path at the call. A second AudioSource loops the music
 * clip from Awake onward, and the music switch mutes and unmutes it instead of stopping it.
 */
using CodeStage.AntiCheat;
using UnityEngine;

// Lives for the whole game (made on first use): plays the interface's sounds and the music, each of which can be turned off.
public class SoundManager : MonoBehaviour
{
    private static SoundManager _Instance;

    private AudioSource _Sound;
    private AudioSource _Music;

    public static SoundManager Instance
    {
        get
        {
            if (_Instance == null)
            {
                // AddComponent runs Awake at once, which stores the new component in _Instance, so
                // the getter returns it on the next line.
                new GameObject("SoundManager").AddComponent<SoundManager>();
            }
            return _Instance;
        }
    }

    public bool SoundEnabled
    {
        get { return PlayerPrefsObscured.GetInt("SoundEnabled", 1) != 0; }
        set
        {
            PlayerPrefsObscured.SetInt("SoundEnabled", value ? 1 : 0);
            PlayerPrefsObscured.Save();
        }
    }

    public bool MusicEnabled
    {
        get { return PlayerPrefsObscured.GetInt("MusicEnabled", 1) != 0; }
        set
        {
            PlayerPrefsObscured.SetInt("MusicEnabled", value ? 1 : 0);
            PlayerPrefsObscured.Save();
            _Music.mute = !value;
        }
    }

    private void Awake()
    {
        _Instance = this;
        DontDestroyOnLoad(gameObject);

        _Sound = gameObject.AddComponent<AudioSource>();
        _Music = gameObject.AddComponent<AudioSource>();
        _Music.clip = (AudioClip)Resources.Load("Sound/music", typeof(AudioClip));
        _Music.loop = true;
        _Music.mute = !MusicEnabled;
        _Music.Play();
    }

    public void PlaySound(string path)
    {
        if (SoundEnabled)
        {
            _Sound.PlayOneShot((AudioClip)Resources.Load(path, typeof(AudioClip)));
        }
    }
}
