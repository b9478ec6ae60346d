/*
 * Plays a dissolve-style appear or disappear on a rider model. SetRiderModel collects the body
 * skinned mesh material and the material of each child MeshRenderer. Appear or Disappear then
 * swaps them for copies on the height shader, spawns an effect prefab under a scaled container,
 * and tweens the shader _Height value between -4 and 4 with iTween, which calls AppearRoutine on
 * each update. When an appear completes, the copies are moved to the ink shader, and OnDestroy
 * releases the created materials together with the rider model.
 */
using System.Collections.Generic;
using UnityEngine;

namespace App.View.Direction
{
    public class MyPageRiderAppear : MonoBehaviour
    {
        [SerializeField] public GameObject appearEffectPrefab;
        [SerializeField] public GameObject disappearEffectPrefab;
        [SerializeField] public RectTransform appearEffectContainer;
        [SerializeField] public RectTransform disappearEffectContainer;

        /// <summary>Riderメッシュデータ</summary>
        private GameObject riderMesh;

        /// <summary>
        /// Body renderer whose material sits at index 0 of riderMaterial.
        /// </summary>
        private SkinnedMeshRenderer skinnedMeshRenderer;

        /// <summary>出現時のshaderのエフェクト値</summary>
        private float appearValueAtMaterial = 4f;

        /// <summary>消失時のshaderのエフェクト値</summary>
        private float disappearValueAtMaterial = -4f;

        /// <summary>プレイ時のエフェクトコンテナのスケール値に設定</summary>
        private readonly Vector3 EffectContainerPlayingScale = new Vector3(0.35f, 0.35f, 1f);

        /// <summary>出現時にかかる時間</summary>
        public float appearTime = 0.5f;

        /// <summary>消滅時にかかる時間</summary>
        public float disappearTime = 0.3f;

        /// <summary>
        /// Runs parallel to riderMaterial, shifted by one: meshRenderer[i - 1] holds
        /// riderMaterial[i] for each i of 1 or more, because index 0 belongs to the skinned mesh.
        /// </summary>
        private List<MeshRenderer> meshRenderer = new List<MeshRenderer>();
        private List<Material> riderMaterial = new List<Material>();
        /// <summary>
        /// Set once the materials have been replaced with created copies; it tells OnDestroy that
        /// the list now holds materials owned here.
        /// </summary>
        private bool riderMaterialReplaced = false;

        protected GameObject riderModel;

        [SerializeField] Shader inkShaderDisappearingHeight;

        #region 特殊効果用の呼び出し処理

        /// <summary>
        /// モデル出現時に使用されるコールバック
        /// </summary>
        /// <param name="value">material _Height値</param>
        public void AppearRoutine(float value)
        {
            // Called by name from iTween's onupdate with the tweened value, for example climbing
            // from -4 to 4 over appearTime; after InitializeRiderMaterialForEffect the list holds
            // the per-instance copies, so only those change.
            foreach (var item in riderMaterial)
            {
                item.SetFloat("_Height", value);
            }
        }

        /// <summary>
        /// 特殊効果用モデルの出現処理完了時に使用されるコールバック
        /// </summary>
        private void OnCompleteAppeaerModel()
        {
            Shader inkShader;
            // Looked up by shader name on completion; the materials keep the properties copied
            // into them earlier.
            inkShader = Shader.Find("Rider/Ink_Shader");

            foreach (var item in riderMaterial)
            {
                item.shader = inkShader;
            }
        }

        /// <summary>
        /// 特殊効果用モデルの消失完了時に使用されるコールバック
        /// </summary>
        private void OnCompleteDisappearModel()
        {
        }
        #endregion

        public void SetRiderModel(GameObject riderCharacterModel)
        {
            riderModel = riderCharacterModel;
            // Expects a child at this exact path; if Find returns null, the .gameObject access
            // throws.
            riderMesh = riderModel.transform.Find("geo_Gp/bodyGeo").gameObject;
            skinnedMeshRenderer = riderMesh.GetComponent<SkinnedMeshRenderer>();

            //プレイヤーの色を取り出して、シェーダーに入れる
            riderMaterial.Add( skinnedMeshRenderer.sharedMaterial);

            // Appends the model's MeshRenderers depth first, including those under the body mesh,
            // which keeps the index pairing with meshRenderer.
            SerchChildMeshRenderer(riderModel.transform);
        }

        /// <summary>
        /// 出現するモデルのマテリアルを特殊効果用のshaderに変換する処理
        /// </summary>
        /// <param name="forAppear">出現特殊効果用にする場合true</param>
        private void InitializeRiderMaterialForEffect(bool forAppear)
        {
            riderMaterialReplaced = true;
            for (var i = 0; i < riderMaterial.Count; i++)
            {
                // Index 0 maps to the skinned mesh and the rest to meshRenderer[i - 1]; each slot
                // is written back so that AppearRoutine and OnDestroy act on the new copies rather
                // than on the shared originals.
                if (i == 0)
                {
                    //material
                    skinnedMeshRenderer.sharedMaterial = ChangeMaterial_inkShaderDisappearingHeight(riderMaterial[i], forAppear);
                    riderMaterial[i] = skinnedMeshRenderer.sharedMaterial;
                }
                else
                {
                    meshRenderer[i - 1].sharedMaterial = ChangeMaterial_inkShaderDisappearingHeight(riderMaterial[i], forAppear);
                    riderMaterial[i] = meshRenderer[i - 1].sharedMaterial;
                }
            }
        }

