/*
 * Loads this mod's content into the game and sets up its custom scenes. Awake applies the Harmony
 * patches found in this assembly, then starts a coroutine that waits for the game's ServiceLocator
 * and save loader service before calling LoadMod. LoadMod reads two asset bundles embedded in the
 * assembly, appends the bundle's map assets to the game's content database by reflection, merges
 * its sound banks into the game's sound and music banks, and only then subscribes SceneLoaded.
 * That order matters because SceneLoaded reads assetsBundle and shikigamiObject, which LoadMod
 * sets first. In the playground scenes, SceneLoaded picks scene objects by name and component type
 * and attaches behaviours to them.
 */
using BepInEx;
using HarmonyLib;
using Landfall.TABS;
using MementoPueritiaeScripts;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
namespace MementoPueritiae
{
    [BepInPlugin("CaltaRia.MementoPueritiae", "MementoPueritiae", "1.0.0")]
    internal class Loader : BaseUnityPlugin
    {

        /// <summary>
        /// Set after LoadMod returns, so Call runs the load body at most once for this instance.
        /// </summary>
        private bool executed;

        /// <summary>
        /// Both bundles come from GetBundle, which returns null when the embedded resource is
        /// missing or unreadable.
        /// </summary>
        public AssetBundle scenesBundle;
        public AssetBundle assetsBundle;

        public static string modName = "Memento Pueritiae";
        /// <summary>
        /// Gates Log, LogWarning and LogError; a static bool starts false, so those helpers print
        /// nothing until it is set.
        /// </summary>
        public static bool enableDebug;

        public static string modTitle = "MementoPueritiae";

        /// <summary>
        /// Prefab loaded in LoadMod and handed to every SchoolGuardShikigamiSpawnerBehaviour that
        /// SceneLoaded creates.
        /// </summary>
        public GameObject shikigamiObject;

        private void Awake()
        {
            // Patching runs at once, while content loading waits in the coroutine for game
            // services that do not exist yet during Awake.
            ApplyHarmony();
            StartCoroutine(Call());
        }

