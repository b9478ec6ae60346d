/*
 * Plays a rider transformation sequence built from cards. Arousal loads the source rider, places
 * up to five marked cards and swaps the rider's materials for copies. LateUpdate then runs a
 * timeline on an accumulated clock. While baseCompo exists, the timeline shows the base effects
 * after delay, drives every rider material's _Height from the emblem's height, fades the rider to
 * white and plays sounds once each. When baseCompo is gone, it shows resultCompo and swaps in the
 * arousal rider once. The end callback fires 1.5 seconds after the swap. Constraint, in the same
 * file, pins a transform to a target.
 */
using UnityEngine;
using System.Collections.Generic;

using Effect;

namespace App.View.Direction
{
    public class ArousalBranchPlayer : MonoBehaviour
    {
        /// <summary>
        /// Set from outside to jump to the result. While it stays true, LateUpdate repeats the skip
        /// steps every frame.
        /// </summary>
        public bool skip = false;

        //Component
        [SerializeField] private GameObject riderModel;
        [SerializeField] private MeshRenderer cardModelMeshRenderer;
        [SerializeField] private Transform emblem;
        [SerializeField] private Shader inkShaderDisappearingHeight;
        [SerializeField] private Shader inkShaderAura;
        [SerializeField] private Shader rideCardShader;
        [SerializeField] private Color auraColor;

        [Tooltip("When a designation object is on, rider is replaced.")]
        [SerializeField] private GameObject riderChangeTriggerObj;
        [Space(20f)]
        [SerializeField] private Material bgMaterial;

        [Space(20f)]
        [SerializeField] private float delay;
        [SerializeField] private float whiteStartTime;
        [SerializeField] private float whiteChangeTime;

        [SerializeField] private GameObject baseCompo;

        [Tooltip("When a designation object is on, resultCompo Active.")]
        [SerializeField] private GameObject resultTriggerObj;
        [SerializeField] private GameObject resultCompo;

        [SerializeField] private GameObject sourceCardObject;
        [SerializeField] private Shader markShader;

        [Header("Camera")]
        [SerializeField] Transform CameraTransform;
        [SerializeField] private GameObject baseCamera;
        [SerializeField] private GameObject cameraFxPos;
        [SerializeField] private GameObject fixCamera;

        [SerializeField]
        [Header("Skip")]
        private GameObject flashObj1;
        [SerializeField] private GameObject flashObj2;

        /// <summary>
        /// Invoked at most once, from LateUpdate, after isEndAnimation is set. It is cleared after
        /// the call, so assign it again to be notified again.
        /// </summary>
        public System.Action OnEndAnimation;
        protected bool isEndAnimation = false;

        //Culculation Value
        private float rotVal;
        private bool riderChangeFlg = false;
        private bool whiteFlg = false;

        /// <summary>
        /// These lists run in parallel. riderMaterial[0] belongs to the body's SkinnedMeshRenderer,
        /// and riderMaterial[i] for i &gt; 0 belongs to meshRenderer[i - 1], because both lists are
        /// filled in the same order.
        /// </summary>
        private List<MeshRenderer> meshRenderer = new List<MeshRenderer>();
        private List<Material> riderMaterial = new List<Material>();
        private SkinnedMeshRenderer skinnedMeshRenderer;
        private Texture2D texture;
        private float outLine;
        private Color outLineColor;
        private Color color;
        private float disappearingHeight;

        private string changeRiderID;
        private GameObject changeRiderPrefab;

        private Material riderCardMaterial;
        /// <summary>
        /// Seconds accumulated in LateUpdate only while baseCompo exists, so the clock stops once
        /// the result phase begins.
        /// </summary>
        private float thisTime;

        /// <summary>
        /// Latches so that each sound plays only once.
        /// </summary>
        private bool isGreenCardDrop = false;
        private bool isGreenLightMoving = false;


