/*
 * Sends damage aimed at this object back onto the unit passed in: that unit takes the same amount
 * and type, and an indication object spawns here. No damage is applied to this object.
 */
using Landfall.TABS;
using UnityEngine;

namespace MementoPueritiaeScripts
{
    public class GhostKiddiesReflectDamageBehaviour : Damagable
    {
        public GameObject indicationObject;

        public override void TakeDamage(float damage, Vector3 direction, Unit unit, DamageType damageType = default(DamageType))
        {
            if (damage > 0f && unit && unit.data && unit.data.healthHandler && !unit.data.Dead)
            {
                unit.data.healthHandler.TakeDamage(damage, direction, unit, damageType);
                Instantiate(this.indicationObject, transform.position, Quaternion.identity);
            }
        }
    }
}
