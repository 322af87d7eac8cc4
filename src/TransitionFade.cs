using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A full-screen black overlay whose alpha eases toward 1 while enabled and toward 0 otherwise.
/// </summary>
public class TransitionFade : MonoBehaviour
{
    private static TransitionFade singleton;

    public float fadeSpeed = 3;
    private Image image;
    private float targetAlpha = 0;

    private void Awake() {
        singleton = this;
        image = GetComponent<Image>();
    }

    public static void SetEnabled(bool _enabled) {
        singleton.targetAlpha = _enabled ? 1 : 0;
    }

    void Update()
    {
        Color color = image.color;
        color.a = Mathf.Lerp(color.a, targetAlpha, fadeSpeed * Time.deltaTime);
        image.color = color;
    }
}