        void Awake()
        {
            // Everything starts hidden; LateUpdate turns the base effects on after delay and the
            // result effects later.
            baseCompo.SetActive(false);
            resultCompo.SetActive(false);
            baseCamera.SetActive(false);
            resultTriggerObj.SetActive(false);

            // LateUpdate sets _Center from the camera position every frame; setting it here too
            // means it is already in place before the first LateUpdate.
            bgMaterial.SetVector ("_Center",new Vector4(CameraTransform.position.x,CameraTransform.position.y,CameraTransform.position.z,0f));
        }

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void LateUpdate()
        {
            // Retargets the camera's Constraint to fixCamera and reparents cameraFxPos under
            // fixCamera. Its old local pose is restored so it keeps the same offset relative to
            // its new parent.
            if (skip) {
                Constraint constraint = CameraTransform.GetComponent<Constraint>();
                constraint.targetObj = fixCamera;
                constraint.targetCangeUpdate = true;

                Vector3 pos = cameraFxPos.transform.localPosition;
                Vector3 angle = cameraFxPos.transform.localEulerAngles;
                cameraFxPos.transform.parent = fixCamera.transform;
                cameraFxPos.transform.localPosition = pos;
                cameraFxPos.transform.localEulerAngles = angle;

                // Destroy is deferred to the end of the frame, so the light branch below still
                // runs this frame and the else branch takes over on the next. After that,
                // flashObj1 compares equal to null, so flashObj2's StartTime is reset only once.
                Destroy (baseCompo);
                if (flashObj1 != null) {
                    Destroy (flashObj1);
                    flashObj2.GetComponent<MeshAnime> ().StartTime = 0f;
                }
            }

            bgMaterial.SetVector ("_Center",new Vector4(CameraTransform.position.x,CameraTransform.position.y,CameraTransform.position.z,0f));

            //light
            if (baseCompo != null) {
                thisTime += Time.deltaTime;

                if (thisTime >= delay) {
                    if (!isGreenCardDrop) {
                        isGreenCardDrop = true;
                        SoundManager.Instance.PlaySE ("j_kakusei_MA_se1", string.Empty);
                    }

                    baseCompo.SetActive (true);
                    baseCamera.SetActive (true);

                    // riderCardMaterial is created in Arousal, so when emblem is set, Arousal must
                    // have run before thisTime reaches delay.
                    if (emblem != null) {
                        disappearingHeight = emblem.position.y;
                        // Worked example: an emblem y of 0.5 gives _Height 0.5, while y = 0.1
                        // gives 0.1 - 0.1 = 0.0. Below 0.2 the value is 2y - 0.2, so it falls
                        // twice as fast as the emblem.
                        if (disappearingHeight < 0.2) {
                            disappearingHeight -= 1f * (0.2f - disappearingHeight);
                        }
                        foreach (Material mat in riderMaterial) {
                            mat.SetFloat ("_Height", disappearingHeight);
                        }
                        riderCardMaterial.SetFloat ("_Height", disappearingHeight);
                    }


                    // Example: with delay 1, whiteStartTime 2 and whiteChangeTime 0.5, thisTime
                    // 3.25 gives rate (3.25 - 3) / 0.5 = 0.5. From 3.5 on, rate clamps to 1 and
                    // whiteFlg stops further writes.
                    if (!whiteFlg && thisTime > whiteStartTime + delay && baseCompo!=null) {
                        float rate = (thisTime - (whiteStartTime + delay)) / whiteChangeTime;
                        rate = rate > 1f ? 1f : rate;

                        foreach (Material mat in riderMaterial) {
                            mat.SetColor ("_Color", new Color (1f, 1f, 1f, rate));
                        }
                        if (Mathf.Approximately (rate, 1f)) {
                            whiteFlg = true;
                        }
                    }
                }

                // This check uses whiteStartTime minus whiteChangeTime without adding delay, and
                // it runs whether or not delay has passed.
                if (thisTime >= (whiteStartTime - whiteChangeTime) && !isGreenLightMoving) {
                    isGreenLightMoving = true;
                    SoundManager.Instance.PlaySE ("j_kakusei_MA_se2", string.Empty);
                }

                // resultCompo can appear while the base effects are still running, as soon as
                // resultTriggerObj has been switched on.
                if (resultTriggerObj.activeSelf) {
                    resultCompo.SetActive (true);
                }
            } else {
                // Reached only after baseCompo is gone. resultCompo is set active every frame,
                // while the sound and the rider swap are latched by riderChangeFlg.
                resultCompo.SetActive (true);

                if (!riderChangeFlg) {
                    riderChangeFlg = true;

                    SoundManager.Instance.PlaySE ("j_kakusei_MA_se3", string.Empty);

                    RiderChange ();

                }
            }


            // Runs every frame, so OnEndAnimation fires on the first LateUpdate after
            // SetEndAnimation.
            CheckEndAnimation();
        }

