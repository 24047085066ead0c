/*
 * Each frame points the object's forward axis at the main camera, with world up; does nothing
 * without a camera.
 */
using UnityEngine;

namespace MementoPueritiaeScripts
{
    public class ObjectFaceCameraBehaviour : MonoBehaviour
    {
        public void Update()
        {
            Camera cam = MainCam.instance.m_camera;
            if (cam)
            {
                transform.LookAt(cam.transform.position, Vector3.up);
            }
        }
    }
}
