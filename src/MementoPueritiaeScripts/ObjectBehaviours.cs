/*
 * MonoBehaviours that the loader attaches to playground objects when a scene loads.
 * MovingPropBehaviour moves its object by its own integration, using a wandering force and a pull
 * back toward where it started, and copies the object's Rigidbody settings. UnderwaterFloatZone
 * tracks the bodies inside its trigger and damps and pushes them.
 * SchoolGuardShikigamiSpawnerBehaviour spawns batches of a prefab at intervals while a battle is
 * running. Awake runs inside AddComponent, before the loader sets public fields such as keepRig,
 * floatDirection or prefabToSpawn, so those fields are read only from Start or Update.
 */
using Landfall.TABS;
using System.Collections.Generic;
using UnityEngine;
namespace MementoPueritiaeScripts
{
    /// <summary>
    /// Moves the transform with its own velocity instead of through physics: each frame it adds a
    /// wander force and, beyond maxDriftDistance, a spring back toward the anchor.
    /// </summary>
    public class MovingPropBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Captured in Awake from the spawn pose; both the position spring and the rotation target
        /// refer to it.
        /// </summary>
        public Vector3 anchorPosition;
        public Quaternion anchorRotation;

        private Vector3 wanderDirection;
        /// <summary>
        /// Counts down each frame and picks a new wander direction when it reaches zero.
        /// </summary>
        public float wanderTimer;
        private Vector3 velocity;

        // SETTINGS
        public float maxDriftDistance = 0.2f;
        public float wanderForce = 15f;
        public float returnForce = 1f;
        public float rotationReturnSpeed = 0.01f;
        public float rotationWobble = 40f;
        public float wanderChangeInterval = 2f;

        /// <summary>
        /// Defaults used when the object has no Rigidbody; Start overwrites them from the body when
        /// one is present.
        /// </summary>
        private float mass = 1f;
        private float drag = 0f;
        private float angularDrag = 0.05f;

        private RigidbodyConstraints constraints;

        public bool keepRig;

