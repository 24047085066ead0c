/*
 * Each frame turns the object about the vertical axis only, so it faces the main camera while
 * keeping its X and Z angles.
 */
using UnityEngine;

namespace MementoPueritiaeScripts
{
    public class ObjectFaceCameraYOnlyBehaviour : MonoBehaviour
    {
        public void Update()
        {
            Camera cam = MainCam.instance.m_camera;
            if (cam)
            {
                Vector3 dirToCam = cam.transform.position - transform.position;
                dirToCam.y = 0f;

                // Skipped when the camera is straight above or below, because the flattened
                // direction is then zero.
                if (dirToCam != Vector3.zero)
                {
                    Quaternion yRotation = Quaternion.LookRotation(dirToCam);
                    transform.rotation = Quaternion.Euler(transform.eulerAngles.x, yRotation.eulerAngles.y, transform.eulerAngles.z);
                }
            }
        }
    }
}