        /// <summary>
        /// Clones and marks the cards, creates the card material, and places the source rider under
        /// riderModel. It then replaces every rider material with an ink copy whose _Height
        /// LateUpdate drives later.
        /// </summary>
        public void Arousal(GameObject sourceRiderPrefab, GameObject arousalRiderPrefab,Texture2D sourceRiderCard, int numberOfCard,Sprite[] cardTextures, Color[] cardColors)
        {
            // At most five cards are made, and with the 144 degree step in CardDuplicat they land
            // on five distinct angles. A count of 0 or less still marks the template card with
            // index 0.
            numberOfCard = numberOfCard > 5 ? 5 : numberOfCard;

            changeRiderPrefab = arousalRiderPrefab;

            //Card Init
            CardDuplicat(numberOfCard, cardTextures, cardColors,  sourceCardObject);

            riderCardMaterial = new Material (rideCardShader);
            riderCardMaterial.SetTexture ("_MainTex",(Texture)sourceRiderCard);
            cardModelMeshRenderer.material = riderCardMaterial;

            GameObject sourceRider = (GameObject)Instantiate (sourceRiderPrefab);
            sourceRider.transform.parent = riderModel.transform;
            sourceRider.transform.localPosition = Vector3.zero;
            sourceRider.transform.localEulerAngles = Vector3.zero;

            // The source prefab needs a child at geo_Gp/bodyGeo with a SkinnedMeshRenderer; that
            // material goes first into riderMaterial.
            GameObject sorceBodyObj = sourceRider.transform.Find ("geo_Gp/bodyGeo").gameObject;
            skinnedMeshRenderer = sorceBodyObj.GetComponent<SkinnedMeshRenderer>();
            riderMaterial.Add (skinnedMeshRenderer.sharedMaterial);

            SerchChildMeshRenderer (sourceRider.transform);

            // Each material is replaced through its owning renderer, so riderMaterial ends up
            // holding only instances created here, which OnDestroy later destroys.
            for (int i = 0; i < riderMaterial.Count; i++) {
                if (i == 0) {
                    skinnedMeshRenderer.sharedMaterial = ChangeMaterial_inkShaderDisappearingHeight (riderMaterial [i]);
                    riderMaterial [i] = skinnedMeshRenderer.sharedMaterial;
                } else {
                    meshRenderer [i - 1].sharedMaterial = ChangeMaterial_inkShaderDisappearingHeight (riderMaterial [i]);
                    riderMaterial [i] = meshRenderer [i - 1].sharedMaterial;
                }
            }
        }

        /// <summary>
        /// Loads both prefabs from Resources under Rider/ by ID and forwards them; an ID that is
        /// not found yields null.
        /// </summary>
        public void Arousal(string sourceRiderID, string arousalRiderID, Texture2D sourceRiderCard, int numberOfCard, Sprite[] cardTextures, Color[] cardColors)
        {

            GameObject sourceRiderPrefab = Resources.Load ("Rider/" + sourceRiderID, typeof(GameObject)) as GameObject;
            GameObject arousalRiderPrefab = Resources.Load ("Rider/" + arousalRiderID, typeof(GameObject)) as GameObject;

            Arousal (sourceRiderPrefab, arousalRiderPrefab,sourceRiderCard, numberOfCard, cardTextures, cardColors);
        }

