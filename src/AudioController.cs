/*
 * Plays its AudioSource at a volume taken from UserData's music or sound-effect setting, chosen by
 * IsMusic. Start subscribes to the matching volume event and OnDestroy unsubscribes; meanwhile
 * each event sets the source volume directly.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays through its AudioSource at the volume of the music (BGM) or sound-effect (SE) setting,
/// and follows that setting when it changes.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class AudioController : MonoBehaviour
{
    public bool IsMusic;
    public float FadeInTime = 0.5f;

    void Start()
    {
        if (UserData.Instance)
        {
            if (IsMusic)
            {
                UserData.Instance.BGMVolumeChanged += OnVolumeChanged;
            }
            else
            {
                UserData.Instance.SEVolumeChanged += OnVolumeChanged;
            }
        }
    }

    void OnDestroy()
    {
        if (UserData.Instance)
        {
            // Both handlers are removed; removing one never added changes nothing.
            UserData.Instance.BGMVolumeChanged -= OnVolumeChanged;
            UserData.Instance.SEVolumeChanged -= OnVolumeChanged;
        }
    }

    void OnVolumeChanged(float volume)
    {
        GetAudioSource().volume = volume;
    }

    float GetVolume()
    {
        if (!UserData.Instance)
        {
            return 1f;
        }
        // The on flag sets the fade target: 1 when on, 0 when off, 1 without UserData.
        return (IsMusic ? UserData.Instance.GetBGMOn() : UserData.Instance.GetSEOn()) ? 1f : 0f;
    }

    public AudioSource GetAudioSource()
    {
        return GetComponent<AudioSource>();
    }

    public void SetAudioClip(AudioClip clip)
    {
        GetAudioSource().clip = clip;
    }

    public IEnumerator FadeInAudioCoroutine()
    {
        var audioSource = GetAudioSource();
        var volume = GetVolume();
        audioSource.volume = 0;
        audioSource.Play();
        // Volume rises linearly: with FadeInTime 0.5 and target 1, it is 0.5 after 0.25 s; a
        // FadeInTime of 0 skips the loop and sets the target at once.
        for (float time = 0; time < FadeInTime; time += Time.deltaTime)
        {
            audioSource.volume = volume * time / FadeInTime;
            yield return null;
        }
        audioSource.volume = volume;
    }
}
