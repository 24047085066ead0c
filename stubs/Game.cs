// Stand-in for the game the plug-in is made for: its services, content database, sound banks,
// units and scene markers, as the plug-in uses them, and its start-up in Game.Start. Not the
// game's code.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS;
using Landfall.TABS.GameState;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;

public class MainCam : MonoBehaviour
{
    public static MainCam instance;
    public Camera m_camera;

    private void Awake()
    {
        instance = this;
        m_camera = GetComponent<Camera>();
    }
}

namespace Landfall.TABS
{
    public static class Game
    {
        /// <summary>
        /// Stand-in only: what the game sets up before a mod can load, the services last.
        /// </summary>
        public static void Start()
        {
            MapAsset[] maps = Enumerable.Range(0, 3).Select(i => new MapAsset { name = "Map" + i, MapName = "Map " + i, Entity = { GUID = new DatabaseID(0, i) } }).ToArray();
            DM.ContentDatabase.instance = new DM.ContentDatabase { LandfallContentDatabase = new DM.LandfallContentDatabase(maps) };
            RenderSettings.skybox = new Material { name = "Skybox" };
            GameObject camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();
            camera.AddComponent<MainCam>();
            new GameObject("WaterPost").AddComponent<WaterPost>();
            ServiceLocator locator = new GameObject("ServiceLocator").AddComponent<ServiceLocator>();
            locator.services.Add(new GameStateManager());
            locator.services.Add(new SoundPlayer { soundBank = Bank("SFX", "Effect", "Candlehead", new AudioMixerGroup { name = "SFX" }) });
            locator.services.Add(new MusicHandler { bank = Bank("Music", "Theme", "Main", new AudioMixerGroup { name = "Music" }) });
            locator.services.Add(new SaveLoaderService());
        }

        // A bank of one category holding one sound with one clip of 1 s.
        public static SoundBank Bank(string name, string category, string sound, AudioMixerGroup mixerGroup) => new SoundBank
        {
            name = name,
            Categories = new[]
            {
                new SoundBankCategory
                {
                    categoryName = category,
                    categoryMixerGroup = mixerGroup,
                    soundEffects = new[] { new SoundEffectInstance { soundRef = sound, clipTypes = new[] { new SoundEffectClipType { clips = new[] { AudioClip.Create(sound, 44100, 1, 44100, false) } } } } },
                },
            },
        };
    }

    public class ServiceLocator : MonoBehaviour
    {
        static ServiceLocator instance;
        internal readonly List<object> services = new List<object>();

        private void Awake() => instance = this;

        public static T GetService<T>() => instance ? instance.services.OfType<T>().FirstOrDefault() : default;
    }

    public interface ISaveLoaderService { }

    public class SaveLoaderService : ISaveLoaderService { }

    public class SoundPlayer
    {
        public SoundBank soundBank;

        // Plays the first clip of the sound named "category/soundRef" from a new source at the
        // position; an unknown name plays nothing.
        public void PlaySoundEffect(string soundRef, float volume, Vector3 position, SoundEffectVariations.MaterialType materialType, Transform followTransform, float pitch)
        {
            SoundEffectInstance sound = soundBank.Categories.SelectMany(c => c.soundEffects.Where(s => c.categoryName + "/" + s.soundRef == soundRef)).FirstOrDefault();
            if (sound == null) return;
            AudioSource source = new GameObject(soundRef).AddComponent<AudioSource>();
            source.transform.position = position;
            source.clip = sound.clipTypes[0].clips[0];
            source.volume = volume;
            source.pitch = pitch;
            source.Play();
        }
    }

    public class MusicHandler
    {
        public SoundBank bank;
        public Dictionary<string, SongInstance> m_songs = new Dictionary<string, SongInstance>();
    }

    public class SongInstance
    {
        public string songRef;
        public AudioClip clip;
        public SoundEffectInstance soundEffectInstance;
    }

    public class SoundBank : ScriptableObject
    {
        public SoundBankCategory[] Categories;
    }

