/*
 * Hides the object's renderers when the main camera is close or looking near it, so the object
 * shows only at the edge of view.
 */
using UnityEngine;

namespace MementoPueritiaeScripts
{
    public class PeripheralCryptidBehaviour : MonoBehaviour
    {
        public float disappearAngle = 40f;
        public float disappearDistance = 25f;

        private Renderer[] renderers;

        private void Awake()
        {
            // Cached once, so renderers added under the object later are not toggled.
            renderers = GetComponentsInChildren<Renderer>();
        }

        private void Update()
        {
            var cam = MainCam.instance.m_camera;

            if(cam)
            {
                var vector = this.transform.position - cam.transform.position;

                if(vector.magnitude <= this.disappearDistance)
                {
                    SetVisible(false);
                    return;
                }
                
                // Visible only outside the cone: with a 40° angle, an offset of 30° from the
                // camera's forward hides it and 50° shows it.
                var visible = Vector3.Angle(cam.transform.forward, vector) > this.disappearAngle;

                SetVisible(visible);
            }
        }

        private void SetVisible(bool visible)
        {
            foreach(var renderer in this.renderers)
                renderer.enabled = visible;
        }
    }
}