        public void Appear()
        {
            // Without an appear prefab nothing happens, not even the material swap.
            if (appearEffectPrefab == null)
            {
                return;
            }
            InitializeRiderMaterialForEffect(true);

            var appearEffect = Instantiate(appearEffectPrefab);
            // Parented with worldPositionStays false, so the effect keeps its prefab local
            // transform under the container.
            appearEffect.transform.SetParent(appearEffectContainer.transform, false);
            // Scales the container to 0.35 on x and y; the tween that follows starts _Height at
            // -4, the value the copies were created with, and ends at 4.
            PlayAppearEffect();

            // モデル出現
            iTween.ValueTo(
                gameObject
                , iTween.Hash(
                    "time", appearTime,
                    "from", disappearValueAtMaterial,
                    "to", appearValueAtMaterial,
                    "onupdate", "AppearRoutine",
                    "oncomplete", "OnCompleteAppeaerModel"
                )
            );
        }

        private void PlayAppearEffect()
        {
            appearEffectContainer.localScale = EffectContainerPlayingScale;
        }

        public void Disappear()
        {
            if (disappearEffectPrefab == null)
            {
                return;
            }

            // Copies start at 4 here, the tween's from value, and fall to -4 over disappearTime;
            // completion does nothing further, so the model stays on the height shader.
            InitializeRiderMaterialForEffect(false);

            var disappearEffect = Instantiate(disappearEffectPrefab);
            disappearEffect.transform.SetParent(disappearEffectContainer.transform, false);
            PlayDisappearEffect();

            // モデル消失
            iTween.ValueTo(
                gameObject
                , iTween.Hash(
                    "time", disappearTime,
                    "from", appearValueAtMaterial,
                    "to", disappearValueAtMaterial,
                    "onupdate", "AppearRoutine",
                    "oncomplete", "OnCompleteDisappearModel"
                )
            );
        }

        private void PlayDisappearEffect()
        {
            disappearEffectContainer.localScale = EffectContainerPlayingScale;
        }

        /// <summary>
        /// 元のマテリアルの設定を引き継いだ特殊効果用のマテリアルに変更する処理
        /// </summary>
        /// <param name="material">Materialのデータ</param>
        /// <param name="forAppearEffect">出現特殊効果用に変更する場合true</param>
        /// <returns></returns>
        private Material ChangeMaterial_inkShaderDisappearingHeight(Material material, bool forAppearEffect)
        {
            // Texture, outline width, outline color and main color are read from the source
            // material and carried over into the copy.
            var texture2D = material.GetTexture("_Color_Texture") as Texture2D;
            var outLine = material.GetFloat("_OutLine");
            var outLineColor = material.GetColor("_OutLine_Color");
            var color = material.GetColor("_Color");

            // Builds a fresh Material on each call, so the source material is left unchanged;
            // these copies are the ones OnDestroy later destroys.
            material = new Material(inkShaderDisappearingHeight);
            material.shader = Shader.Find("Rider/Ink_ShaderDisappearingHeight");
            material.SetTexture("_Color_Texture", texture2D);
            material.SetFloat("_OutLine", outLine);
            material.SetColor("_OutLine_Color", outLineColor);
            material.SetColor("_Color", color);
            // Start value is -4 for an appear and 4 for a disappear, so the first frame matches
            // the tween's from value.
            material.SetFloat("_Height", forAppearEffect ? disappearValueAtMaterial : appearValueAtMaterial);

            return material;
        }

        private void SerchChildMeshRenderer(Transform transform)
        {
            // Recurses into each child, so renderers nested at any depth are collected.
            foreach (Transform child in transform)
            {
                MeshRenderer dataAsChild = child.GetComponent<MeshRenderer>();
                if (dataAsChild != null)
                {
                    meshRenderer.Add(child.GetComponent<MeshRenderer>());
                    riderMaterial.Add(child.GetComponent<MeshRenderer>().sharedMaterial);
                }
                SerchChildMeshRenderer(child);
            }
        }

        /// <summary>
        /// Destroys the effect materials held in riderMaterial once they have been created, and
        /// also the rider model, so this component owns the model passed to SetRiderModel.
        /// </summary>
        private void OnDestroy()
        {
            for (var i = 0; i < riderMaterial.Count; i++)
            {
                // The original materials belong to the model's renderers; they are destroyed only
                // after being replaced by created copies.
                if (riderMaterialReplaced && riderMaterial[i] != null)
                {
                    Destroy(riderMaterial[i]);
                    riderMaterial[i] = null;
                }
            }

            // The model passed to SetRiderModel is destroyed together with this component.
            if (riderModel != null)
            {
                Destroy(riderModel);
                riderModel = null;
            }
        }
    }
}
