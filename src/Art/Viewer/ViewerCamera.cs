/*
 * Orbit camera for a viewer. Awake builds a chain of empty transforms, root then center then posZ
 * then offset then this camera, and viewReset parents and zeroes them. Dragging with the left
 * mouse button rotates the center around centerPos, and the scroll wheel moves posZ along z
 * between min and max. Two button releases less than 0.25 seconds apart restore the default view,
 * and input is read only to the right of the viewport's left edge.
 */
using UnityEngine;


namespace Art.Viewer
{
    /// <summary>
    /// ビュワー用カメラ操作
    /// </summary>
    public class ViewerCamera : MonoBehaviour
    {
        /// <summary>
        /// When false, Update rewrites the center rotation to centerRotDef every frame, undoing any
        /// swipe rotation.
        /// </summary>
        public bool rot;
        /// <summary>カメラズームの最小値</summary>
        public float min = -29.05f;
        /// <summary>カメラズームの最大値</summary>
        public float max = -18.65f;
        /// <summary>カメラズームの最初時</summary>
        public float def = -23.85f;

        /// <summary>ビュワーのルートオブジェクト</summary>
        [HideInInspector]
        public GameObject cameraRoot;
        private Transform cameraRootTransform;
        /// <summary>オブジェクトを回転させるための親</summary>
        [HideInInspector]
        public GameObject cameraCenter;
        private Transform cameraCenterTransform;
        /// <summary>ズームアンドアウトのために使う親</summary>
        [HideInInspector]
        public GameObject cameraPosZ;
        private Transform cameraPosZTransform;
        /// <summary>オフセット位置</summary>
        [HideInInspector]
        public GameObject cameraOffset;
        private Transform cameraOffsetTransform;
        /// <summary>作っていないが・・残しておいてください</summary>
        [HideInInspector]
        public GameObject cameraNewPos;
        private Transform cameraNewPosTransform;
        [HideInInspector]
        public Vector3 centerPosDef = new Vector3(0f, 0f, 0f);
        [HideInInspector]
        public Vector3 centerRotDef = new Vector3(13.58f, 16.5f, 0f);

        private Camera myCamera;
        private Vector3 centerPos;
        private Vector2 oldPos = Vector2.zero;
        private Vector2 newPos = Vector2.zero;
        private bool mouse1stFlg = true;
        private float speed = 0.5f;
        [HideInInspector]
        public float fov = 17.5f;
        private float camZoomMin;
        private float camZoomMax;
        private float camZoomDef;

        // 秒数
        private float thisTime;


        void Awake()
        {
            // Copied once here, so later edits to min, max or def do not change the zoom limits.
            camZoomMin = min;
            camZoomMax = max;
            camZoomDef = def;

            // カメラを作る
            cameraRoot = new GameObject("cameraRoot");
            cameraRootTransform = cameraRoot.transform;

            cameraCenter = new GameObject("cameraCenter");
            cameraCenterTransform = cameraCenter.transform;

            cameraPosZ = new GameObject("cameraPosZ");
            cameraPosZTransform = cameraPosZ.transform;

            cameraOffset = new GameObject("cameraOffset");
            cameraOffsetTransform = cameraOffset.transform;

            cameraNewPos = new GameObject("cameraNewPos");
            cameraNewPosTransform = cameraNewPos.transform;

            myCamera = GetComponent<Camera>();
            if (myCamera == null)
            {
                // With no Camera the component disables itself, so Update, which reads
                // myCamera.rect, does not run; viewReset still builds the chain.
                this.enabled = false;
            }
            viewReset();
        }