        /// <summary>
        /// Copies texture, outline width, outline color and color into a new material on
        /// inkShaderDisappearingHeight. _Height starts at -1 until LateUpdate sets it from the
        /// emblem. The passed material is left unchanged.
        /// </summary>
        Material ChangeMaterial_inkShaderDisappearingHeight(Material material){
            Texture2D texture = material.GetTexture ("_Color_Texture") as Texture2D;
            float outLine = material.GetFloat ("_OutLine");
            Color outLineColor = material.GetColor ("_OutLine_Color");
            Color color = material.GetColor ("_Color");

            material = new Material (inkShaderDisappearingHeight);

            material.SetTexture ("_Color_Texture",(Texture)texture);
            material.SetFloat ("_OutLine",outLine);
            material.SetColor ("_OutLine_Color",outLineColor);
            material.SetColor ("_Color", color);

            material.SetFloat ("_Height", -1f);

            return material;
        }

        /// <summary>
        /// Depth-first walk over all descendants, not the root itself. Each MeshRenderer and its
        /// material are appended together, keeping meshRenderer and riderMaterial in step.
        /// </summary>
        void SerchChildMeshRenderer(Transform transform){
            foreach (Transform child in transform) {
                MeshRenderer meshRend = child.GetComponent<MeshRenderer> ();
                if (meshRend != null) {
                    meshRenderer.Add (meshRend);
                    riderMaterial.Add (meshRend.sharedMaterial);
                }
                SerchChildMeshRenderer (child);
            }
        }

        /// <summary>
        /// Uses child 0 of sourceCardObj as the template and clones it numberOfCard - 1 times
        /// around Y in 144 degree steps. For five cards the angles are 0, 144, 288, 432 and 576,
        /// which are 0, 144, 288, 72 and 216 modulo 360: one card every 72 degrees, visited in star
        /// order. The template is marked last, so the clones are copied before it gains a sprite or
        /// MeshVertexColor components.
        /// </summary>
        void CardDuplicat(int numberOfCard, Sprite[] cardTextures, Color[] cardColors, GameObject sourceCardObj) {
            rotVal = 144.0f;

            GameObject sorceChild = sourceCardObj.transform.GetChild (0).gameObject;
            sorceChild.transform.localEulerAngles = new Vector3(0f,0f,0f);

            for(int i = 1; i < numberOfCard; i++) {
                GameObject child = (GameObject)Instantiate (sorceChild);
                child.transform.parent = sourceCardObj.transform;
                child.transform.localPosition = Vector3.zero;
                child.transform.localEulerAngles = new Vector3 (0f, i * rotVal, 0f);

                MarkCard (child, cardTextures [i], cardColors [i]);
            }
            MarkCard (sorceChild, cardTextures [0], cardColors [0]);
        }

        /// <summary>
        /// A null sprite logs a warning and destroys that card. Otherwise the sprite goes on the
        /// mark, and cardColor tints the flash, flare, trail and particle layer.
        /// </summary>
        void MarkCard(GameObject obj, Sprite cardTexture, Color cardColor) {
            if (cardTexture != null) {
                ArousalCard card = obj.GetComponent<ArousalCard> ();

                GameObject markObj = card.markObject;
                markObj.GetComponent<SpriteRenderer> ().sprite = cardTexture;

                GameObject flashObj = card.flashObject;
                GameObject flareObj = card.flareObject;
                GameObject xTrailObj = card.xTrailObject;
                GameObject xffextObj = card.xffextParticleLayerObject;


                MeshVertexColor mvc = flashObj.AddComponent<MeshVertexColor> ();
                mvc.color = cardColor;

                mvc = flareObj.AddComponent<MeshVertexColor> ();
                mvc.color = cardColor;

                XTrail_StopSmoothly xts = xTrailObj.GetComponent<XTrail_StopSmoothly> ();
                xts.MyColor = cardColor;

                Xft.EffectLayer el = xffextObj.GetComponent<Xft.EffectLayer> ();
                el.Color1 = cardColor;

            } else {
                Debug.LogWarning ("Sprite Missing!");
                Destroy (obj);
            }
        }

