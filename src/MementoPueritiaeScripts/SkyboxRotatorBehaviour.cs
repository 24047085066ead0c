/*
 * Each frame adds rotationSpeed × deltaTime to the skybox material's _Rotation, for example 0.5
 * per second.
 */
using UnityEngine;

namespace MementoPueritiaeScripts
{
    public class SkyboxRotatorBehaviour : MonoBehaviour
    {
        public float rotationSpeed = 0.5f;

        private void Update()
        {
            RenderSettings.skybox.SetFloat("_Rotation", RenderSettings.skybox.GetFloat("_Rotation") + this.rotationSpeed * Time.deltaTime);
        }
    }
}
