/*
 * Drives the mod's scene behaviours through the stub engine. Each test places named objects and
 * assets, starts the plug-in with Mod.Start and loads the playground with Mod.LoadScene so the mod
 * can attach its behaviours. It then runs frames with Engine.RunFrame or Mod.Frames and checks
 * positions, velocities, health, spawned objects and audio. Trigger and collision callbacks are
 * sent by hand with SendMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Landfall.TABS;
using Landfall.TABS.GameState;
using MementoPueritiaeScripts;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

public class BehaviourTests : GameTest
{
    /// <summary>
    /// Counts calls so the shikigami test can tell a hit that re-pings an effect already on a unit
    /// from one that applies it.
    /// </summary>
    public class CountingEffect : UnitEffectBase
    {
        public int pings, effects;
        public override void Ping() => pings++;
        public override void DoEffect() => effects++;
    }

    /// <summary>
    /// The scene load is expected to take the prop's Rigidbody away. Even so, over 2400 frames of
    /// 0.05 s (120 s), the prop must wander 1 to 20 units from its anchor while its frozen height
    /// stays at 2.
    /// </summary>
    [Fact]
    public void MovingPropDriftsNearItsAnchorOnFreeAxes()
    {
        Mod.Start();
        GameObject prop = Mod.Make("MovingProp_MEPU_Swing", typeof(Rigidbody));
        var anchor = new Vector3(1f, 2f, 3f);
        prop.transform.position = anchor;
        Rigidbody body = prop.GetComponent<Rigidbody>();
        body.drag = 2f;
        body.constraints = RigidbodyConstraints.FreezePositionY;
        Mod.LoadScene();
        float farthest = 0f;
        for (int i = 0; i < 2400; i++)
        {
            Engine.RunFrame(0.05f);
            farthest = Math.Max(farthest, (prop.transform.position - anchor).magnitude);
        }
        Assert.InRange(farthest, 1f, 20f);
        Assert.Equal(2f, prop.transform.position.y);
        Assert.Null(prop.GetComponent<Rigidbody>());
    }

    /// <summary>
    /// Hits of 0 and 30 must leave the attacker at 70 of its 100 health, so only the positive hit
    /// comes back, in full, and the reflect effect appears once.
    /// </summary>
    [Fact]
    public void GhostReflectsPositiveDamageToItsAttacker()
    {
        Mod.Start(new GameObject("GhostKiddiesReflectSFX"));
        GameObject ghost = Mod.Make("GhostKiddies_MEPU_1", typeof(Rigidbody));
        Mod.LoadScene();
        Unit attacker = Mod.MakeUnit(Vector3.zero);
        ghost.GetComponent<Damagable>().TakeDamage(0f, Vector3.forward, attacker);
        ghost.GetComponent<Damagable>().TakeDamage(30f, Vector3.forward, attacker);
        Assert.Equal(70f, attacker.data.healthHandler.health);
        Assert.Single(Mod.Named("GhostKiddiesReflectSFX"));
    }

    /// <summary>
    /// Only the two places far out along x, at +100 and -100, may leave the child renderer enabled;
    /// (5,0,5) and (0,0,100) must hide it.
    /// </summary>
    [Fact]
    public void CryptidShowsOnlyOffToTheSide()
    {
        Mod.Start();
        GameObject cryptid = Mod.Make("PeriCryptid_MEPU_1", typeof(Rigidbody));
        Renderer body = Mod.Make("Body", typeof(Renderer)).GetComponent<Renderer>();
        body.transform.parent = cryptid.transform;
        Mod.LoadScene();
        var shown = new List<bool>();
        foreach (Vector3 place in new[] { new Vector3(100f, 0f, 30f), new Vector3(5f, 0f, 5f), new Vector3(0f, 0f, 100f), new Vector3(-100f, 0f, 30f) })
        {
            cryptid.transform.position = place;
            Engine.RunFrame();
            shown.Add(body.enabled);
        }
        Assert.Equal(new[] { true, false, false, true }, shown);
    }

    /// <summary>
    /// Seen from (10,0,0), the camera at (0,10,0) lies along (-10,10,0), so the head must face
    /// (-1,1,0) normalised. The cryptid keeps its 20 degree tilt about x and turns only about y, to
    /// 270, the heading of -x.
    /// </summary>
    [Fact]
    public void HeadsFaceTheCameraAndYOnlyObjectsTurnAboutY()
    {
        Mod.Start();
        MainCam.instance.transform.position = new Vector3(0f, 10f, 0f);
        GameObject head = Mod.Make("HeadPivot", typeof(Head));
        GameObject cryptid = Mod.Make("PeriCryptid_MEPU_1", typeof(Rigidbody));
        head.transform.position = cryptid.transform.position = new Vector3(10f, 0f, 0f);
        cryptid.transform.rotation = Quaternion.Euler(20f, 0f, 0f);
        Mod.LoadScene();
        Assert.Equal(new Vector3(-1f, 1f, 0f).normalized, head.transform.forward);
        Assert.Equal(new Vector3(20f, 270f, 0f), cryptid.transform.eulerAngles);
    }

    /// <summary>
    /// Mod.Frames(2f) runs 100 frames of 0.02 s. The expected angle is speed 0.5 times 2.02 s,
    /// which is one such frame more.
    /// </summary>
    [Fact]
    public void SkyboxRotatesBySpeedTimesTime()
    {
        Mod.Start();
        Mod.LoadScene();
        Mod.Frames(2f);
        Assert.Equal(0.5f * 2.02f, RenderSettings.skybox.GetFloat("_Rotation"), 3);
    }

    [Fact]
    public void FloatZonesSlowAndPushBodiesUntilTheyLeave()
    {
        Mod.Start();
        GameObject water = Mod.Make("MePuWaterObject", typeof(Collider), typeof(Water));
        GameObject sky = Mod.Make("MePuSkyWaterObject", typeof(Collider), typeof(ShootPosition));
        Mod.LoadScene();
        Rigidbody log = Mod.Make("Log", typeof(Rigidbody), typeof(Collider)).GetComponent<Rigidbody>();
        Rigidbody leaf = Mod.Make("Leaf", typeof(Rigidbody), typeof(Collider)).GetComponent<Rigidbody>();
        Unit swimmer = Mod.MakeUnit(Vector3.zero);
        swimmer.data.targetData = Mod.MakeUnit(new Vector3(100f, 0f, 0f)).data;
        // Trigger entries are sent by hand: the log and the swimmer go into the water, the leaf
        // into the sky zone.
        water.SendMessage("OnTriggerEnter", log.GetComponent<Collider>());
        water.SendMessage("OnTriggerEnter", swimmer.GetComponent<Collider>());
        sky.SendMessage("OnTriggerEnter", leaf.GetComponent<Collider>());
        log.velocity = new Vector3(0f, 0f, 8f);
        // One frame is expected to halve the log's speed along z, from 8 to 4.
        Engine.RunFrame();
        Assert.Equal(4f, log.velocity.z);

        float up = 0f, down = 0f, toward = 0f;
        // Over 50 frames the peaks must reach 10 upward for the log, 10 downward for the leaf, and
        // 10 along x for the swimmer heading to its target 100 units away.
        for (int i = 0; i < 50; i++)
        {
            Engine.RunFrame();
            (up, down, toward) = (Math.Max(up, log.velocity.y), Math.Min(down, leaf.velocity.y), Math.Max(toward, swimmer.data.mainRig.velocity.x));
        }
        Assert.Equal((10f, -10f, 10f), (up, down, toward));
        Assert.Equal(0f, log.velocity.x);

        // The raft enters with two colliders and leaves with only one, so it still counts as
        // inside and must stop within a second. The log that left and the destroyed leaf must keep
        // their 8 along z.
        water.SendMessage("OnTriggerExit", log.GetComponent<Collider>());
        Object.Destroy(leaf.gameObject);
        Rigidbody raft = Mod.Make("Raft", typeof(Rigidbody), typeof(Collider), typeof(Collider)).GetComponent<Rigidbody>();
        Collider[] raftColliders = raft.gameObject.GetComponentsInChildren<Collider>();
        foreach (Collider collider in raftColliders) water.SendMessage("OnTriggerEnter", collider);
        water.SendMessage("OnTriggerExit", raftColliders[0]);
        log.velocity = leaf.velocity = raft.velocity = new Vector3(0f, 0f, 8f);
        Mod.Frames(1f);
        Assert.Equal(0f, raft.velocity.z, 3);
        Assert.Equal(new Vector3(0f, 0f, 8f), log.velocity);
        Assert.Equal(new Vector3(0f, 0f, 8f), leaf.velocity);
    }

    [Fact]
    public void UnitInTheWaterCountsAsStanding()
    {
        Mod.Start();
        GameObject water = Mod.Make("MePuWaterObject", typeof(Collider), typeof(Water));
        Mod.LoadScene();
        Unit wader = Mod.MakeUnit(Vector3.zero);
        for (int i = 0; i < 100; i++)
        {
            // The stay message follows each frame, so the water's handler is the last thing to run
            // before the check.
            Engine.RunFrame();
            water.SendMessage("OnTriggerStay", wader.GetComponent<Collider>());
        }
        Assert.Equal(1f, wader.data.sinceGrounded);
    }

    /// <summary>
    /// The timer counts battle time only. Six seconds before GameActive and 4.9 s after it spawn
    /// nothing and keep the pupil hidden. By 5.1 s, ten shikigami stand within 25 units of the
    /// watcher, the sound plays, the pupil shows and its event has fired once.
    /// </summary>
    [Fact]
    public void SchoolGuardSpawnsShikigamiAfterFiveSecondsOfBattle()
    {
        Mod.Start(new GameObject("ShikigamiObject"));
        GameObject watcher = Mod.MakeWatcher(out DelayEvent pupil);
        watcher.transform.position = new Vector3(0f, 50f, 0f);
        Mod.LoadScene();
        int shown = 0;
        pupil.delayedEvent.AddListener(() => shown++);
        Mod.Frames(6f);
        Assert.Empty(Mod.Named("ShikigamiObject"));

        ServiceLocator.GetService<GameStateManager>().GameState = GameState.GameActive;
        Mod.Frames(4.9f);
        Assert.Empty(Mod.Named("ShikigamiObject"));
        Assert.False(pupil.gameObject.activeSelf);
        Mod.Frames(0.2f);
        Assert.Equal(10, Mod.Named("ShikigamiObject").Length);
        Assert.All(Mod.Named("ShikigamiObject"), s => Assert.InRange((s.position - watcher.transform.position).magnitude, 0f, 25f));
        Assert.True(watcher.GetComponent<AudioSource>().isPlaying);
        Assert.True(pupil.gameObject.activeSelf);
        Assert.Equal(1, shown);
    }

    /// <summary>
    /// Five of the six listed names have clips in this bundle. With no random range, 60 s of 0.1 s
    /// frames must hold 5 or 6 plays about 11 s apart: the 10 s baseInterval checked in LoaderTests
    /// plus each 1 s clip.
    /// </summary>
    [Fact]
    public void AmbiencePlaysListedClipsInRangeAndWaitsBetween()
    {
        Mod.Start(new[] { "BabyGiggle1", "BabyGiggle2", "BabyLaugh", "ChildLaugh", "SoftLaugh" }.Select(Mod.Clip).ToArray());
        AudioSource source = Mod.Make("RandomAmbienceSFX", typeof(AudioSource)).GetComponent<AudioSource>();
        SceneManager.LoadScene(Mod.Playground);
        AmbientRandomPlayer player = source.GetComponent<AmbientRandomPlayer>();
        player.randomIntervalRange = 0f;
        var plays = new List<(float time, AudioClip clip, float volume, float pitch, float pan)>();
        for (int i = 0; i < 600; i++)
        {
            Engine.RunFrame(0.1f);
            var now = (Time.time, source.clip, source.volume, source.pitch, source.panStereo);
            // The stub's isPlaying never clears, so a new play shows up as a volume different from
            // the last recorded one.
            if (source.isPlaying && (plays.Count == 0 || plays[^1].volume != now.volume)) plays.Add(now);
        }
        Assert.InRange(plays.Count, 5, 6);
        Assert.All(plays, p =>
        {
            // The bool test drops null slots, so a listed name without an asset cannot count as a
            // match.
            Assert.Contains(p.clip, player.audioClips.Where(c => c));
            Assert.InRange(p.volume, 0.005f, 0.055f);
            Assert.InRange(p.pitch, 0.6f, 1.4f);
            Assert.InRange(p.pan, -0.72f, 0.72f);
        });
        Assert.All(plays.Zip(plays.Skip(1)), p => Assert.InRange(p.Second.time - p.First.time, 10.99f, 11.5f));

        // With the object switched off and on and its clip cleared, StartPlaying must pick a clip
        // again.
        source.gameObject.SetActive(false);
        Engine.RunFrame();
        source.clip = null;
        source.gameObject.SetActive(true);
        player.StartPlaying();
        Assert.NotNull(source.clip);
    }

    /// <summary>
    /// With no clips at all, the load and a second of frames must finish within 10 s of real time.
    /// Wait returns false on timeout, so the test fails instead of hanging.
    /// </summary>
    [Fact]
    public void AmbienceWithOnlyMissingClipsWaitsAFrameAndGoesOn()
    {
        Mod.Start();
        AudioSource source = Mod.Make("RandomAmbienceSFX", typeof(AudioSource)).GetComponent<AudioSource>();
        Assert.True(Task.Run(() =>
        {
            Mod.LoadScene();
            Mod.Frames(1f);
        }).Wait(TimeSpan.FromSeconds(10)));
        Assert.False(source.isPlaying);
    }

    /// <summary>
    /// Two collisions at the same instant must count once: 10 to 20 damage, one splash, the
    /// Candlehead sound, and one effect on the unit, pinged and applied once.
    /// </summary>
    [Fact]
    public void ShikigamiHitsALivingUnitAtMostEveryFifthOfASecond()
    {
        GameObject mark = Mod.Make("Mark", typeof(CountingEffect));
        GameObject prefab = Mod.Make("ShikigamiObject", typeof(DamageCollisionBehaviour));
        var hits = prefab.GetComponent<DamageCollisionBehaviour>();
        (hits.damageMin, hits.damageMax, hits.objectToSpawn, hits.EffectPrefab) = (10f, 20f, new GameObject("Splash"), mark.GetComponent<CountingEffect>());
        Mod.Start(prefab, mark, hits.objectToSpawn);
        Mod.MakeWatcher(out _);
        Mod.LoadScene();
        ServiceLocator.GetService<GameStateManager>().GameState = GameState.GameActive;
        Mod.Frames(5.1f);
        GameObject shikigami = Mod.Named("ShikigamiObject")[0].gameObject;
        Unit unit = Mod.MakeUnit(Vector3.zero), dead = Mod.MakeUnit(Vector3.zero);
        dead.data.Dead = true;

        shikigami.SendMessage("OnCollisionEnter", new Collision { transform = unit.transform });
        shikigami.SendMessage("OnCollisionEnter", new Collision { transform = unit.transform });
        Assert.InRange(unit.data.healthHandler.health, 80f, 90f);
        Assert.Single(Mod.Named("Splash"));
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.name == "Effect/Candlehead" && s.isPlaying);
        CountingEffect effect = unit.GetComponentInChildren<CountingEffect>();
        Assert.Equal((1, 1), (effect.pings, effect.effects));

        // After 0.3 s the dead unit must take no damage. The next hit on the living unit must
        // re-ping its existing effect rather than add or apply another.
        Mod.Frames(0.3f);
        shikigami.SendMessage("OnCollisionEnter", new Collision { transform = dead.transform });
        Assert.Equal(100f, dead.data.healthHandler.health);
        shikigami.SendMessage("OnCollisionEnter", new Collision { transform = unit.transform });
        Assert.Equal((2, 1), (effect.pings, effect.effects));
        Assert.Single(unit.GetComponentsInChildren<CountingEffect>());
    }
}