        /// <summary>
        /// Runs for every scene loaded after LoadMod subscribes it, including scenes that are not
        /// part of this mod.
        /// </summary>
        public void SceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            try
            {
                // Each load of this level instantiates a new copy of the prop from the assets
                // bundle.
                if (scene.name == "02_Lvl3_Farmer_Snow_VC") Instantiate((GameObject)assetsBundle.LoadAsset("SecretProp_OrigamiPlayground"));

                // Matched with Contains, so any scene whose name includes this token gets the
                // setup below.
                if (scene.name.Contains("MEPU_OrigamiPlayground"))
                {
                    // QualitySettings is global, so this shadow distance stays in force after the
                    // scene is left.
                    QualitySettings.shadowDistance = 200;

                    new GameObject("SkyboxRotator").AddComponent<SkyboxRotatorBehaviour>();
                    // Rigidbodies are used to find candidates, and the name prefix decides which
                    // behaviour each one gets; the component checks stop a second copy from being
                    // added.
                    Rigidbody[] bodies = FindObjectsOfType<Rigidbody>();
                    for (int i = 0; i < bodies.Length; i++)
                    {
                        GameObject go = bodies[i].gameObject;
                        MovingPropBehaviour moving = go.GetComponent<MovingPropBehaviour>();
                        GhostKiddiesReflectDamageBehaviour ghostKiddies = go.GetComponent<GhostKiddiesReflectDamageBehaviour>();
                        PeripheralCryptidBehaviour cryptid = go.GetComponent<PeripheralCryptidBehaviour>();
                        // MovingPropBehaviour is added with keepRig false, so its Start copies
                        // this object's Rigidbody settings and then destroys the body.
                        if (go.name.StartsWith("MovingProp_MEPU") && !moving)
                        {
                            
                            go.AddComponent<MovingPropBehaviour>();
                            if (go.name.Contains("MovingProp_MEPU_CreepyAdultDoll")) go.AddComponent<ObjectFaceCameraYOnlyBehaviour>();
                        }
                        if (go.name.StartsWith("GhostKiddies_MEPU") && !ghostKiddies)
                        {
                            // keepRig is set after AddComponent has already run Awake, but before
                            // Start, which is where the flag is read; the body is made kinematic
                            // instead of being removed.
                            go.AddComponent<MovingPropBehaviour>().keepRig = true;
                            go.AddComponent<ObjectFaceCameraYOnlyBehaviour>();
                            go.AddComponent<GhostKiddiesReflectDamageBehaviour>().indicationObject = (GameObject)assetsBundle.LoadAsset("GhostKiddiesReflectSFX");   
                        }
                        if (go.name.StartsWith("PeriCryptid_MEPU") && !cryptid)
                        {
                            // Destroy takes effect at the end of the frame, so the Rigidbody is
                            // gone before the cryptid behaviour's first Update.
                            Destroy(bodies[i]);
                            go.AddComponent<PeripheralCryptidBehaviour>();
                            go.AddComponent<ObjectFaceCameraYOnlyBehaviour>();
                        }
                    }
                    foreach (Head head in FindObjectsOfType<Head>())
                    {
                        GameObject go = head.gameObject;
                        // Only Head objects whose name contains HeadPivot are turned toward the
                        // camera.
                        if (go.name.Contains("HeadPivot")) go.AddComponent<ObjectFaceCameraBehaviour>();
                    }
                    // ShootPosition serves only as a marker for finding objects by name; one
                    // object can match both checks below.
                    foreach (ShootPosition shootPosition in FindObjectsOfType<ShootPosition>())
                    {
                        GameObject go = shootPosition.gameObject;
                        // Sky water pushes bodies downward, unlike the default upward float of
                        // UnderwaterFloatZone.
                        if (go && go.name.Contains("MePuSkyWaterObject")) go.AddComponent<UnderwaterFloatZone>().floatDirection = Vector3.down;
                        if (go.name.Contains("SchoolWatcher")) go.AddComponent<SchoolGuardShikigamiSpawnerBehaviour>().prefabToSpawn = shikigamiObject;
                        
                    }
                    foreach (Water water in FindObjectsOfType<Water>())
                    {
                        GameObject go = water.gameObject;
                        
                        if (go && go.name.Contains("MePuWaterObject"))
                        {
                            // The game's Water component is replaced. Its collider is registered
                            // with WaterPost when both exist, and UnderwaterFloatZone.Start later
                            // turns that collider into a trigger.
                            Destroy(water);

                            Collider collider = go.GetComponent<Collider>();

                            if (WaterPost.instance && collider) WaterPost.instance.AddWaterCollider(collider);

                            go.AddComponent<UnderwaterFloatZone>();
                            go.AddComponent<MementoWaterBehaviour>();
                        }
                    }
                    foreach (AudioSource audioSource in FindObjectsOfType<AudioSource>())
                    {
                        GameObject go = audioSource.gameObject;
                        // Exact name match. The player is configured here with clips loaded from
                        // the assets bundle by name.
                        if (go.name == "RandomAmbienceSFX")
                        {
                            AmbientRandomPlayer ambiencePlayer = go.AddComponent<AmbientRandomPlayer>();
                            ambiencePlayer.enableSpatialRandomization = true;
                            ambiencePlayer.randomIntervalRange = 30;
                            ambiencePlayer.volumeVariance = 0.025f;
                            ambiencePlayer.spatialIntensity = 0.9f;
                            ambiencePlayer.stereoPanRange = 0.8f;
                            ambiencePlayer.pitchVariance = 0.4f;
                            ambiencePlayer.clipsPerSequence = 2;
                            ambiencePlayer.loopSequence = true;
                            ambiencePlayer.playOnStart = true;
                            ambiencePlayer.spatialRadius = 10f;
                            ambiencePlayer.allowRepeats = true;
                            ambiencePlayer.baseVolume = .03f;
                            ambiencePlayer.baseInterval = 10f;
                            ambiencePlayer.basePitch = 1f;
                            ambiencePlayer.audioClips = new List<AudioClip>() {
                                (AudioClip)assetsBundle.LoadAsset("BabyGiggle1"),
                                (AudioClip)assetsBundle.LoadAsset("BabyGiggle2"),
                                (AudioClip)assetsBundle.LoadAsset("BabyGiggle3"),
                                (AudioClip)assetsBundle.LoadAsset("BabyLaugh"),
                                (AudioClip)assetsBundle.LoadAsset("ChildLaugh"),
                                (AudioClip)assetsBundle.LoadAsset("SoftLaugh"),
                                };

                        }
                    
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A failure in setup skips the rest of it and is always logged, whatever
                // enableDebug says.
                Debug.LogError($"{modTitle} [Error] :SceneLoaded failed: {ex}");
            }
        }

        /// <summary>
        /// WaitUntil checks its condition once per frame, so loading happens on the first frame
        /// that both conditions hold.
        /// </summary>
        private IEnumerator Call()
        {
            if (!executed)
            {
                // wait for the game to completely initialize
                yield return new WaitUntil(() => FindObjectOfType<ServiceLocator>() != null);
                // This is only checked after the ServiceLocator object exists.
                yield return new WaitUntil(() => ServiceLocator.GetService<ISaveLoaderService>() != null);

                Debug.Log($"Loading {modName}!");

                LoadMod();

                // If LoadMod throws, the coroutine stops here and executed stays false.
                executed = true;

                Debug.Log($"{modName} Successfully loaded!");
            }
            yield break;
        }

        private void ApplyHarmony()
        {
            try
            {
                var harmony = new Harmony("MementoPuritiae");
                // Applies every Harmony patch class declared in this assembly.
                harmony.PatchAll(Assembly.GetExecutingAssembly());
                Log("Harmony patched successfully!");
            }
            catch (System.Exception e)
            {
                LogError($"Harmony patch failed: {e}");
                Log("Please contact CaltaRia or try reloading the game for proper installation...");
            }
        }

        /// <summary>
        /// The name must match the manifest resource name exactly. On failure the result is null,
        /// and the message is logged only when enableDebug is set.
        /// </summary>
        public static AssetBundle GetBundle(string assetBundleName)
        {
            // Get the embedded resource stream
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assetBundleName);

            if (stream == null)
            {
                LogError("[LoadBundle] Failed to find resource: " + assetBundleName);
                return null;
            }

            if (!stream.CanRead)
            {
                LogError("[LoadBundle] Resource stream is not readable: " + assetBundleName);
                return null;
            }

            // Load the AssetBundle from the embedded stream
            return AssetBundle.LoadFromStream(stream);
        }

