// A plain stand-in for the Unity engine, not the engine: the built-in components that the scripts use.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each layer's weight and the state last played on it; the host names the layers.
    /// </summary>
    public class Animator : Behaviour
    {
        public List<string> layers = new List<string>();
        public Dictionary<int, float> weights = new Dictionary<int, float>();
        public Dictionary<int, string> states = new Dictionary<int, string>();

        public int GetLayerIndex(string _layerName) {
            return layers.IndexOf(_layerName);
        }

        public void SetLayerWeight(int _layerIndex, float _weight) {
            weights[_layerIndex] = _weight;
        }

        public void Play(string _stateName, int _layer) {
            states[_layer] = _stateName;
        }
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
    }

    public class Canvas : Behaviour
    {
    }

    public class RectTransform : Component
    {
        public Vector2 sizeDelta;
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}