        void Update()
        {
            // Counts time since the last button release; it is reset only on release, not on
            // press.
            thisTime += Time.deltaTime;

            // ビューポートの左下X座標より右側の入力のみ扱う
            if (Input.mousePosition.x > Screen.width * myCamera.rect.x)
            {
                // Input counts only past Screen.width times rect.x, for example x above 480 for
                // rect.x 0.25 on a 1920-pixel-wide screen. A release less than 0.25 seconds after
                // the previous one resets the view, and each release clears the drag state so the
                // next drag starts from a zero delta.
                if (Input.GetMouseButtonUp(0))
                {
                    //　タッチ時間が0.25秒以下でダブルタッチ時にカメラのリセットを行う。
                    if (thisTime < 0.25f)
                    {
                        viewReset();
                    }
                    mouse1stFlg = true;
                    thisTime = 0;
                }
                else if (Input.GetMouseButton(0))
                {
                    MapSwipe();
                }

                // Any wheel delta that is not approximately zero zooms.
                if (!Mathf.Approximately(Input.mouseScrollDelta.y, 0f)) // ピンチの判定 
                {
                    MapPinch();
                }
            }

            if (!rot)
            {
                cameraCenterTransform.localEulerAngles = centerRotDef;
            }
        }

        private void MapSwipe()
        {
            // The first frame of a drag has no previous point, so its delta stays zero and the
            // view does not jump.
            Vector2 swipeDelta = Vector2.zero;
            newPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
            // 前回の位置データがあるなら差分を求める
            if (!mouse1stFlg)
            {
                swipeDelta = newPos - oldPos;
            }
            oldPos = newPos;
            mouse1stFlg = false;

            // Each pixel turns half a degree: a 20-pixel drag to the right yaws 10 degrees about
            // the camera's up axis, and vertical motion pitches about the negated right axis.
            cameraCenterTransform.RotateAround(centerPos, transform.up, swipeDelta.x * speed);
            cameraCenterTransform.RotateAround(centerPos, -transform.right, swipeDelta.y * speed);
        }

        private void MapPinch()
        {
            // The wheel delta is added directly to posZ's local z; because z is negative, a delta
            // of +1 moves the camera 1 unit closer to the center.
            float pinchSize = 0f;
            pinchSize = Input.mouseScrollDelta.y;

            // Ｚ軸を調整してズームイン/ズームアウト
            cameraPosZTransform.localPosition = new Vector3(cameraPosZTransform.localPosition.x, cameraPosZTransform.localPosition.y, cameraPosZTransform.localPosition.z + pinchSize);

            // ズーム上限処理
            if (cameraPosZTransform.localPosition.z < camZoomMin)
            {
                // Clamps z to the range from camZoomMin to camZoomMax: z of -19 plus 1 gives -18,
                // which is above the default maximum of -18.65, so it is set to -18.65. The x and
                // y of the clamped position are taken from this camera's local position.
                cameraPosZTransform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, camZoomMin);
            }

            if (cameraPosZTransform.localPosition.z > camZoomMax)
            {
                cameraPosZTransform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, camZoomMax);
            }
        }

        /// <summary>
        /// Rebuilds the parent chain and restores the defaults; zoom false keeps the current
        /// distance and offset false keeps the offset position, while rotations are reset either
        /// way.
        /// </summary>
        public void viewReset(bool zoom = true, bool offset = true)
        {
            centerPos = centerPosDef;
            // 表示する座標
            cameraCenterTransform.localPosition = centerPos;
            cameraCenterTransform.localEulerAngles = centerRotDef;

            // Setting parent keeps world placement, so the local values are assigned only after
            // the whole chain is linked.
            gameObject.transform.parent = cameraOffsetTransform;
            // ズーム
            cameraOffsetTransform.parent = cameraPosZTransform;
            // 読み込み（parent,localに回転）
            cameraPosZTransform.parent = cameraCenterTransform;
            // 座標
            cameraCenterTransform.parent = cameraRootTransform;
            // sunのために初期位置作ったが　もしかして必要がない？
            cameraNewPosTransform.parent = cameraRootTransform;

            if (zoom)
            {
                cameraPosZTransform.localPosition = new Vector3(0, 0, camZoomDef);
            }
            cameraPosZTransform.localEulerAngles = Vector3.zero;

            if (offset)
            {
                cameraOffsetTransform.localPosition = Vector3.zero;
            }
            cameraOffsetTransform.localEulerAngles = Vector3.zero;

            // The camera sits at the origin of cameraOffset, so its placement comes from the
            // offset and posZ transforms above it.
            transform.localPosition = Vector3.zero;
            transform.localEulerAngles = Vector3.zero;
        }
    }
}