        /// <summary>
        /// Loads each asset name as a MapAsset; names of other types give null and are skipped. For
        /// example, a bundle with three assets of which one is a MapAsset gives a list of one. A
        /// null bundle gives an empty list.
        /// </summary>
        public static List<MapAsset> GetAllMapAssets(AssetBundle bundle)
        {
            var results = new List<MapAsset>();

            if (bundle == null)
            {
                Debug.LogWarning("[AssetBundleUtils] Bundle is null!");
                return results;
            }

            string[] assetNames = bundle.GetAllAssetNames();
            foreach (var asset in assetNames)
            {
                var obj = bundle.LoadAsset(asset, typeof(MapAsset));
                if (obj is MapAsset mapAsset)
                {
                    results.Add(mapAsset);
                }
            }

            // Uses Debug.Log directly, so this line prints even when enableDebug is off, unlike
            // the matching line in GetAllSoundBanks.
            Debug.Log($"[AssetBundleUtils] Loaded {results.Count} MapAssets from bundle '{bundle.name}'.");
            return results;
        }
        public static List<SoundBank> GetAllSoundBanks(AssetBundle bundle)
        {
            var results = new List<SoundBank>();

            if (bundle == null)
            {
                LogWarning("Bundle is null!");
                return results;
            }

            string[] assetNames = bundle.GetAllAssetNames();

            foreach (var asset in assetNames)
            {
                var obj = bundle.LoadAsset(asset, typeof(SoundBank));
                if (obj is SoundBank soundBank)
                {
                    results.Add(soundBank);
                }
            }

            Log($"Loaded {results.Count} SoundBanks from bundle '{bundle.name}'.");

            return results;
        }


