/*
 * Makes a pooled effect reusable. Start turns off Xffect auto destroy and collects the effect
 * objects and the XffectEndParticleHide children. Each later OnEnable reactivates the registered
 * reuseObjects and schedules a reset. The reset runs in two stages: Update restores and
 * reactivates the effects, and the following LateUpdate zeroes layer vertices, with onEnableFlg
 * carrying the stage between them. Update also deactivates the whole object once none of its
 * direct children is active, and OnDisable hands it to EffectSpawnManager's cache when that
 * manager is enabled.
 */
using System;
using System.Collections.Generic;
using App.Util;
using UnityEngine;
using Xft;

namespace Effect
{
    [DisallowMultipleComponent]
    public class ReuseManager : MonoBehaviour
    {
        public enum ResetFlag
        {
            None,
            ResetOnUpdate,
            ResetOnLateUpdate,
        }

        /// <summary>
        /// Set by Start. OnEnable skips the reset until this is true, which covers the first
        /// enable, since Unity calls OnEnable before Start.
        /// </summary>
        [HideInInspector]
        public bool startFlg = false;
        public List<XffectComponent> xfxCompo = new List<XffectComponent>();
        public List<EffectLayer> xfxLayer = new List<EffectLayer>();
        /// <summary>
        /// Read by position, in step with xfxCompo.
        /// </summary>
        public List<float> startScale = new List<float>();
        public List<GameObject> reuseObjects = new List<GameObject>();
        public List<GameObject> xfxCompoObjects = new List<GameObject>();
        public List<XffectEndParticleHide> xffectEndParticleHides = new List<XffectEndParticleHide>();
        [HideInInspector]
        public ResetFlag onEnableFlg = ResetFlag.None; // OnEnabled のたびに reset が必要な時に onEnableFlg が use する enum
        /// <summary>
        /// Maps every vertex to zero and is used to blank layer vertex buffers.
        /// </summary>
        private static Converter<Vector3, Vector3> esm = (vtx) => Vector3.zero;

        public float GetStartScale(XffectComponent component) 
        {
            // A component not in the list logs an error and falls back to a start scale of 1.0.
            int index = xfxCompo.FindIndex((a) => a == component);
            if(index == -1)
            {
                Debug.LogErrorFormat("Cannot find component, effect name={0}", gameObject.name);
                return 1.0f;
            }
            return startScale[index];
        }

        void Start()
        {
            if(startFlg)
            {
                return;
            }
            startFlg = true;
            foreach(XffectComponent xfxCom in xfxCompo)
            {
                if(xfxCom != null)
                {
                    xfxCom.AutoDestroy = false;
                    if(!xfxCompoObjects.Contains(xfxCom.gameObject))
                    {
                        xfxCompoObjects.Add(xfxCom.gameObject);
                    }
                }
            }
            XffectEndParticleHide[] xffectEndPartHides = gameObject.GetComponentsInChildren<XffectEndParticleHide>();
            foreach (XffectEndParticleHide xffectEndPartHide in xffectEndPartHides)
            {
                xffectEndParticleHides.Add(xffectEndPartHide);
            }
        }

        /// <summary>
        /// only children whose names contain "xftmesh" are handled
        /// scale effects and got it done
        /// </summary>
        public void UpdateXfxCompoScale(bool bScale)
        {
            for (int i = 0; i < xfxCompo.Count; i++)
            {
                if (xfxCompo[i] == null)
                {
                    continue;
                }
                if (bScale)
                {
                    // With scaling on, the component scale becomes its start scale times this
                    // object's world x scale. Example: a start scale of 2 with a lossy x of 0.5
                    // gives 1.
                    xfxCompo[i].Scale = GetStartScale(xfxCompo[i]) * transform.lossyScale.x;
                }
                foreach (Transform child in xfxCompo[i].transform)
                {
                    if (child.name.Contains("xftmesh"))
                    {
                        // Each local axis is the inverse of the parent's world scale times the
                        // component scale, so the child ends up at that uniform world size.
                        // Example: a parent world scale of (2, 2, 4) with Scale 1.5 gives (0.75,
                        // 0.75, 0.375). An axis whose parent scale is near zero stays 0.
                        Vector3 localScale = Vector3.zero;
                        if (child.parent.lossyScale.x > float.Epsilon)
                            localScale.x = 1.0f / child.parent.lossyScale.x;
                        if (child.parent.lossyScale.y > float.Epsilon)
                            localScale.y = 1.0f / child.parent.lossyScale.y;
                        if (child.parent.lossyScale.z > float.Epsilon)
                            localScale.z = 1.0f / child.parent.lossyScale.z;
                        child.localScale = localScale *xfxCompo[i].Scale;
                    }
                }
            }
        }

        void Update()
        {
            if(onEnableFlg == ResetFlag.ResetOnUpdate)
            {
                // When end particle hide components exist, they are reset instead of running the
                // scale pass; either way every effect object is then reset and reactivated.
                if (xffectEndParticleHides.Count != 0)
                {
                    foreach (XffectEndParticleHide xffectEndParticleHide in xffectEndParticleHides)
                    {
                        xffectEndParticleHide.ResetStatus();
                    }
                }
                else
                {
                    UpdateXfxCompoScale(false);
                }
                foreach (GameObject xfxObj in xfxCompoObjects)
                {
                    if(xfxObj != null)
                    {
                        XffectComponent xfc = xfxObj.GetComponent<XffectComponent>();
                        if(xfc != null)
                        {
                            xfc.Reset();
                        }
                        xfxObj.SetActive(true);
                    }
                }
                // Vertex blanking is left to LateUpdate in this same frame.
                onEnableFlg = ResetFlag.ResetOnLateUpdate;
            }
            int activeCnt = 0;
            // Only direct children are counted, so a single active child keeps the whole object
            // alive.
            foreach (Transform child in gameObject.transform)
            {
                if(child.gameObject.activeSelf)
                {
                    activeCnt ++;
                }
            }
            if(activeCnt == 0)
            {
                gameObject.SetActive(false);
            }
        }

        void LateUpdate()
        {
            if (onEnableFlg != ResetFlag.ResetOnLateUpdate)
            {
                return;
            }
            XffectVertexZero();
            onEnableFlg = ResetFlag.None;
        }

        private void XffectVertexZero()
        {
            foreach (EffectLayer effectLayer in xfxLayer)
            {
                // Layers without a vertex pool are skipped, and the pool's own LateUpdate runs
                // only when it has a mesh.
                if (null != effectLayer.Vertexpool)
                {
                    effectLayer.Vertexpool.Vertices = Array.ConvertAll(effectLayer.Vertexpool.Vertices, esm);

                    if (null == effectLayer.Vertexpool.Mesh)
                    {
                        continue;
                    }
                    effectLayer.Vertexpool.LateUpdate();
                }
            }
        }

        void OnEnable()
        {
            if(!startFlg)
            {
                return;
            }
            foreach (GameObject reuseObject in reuseObjects)
            {
                if(reuseObject != null)
                {
                    reuseObject.SetActive(true);
                }
            }
            onEnableFlg = ResetFlag.ResetOnUpdate;
        }

        void OnDisable()
        {
            // Vertices are blanked before caching, and the object is added to the cache only when
            // it is not already there.
            XffectVertexZero();
            if (EffectSpawnManager.IsEnabled())
            {
                if (!EffectSpawnManager.Instance.IsInCache(this.gameObject))
                {
                    EffectSpawnManager.Instance.SetCache(this.gameObject);
                }
            }
        }
    }
}
