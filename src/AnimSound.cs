/*
 * Plays AnimSoundClip through SoundManager.PlayEffect when called, and does nothing if no clip is
 * assigned.
 */
using UnityEngine;

public class AnimSound : MonoBehaviour
{
    public AudioClip AnimSoundClip;

    public void PlayerAnimSound()
    {
        if(AnimSoundClip != null)
        {
            SoundManager.Instance.PlayEffect(AnimSoundClip);
        }
    }
}