        public void LoadMod()
        {
            scenesBundle = GetBundle("mementopueritiaescenesbundle");
            assetsBundle = GetBundle("mementopueritiaeassetsbundle");

            shikigamiObject = (GameObject)assetsBundle.LoadAsset("ShikigamiObject");

            SceneManager.sceneLoaded += SceneLoaded;

            // The content database keeps maps in a private array plus a private ID-to-index
            // dictionary; both are read and written by reflection and must stay in step.
            var db = DM.ContentDatabase.Instance().LandfallContentDatabase;

            var orderedField = typeof(DM.LandfallContentDatabase).GetField("m_orderedMapAssets", BindingFlags.NonPublic | BindingFlags.Instance);
            var lookupField = typeof(DM.LandfallContentDatabase).GetField("m_mapAssetIndexLookup", BindingFlags.NonPublic | BindingFlags.Instance);

            var ordered = (MapAsset[])orderedField.GetValue(db);
            var lookup = (Dictionary<DatabaseID, int>)lookupField.GetValue(db);

            // The array is copied into a list so entries can be appended, and it is written back
            // as a new array at the end.
            var listOrdered = ordered.ToList();

            foreach (MapAsset mapAsset in GetAllMapAssets(assetsBundle))
            {
                // A map is skipped if it is already present, either by reference or by GUID.
                if (!listOrdered.Contains(mapAsset) && !lookup.ContainsKey(mapAsset.Entity.GUID))
                {
                    listOrdered.Add(mapAsset);
                    // Contains was false, so IndexOf finds the entry just added at the end; with
                    // 40 existing maps, the first new map gets index 40.
                    lookup.Add(mapAsset.Entity.GUID, listOrdered.IndexOf(mapAsset));
                    Log("Added map named: " + mapAsset.MapName);
                }
            }
            foreach (SoundBank soundBank in GetAllSoundBanks(assetsBundle))
            {
                // Banks are routed by name. A name containing "Sound" joins the sound player's
                // bank, one containing "Music" joins the music handler's bank, and a name
                // containing both joins each.
                if (soundBank.name.Contains("Sound"))
                {
                    var vanillaSFXBank = ServiceLocator.GetService<SoundPlayer>().soundBank;

                    foreach (SoundBankCategory category in soundBank.Categories)
                    {
                        // Every added category takes the mixer group of the first vanilla
                        // category, so its output goes through the game's mixer.
                        category.categoryMixerGroup = vanillaSFXBank.Categories[0].categoryMixerGroup;
                    }

                    var categoryList = vanillaSFXBank.Categories.ToList();
                    categoryList.AddRange(soundBank.Categories);
                    // The Categories array is replaced by a longer copy rather than resized.
                    vanillaSFXBank.Categories = categoryList.ToArray();


                }
                if (soundBank.name.Contains("Music"))
                {
                    var vanillaMusicBank = ServiceLocator.GetService<MusicHandler>().bank;

                    // The merged list is built here but only assigned at the end of this block,
                    // after the songs are registered.
                    var categoryList = vanillaMusicBank.Categories.ToList();
                    categoryList.AddRange(soundBank.Categories);

                    foreach (SoundBankCategory category in soundBank.Categories)
                    {
                        foreach (SoundEffectInstance soundEffectInstance in category.soundEffects)
                        {
                            SongInstance songInstance = new SongInstance();
                            // The song's clip is the first clip of the first clip type; a sound
                            // effect with none throws and ends LoadMod before the map arrays are
                            // written back.
                            songInstance.clip = soundEffectInstance.clipTypes[0].clips[0];
                            songInstance.soundEffectInstance = soundEffectInstance;
                            // Keys are "category/soundRef"; for example, category "Ambient" and
                            // soundRef "Loop" give "Ambient/Loop". Dictionary.Add throws if that
                            // key is already in m_songs.
                            songInstance.songRef = category.categoryName + "/" + soundEffectInstance.soundRef;

                            ServiceLocator.GetService<MusicHandler>().m_songs.Add(songInstance.songRef, songInstance);
                        }
                    }

                    vanillaMusicBank.Categories = categoryList.ToArray();
                }
            }


            // The lookup was changed in place, so writing it back sets the same dictionary again;
            // the array, however, is a new object.
            orderedField.SetValue(db, listOrdered.ToArray());
            lookupField.SetValue(db, lookup);
        }
        public static void Log(string message)
        {
            // Ordinary messages go out at warning level.
            if (enableDebug) Debug.LogWarning($"{modTitle} [Log] :{message}");
        }

        public static void LogWarning(string message)
        {
            if (enableDebug) Debug.LogWarning($"{modTitle} [Warn] :{message}");
        }
        public static void LogError(string message)
        {
            if (enableDebug) Debug.LogError($"{modTitle} [Error] :{message}");
        }
    }
}
