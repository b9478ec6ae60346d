/*
 * Owns one unit's character object on the battle field. It places and rotates the object per side,
 * keeps a ground shadow in step with height and visibility, and switches shader and ambient
 * colours, following background changes. It also spawns attack, hit, guard, status and notice
 * effects. The constructor calls Create, which builds the object, shadow, shader manager,
 * animation and buff effects and subscribes to the background event. Destory tears these down and
 * unsubscribes. Hidden models are moved far away rather than deactivated, and Update skips
 * animation and buff effects while hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using BattleScene.Logic;

namespace BattleScene.UI
{
	public class BattleModel : UIBattleNumber.IUIBattleNumberTarget, UIBattleGauge.IUIBattleGaugeTarget
	{
		/// <summary>
		/// Hiding shifts the model and shadow up by this much. SetVisibility and SetPos must apply
		/// it symmetrically so the true position can be recovered.
		/// </summary>
		private static readonly Vector3 HideOffset = new Vector3(0, 1000, 0);

		/// <summary>
		/// Allies face +90° and enemies −90° on Y, so the two sides face each other.
		/// </summary>
		private static readonly Vector3 RightRot = new Vector3(0, 90, 0);
		private static readonly Vector3 LeftRot = new Vector3(0, -90, 0);



		/// <summary>
		/// Its Y is multiplied by modelScale in GetNumberDisplayPos, so larger models show numbers
		/// higher.
		/// </summary>
		private static readonly Vector3 damageOffset = new Vector3(0.12f, 0.9f, 0.18f);
		private static readonly Vector3 gaugeOffset = new Vector3(0.157f, 1.9f, 0.18f);

		/// <summary>
		/// Caps the gauge height. A gauge Y of 1.9 at scale 2 would be 3.8, so it is capped to 3.2.
		/// </summary>
		private static readonly float gaugeOffsetHeightMax = 3.2f;

		/// <summary>
		/// 影が地面から離れるのを補正するオフセット
		/// </summary>
		private const float ShadowFloatHeight = 0.001f;

		/// <summary>
		/// 影の高さ補正の上限
		/// </summary>
		private const float ShadowMaxHeight = 8.0f;

		/// <summary>
		/// Enemies are shifted by +CharOffset and allies by −CharOffset. This applies in the
		/// constructor, in SetPos and to the attribute chip.
		/// </summary>
		public static readonly Vector3 CharOffset = new Vector3(0.5175f, 0, -0.5175f);

		/// <summary>
		/// 属性チップの表示高さ
		/// </summary>
		private const float AttributeYOffset = 0.003f;


		private App.Model.Unit unit;
		private bool isEnemy;
		private bool isVisible = true;
		private Vector3 modelPos;
		private Vector3 modelRot;

		private float modelScale;
		private GameObject viewObj;
		private App.View.CharacterEffectLocation locater;
		private BattleResourceManager.ShaderManager shaderManager;
		private GameObject shadowObj;
		private GameObject attributeObj;

		private BattleModelAnim anim;

		private BattleEffectModelBufs bufEffects;

		private App.Model.UnitEffect unitEffect = null;

		private const float RecoverHealEffectTime = 1.0f;

		private GameObject gvgRivalAppearObj = null;

		/// <summary>
		/// A missing UnitEffect row is only logged. Effect lookups then return null ids, so
		/// AddAttackEffect and AddSpecialEffect add nothing.
		/// </summary>
		public BattleModel(App.Model.Unit unit, Vector3 initPos, float initScale, bool isEnemy)
		{
			this.unit = unit;
			this.modelPos = initPos + (isEnemy ? CharOffset : -CharOffset);
			this.modelScale = initScale;
			this.isEnemy = isEnemy;
			this.modelRot = this.isEnemy ? LeftRot : RightRot;
			this.unitEffect = App.Data.UnitEffect.GetByKey(this.unit.resource_unit_id);

			if (this.unitEffect == null)
			{
				Debug.LogError("[" + this.unit.resource_unit_id + "] is not found by UnitEffect.");
			}

			Create(this.unit.resource_unit_id);
		}

		/// <summary>
		/// Holds at most one notice effect per tactic. It is used to ignore repeated requests and
		/// to find the effect to stop.
		/// </summary>
		private Dictionary<BattleEnemyTactic, GameObject> dicSpecialActionNoticeEffects = new Dictionary<BattleEnemyTactic, GameObject>();

		/// <summary>
		/// Returns false without doing anything if a view already exists. Scale and shader are set
		/// before the shadow is made, and the final position and rotation afterwards.
		/// </summary>
		public bool Create(long id)

		{
			if (this.viewObj != null)
			{
				return false;
			}

			this.viewObj = Singleton<BattleResourceManager>.Instance.GetCharacter(id);
			this.viewObj.transform.position = Vector3.zero;
			this.viewObj.transform.localScale = new Vector3(this.modelScale, this.modelScale, this.modelScale);
			this.viewObj.transform.SetParent(null);
			shaderManager = new BattleResourceManager.ShaderManager(viewObj);
			this.shaderManager.ResetShader(BattleResourceManager.ShaderType.NoLine);

			this.shadowObj = Singleton<BattleUIManager>.Instance.BattleEffect.CreateModelShadow(this.viewObj.transform, new Vector3(0, ShadowFloatHeight, 0));

			this.viewObj.transform.position = this.modelPos;
			this.viewObj.transform.rotation = Quaternion.Euler(this.modelRot.x, this.modelRot.y, this.modelRot.z);

			this.isVisible = true;
			this.locater = this.viewObj.GetComponent<App.View.CharacterEffectLocation>();

			// locater.Root のGameObjectはprefabに直付けされている。
			if (this.locater == null)
			{
				Debug.LogError("CharacterEffectLocation is not found");
			}
			else
			{
				this.bufEffects = new BattleEffectModelBufs(this.locater.Root.transform, this.shaderManager);
			}

			this.anim = new BattleModelAnim(this.viewObj);
			// Registers one effect per attack animation variant. GetEffectIdByAnimationType only
			// maps the first three, so any further variants get a null id and are skipped.
			for (int i = 0; i < this.anim.AttackVariation; i++)
			{
				AddAttackEffect(BattleModelAnim.AnimationType.Attack + i);
			}
			this.AddSpecialEffect();

			this.ApplyAmbientColor();
			// Destory removes this subscription. Without that, a destroyed model would keep
			// receiving background colour changes.
			Singleton<BattleBG>.Instance.OnBgChanged += OnUpdateBg;

			this.gvgRivalAppearObj = null;

			return true;
		}

		private void ApplyAmbientColor()
		{
			// Uses CachedInstance so that no background instance is created here. When none
			// exists, the colour is left unchanged.
			if (this.viewObj != null && Singleton<BattleBG>.CachedInstance != null)
			{
				SetAmbientColor(Singleton<BattleBG>.CachedInstance.AmbientColor);
			}
		}

		private void OnUpdateBg(string bgName, Color ambientColor)
		{
			SetAmbientColor(ambientColor);
		}

		/// <summary>
		/// ムービーモード用の色を設定する
		/// </summary>
		/// <param name="bEnable"></param>
		public void SetMovieMode(bool bEnable)
		{
			// Switching back only resets the shader if it is still the line shader. The ambient
			// colour is then reapplied, because shader changes reset it.
			if (shaderManager != null)
			{
				if (bEnable)
					shaderManager.SetShader(BattleResourceManager.ShaderType.Line, true);
				else
					shaderManager.ResetIf(BattleResourceManager.ShaderType.Line);

				// かならずかけないといけないのでリセットする
				ApplyAmbientColor();
			}
		}

		/// <summary>
		/// アンビエントカラーを設定する
		/// </summary>
		/// <param name="ambientColor"></param>
		private void SetAmbientColor(Color ambientColor)
		{
			if (this.shaderManager != null)
			{
				this.shaderManager.SetAmbientColor(ambientColor);
			}
		}

		public void SetDisableColor()
		{
			// A fixed dark grey ambient. SetEnableColor restores the background's colour rather
			// than a stored previous one.
			SetAmbientColor(new Color(0.2f, 0.2f, 0.2f, 1.0f));
		}

		public void SetEnableColor()
		{
			ApplyAmbientColor();
		}

		/// <summary>
		/// Cleanup runs even when the view was already released; the return value only reports
		/// whether viewObj existed. Notice effects are detached and deactivated instead of
		/// destroyed, and the dictionary is then set to null.
		/// </summary>
		public bool Destory()
		{
			if (Singleton<BattleBG>.CachedInstance != null)
			{
				Singleton<BattleBG>.CachedInstance.OnBgChanged -= OnUpdateBg;
			}

			if (this.anim != null)
			{
				this.anim.Destory();
			}
			if (this.bufEffects != null)
			{
				this.bufEffects.Destory();
				this.bufEffects = null;
			}
			if (this.shadowObj != null)
			{
				BattleResourceManager.DestoryResource(this.shadowObj);
				this.shadowObj = null;
			}
			if (this.attributeObj != null)
			{
				BattleResourceManager.DestoryResource(this.attributeObj);
				this.attributeObj = null;
			}
			this.unitEffect = null;

			foreach (GameObject effectObj in this.dicSpecialActionNoticeEffects.Values)
			{
				effectObj.transform.SetParent(null);
				effectObj.SetActive(false);
			}

			this.dicSpecialActionNoticeEffects.Clear();
			this.dicSpecialActionNoticeEffects = null;

			if (this.shaderManager != null)
			{
				// 色を強制リセット
				this.shaderManager.Reset();
			}

			if (this.gvgRivalAppearObj != null)
			{
				this.gvgRivalAppearObj.SetActive(false);
				this.gvgRivalAppearObj = null;
			}

			if (this.viewObj == null)
			{
				return false;
			}

			BattleResourceManager.DestoryResource(this.viewObj);
			this.viewObj = null;

			return true;
		}

		public void SetVisibility(bool isVisible)
		{
			// Acting only on a change keeps HideOffset from being added or removed twice.
			if (this.isVisible != isVisible)
			{
				this.isVisible = isVisible;

				if (this.isVisible)
				{
					this.viewObj.transform.position -= HideOffset;
					this.shadowObj.transform.position -= HideOffset;
				}
				else
				{
					this.viewObj.transform.position += HideOffset;
					this.shadowObj.transform.position += HideOffset;
				}
			}
		}

		public void SetPos(Vector3 pos)
		{
			// Compares against the old height. The shadow is only repositioned and rescaled when Y
			// changes.
			bool changeHeight = !Mathf.Approximately(modelPos.y, pos.y);

			this.modelPos = pos + (isEnemy ? CharOffset : -CharOffset);
			this.viewObj.transform.position = this.modelPos + (isVisible ? Vector3.zero : HideOffset);
			if (changeHeight)
			{
				this.shadowObj.transform.position = new Vector3(this.modelPos.x, ShadowFloatHeight, this.modelPos.z) + (isVisible ? Vector3.zero : HideOffset);
				// The shadow shrinks with height. At Y 4 it is 1 − 4/8 = 0.5 of modelScale, and at
				// 8 or above it is 0.
				float scale = Mathf.Max(0, 1 - this.modelPos.y / ShadowMaxHeight) * this.modelScale;
				shadowObj.transform.localScale = new Vector3(scale, scale, scale);
			}
		}

		public EffectObjectController CreateDamageEffect()
		{
			// Uses the current attack variant: an AttackAnimIndex of 1 maps to Attack + 1, which
			// is attack_2.
			string effectObjectId = GetEffectIdByAnimationType(this.unitEffect, (int)this.anim.AttackAnimIndex + (int)BattleModelAnim.AnimationType.Attack);
			EffectObjectController effObjCtrl = new EffectObjectController(effectObjectId, viewObj);
			return effObjCtrl;
		}

		public EffectObjectController CreateSpecialAttackDamageEffect()
		{
			string effectObjectId = GetEffectIdByAnimationType(this.unitEffect, (int)BattleModelAnim.AnimationType.Special);
			EffectObjectController effObjCtrl = new EffectObjectController(effectObjectId, viewObj);
			return effObjCtrl;
		}

		/// <summary>
		/// Each hit effect id listed on the controller is played as its own new controller attached
		/// to this model. A null list plays nothing.
		/// </summary>
		public void PlayHitEffect(EffectObjectController effObjCtrl)
		{
			if (effObjCtrl == null)
			{
				return;
			}

			List<string> effectObjectIds = effObjCtrl.GetHitEffectObjectId();
			if (effectObjectIds != null)
			{
				foreach (var effectObjectId in effectObjectIds)
				{
					EffectObjectController subEffObjCtrl = new EffectObjectController(effectObjectId, viewObj);
					subEffObjCtrl.PlayEffect(false);
				}
			}
		}

		public void PlayGuardEffect(EffectObjectController effObjCtrl)
		{
			if (effObjCtrl == null)
			{
				return;
			}

			List<string> effectObjectIds = effObjCtrl.GetGuardEffectObjectId();
			if (effectObjectIds != null)
			{
				foreach (var effectObjectId in effectObjectIds)
				{
					EffectObjectController subEffObjCtrl = new EffectObjectController(effectObjectId, viewObj);
					subEffObjCtrl.PlayEffect(false);
				}
			}
		}

		public void PlayStatusGuardEffect()
		{
			GameObject root = this.locater.Root;
			Singleton<BattleUIManager>.Instance.BattleEffect.CreateStatusGuardEffect(root.transform.position, root.transform.eulerAngles, root.transform.lossyScale);
		}

		/// <summary>
		/// A second request for the same tactic is ignored. The effect is parented to the locater
		/// root with local values kept, so it follows the model.
		/// </summary>
		public void PlaySpecialActionNoticeEffect(BattleEnemyTactic tactic)
		{
			if (this.dicSpecialActionNoticeEffects.ContainsKey(tactic) == true)
			{
				return;
			}

			var effectObj = Singleton<BattleUIManager>.Instance.BattleEffect.CreateSpecialActionNoticeEffect();
			if (effectObj != null)
			{
				effectObj.transform.SetParent(this.locater.Root.transform, false);
				BattleEffect.setXffectComponentScale(effectObj, Vector3.one);
				this.dicSpecialActionNoticeEffects.Add(tactic, effectObj);
			}
		}

		/// <summary>
		/// Fades the effect out when it has a StatusFxController, otherwise hides it at once. The
		/// entry is removed either way, so the tactic can be shown again.
		/// </summary>
		public void StopSpecialActionNoticeEffect(BattleEnemyTactic tactic)
		{
			if (this.dicSpecialActionNoticeEffects.ContainsKey(tactic) == false)
			{
				return;
			}

			var statusFxController = this.dicSpecialActionNoticeEffects[tactic].GetComponent<Effect.StatusFxController>();

			if (statusFxController != null)
			{
				statusFxController.StopSmoothly();
			}
			else
			{
				this.dicSpecialActionNoticeEffects[tactic].SetActive(false);
			}

			this.dicSpecialActionNoticeEffects.Remove(tactic);
		}

		public void CreateAttributeChip(int attribute)
		{
			// Uses the same side offset as the model, just above ground, relative to the model
			// transform.
			Vector3 pos = isEnemy ? CharOffset : -CharOffset;
			pos.y = AttributeYOffset;
			this.attributeObj = Singleton<BattleUIManager>.Instance.BattleEffect.CreateAttributeChip(this.viewObj.transform, attribute, pos);
		}

		public void SetAttributeVisible(bool bVisible)
		{
			if (this.attributeObj != null)
			{
				this.attributeObj.SetActive(bVisible);
			}
		}

		/// <summary>
		/// Maps animation types to UnitEffect columns. Only Attack, Attack + 1, Attack + 2 and
		/// Special have ids; anything else gets null.
		/// </summary>
		private static string GetEffectIdByAnimationType(App.Model.UnitEffect unitEffect, int type)
		{
			if (unitEffect == null)
			{
				return null;
			}

			switch (type)
			{
				case (int)BattleModelAnim.AnimationType.Attack:
					return unitEffect.attack_1;
				case (int)BattleModelAnim.AnimationType.Attack + 1:
					return unitEffect.attack_2;
				case (int)BattleModelAnim.AnimationType.Attack + 2:
					return unitEffect.attack_3;
				case (int)BattleModelAnim.AnimationType.Special:
					return unitEffect.special_attack;
			}

			return null;
		}

		public Vector3 GetPos()
		{
			return this.modelPos;
		}

		public Transform GetTransform()
		{
			return this.viewObj.transform;
		}

		public float GetScale()
		{
			return this.modelScale;
		}

		public Vector3 GetScaleVector()
		{
			return this.viewObj.transform.localScale;
		}

		public void SetAttackAnimIndex(int index)
		{
			this.anim.AttackAnimIndex = index;
		}

		public bool IsVisible()
		{
			return this.isVisible;
		}

		public Vector3 GetNumberDisplayPos()
		{
			// At scale 2, the number's height is 0.9 × 2 = 1.8 above the model position.
			return this.modelPos + Vector3.Scale(damageOffset, new Vector3(1, this.modelScale, 1));
		}

		public Vector3 GetGaugeDisplayPos()
		{
			Vector3 vec = gaugeOffset;
			vec.y = vec.y * this.modelScale <  gaugeOffsetHeightMax ? vec.y * this.modelScale : gaugeOffsetHeightMax;
			return this.modelPos + vec;
		}

		public void SetState(BattleModelAnim.AnimationType state,int priority, BattleModelAnim.OnAnimCallback callback)
		{
			if (this.anim == null)
			{
				Debug.LogErrorFormat("anim is null!");
				return;
			}
			this.anim.SetState(state, priority, callback);
		}

		public void ResetState()
		{
			this.anim.ResetState();
		}

		/// <summary>
		/// Returning early while hidden pauses animation and buff effect timers, not just their
		/// display.
		/// </summary>
		public void Update(float elapsedTime)
		{
			// No Visibleな場合は処理しない(エフェクトの表示も)
			if (this.isVisible == false)
			{
				return;
			}

			this.anim.Update(elapsedTime);

			if (this.bufEffects != null)
			{
				this.bufEffects.Update(elapsedTime);
			}
		}

		public void CreateStunEffect(float stunTime)
		{
			// Keyed by the model itself, so repeated stuns share one buff entry key.
			this.CreateBufEffect(this, App.Model.AbilityDetail.EffectId.StunEffect, stunTime);
		}

		/// <summary>
		/// 回復のエフェクトを作成する
		/// </summary>
		public void CreateRecoverHealEffect()
		{
			this.CreateBufEffect(this, App.Model.AbilityDetail.EffectId.HealEffect, RecoverHealEffectTime);
		}

		/// <summary>
		/// 自己ダメージのエフェクトを作成する
		/// </summary>
		public void CreateOwnDamageEffect()
		{
			string effectObjectId = GetEffectIdByAnimationType(this.unitEffect, (int)BattleModelAnim.AnimationType.Attack);
			EffectObjectController effObjCtrl = new EffectObjectController(effectObjectId, viewObj);
			this.PlayHitEffect(effObjCtrl);
		}

		/// <summary>
		/// 毒状態のエフェクトを作成する
		/// </summary>
		public void CreatePoisonEffect()
		{
			var effectObj = Singleton<BattleUIManager>.Instance.BattleEffect.CreatePoisonEffect();
			if (effectObj != null)
			{
				effectObj.transform.SetParent(this.locater.Root.transform, false);
				BattleEffect.setXffectComponentScale(effectObj, Vector3.one);
			}
		}

		public void AddStatusBufEffect(object keyToken, App.Model.AbilityDetail.EffectId effectId)
		{
			// A kill time of −1 is passed for status buffs. They are removed with the same key
			// token through RemoveStatusBufEffect.
			this.CreateBufEffect(keyToken, effectId, -1.0f);
		}

		public void RemoveStatusBufEffect(object keyToken)
		{
			if (this.bufEffects != null)
			{
				this.bufEffects.Remove(keyToken);
			}
		}

		private void CreateBufEffect(object keyToken, App.Model.AbilityDetail.EffectId effectId, float killTime = -1.0f)
		{
			// bufEffects is null when the locater was missing in Create. All buff effect calls
			// then do nothing.
			if (bufEffects != null)
			{
				bufEffects.Add(keyToken, effectId, killTime); 
			}
		}

		/// <summary>
		/// 攻撃エフェクトを生成する
		/// </summary>
		/// <param name="type"></param>
		void AddAttackEffect(BattleModelAnim.AnimationType type)
		{
			string effectObjectId = GetEffectIdByAnimationType(this.unitEffect, (int)type);

			if (!string.IsNullOrEmpty(effectObjectId))
			{
				this.anim.AddEffect(
				   type,
				   new BattleModelEffect(
					 effectObjectId,
					 this.viewObj));
			}
		}

		void AddSpecialEffect()
		{
			string effectObjectId = GetEffectIdByAnimationType(this.unitEffect, (int)BattleModelAnim.AnimationType.Special);

			if (!string.IsNullOrEmpty(effectObjectId))
			{
				this.anim.AddEffect(
				   BattleModelAnim.AnimationType.Special,
				   new BattleModelEffect(
					 effectObjectId,
					 this.viewObj));
			}
		}

		/// <summary>
		/// Adapts an EffectObjectController to the animation's effect interface, so that
		/// BattleModelAnim can trigger it.
		/// </summary>
		class BattleModelEffect : BattleModelAnim.IAnimEffect
		{
			readonly EffectObjectController effect;

			public BattleModelEffect(string effectId,GameObject viewObj)
			{
				this.effect = new EffectObjectController(effectId, viewObj);
			}

			public void Play()
			{
				this.effect.PlayEffect(false);
			}
		};

		public void CreateGvgRivalAppear()
		{
			// Only one rival-appear effect exists at a time; repeated calls are ignored until
			// StopGvgRivalAppear clears it.
			if (this.gvgRivalAppearObj == null)
			{
				this.gvgRivalAppearObj = Singleton<BattleUIManager>.Instance.BattleEffect.CreateGVGRivalAppear(GetTransform());
			}
		}

		public void StopGvgRivalAppear()
		{
			if (this.gvgRivalAppearObj != null)
			{
				// Same stopping rule as the notice effects: fade out if possible, otherwise hide.
				// The reference is dropped either way.
				var statusFxController = this.gvgRivalAppearObj.GetComponent<Effect.StatusFxController>();
				if (statusFxController != null)
				{
					statusFxController.StopSmoothly();
				}
				else
				{
					this.gvgRivalAppearObj.SetActive(false);
				}

				this.gvgRivalAppearObj = null;
			}
		}
	}
}
