/*
 * Keeps a horizontally tiled battle background under whichever camera is in use. Generate takes
 * the background prefab from BattleResourceManager's loaded assets. When the prefab's name differs
 * from the current one, it replaces the set of four instances and reports the prefab name and
 * ambient color through OnBgChanged. Each LateUpdate refreshes the focus offset, works out which
 * 32-unit tiles must be visible, sorts them nearest the camera first and moves the instances onto
 * them, deactivating spares. SetTargetCamera picks both the camera and the tiling mode, Linear or
 * Dynamic, and SetEnable dims or restores vertex colors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace BattleScene.UI {

    using Logic;

    public class BattleBG : Singleton< BattleBG > {

        private static readonly Color defaultAmbientColor = new Color(
            r: 1.0f, 
            g: 1.0f, 
            b: 1.0f,
            a: 0.0f);

        /// <summary>
        /// バトルエリア無効時の頂点カラー値
        /// </summary>
        const float colorRate = 0.2f;

        /// <summary>
        /// バトルエリアの横幅
        /// </summary>
        const float bgWidth = 32.0f;

        /// <summary>
        /// PosToIndex adds half a width, so tile i covers x from 32i - 16 up to 32i + 16 and is
        /// centered where IndexToBgPos puts it.
        /// </summary>
        const float bgWidthHalf = bgWidth / 2;

        List< GameObject > backgrounds = null;

        /// <summary>
        /// 生成する背景のインスタンス数
        /// </summary>
        const int MaxInstances = 4;

        /// <summary>
        /// 近景のバトルエリア座標オフセット
        /// </summary>
        const float nearBgOffset = -8.0f;

        /// <summary>
        /// Tile indices wanted this frame, rebuilt by each LateUpdate and sorted nearest-first so
        /// that entry i is where backgrounds[i] goes.
        /// </summary>
        [SerializeField]
        List< int > indexes = new List< int >();

        public delegate void BattleBgChangeHandler(string bgName, Color ambientColor);

        public event BattleBgChangeHandler OnBgChanged = null;

        public enum CameraBehaviorHint {

            Linear,
            Dynamic,
        }

        string bgName = null;

        public string BgLayer {
            set; get;
        }

        public Color AmbientColor {
            private set; get;
        }

        Camera targetCamera = null;

        [SerializeField]
        CameraBehaviorHint cameraHint = CameraBehaviorHint.Linear;

        float viewOffsetX;

        float oldPosZ;

        /// <summary>
        /// バックグラウンドプレハブ生成処理
        /// </summary>
        public void Generate() {

            var assets = Singleton< BattleResourceManager >.Instance.GetLoadedAssets();
            var prefab = assets.Background;
            if (prefab == null) {
                Release();
                bgName = null;
                return;
            }
            // Same prefab name as the current set: instances and AmbientColor are kept and
            // OnBgChanged does not fire again.
            if (prefab.name == bgName) {
                return;
            }

            Release();

            bgName = prefab.name;

            CreateBgObjects(prefab);
        }

        void CreateBgObjects(GameObject prefab) {
            backgrounds = new List< GameObject >();
            for (var i = 0; i < MaxInstances; ++i) {
                var prefabInstance = Instantiate(prefab) as GameObject;
                // BgLayer must hold a layer name before Generate runs; LayerMask.NameToLayer
                // returns -1 for a name that is not defined.
                BattleUIUtilitity.SetLayer(prefabInstance, LayerMask.NameToLayer(BgLayer), true);
                BattleUIUtilitity.DisableUnusedRendererProps(prefabInstance);
                prefabInstance.transform.SetParent(gameObject.transform);

                backgrounds.Add(prefabInstance);
            }

            this.AmbientColor = defaultAmbientColor;

            if (backgrounds.Count > 0) {

                var bg = backgrounds[0];

                // BG のいずれかに styleID が登録されているようになっているため、最初に見つかった BG のものを参照する
                var backGroundColor = bg.GetComponent< App.View.BackGroundColor >();
                if (backGroundColor != null) {
                    this.AmbientColor = backGroundColor.backGroundColor;
                }
            }

            if (OnBgChanged != null) {
                OnBgChanged(prefab.name, this.AmbientColor);
            }
        }

        /// <summary>
        /// バトルエリアの無効時に設定するカラー群を取得する
        /// </summary>
        Color[] GetDisableColors(int size) {
            // One entry per vertex; the three-argument Color constructor sets alpha to 1, so every
            // vertex becomes (0.2, 0.2, 0.2, 1).
            var colors = new Color[size];
            for (int i = 0; i < size; ++i) {
                colors[i] = new Color(colorRate, colorRate, colorRate);
            }
            return colors;
        }

        /// <summary>
        /// バックグラウンド用に表示しているカメラを指定(補正用)
        /// </summary>
        public void SetTargetCamera(Camera targetCamera, CameraBehaviorHint hint) {
            this.targetCamera = targetCamera;
            this.cameraHint = hint;

            CalcViewOffsetX();
        }

        void CalcViewOffsetX() {
            var usedCamera = GetCamera();
            // Dynamic mode or a missing camera zeroes the offset and resets oldPosZ, so the next
            // Linear pass compares the camera z against 0; otherwise the offset is recomputed only
            // when the camera z changes.
            if (usedCamera != null && this.cameraHint == CameraBehaviorHint.Linear) {

                // カメラの座標はほぼ固定なので座標が前回と変わっているか確認して無駄に再計算されないようにする
                var cameraPos = usedCamera.transform.position;
                if (Mathf.Approximately(oldPosZ, cameraPos.z) == false) {
                    var offset = BattleCamera.CalcFocusOffset(usedCamera, Vector3.zero);
                    viewOffsetX = offset.x;

                    oldPosZ = cameraPos.z;
                }
            } else {
                viewOffsetX = 0;
                oldPosZ = 0;
            }
        }

        /// <summary>
        /// バックグラウンド用のカメラ位置、焦点のオフセットを取得
        /// </summary>
        public float GetViewOffsetX() {
            return viewOffsetX;
        }

        /// <summary>
        /// バトルエリアの切り替え
        /// </summary>
        /// <param name="bEnable">true:有効/false:無効</param>
        public void SetEnable(bool bEnable) {

            // GetComponentsInChildren skips inactive objects by default, so instances LateUpdate
            // has deactivated keep their previous colors; reading MeshFilter.mesh gives each
            // filter its own mesh copy.
            var filters = GetComponentsInChildren< MeshFilter >();
            foreach (var i in filters) {
                if (bEnable) {
                    i.mesh.colors = null;
                } else {
                    i.mesh.colors = GetDisableColors(i.mesh.vertexCount);
                }
            }
        }

        public bool IsGenerated() {
            return backgrounds != null;
        }

        void Release() {
            if (backgrounds != null) {
                foreach (var back in backgrounds) {
                    // Destroy takes effect at the end of the frame, but backgrounds is nulled at
                    // once so LateUpdate and IsGenerated stop seeing the old set.
                    Destroy(back);
                }
                backgrounds = null;
            }
        }

        /// <summary>
        /// X座標からインデックスを取得する
        /// </summary>
        int PosToIndex(float x) {
            // Example: x = 40 gives floor(56 / 32) = 1, x = 15.9 gives 0 and x = -17 gives
            // floor(-1 / 32) = -1.
            return Mathf.FloorToInt((x + bgWidthHalf) / bgWidth);
        }

        /// <summary>
        /// インデックスから初期配置座標を取得する
        /// </summary>
        Vector3 IndexToBgPos(int index) {
            return new Vector3(index * bgWidth, 0);
        }

        Camera GetCamera() {
            if (targetCamera != null) {
                return targetCamera;
            }
            return BattleCamera.MainCamera;
        }

        /// <summary>
        /// Moves from cameraPos along the ray toward vec by the factor |cameraPos.y| / |dir.y|,
        /// which lands a ray heading toward y = 0 on that plane, but never by more than nearScale
        /// of the ray; with dir.y = 0 and the camera off y = 0 the factor is infinite and nearScale
        /// is used.
        /// </summary>
        Vector3 CalcNearVecOnYAxis(Vector3 vec, Vector3 cameraPos, float nearScale) {
            var dir = vec - cameraPos;

            var v = Mathf.Abs(cameraPos.y) / Mathf.Abs(dir.y);
            v = Mathf.Min(v, nearScale);
            dir *= v;

            return dir + cameraPos;
        }

        /// <summary>
        /// カメラの位置に合わせてバックグラウンドのインスタンスを配置する
        /// </summary>
        void LateUpdate() {
            if (backgrounds == null) {
                return;
            }

            var camera = GetCamera();
            if (camera == null) {
                return;
            }

            // LateUpdate() であってもカメラ位置が更新された直後のタイミングであれば座標補正は最新の値が反映されている。
            CalcViewOffsetX();

            indexes.Clear();

            var cameraPos = camera.transform.position;
    
            float pos = cameraPos.x + viewOffsetX;
            int cameraIndex = PosToIndex(pos);

            if (this.cameraHint == CameraBehaviorHint.Dynamic) {
                // Example: camera z = -20 gives nearDist = |-20 + 8| = 12, farDist = 140 and
                // nearRate = 12 / 140 ≈ 0.086.
                var nearDist = Mathf.Abs(camera.transform.position.z - nearBgOffset);
                var farDist = nearDist + 128.0f;
                var nearRate = nearDist / farDist;

                // 近景で見えている部分を含めて左右必要なバックグランド画像のインデックスを算出する

                var vp = camera.ViewportToWorldPoint(new Vector3(0, 0, farDist));
                // The two bottom viewport corners at depth farDist, and the same corners pulled
                // toward the camera, give four x values; every tile between the smallest and
                // largest is requested, even when that is more than the four instances.
                var targetX_left  = vp.x;
                var targetX_right = vp.x;

                vp = CalcNearVecOnYAxis(vp, camera.transform.position, nearRate);
                targetX_left  = Mathf.Min(targetX_left,  vp.x);
                targetX_right = Mathf.Max(targetX_right, vp.x);

                vp = camera.ViewportToWorldPoint(new Vector3(1, 0, farDist));
                targetX_left  = Mathf.Min(targetX_left,  vp.x);
                targetX_right = Mathf.Max(targetX_right, vp.x);

                vp = CalcNearVecOnYAxis(vp, camera.transform.position, nearRate);
                targetX_left  = Mathf.Min(targetX_left,  vp.x);
                targetX_right = Mathf.Max(targetX_right, vp.x);

                var indexLeft  = PosToIndex(targetX_left);
                var indexRight = PosToIndex(targetX_right);

                for (int i = indexLeft; i <= indexRight; i++) {
                    indexes.Add(i);
                }
            }
            else {
                int index = cameraIndex;
                indexes.Add(index);

                int next;
                // Both neighbors are always added, since next is index + 2 after a decrement or
                // index - 2 after an increment. Example: pos = 40 gives index 1, 40 - 32 = 8 is
                // not negative, so indexes becomes {1, 2, 0} and the fourth instance is
                // deactivated.
                if (pos - index * bgWidth < 0) {
                    index--;
                    next = index + 2;
                } else {
                    index++;
                    next = index - 2;
                }

                indexes.Add(index);
                indexes.Add(next);
            }

            // カメラが参照しているインデックスの位置を表示用の先頭に持ってくる
            indexes.Sort((a, b) => {
                // Ascending distance from cameraIndex; List.Sort is not stable, so tiles at the
                // same distance, such as two neighbors, have no fixed order.
                return Mathf.Abs(a - cameraIndex) - Mathf.Abs(b - cameraIndex);
            });

            // Instance i takes indexes[i]; spare instances are deactivated and tiles past the
            // instance count get none, so the farthest tiles are the ones dropped.
            for (int i = 0; i < backgrounds.Count; i++) {
                var go = backgrounds[i];
                if (i < indexes.Count) {
                    if ( ! go.activeSelf ) {
                        go.SetActive(true);
                    }

                    go.transform.position = IndexToBgPos(indexes[i]);
                } else {
                    go.SetActive(false);
                }
            }
        }

        void OnDestroy() {
            if (OnBgChanged != null) {
                // Removes each handler from the invocation list, leaving the event empty; the
                // instances are children of this object and are destroyed with it.
                foreach (BattleBgChangeHandler i in OnBgChanged.GetInvocationList()) {
                    OnBgChanged -= i;
                }
            }

            backgrounds = null;
            targetCamera = null;
        }
    }
  
}
