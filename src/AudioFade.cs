using UnityEngine;

/// <summary>
/// Fades an ambient AudioSource in or out: the volume moves toward its target at fadeSpeed per second.
/// </summary>
public class AudioFade : MonoBehaviour
{
    public float fadeSpeed = 0.5f;
    private AudioSource source;
    private float targetVolume = 0;

    private void Awake() {
        source = GetComponent<AudioSource>();
    }

    void Update()
    {
        source.volume = Mathf.MoveTowards(source.volume, targetVolume, fadeSpeed * Time.deltaTime);
    }

    public void TurnOn() {
        targetVolume = 1;
    }

    public void TurnOff() {
        targetVolume = 0;
    }
}
