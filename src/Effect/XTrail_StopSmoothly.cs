/*
 * Plays a weapon trail once and then fades it out. After delay the trail mesh is shown. After
 * life, the end points are frozen in place unless constraint is set, and mFadeT falls from 1 to 0
 * over fadeTime before the object deactivates itself. OnDisable resets the fade, spline and end
 * points, and OnEnable restarts both coroutines, so a disabled trail replays when enabled again.
 * The component adds itself to a ReuseManager found among its parents.
 */
namespace Effect
{
	using System.Collections.Generic;
	using UnityEngine;
	using System.Collections;
	
	public class XTrail_StopSmoothly : Xft.XWeaponTrail 
	{		
		public float life = 1.0f;
		public float fadeTime = 0.5f;
		public float delay = 0;
        public bool constraint = false;

        private float deltaTime = 0;
        private Transform stTransform;
        private Transform edTransform;
        private Transform tempPointStart;
        private Transform tempPointEnd;	

		[HideInInspector]
		private bool startFlg = false;

		// Use this for initialization
		void Start () {
			ReuseManager rtc = gameObject.GetComponentInParent<ReuseManager>();
			if(rtc != null && !rtc.reuseObjects.Contains(this.gameObject))rtc.reuseObjects.Add(this.gameObject);

			// The original points are saved so OnDisable can restore them after XTrailStop swaps
			// in the frozen copies.
			tempPointStart = PointStart;
			tempPointEnd = PointEnd;
            Init();
            // mInited is cleared right after Init and set again by XTrailStop once delay has
            // passed.
            this.mInited = false;
            this.mMeshObj.transform.parent = this.gameObject.transform;            
            this.mMeshObj.AddComponent<TransformWorldZero>();            

            if(!constraint){
                this.stTransform = new GameObject("st").transform;
                this.stTransform.parent = this.gameObject.transform; 
                this.edTransform = new GameObject("ed").transform;
                this.edTransform.parent = this.gameObject.transform; 
            }

            StartCoroutine(XTrailStop());
            StartCoroutine(Loop());
            startFlg = true;
		}

        IEnumerator XTrailStop(){
            yield return new WaitForSeconds(delay);
            this.mInited = true;
            SplineReset();
            this.mMeshObj.SetActive(true);
            yield return new WaitForSeconds(life);

            // The st and ed children take the current end positions and replace the points, so the
            // trail stops following them while it fades.
            if(!constraint){
                this.stTransform.position = PointStart.position;
                this.edTransform.position = PointEnd.position;
                PointStart = this.stTransform;
                PointEnd = this.edTransform;
            }

            // Example: with fadeTime 0.5, mFadeT is 0.5 after 0.25 seconds of frames. A fadeTime
            // of 0 skips the fade and deactivates at once.
            while((mFadeT > 0) && (fadeTime > 0))
            {
                deltaTime += Time.deltaTime;
                float t = deltaTime / fadeTime;

                mFadeT = 1- t;
                
                yield return null;
            }
            gameObject.SetActive(false);
        }

        IEnumerator Loop(){
            while(true){
                // Keeps the trail width equal to the distance between the two end points, every
                // frame.
                this.mTrailWidth = (PointStart.position - PointEnd.position).magnitude;
                yield return null;
            }
        }

        /// <summary>
        /// Writes the same end points into every snapshot and its spline control point, so the
        /// trail restarts as a single segment; zero puts them all at the origin.
        /// </summary>
        void SplineReset(bool zero = false){
            if(PointStart == null || PointEnd == null)return;
            Vector3 st = PointStart.position;
            Vector3 ed = PointEnd.position;
            if(zero){
                st = Vector3.zero;
                ed = Vector3.zero;
            }
            for(int i = 0; i < mSnapshotList.Count; i++){
                mSnapshotList[i].PointStart = st;
                mSnapshotList[i].PointEnd = ed;
                mSpline.ControlPoints[i].Position = mSnapshotList[i].Pos;
                mSpline.ControlPoints[i].Normal = mSnapshotList[i].PointEnd - mSnapshotList[i].PointStart;
            }            
        }

        void OnEnable(){
            if(!startFlg)return;
            StartCoroutine(XTrailStop());
            StartCoroutine(Loop());
        }

        void OnDisable()
        {
            if(!startFlg)return;
            mFadeT = 1;
            deltaTime = 0;
            this.mInited = false;    
            SplineReset(true);        
            if(this.mMeshObj != null)this.mMeshObj.SetActive(false);
            PointStart = tempPointStart;
            PointEnd = tempPointEnd;
            StopCoroutine(XTrailStop());
            StopCoroutine(Loop());
        }

        /// <summary>
        /// Destroys the mesh object and its mesh together.
        /// </summary>
        void OnDestroy()
        {
            if (this.mMeshObj != null)
            {
                UnityEngine.Object.Destroy (this.mMeshObj.GetComponent<MeshFilter>().sharedMesh);
                UnityEngine.Object.Destroy (this.mMeshObj);
                this.mMeshObj = null;
            }
        }
	}
	
}