        private void Update()
        {
            float dt = Time.deltaTime;
            // Update wander timer
            wanderTimer -= dt;
            // With wanderChangeInterval 2, the direction changes every 2 seconds.
            if (wanderTimer <= 0f)
            {
                wanderTimer = wanderChangeInterval;
                wanderDirection = Random.insideUnitSphere.normalized;
            }

            // Apply wander force
            Vector3 totalForce = wanderDirection * (wanderForce / Mathf.Max(mass, 0.01f));

            // Apply return-to-anchor force
            Vector3 delta = transform.position - anchorPosition;
            float dist = delta.magnitude;

            // Inside the drift radius only the wander force acts. At dist 0.5 with returnForce 1
            // and mass 1, the pull is 0.5 against a wander force of 15. The mass is clamped to
            // 0.01 so it is never a zero divisor.
            if (dist > maxDriftDistance)
            {
                Vector3 restoringDir = -delta.normalized;
                totalForce += restoringDir * (returnForce * dist / Mathf.Max(mass, 0.01f));
            }
            // Velocity builds up across frames; with drag 0, nothing but the constraints below
            // reduces it.
            velocity += totalForce * dt;

            // Apply drag manually
            velocity *= Mathf.Clamp01(1f - drag * dt);
            // Apply constraints: the copied Rigidbody constraints still apply after the body is
            // destroyed, by zeroing velocity on frozen axes.
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) velocity.x = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) velocity.y = 0f;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) velocity.z = 0f;

            // Position follows the integrated velocity; no collisions are taken into account.
            transform.position += velocity * dt;

            // Handle slow rotation drift back to anchor with wobble
            Quaternion wobble = Quaternion.Euler(
                Random.Range(-rotationWobble, rotationWobble),
                Random.Range(-rotationWobble, rotationWobble),
                Random.Range(-rotationWobble, rotationWobble)
            );

            // The wobble is chosen again every frame, up to 40 degrees on each axis, so the target
            // jitters around the anchor rotation.
            Quaternion targetRotation = anchorRotation * wobble;

            // Here t is 0.01 times dt; at 60 frames per second that is about 0.00017, so each
            // frame moves only a tiny step toward the target.
            Vector3 targetEuler = Quaternion.Slerp(transform.rotation, targetRotation, rotationReturnSpeed * dt).eulerAngles;
            Vector3 currentEuler = transform.eulerAngles;

            // Frozen rotation axes keep their current Euler angle.
            if ((constraints & RigidbodyConstraints.FreezeRotationX) != 0) targetEuler.x = currentEuler.x;
            if ((constraints & RigidbodyConstraints.FreezeRotationY) != 0) targetEuler.y = currentEuler.y;
            if ((constraints & RigidbodyConstraints.FreezeRotationZ) != 0) targetEuler.z = currentEuler.z;

            transform.rotation = Quaternion.Euler(targetEuler);
        }

        private void Awake()
        {
            wanderTimer = wanderChangeInterval;
            anchorPosition = transform.position;
            anchorRotation = transform.rotation;
            wanderDirection = Random.insideUnitSphere.normalized;

        }

        /// <summary>
        /// Start runs after the loader has set keepRig, so the flag is read here rather than in
        /// Awake.
        /// </summary>
        private void Start()
        {
            // Retrieve Rigidbody values if present
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb)
            {
                mass = rb.mass;
                drag = rb.drag;
                angularDrag = rb.angularDrag;
                constraints = rb.constraints;
                // The body is made kinematic first, so physics stops driving it even in the frame
                // before Destroy takes effect.
                rb.isKinematic = true;
                if (!keepRig)
                {
                    Destroy(rb);
                }

            }
        }
    }
    /// <summary>
    /// Trigger zone that slows every body inside it, save those on the ignore layer, and gives it a
    /// push at random intervals along floatDirection, and toward its target for units.
    /// </summary>
    public class UnderwaterFloatZone : MonoBehaviour
    {
        public string ignoreLayerName = "Map";
        /// <summary>
        /// Resolved in Start; if no layer has that name, NameToLayer gives -1, which no object's
        /// layer equals.
        /// </summary>
        private int ignoreLayer;
        /// <summary>
        /// The list and the dictionaries below are keyed by the same Rigidbody and are added to and
        /// removed from together.
        /// </summary>
        readonly List<Rigidbody> bodies = new List<Rigidbody>();
        readonly Dictionary<Rigidbody, float> phaseOffset = new Dictionary<Rigidbody, float>();
        public float swimStrength = 10f;
        public float swimInterval = 0.7f;
        /// <summary>
        /// Multiplies velocity every physics step, so 0.5 leaves about 0.1 percent after ten steps.
        /// </summary>
        public float veloDemultiplier = 0.5f;

        readonly Dictionary<Rigidbody, float> nextSwimTime = new Dictionary<Rigidbody, float>();
        readonly Dictionary<Rigidbody, int> collidersInside = new Dictionary<Rigidbody, int>();
        public Vector3 floatDirection = Vector3.up;


        void Start()
        {
            // The collider is forced into a trigger so that bodies pass into the zone instead of
            // bouncing off it.
            ignoreLayer = LayerMask.NameToLayer(ignoreLayerName);
            
            // ensure collider is trigger
            Collider col = GetComponent<Collider>();
            if (col != null)
                col.isTrigger = true;
        }

        void FixedUpdate()
        {
            // underwater upward float force
            if (bodies.Count == 0) return;
            // Iterates backward so RemoveAt does not skip the next element.
            for (int i = bodies.Count - 1; i >= 0; i--)
            {
                Rigidbody rb = bodies[i];
                // A destroyed body compares equal to null; its entries are removed by the same
                // reference.
                if (rb == null)
                {
                    bodies.RemoveAt(i);
                    phaseOffset.Remove(rb);
                    nextSwimTime.Remove(rb);
                    collidersInside.Remove(rb);
                    continue;
                }
                
                // Kinematic bodies stay listed but are not damped or pushed.
                if( rb.isKinematic)
                    continue;

                rb.velocity = rb.velocity * veloDemultiplier;
                rb.angularVelocity = rb.angularVelocity * veloDemultiplier;


                // Covers a body with no scheduled time by treating it as due now.
                if (!nextSwimTime.TryGetValue(rb, out float nextTime))
                {
                    nextTime = Time.time;
                    nextSwimTime[rb] = nextTime;
                }

                if (Time.time >= nextTime)
                {
                    // For a unit with a target, the push goes toward the target on top of
                    // floatDirection. VelocityChange ignores mass, so light and heavy bodies get
                    // the same speed change.
                    Unit unit = rb.transform.root.GetComponentInChildren<Unit>();
                    if (unit && unit.data && unit.data.targetData) //Is Unit
                    {
                        Vector3 toTarget = (unit.data.targetData.mainRig.position - unit.data.mainRig.position).normalized;
                        rb.AddForce(toTarget * swimStrength, ForceMode.VelocityChange);
                        
                    }
                    rb.AddForce(floatDirection * swimStrength, ForceMode.VelocityChange);

                    // The next push comes after 0.8 to 1.2 times swimInterval; with 0.7, that is
                    // between 0.56 and 0.84 seconds.
                    nextSwimTime[rb] = Time.time + Random.Range(swimInterval*0.8f, swimInterval*1.2f);
                }
            }
        }

        void OnTriggerEnter(Collider other)
        {
            var rb = other.attachedRigidbody;
            if (rb == null || rb.gameObject.layer == ignoreLayer) return;

            // A unit with many colliders on one Rigidbody is added only once, and its colliders
            // inside are counted so it stays until the last one leaves.
            collidersInside[rb] = collidersInside.TryGetValue(rb, out int count) ? count + 1 : 1;
            if (!bodies.Contains(rb))
            {
                bodies.Add(rb);
                phaseOffset[rb] = Random.Range(0f, 2f * Mathf.PI);
                // The first push is delayed by a random 0 to swimInterval, so bodies that enter
                // together do not push in unison.
                nextSwimTime[rb] = Time.time + Random.Range(0f, swimInterval);
            }

        }

        void OnTriggerExit(Collider other)
        {
            var rb = other.attachedRigidbody;
            if (rb == null) return;

            // Only the last collider of a body to leave removes it; bodies on the ignore layer
            // have no entries, so these removals do nothing for them.
            if (collidersInside.TryGetValue(rb, out int count) && count > 1)
            {
                collidersInside[rb] = count - 1;
                return;
            }
            collidersInside.Remove(rb);
            bodies.Remove(rb);
            phaseOffset.Remove(rb);
            nextSwimTime.Remove(rb);
        }
    }
    /// <summary>
    /// While the game state is GameActive, every spawnInterval seconds it plays its audio, shows
    /// its pupil object and spawns amountToSpawn copies of prefabToSpawn.
    /// </summary>
    public class SchoolGuardShikigamiSpawnerBehaviour : MonoBehaviour
    {
        public GameObject prefabToSpawn;
        public GameObject pupilObject;
        public float spawnRadius = 25f;
        public int amountToSpawn = 10;
        private float spawnInterval = 5f;
        public float counter;
        public DelayEvent pupilDelay;
        public AudioSource audioSource;
        private bool onBattle;
        public Landfall.TABS.GameState.GameStateManager gameStateManager; 
        public void Update()
        {
            // The service is looked up again every frame.
            gameStateManager = ServiceLocator.GetService<Landfall.TABS.GameState.GameStateManager>();
            
            if (gameStateManager.GameState == Landfall.TABS.GameState.GameState.GameActive)
            {
                
                counter += Time.deltaTime;
                if (counter < spawnInterval)
                {
                    return;
                }
                // The counter is reset to zero rather than reduced by the interval, so time past
                // the 5 seconds is dropped.
                counter = 0f;
                
                // Without a prefab the timer still resets, but no sound, pupil or spawn follows.
                if (!prefabToSpawn)
                {
                    return;
                }
                audioSource.Play();
                EnablePupil();
                SpawnBatch();
            }
            else
            {
                // Leaving the active state clears the counter, so each battle waits a full
                // interval before the first batch.
                counter = 0f;
            }


        }
        private void SpawnBatch()
        {
            for (int i = 0; i < amountToSpawn; i++)
            {
                // Positions fall anywhere inside a sphere of radius 25 around the spawner,
                // including below it.
                Vector3 pos = Random.insideUnitSphere * spawnRadius + transform.position;
                Quaternion rot = Random.rotation;
                GameObject shikigami = SpawnObject(pos, rot, null);
                // Each copy is scaled to between 1 and 2 times the prefab's scale.
                shikigami.transform.localScale = shikigami.transform.localScale * Random.Range(1f, 2f);
            }
        }
        /// <summary>
        /// Needs a child AudioSource, a child ForcePoint and a DelayEvent under that ForcePoint.
        /// The pupil stays hidden until the first batch.
        /// </summary>
        private void Awake()
        {
            audioSource = GetComponentInChildren<AudioSource>();
            pupilObject = GetComponentInChildren<ForcePoint>().gameObject;
            pupilDelay = pupilObject.GetComponentInChildren<DelayEvent>();
            pupilObject.SetActive(false);

        }
        private void EnablePupil()
        {
            pupilObject.SetActive(true);
            pupilDelay.Go();
        }
        private GameObject SpawnObject(Vector3 pos, Quaternion rot, Transform parent)
        {
            // A null parent places the spawned object at the scene root.
            return Object.Instantiate(prefabToSpawn, pos, rot, parent);
        }
    }

}