    public class SoundBankCategory
    {
        public string categoryName;
        public AudioMixerGroup categoryMixerGroup;
        public SoundEffectInstance[] soundEffects;
    }

    public class SoundEffectInstance
    {
        public string soundRef;
        public SoundEffectClipType[] clipTypes;
    }

    public class SoundEffectClipType
    {
        public AudioClip[] clips;
    }

    public static class SoundEffectVariations
    {
        public enum MaterialType { Default }
    }

    public struct DatabaseID
    {
        public int modID;
        public int id;

        public DatabaseID(int modID, int id)
        {
            this.modID = modID;
            this.id = id;
        }
    }

    public class DatabaseEntity
    {
        public DatabaseID GUID;
    }

    public class MapAsset : ScriptableObject
    {
        public string MapName;
        public DatabaseEntity Entity = new DatabaseEntity();
    }

    public class Unit : MonoBehaviour
    {
        public DataHandler data => GetComponent<DataHandler>();
    }

    public class DataHandler : MonoBehaviour
    {
        public DataHandler targetData;
        public bool Dead;
        public float sinceGrounded;
        public HealthHandler healthHandler => GetComponent<HealthHandler>();
        public Rigidbody mainRig => GetComponentInChildren<Rigidbody>();

        // Counts up while the unit is off the ground; what holds it up resets it.
        private void Update() => sinceGrounded += Time.deltaTime;
    }

    public enum DamageType { Default }

    public abstract class Damagable : MonoBehaviour
    {
        public abstract void TakeDamage(float damage, Vector3 direction, Unit damager, DamageType damageType = default);
    }

    public class HealthHandler : Damagable
    {
        public float health = 100f;

        public override void TakeDamage(float damage, Vector3 direction, Unit damager, DamageType damageType = default)
        {
            health -= damage;
            if (health <= 0f) GetComponent<DataHandler>().Dead = true;
        }
    }

    public abstract class UnitEffectBase : MonoBehaviour
    {
        public abstract void Ping();
        public abstract void DoEffect();
    }

    public class Head : MonoBehaviour { }

    public class ShootPosition : MonoBehaviour { }

    public class ForcePoint : MonoBehaviour { }

    public class Water : MonoBehaviour { }

    public class WaterPost : MonoBehaviour
    {
        public static WaterPost instance;
        public readonly List<Collider> waterColliders = new List<Collider>();

        private void Awake() => instance = this;

        public void AddWaterCollider(Collider collider) => waterColliders.Add(collider);
    }

    // Fires delayedEvent once, delay seconds after Go.
    public class DelayEvent : MonoBehaviour
    {
        public float delay;
        public UnityEvent delayedEvent = new UnityEvent();

        public void Go() => StartCoroutine(Fire());

        private IEnumerator Fire()
        {
            yield return new WaitForSeconds(delay);
            delayedEvent.Invoke();
        }
    }
}

namespace Landfall.TABS.GameState
{
    public enum GameState { Placement, GameActive }

    public class GameStateManager
    {
        public GameState GameState;
    }
}

namespace DM
{
    public class ContentDatabase
    {
        internal static ContentDatabase instance;
        public LandfallContentDatabase LandfallContentDatabase { get; internal set; }

        public static ContentDatabase Instance() => instance;
    }

    public class LandfallContentDatabase
    {
        private MapAsset[] m_orderedMapAssets;
        private Dictionary<DatabaseID, int> m_mapAssetIndexLookup = new Dictionary<DatabaseID, int>();

        public LandfallContentDatabase(MapAsset[] maps)
        {
            m_orderedMapAssets = maps;
            for (int i = 0; i < maps.Length; i++) m_mapAssetIndexLookup[maps[i].Entity.GUID] = i;
        }

        // How the game finds a map: its GUID gives the index into the ordered list.
        public MapAsset GetMapAsset(DatabaseID id) => m_mapAssetIndexLookup.TryGetValue(id, out int index) ? m_orderedMapAssets[index] : null;
    }
}
