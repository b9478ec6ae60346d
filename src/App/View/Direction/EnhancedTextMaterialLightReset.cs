/*
 * Scrolls the material's "_UVX" value by elapsed time times speed each frame, and zeroes it on
 * destroy.
 */
using UnityEngine;

namespace App.View.Direction
{
    public class EnhancedTextMaterialLightReset : MonoBehaviour
    {
        public Material material;

        public float speed = 1f;
        public float startUVX;
        private float thisTime = 0;

        void Start()
        {
            material.SetFloat("_UVX", startUVX);
        }


        void Update()
        {
            thisTime += Time.deltaTime;
            // Elapsed seconds times speed, so after 2 seconds at speed 0.5 the value is 1.
            material.SetFloat("_UVX", thisTime * speed);
            
            
        }

        public void ResetMaterial()
        {
            material.SetFloat("_UVX", 0);
        }

        void OnDestroy()
        {
            // Leaves the material at zero instead of its last animated value.
            ResetMaterial();
        }
    }
}