        /// <summary>
        /// Destroy is deferred, so childCount stays fixed during this loop and every old child is
        /// removed. The new rider is added afterwards, and the end flag is set 1.5 seconds later.
        /// </summary>
        void RiderChange() {
            for (int i = 0; i < riderModel.transform.childCount; i++) {
                GameObject child = riderModel.transform.GetChild (i).gameObject;
                Destroy (child);
            }

            GameObject arousalRider = (GameObject)Instantiate (changeRiderPrefab);
            arousalRider.transform.parent = riderModel.transform;
            arousalRider.transform.localPosition = Vector3.zero;
            arousalRider.transform.localEulerAngles = Vector3.zero;

            Invoke ("SetEndAnimation",1.5f);
        }

        protected void SetEndAnimation() {
            isEndAnimation = true;
        }

        public bool IsEndAnimation(){
            return isEndAnimation;
        }

        protected void CheckEndAnimation() {
            if(OnEndAnimation != null && IsEndAnimation()) {
                OnEndAnimation();
                OnEndAnimation = null;
            }
        }

        /// <summary>
        /// Also called from OnDestroy, so _Center returns to zero when this player goes away.
        /// </summary>
        public void ResetMaterial () {
            bgMaterial.SetVector ("_Center",new Vector4(0f,0f,0f,0f));
        }

        /// <summary>
        /// Releases the materials created with new Material in Arousal and
        /// ChangeMaterial_inkShaderDisappearingHeight, which Unity does not free along with the
        /// GameObject.
        /// </summary>
        void OnDestroy()
        {
            ResetMaterial ();

            //取得しているマテリアルが存在していたら破壊する
            for (int i = 0; i < riderMaterial.Count; i++) {
                if (riderMaterial[i] != null) {
                    UnityEngine.Object.Destroy (riderMaterial[i]);
                    riderMaterial[i] = null;
                }
            }

            if (riderCardMaterial != null) {
                UnityEngine.Object.Destroy (riderCardMaterial);
                riderCardMaterial = null;
            }
        }
    }
}

namespace Effect
{
	using UnityEngine;
	
    /// <summary>
    /// Copies the target's position, and its rotation if rot is set, onto this transform in Update.
    /// A null target disables the component.
    /// </summary>
    public class Constraint : MonoBehaviour {
        public bool update = true;
        public bool pos = true;
        public bool rot = false;
        public GameObject targetObj = null;
        /// <summary>
        /// Set true after changing targetObj so the next ConstraintMain re-reads the target
        /// transform; it then clears itself.
        /// </summary>
        public bool targetCangeUpdate = false;

        private bool updateFlg = true;
        private Transform myTransform = null;
        private Transform tTransform = null;

        private bool startFlg = false;

        // Use this for initialization
        void Start()
        {
            myTransform = gameObject.transform;
            GetTargetTransform();
            startFlg = true;
        }
	
        // Update is called once per frame
        void Update()
        {
            if(!updateFlg)return;
            ConstraintMain();
        }

        void GetTargetTransform(){
            if(targetObj != null)
            {
                tTransform = targetObj.transform;
            }
            else
            {
                enabled = false;
                return;
            }
        }

        void ConstraintMain(){
            if(targetCangeUpdate){
                GetTargetTransform();
                targetCangeUpdate = false;
            }

            if(tTransform == null)
            {
                enabled = false;
                return;
            }

            if(pos){
                myTransform.position = tTransform.position;
            }

            if(rot){
                myTransform.rotation = tTransform.rotation;
            }

            // With update false, the first copy clears updateFlg and Update stops calling
            // ConstraintMain; OnEnable can still run it.
            if(!update)updateFlg = false;
        }

        void OnEnable()
        {
            if(!startFlg)return;
            // OnEnable runs before Start on the first enable, so startFlg holds it off until Start
            // has cached the transforms.
            if(myTransform == null || tTransform == null)Start();
            ConstraintMain();
        }
    }
}
