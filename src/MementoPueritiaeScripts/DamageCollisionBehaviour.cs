/*
 * Deals random damage to a living unit that collides with this object, plays a sound there, and
 * can optionally spawn an object and apply a unit effect. Hits are limited to one per cooldown
 * window. The effect is reused if the unit already carries one of the same type; otherwise a copy
 * of EffectPrefab is attached to the unit.
 */
using Landfall.TABS;
using UnityEngine;

namespace MementoPueritiaeScripts
{
    public class DamageCollisionBehaviour : MonoBehaviour
    {
        public float volume = 1f;
        public float pitch = 1f;
        public string soundEffect = "Effect/Candlehead";
        public UnitEffectBase EffectPrefab;
        public GameObject objectToSpawn;
        public float damageMin = 100f;
        public float damageMax = 200f;

        private float hitCooldown = 0.2f;
        private SoundPlayer soundPlayer;
        private float nextHitTime;

        private void Awake()
        {
            this.soundPlayer = ServiceLocator.GetService<SoundPlayer>();
        }

        private void OnCollisionEnter(Collision collision)
        {
            // The cooldown is shared: after any hit, collisions from every unit are ignored for
            // 0.2 s.
            if (collision == null || Time.time < nextHitTime) return;

            // Searching from the collider's root finds the Unit even when a limb or weapon child
            // is what touched.
            var unit = collision.transform.root.GetComponentInChildren<Unit>();
            if (unit && unit.data && unit.data.healthHandler && !unit.data.Dead)
            {
                nextHitTime = Time.time + hitCooldown;

                // The hit object's transform position, not the collision contact, is used for the
                // sound, the damage and spawning.
                var contactPoint = collision.transform.position;
                this.soundPlayer.PlaySoundEffect(this.soundEffect, this.volume, contactPoint, default(SoundEffectVariations.MaterialType), null, this.pitch);

                // The amount is drawn between damageMin and damageMax, 100–200 by default.
                unit.data.healthHandler.TakeDamage(Random.Range(this.damageMin, this.damageMax), contactPoint, null);

                if (objectToSpawn)
                {
                    GameObject.Instantiate(objectToSpawn, contactPoint, Quaternion.identity);
                }

                if (this.EffectPrefab)
                {
                    var type = this.EffectPrefab.GetType();
                    // Looks for an effect of the prefab's exact runtime type already on the unit.
                    // An existing one is pinged instead of a second copy being added.
                    var effect = (UnitEffectBase)unit.transform.GetComponentInChildren(type);
                    if (effect != null)
                    {
                        effect.Ping();
                    }
                    else
                    {
                        var gameObject = GameObject.Instantiate(this.EffectPrefab.gameObject, unit.transform);
                        gameObject.transform.position = unit.data.mainRig.position;
                        var component = gameObject.GetComponentInChildren<UnitEffectBase>();
                        if (component)
                        {
                            component.Ping();
                            component.DoEffect();
                        }
                    }
                }
            }
        }
    }
}
