using UnityEngine;

/// <summary>
/// Scene singleton that plays the game's sound effects.
/// </summary>
public class SoundManager : MonoBehaviour
{
    public static SoundManager Instance;

    public AudioSource EffectSource;

    private void Awake()
    {
        Instance = this;
    }

    public void PlayEffect(AudioClip clip)
    {
        EffectSource.PlayOneShot(clip);
    }
}
