// Stands in for Unity's art and rendering components (Sprite, AudioClip, Material, Renderer, SpriteRenderer,
// TrailRenderer, ParticleSystem, Animator, Camera, Canvas, CanvasGroup) and UnityEngine.U2D.Animation.SpriteResolver.
// Blank placeholders: nothing is drawn or simulated; they keep what they are told so game code and tests can read it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Sprite : Object { }
    public sealed class AudioClip : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        public Material(Material source)
        {
            name = source?.name;
            if (source != null) foreach (var kv in source._floats) _floats[kv.Key] = kv.Value;
        }
        public void SetFloat(string name, float value) => _floats[name] = value;
    }

    public class Renderer : Component
    {
        [NonSerialized] Material _instance;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        /// <summary>Like Unity: the first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            // The copy keeps the shared material's name; Unity names a material instance with an "
            // (Instance)" suffix.
            get { if (_instance == null) sharedMaterial = _instance = new Material(sharedMaterial); return _instance; }
            set => sharedMaterial = _instance = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class TrailRenderer : Renderer
    {
        public void Clear() { }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear }

    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 velocity { get; set; }
            public float rotation { get; set; }
        }

        public struct MinMaxCurve
        {
            public float constantMax { get; set; }
            public MinMaxCurve(float constant) { constantMax = constant; }
        }

        public struct MainModule
        {
            public float duration;
            public MinMaxCurve startDelay;
            public MinMaxCurve startLifetime;
        }

        // Unity's defaults: 5 s duration, 5 s lifetime.
        public MainModule main = new MainModule { duration = 5f, startLifetime = new MinMaxCurve(5f) };
        Particle[] _particles = Array.Empty<Particle>();
        public bool isPlaying { get; private set; }

        public void Play() => Play(true);
        /// <summary>
        /// Only sets isPlaying and ignores withChildren, so no particles are emitted and child
        /// systems are not started, unlike Unity.
        /// </summary>
        public void Play(bool withChildren) => isPlaying = true;

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            isPlaying = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) _particles = Array.Empty<Particle>();
        }

        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, _particles.Length);
            Array.Copy(_particles, particles, n);
            return n;
        }

        public void SetParticles(Particle[] particles, int size)
        {
            _particles = new Particle[size];
            Array.Copy(particles, _particles, size);
        }
    }

    public class Animator : Behaviour
    {
        /// <summary>Layer names of the controller (stand-in for runtimeAnimatorController); index 0 is the base layer.</summary>
        public List<string> layers = new List<string> { "Base Layer" };
        readonly Dictionary<int, float> _weights = new Dictionary<int, float>();
        readonly Dictionary<string, object> _params = new Dictionary<string, object>();

        public float speed { get; set; } = 1f;
        public int layerCount => layers.Count;
        public int GetLayerIndex(string layerName) => layers.IndexOf(layerName);

        /// <summary>The base layer always weighs 1.</summary>
        public void SetLayerWeight(int layerIndex, float weight) { if (layerIndex > 0) _weights[layerIndex] = weight; }
        public float GetLayerWeight(int layerIndex) => layerIndex == 0 ? 1f : _weights.TryGetValue(layerIndex, out float w) ? w : 0f;

        public void SetTrigger(string name) => _params[name] = true;
        public void SetInteger(string name, int value) => _params[name] = value;
        public bool GetBool(string name) => _params.TryGetValue(name, out object v) && v is bool b && b;
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Returns the first Camera found, whatever its tag; Unity's Camera.main is the first
        /// enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindFirstObjectByType<Camera>();
        public int cullingMask { get; set; } = -1;
    }

    public enum RenderMode { ScreenSpaceOverlay }

    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    /// <summary>Flat stand-in geometry: world x/y are screen pixels (an overlay canvas at scale 1).</summary>
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 p = rect.position;
            localPoint = new Vector2(screenPoint.x - p.x, screenPoint.y - p.y);
            return true;
        }

        public static Bounds CalculateRelativeRectTransformBounds(Transform trans)
        {
            var b = new Bounds();
            // Uses only the transform's own rect, and gives empty bounds for a plain Transform;
            // Unity's result also encloses every RectTransform below it.
            if (trans is RectTransform rt) { Rect r = rt.rect; b.SetMinMax(new Vector3(r.xMin, r.yMin, 0), new Vector3(r.xMax, r.yMax, 0)); }
            return b;
        }
    }
}

namespace UnityEngine.U2D.Animation
{
    public class SpriteResolver : MonoBehaviour
    {
        string _category, _label;
        /// <summary>
        /// Always true; the real resolver reports whether the category and label exist in its
        /// sprite library.
        /// </summary>
        public bool SetCategoryAndLabel(string category, string label) { _category = category; _label = label; return true; }
        public string GetCategory() => _category;
        public string GetLabel() => _label;
    }
}
