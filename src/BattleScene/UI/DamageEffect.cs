/*
 * Plays one configured effect prefab at a point on a character model after a delay. The
 * constructor looks up the prefab by property.id in the battle's loaded assets and resolves two
 * anchors: the model's "Root" attach object, which supplies rotation, and the target bone, which
 * is the given camera or world root for the "Camera" and "WorldRoot" names and otherwise the named
 * attach object. Play does nothing unless all of these resolved; it schedules a callback that
 * spawns, places, scales and optionally constrains the effect. Release hides the last spawned
 * object and clears every reference, which makes pending callbacks and later Play calls return
 * early.
 */
using UnityEngine;
using BattleScene.Logic;

namespace BattleScene.UI
{
    public class DamageEffect
    {
        //表现附着父节点
        private GameObject attachBoneRoot;
        //表现附着点
        private GameObject attachBone;
        //表现特效产生
        private GameObject effectObj;
        //输入模型
        private GameObject viewObj;
        //输入特效配置
        private EffectProperty property;
        //加载的预设
        private GameObject effectPrefab;

        //unity 描述
        private const string CameraDefine = "Camera";
        /// <summary>
        /// Reserved attach names that select the passed-in roots instead of a bone on the model.
        /// </summary>
        private const string WorldDefine = "WorldRoot";

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="viewObj">属性特效动画机</param>
        /// <param name="property">动作的效果路径</param>
        public DamageEffect(GameObject viewObj, EffectProperty property, GameObject cameraRoot, GameObject worldRoot)
        {
            this.viewObj = viewObj;
            this.property = property;


            if (property != null)
            {
                App.BattleLoadedAssets assets = BattleResourceManager.Instance.GetLoadedAssets();
                GameObject effectResource = assets.GetEffect(property.id);
                if (effectResource == null)
                {
                    Debug.LogWarning("[" + property.id + ".prefab] is null!");
                }
                else
                {
                    // If the asset is missing, effectPrefab stays null and Play becomes a no-op.
                    effectPrefab = effectResource;
                }
            }

            if (this.viewObj != null)
            {
                App.View.CharacterEffectLocation attachPoint = this.viewObj.GetComponent<App.View.CharacterEffectLocation>();
                //附着点几道 数据配置的根节点  
                GameObject dataAttachBoneRoot = attachPoint.GetAttachObject("Root");
                //附着父节点

                GameObject dataAttachBone;
                switch (property.attach)
                {
                    case CameraDefine:
                        {
                            dataAttachBone = cameraRoot;
                        }
                        break;
                    case WorldDefine:
                        {
                            dataAttachBone = worldRoot;
                        }
                        break;
                    default:
                        {
                            dataAttachBone = attachPoint.GetAttachObject(property.attach);
                        }
                        break;
                }

                // On failure neither anchor is stored, so Play returns at its guard.
                if (dataAttachBone == null || dataAttachBoneRoot == null)
                {
                    Debug.LogWarning("attach bone is null ");
                    return;
                }

                this.attachBoneRoot = dataAttachBoneRoot;
                this.attachBone = dataAttachBone;
            }
        }

        //安装属性播放
        public void Play(bool bIgnoreGameStop)
        {
            if (property == null || viewObj == null || effectPrefab == null || attachBone == null || attachBoneRoot == null)
                return;

            // The lambda captures this local rather than the field, so the callback still sees the
            // property if Release clears the field before it fires.
            EffectProperty tempProperty = property;

            BattleManager.TimeWaitCoroutine(() =>
            {
                // Checked again because Release may run during the wait set by property.time.
                if (viewObj == null || attachBone == null || attachBoneRoot == null)
                    return;

                GameObject spawnObj = App.Util.EffectSpawnManager.Instance.Spawn(effectPrefab);
                if (spawnObj == null)
                    return;

                BattleUIUtilitity.SetLayer(spawnObj, LayerMask.NameToLayer(BattleManager.LayerMask3D), true);
                BattleResourceManager.AddEffectTimeScaler(spawnObj);

                // Position comes from the target bone, rotation from the model's Root, and Xffect
                // scale from the model's world scale.
                spawnObj.transform.position = attachBone.transform.position;
                spawnObj.transform.eulerAngles = attachBoneRoot.transform.eulerAngles;
                BattleEffect.setXffectComponentScale(spawnObj, viewObj.transform.lossyScale);


                if (tempProperty.posConstraint || tempProperty.rotConstraint)
                {
                    Effect.Constraint effectMomentConstraint = spawnObj.GetComponent<Effect.Constraint>();

                    // A spawned object may already carry a Constraint, which is reused and
                    // reconfigured.
                    if (effectMomentConstraint == null)
                        effectMomentConstraint = spawnObj.AddComponent<Effect.Constraint>();

                    effectMomentConstraint.targetCangeUpdate = true;
                    effectMomentConstraint.targetObj = attachBone;
                    effectMomentConstraint.pos = tempProperty.posConstraint;
                    effectMomentConstraint.rot = tempProperty.rotConstraint;
                    effectMomentConstraint.enabled = true;
                }

                // Only the latest spawn is kept, so after repeated Play calls Release deactivates
                // just the last one.
                effectObj = spawnObj;

            }, property.time, bIgnoreGameStop);
        }

        public void Release()
        {
            if (effectObj != null)
            {
                // The object is deactivated, not destroyed.
                effectObj.SetActive(false);
                effectObj = null;
            }

            viewObj = null;
            property = null;
            effectPrefab = null;
            attachBoneRoot = null;
            attachBone = null;
        }
    }

}
