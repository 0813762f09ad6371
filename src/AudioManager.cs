/*
 * Keeps one shared instance that plays sound effects as overlapping one-shots through an
 * AudioSource it adds at Awake, and sets the volume of the separately assigned background music
 * source.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;
    public AudioSource backgroundMusic;
    public AudioClip slashClip;
    public AudioClip[] pickupClips;
    public AudioClip explosionClip;
    public AudioClip enemyDeathClip;
    public AudioClip landClip;
    public AudioClip jumpClip;
    public AudioClip enemyHurtClip;
    public AudioClip playerDeathClip;
    public AudioClip playerHurtClip;

    private AudioSource audioSource;

    void Awake()
    {
        // The first instance to wake keeps the slot; any later one destroys its GameObject.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        audioSource = gameObject.AddComponent<AudioSource>();
    }

    public void Reset()
    {
        SetMusicVolume(1f);
    }

    public void PlayClip(AudioClip clip)
    {
        audioSource.PlayOneShot(clip);
    }

    public void PlayRandomClip(AudioClip[] clips)
    {
        // Random.Range with ints excludes the maximum, so any element can be chosen; the array
        // must not be empty.
        AudioClip randomClip = clips[Random.Range(0, clips.Length)];
        audioSource.PlayOneShot(randomClip);
    }

    public void SetMusicVolume(float volume)
    {
        backgroundMusic.volume = volume;
    }
}
