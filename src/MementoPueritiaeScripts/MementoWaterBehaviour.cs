using Landfall.TABS;
using UnityEngine;

namespace MementoPueritiaeScripts
{
    /// <summary>
    /// Keeps what the game's dropped Water did for the units in it: while a unit's collider stays
    /// in the water, the unit counts as standing.
    /// </summary>
    public class MementoWaterBehaviour : MonoBehaviour
    {
        private void OnTriggerStay(Collider other)
        {
            Unit unit = other.transform.root.GetComponentInChildren<Unit>();
            if (unit && unit.data && unit.data.sinceGrounded > 1f) unit.data.sinceGrounded = 1f;
        }
    }
}
