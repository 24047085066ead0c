// Stand-in for the Unity engine's physics, rendering, audio, asset bundle, scene, event and log
// types: they keep the values they are given; physics and rendering are not simulated.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
    }

    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public Vector3 position => transform.position;

        /// <summary>
        /// Velocity changes at once here, scaled by Time.deltaTime. Unity instead applies the force
        /// at its next physics step, using the fixed time step.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) => velocity += mode switch
        {
            ForceMode.Force => force * (Time.deltaTime / mass),
            ForceMode.Acceleration => force * Time.deltaTime,
            ForceMode.Impulse => force / mass,
            _ => force,
        };
    }

    public class Collider : Component
    {
        public bool isTrigger;

        // The Rigidbody on this object or the nearest one above it.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t; t = t.parent)
                    if (t.GetComponent<Rigidbody>() is Rigidbody body) return body;
                return null;
            }
        }
    }

    public class Collision
    {
        public Transform transform;
    }

    public class Camera : Behaviour { }

    public class Renderer : Behaviour { }

    public class ScriptableObject : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string property, float value) => floats[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out float value) ? value : 0f;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public static class QualitySettings
    {
        public static float shadowDistance { get; set; }
    }

    public static class LayerMask
    {
        static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Map" };
        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public float spatialBlend;
        public float panStereo;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true once set, whereas Unity clears it when the clip finishes.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public class AssetBundle : Object
    {
        internal static readonly Dictionary<string, Object[]> built = new Dictionary<string, Object[]>();
        Object[] assets;

        /// <summary>
        /// Stand-in only: the editor's part, building the named bundle from these assets.
        /// </summary>
        public static void Build(string bundleName, params Object[] assets)
        {
            foreach (GameObject prefab in assets.OfType<GameObject>()) prefab.asset = true;
            built[bundleName] = assets;
        }

        // The stream holds the bundle's name; a bundle never built is empty.
        public static AssetBundle LoadFromStream(Stream stream)
        {
            string bundleName = new StreamReader(stream).ReadToEnd().Trim();
            return new AssetBundle { name = bundleName, assets = built.TryGetValue(bundleName, out Object[] assets) ? assets : new Object[0] };
        }

        /// <summary>
        /// Gives the names as stored, while Unity gives lowercase asset paths.
        /// </summary>
        public string[] GetAllAssetNames() => assets.Select(a => a.name).ToArray();
        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));

        public Object LoadAsset(string name, Type type) =>
            assets.FirstOrDefault(a => type.IsInstanceOfType(a) && string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase));
    }

    public static class Debug
    {
        /// <summary>
        /// Warnings and errors go to the console like plain messages, whereas Unity keeps them
        /// apart as separate log types.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public class UnityEvent
    {
        UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static UnityAction<Scene, LoadSceneMode> sceneLoaded;

        // Scenes are not written: loading one only tells the listeners its name.
        public static void LoadScene(string sceneName) => sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
    }
}
