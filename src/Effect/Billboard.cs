/*
 * Turns an effect object each frame to face a camera or a chosen object, according to the selected
 * facing mode, for LifeTime seconds after it starts or is enabled. InitializeCamera picks the
 * target transform: Obj when set, otherwise the camera from MyCamera. Update checks the lifetime
 * and calls Camera_BillboardingMode, which aims the transform and then clears or flips roll. If
 * the target transform is missing, an error is logged and updating stops until the object is
 * enabled again.
 */
using UnityEngine;
using Xft;

namespace Effect
{
    public class Billboard : MonoBehaviour
    {
        public enum CameraFacingMode
        {
            BillBoard,		/* ビルボードで向いてきます */
            Horizontal,
            Vertical,
            Never,		/* カメラでは向かない */
            Y_only
        }

        public GameObject Obj;
        public float LifeTime;
        public CameraFacingMode billboarding;
        public bool Z_flip;

        private Transform mainCamTransform;
        private Transform myTransform;
        private float timetemp;
        private Vector3 lookAtVector;

        private bool updateFlg = true;

        void Start()
        {
            InitializeCamera();

            timetemp = Time.time;
            myTransform = transform;
        }

        /// <summary>
        /// Prefers the Xffect component's camera, then the battle's main 3D camera, then
        /// Camera.main.
        /// </summary>
        public Camera MyCamera
        {
            get
            {
                if (null != xffectComponent)
                {
                    return xffectComponent.MyCamera;
                }
                else
                {
                    // NOTE: Editorが動かない可能性アリ
                    var cameraObj = BattleScene.Logic.BattleManager.GetMain3DCamera();
                    if (null == cameraObj)
                    {
                        return Camera.main;
                    }
                    else
                    {
                        return cameraObj;
                    }
                }
            }
        }

        private void InitializeCamera()
        {
            if (null == Obj)
            {
                mainCamTransform = MyCamera.transform;
            }
            else
            {
                mainCamTransform = Obj.transform;
            }

            if (null != mainCamTransform)
            {
                this.currentCameraName = mainCamTransform.name;
            }
        }

        // 念のためログに残しておく
        public XffectComponent xffectComponent;
        private string currentCameraName;

        void Update()
        {
            if (!updateFlg)
            {
                return;
            }

            //カメラから見たときのエフェクトの向きを計算
            if (Time.time < timetemp + LifeTime || Mathf.Approximately(LifeTime,0.0f))
            {
                // Runs while within LifeTime seconds of the last start or enable, and a LifeTime
                // of zero means forever. Example: LifeTime 2, enabled at time 10, keeps facing
                // until time 12.
                Camera_BillboardingMode();
            }
            else
            {
                updateFlg = false;
            }
        }

        void Camera_BillboardingMode()
        {
            if (null == mainCamTransform)
            {
                Debug.LogErrorFormat("GameObject[" + this.gameObject.name + "] mainCamTransform(" + this.currentCameraName + ") is null!");
                updateFlg = false;
                return;
            }

            // Looking at the object's position mirrored through the target makes the forward axis
            // point at the target.
            lookAtVector = myTransform.position - mainCamTransform.position;

            if (billboarding == CameraFacingMode.BillBoard)
            {
                myTransform.LookAt(mainCamTransform.position - lookAtVector); //BillBoard
            }
            else if (billboarding == CameraFacingMode.Horizontal)
            {
                // Keeps only the height difference in the vector.
                lookAtVector.x = lookAtVector.z = 0;
                myTransform.LookAt(mainCamTransform.position - lookAtVector); //Horizontal only
            }
            else if (billboarding == CameraFacingMode.Vertical)
            {
                lookAtVector.y = lookAtVector.z = 0;
                myTransform.LookAt(mainCamTransform.position - lookAtVector); //Vertical only
            }
            else if (billboarding == CameraFacingMode.Y_only)
            {
                myTransform.LookAt(mainCamTransform.position - lookAtVector); //Y only
                // Keeps only yaw and drops pitch and roll.
                myTransform.eulerAngles = new Vector3(0, myTransform.eulerAngles.y, 0);
            }

            // 2D用Z軸回転対応
            if (Z_flip)
            {
                // Applies to every mode, Never included. Z_flip negates pitch and turns the object
                // 180 degrees, and roll is always zeroed.
                myTransform.eulerAngles = new Vector3(myTransform.eulerAngles.x * -1, myTransform.eulerAngles.y + 180, 0);
            }
            else
            {
                myTransform.eulerAngles = new Vector3(myTransform.eulerAngles.x, myTransform.eulerAngles.y, 0);
            }
        }

        /// <summary>
        /// OnEnable also runs before Start on first activation, so the camera is looked up again
        /// there.
        /// </summary>
        void OnEnable()
        {
            InitializeCamera();
            updateFlg = true;
            timetemp = Time.time;
        }
    }
}
