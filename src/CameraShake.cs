/*
 * Shakes the main camera by a random offset that fades linearly to zero, then puts the camera back
 * where it started. The first instance becomes the static Instance. Either ShakeWithDecay overload
 * starts the coroutine, and while the isShaking flag is set a new request is dropped rather than
 * queued.
 */
using UnityEngine;
using System.Collections;

public class CameraShake : MonoBehaviour
{
    public static CameraShake Instance { get; private set; }

    public float ShakeDuration;
    public float ShakeMagnitude;

    private Transform cameraTransform;
    private Vector3 originalPosition;
    private bool isShaking = false;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        // The rest position is captured once here, so every shake ends by snapping back to this
        // local position.
        cameraTransform = Camera.main.transform;
        originalPosition = cameraTransform.localPosition;
    }

    public void ShakeWithDecay(float duration, float magnitude)
    {
        if (!isShaking)
        {
            StartCoroutine(DoShakeWithDecay(duration, magnitude));
        }
    }

    public void ShakeWithDecay()
    {
        if (!isShaking)
        {
            StartCoroutine(DoShakeWithDecay(ShakeDuration, ShakeMagnitude));
        }
    }
    private IEnumerator DoShakeWithDecay(float duration, float magnitude)
    {
        isShaking = true;
        float elapsed = 0.0f;

        while (elapsed < duration)
        {
            // factor falls from 1 to 0. With duration 0.5 at elapsed 0.25, factor is 0.5, so each
            // axis offset lies within plus or minus half the magnitude.
            float factor = 1.0f - (elapsed / duration);

            float x = Random.Range(-1f, 1f) * magnitude * factor;
            float y = Random.Range(-1f, 1f) * magnitude * factor;

            cameraTransform.localPosition = originalPosition + new Vector3(x, y, 0);

            elapsed += Time.deltaTime;

            yield return null;
        }

        cameraTransform.localPosition = originalPosition;
        isShaking = false;
    }
}
