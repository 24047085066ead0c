/*
 * Checks how the plug-in ties its content into the game: which embedded bundles open, which maps
 * enter the content database, how its sound and music banks merge into the game's players, and
 * which behaviours the playground scene gets. Each test starts the plug-in with its own assets
 * through Mod.Start and reads the results back from the game's services and scene objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Landfall.TABS;
using MementoPueritiae;
using MementoPueritiaeScripts;
using UnityEngine;
using Xunit;

public class LoaderTests : GameTest
{
    /// <summary>
    /// The scenes bundle opens even though no test built it, because the stub reads any embedded
    /// name into an empty bundle. A name with no embedded resource must give null.
    /// </summary>
    [Fact]
    public void GetBundleOpensOnlyEmbeddedBundles()
    {
        Mod.Start();
        Assert.Equal("mementopueritiaescenesbundle", Loader.GetBundle("mementopueritiaescenesbundle").name);
        Assert.Null(Loader.GetBundle("mementopueritiaemissingbundle"));
    }

    /// <summary>
    /// Map 1 already holds GUID (0,1), so the clashing map must be skipped. The private ordered
    /// list, read here by reflection, ends with four entries and only the new map at the end, and
    /// lookups find the new map and still the old one.
    /// </summary>
    [Fact]
    public void OnlyMapsWithNewGuidsAreAddedAndFound()
    {
        var added = new MapAsset { name = "Added", Entity = { GUID = new DatabaseID(77, 1) } };
        var clash = new MapAsset { name = "Clash", Entity = { GUID = new DatabaseID(0, 1) } };
        Mod.Start(added, clash);

        DM.LandfallContentDatabase db = DM.ContentDatabase.Instance().LandfallContentDatabase;
        var ordered = (MapAsset[])typeof(DM.LandfallContentDatabase).GetField("m_orderedMapAssets", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(db);
        Assert.Equal(4, ordered.Length);
        Assert.Same(added, ordered[3]);
        Assert.Same(added, db.GetMapAsset(new DatabaseID(77, 1)));
        Assert.Equal("Map 1", db.GetMapAsset(new DatabaseID(0, 1)).MapName);
    }

    /// <summary>
    /// The sound player must end with two categories. Its first category and the mod's category
    /// must share one mixer group object, and the mod's clip must play by the key category/effect.
    /// The music category must join the music handler, its clip must become the song
    /// MepuMusic/Lullaby, and the sound category must stay out.
    /// </summary>
    [Fact]
    public void SoundAndMusicBanksJoinTheGameBanks()
    {
        SoundBank sounds = Game.Bank("MepuSoundBank", "Mepu", "Giggle", null);
        SoundBank music = Game.Bank("MepuMusicBank", "MepuMusic", "Lullaby", null);
        Mod.Start(sounds, music);

        SoundPlayer player = ServiceLocator.GetService<SoundPlayer>();
        Assert.Equal(2, player.soundBank.Categories.Length);
        Assert.Same(player.soundBank.Categories[0].categoryMixerGroup, sounds.Categories[0].categoryMixerGroup);
        player.PlaySoundEffect("Mepu/Giggle", 1f, Vector3.zero, default, null, 1f);
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip == sounds.Categories[0].soundEffects[0].clipTypes[0].clips[0]);

        MusicHandler handler = ServiceLocator.GetService<MusicHandler>();
        Assert.Contains(music.Categories[0], handler.bank.Categories);
        Assert.Same(music.Categories[0].soundEffects[0].clipTypes[0].clips[0], handler.m_songs["MepuMusic/Lullaby"].clip);
        Assert.DoesNotContain(sounds.Categories[0], handler.bank.Categories);
    }

    /// <summary>
    /// Across the two farmer scenes and the playground, exactly one copy of the secret prop may
    /// exist.
    /// </summary>
    [Fact]
    public void SecretPropAppearsOnlyInItsScene()
    {
        Mod.Start(new GameObject("SecretProp_OrigamiPlayground"));
        foreach (string scene in new[] { "02_Lvl3_Farmer_Snow_VC", "02_Lvl3_Farmer_Snow_VC_Night", Mod.Playground }) Mod.LoadScene(scene);
        Assert.Single(Mod.Named("SecretProp_OrigamiPlayground"));
    }

    /// <summary>
    /// The farmer scene's setup is expected to fail here, and the failure must reach the console
    /// even with enableDebug off, as GameTest leaves it.
    /// </summary>
    [Fact]
    public void SetupFailureIsLoggedWithoutDebug()
    {
        Mod.Start();
        Assert.Contains("SceneLoaded failed", Mod.Log(() => Mod.LoadScene("02_Lvl3_Farmer_Snow_VC")));
    }

    /// <summary>
    /// Loading the playground twice must not double anything. Each object gets its behaviours once,
    /// the cryptid loses its Rigidbody, the ghost turns kinematic, and the water trades its Water
    /// component for the mod's water behaviours and joins WaterPost. The ambience player must take
    /// all six clips with its fixed settings.
    /// </summary>
    [Fact]
    public void PlaygroundObjectsGetTheirBehavioursOnce()
    {
        var clips = new[] { "BabyGiggle1", "BabyGiggle2", "BabyGiggle3", "BabyLaugh", "ChildLaugh", "SoftLaugh" }.Select(Mod.Clip).ToArray();
        var shikigami = new GameObject("ShikigamiObject");
        var reflect = new GameObject("GhostKiddiesReflectSFX");
        Mod.Start(clips.Append<Object>(shikigami).Append(reflect).ToArray());
        GameObject doll = Mod.Make("MovingProp_MEPU_CreepyAdultDoll", typeof(Rigidbody));
        GameObject ghost = Mod.Make("GhostKiddies_MEPU_1", typeof(Rigidbody));
        GameObject cryptid = Mod.Make("PeriCryptid_MEPU_1", typeof(Rigidbody));
        GameObject head = Mod.Make("UnitHeadPivot", typeof(Head));
        GameObject skyWater = Mod.Make("MePuSkyWaterObject", typeof(ShootPosition));
        GameObject watcher = Mod.MakeWatcher(out _);
        GameObject water = Mod.Make("MePuWaterObject", typeof(Collider), typeof(Water));
        GameObject ambience = Mod.Make("RandomAmbienceSFX", typeof(AudioSource));

        Mod.LoadScene();
        Mod.LoadScene();

        Assert.Equal(200f, QualitySettings.shadowDistance);
        Assert.NotNull(Object.FindObjectOfType<SkyboxRotatorBehaviour>());
        Assert.NotNull(doll.GetComponent<MovingPropBehaviour>());
        Assert.NotNull(doll.GetComponent<ObjectFaceCameraYOnlyBehaviour>());
        Assert.Single(ghost.GetComponentsInChildren<GhostKiddiesReflectDamageBehaviour>());
        Assert.Same(reflect, ghost.GetComponent<GhostKiddiesReflectDamageBehaviour>().indicationObject);
        Assert.True(ghost.GetComponent<Rigidbody>().isKinematic);
        Assert.NotNull(ghost.GetComponent<ObjectFaceCameraYOnlyBehaviour>());
        Assert.NotNull(cryptid.GetComponent<PeripheralCryptidBehaviour>());
        Assert.Null(cryptid.GetComponent<Rigidbody>());
        Assert.NotNull(cryptid.GetComponent<ObjectFaceCameraYOnlyBehaviour>());
        Assert.NotNull(head.GetComponent<ObjectFaceCameraBehaviour>());
        Assert.Equal(Vector3.down, skyWater.GetComponent<UnderwaterFloatZone>().floatDirection);
        Assert.Same(shikigami, watcher.GetComponent<SchoolGuardShikigamiSpawnerBehaviour>().prefabToSpawn);
        Assert.Null(water.GetComponent<Water>());
        Assert.Contains(water.GetComponent<Collider>(), WaterPost.instance.waterColliders);
        Assert.NotNull(water.GetComponent<UnderwaterFloatZone>());
        Assert.NotNull(water.GetComponent<MementoWaterBehaviour>());
        AmbientRandomPlayer player = ambience.GetComponent<AmbientRandomPlayer>();
        Assert.Equal(clips, player.audioClips);
        Assert.Equal((0.03f, 10f, 30f, 2), (player.baseVolume, player.baseInterval, player.randomIntervalRange, player.clipsPerSequence));
    }
}
