/*
 * Plays named sound effects on whichever AudioSource on this GameObject is currently idle, so
 * several sounds can overlap.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioManager : MonoBehaviour
{
    [SerializeField] AudioClip[] audioClips;

    private static AudioManager instance;
    public static AudioManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<AudioManager>();
            }
            return instance;
        }
    }

    public void PlayClick()
    {
        Play(SoundType.Click);
    }

    public void PlaySound(SoundType type)
    {
        Play(type);
    }

    private void Play(SoundType type)
    {
        AudioClip clip = new AudioClip();
        // Clip names must equal the SoundType member names exactly, for example a clip named Click
        // for SoundType.Click.
        foreach (var audio in audioClips)
        {
            if (audio.name == type.ToString())
            {
                clip = audio;
                break;
            }
        }
        AudioSource[] sources = GetComponents<AudioSource>();
        // Only the first idle source plays the clip. If every source is busy or the AudioListener
        // is paused, the sound is skipped.
        foreach (var source in sources)
        {
            if (!source.isPlaying)
            {
                if (!AudioListener.pause)
                {
                    source.PlayOneShot(clip);
                    break;
                }
            }
        }
    }
    
   
}
