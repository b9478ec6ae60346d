/*
 * Creates, tracks and tears down the battle scene's visual effects from one MonoBehaviour: HP and
 * special-action gauges, floating damage numbers, full-screen fade plates, one-off 3D effects
 * spawned from preloaded assets, cut-ins, and flat marker planes for attribute chips, shadows,
 * area grids and target arrows. Initialize must run before CreateDropItem and
 * CreateSupportCharacterAppear, because it fills the prefabs those read. Longer presentations
 * (special, battle start, round clear, battle clear, level-up) are kept in fields, and a matching
 * Destroy method clears each of the last four; while any of the first four is held, IsUIDisabled
 * reports true. Timed callbacks run through BattleManager wait coroutines, and all flat markers
 * share one runtime mesh per MeshType, cached in meshs until OnDestroy.
 */
namespace BattleScene.UI
{

	using App;
	using App.Model;
	using App.View;
	using BattleScene.Logic;
	using Effect;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// エフェクト管理
	/// </summary>
	public class BattleEffect : MonoBehaviour
	{
		/// <summary>
		/// Indexes the meshs cache. ATTR_0 to ATTR_2 are reached as attribute - 1 in
		/// CreateAttributeChip, and MAX sizes the array.
		/// </summary>
		private enum MeshType
		{
			ATTR_0,
			ATTR_1,
			ATTR_2,
			SHADOW,
			AREA,
			ARROW,
			MAX,
		}

		/// <summary>
		/// Holds the inputs for CreateRiderAppear, filled through its setters. carrier must be set,
		/// because the appear effect is parented to its transform without a null check.
		/// </summary>
		public class RiderAppearSettings
		{
			public GameObject carrier { get; private set; }

			public GameObject model { get; private set; }

			public List<SeProperty> sounds { get; private set; }

			public void SetBattleCarrier(GameObject carrier)
			{
				this.carrier = carrier;
			}

			public void SetBattleModel(GameObject model)
			{
				this.model = model;
			}

			public void SetSounds(List<SeProperty> sounds)
			{
				this.sounds = sounds;
			}
		}

		/// <summary>
		/// Holds the inputs for CreateFadePlate and BattleFadePlate. A null root makes
		/// CreateFadePlate parent the plate under effectRoot.
		/// </summary>
		public class BattleFadeSettings
		{
			public Color color { get; private set; }

			public float time { get; private set; }

			public System.Action OnComplete { get; private set; }

			public FadeType type { get; private set; }

			public bool autoRemove { get; private set; }

			public GameObject root { get; private set; }

			public enum FadeType
			{
				/// <summary>
				/// 徐々に不透明になる
				/// </summary>
				In,

				/// <summary>
				/// 徐々に透明になる
				/// </summary>
				Out
			}

			/// <summary>
			/// bAutoRemove defaults to true, so the plate destroys itself once the fade time has
			/// elapsed unless the caller opts out.
			/// </summary>
			public void SetData(Color color, float time, FadeType type, System.Action action, bool bAutoRemove = true, GameObject root = null)
			{
				this.color = color;
				this.time = time;
				this.type = type;
				OnComplete = action;
				autoRemove = bAutoRemove;
				this.root = root;
			}
		}

		/// <summary>
		/// Wraps one instantiated fade object. The constructor sets the start alpha and DoStart
		/// tweens toward the opposite alpha.
		/// </summary>
		public class BattleFadePlate
		{
			public readonly BattleFadeSettings Setting;
			private GameObject fadeObject; // フェード用オブジェクト

			/// <summary>
			/// The object must carry an Image, which is read without a null check. In the code,
			/// type In starts the Image at alpha 1 and Out starts it at alpha 0, keeping the RGB
			/// from the settings.
			/// </summary>
			public BattleFadePlate(BattleFadeSettings setting, GameObject obj)
			{
				this.Setting = setting;

				this.fadeObject = obj;

				Image image = obj.GetComponent<Image>();
				float alpha = setting.type == BattleFadeSettings.FadeType.In ? 1f : 0f;
				var color = new Color(setting.color.r, setting.color.g, setting.color.b, alpha);
				image.color = color;
			}

			/// <summary>
			/// Starts the tween toward the opposite alpha (In goes to 0, Out goes to 1) and
			/// schedules completion after Setting.time seconds on unscaled time. Both the tween and
			/// the wait ignore time scale, so they stay in step even while the battle is slowed or
			/// paused.
			/// </summary>
			public void DoStart()
			{
				if (fadeObject != null)
				{
					// フェードトゥ、色の調整
					float alpha = Setting.type == BattleFadeSettings.FadeType.In ? 0f : 1f;
					// easeOutQuart makes most of the alpha change happen early in the fade time.
					iTween.FadeTo(this.fadeObject, iTween.Hash("alpha", alpha, "time", this.Setting.time, "easetype", iTween.EaseType.easeOutQuart, "ignoretimescale", true));
				}

				// The completion callback is scheduled even when fadeObject is already gone.
				// OnComplete runs before DoRemove, so a callback can still reach the plate's
				// object.
				BattleManager.UnscaledTimeWaitCorutie(() =>
				{
					if (Setting.OnComplete != null)
					{
						Setting.OnComplete();
					}
					if (Setting.autoRemove)
					{
						this.DoRemove();
					}
				}, Setting.time);
			}

			/// <summary>
			/// Nulling the reference makes a later DoStart skip the tween instead of touching a
			/// destroyed object.
			/// </summary>
			public void DoRemove()
			{
				GameObject.Destroy(this.fadeObject);
				this.fadeObject = null;
			}
		}


		/// <summary>
		/// Supplies UIBattleNumber with the value, colours and animation curves for one damage or
		/// heal number. The choice depends on DamageColorType and whether the hit was critical, and
		/// the number is treated as disposed once its character becomes removable.
		/// </summary>
		private class UICharacterDisplayNumber : UIBattleNumber.IUIBattleNumberAttribute
		{
			/// <summary>
			/// Indexed by (int)DamageColorType, so the five entries must stay in the enum's order:
			/// Normal, Advantage, Disadvantage, Heal, OwnDamage.
			/// </summary>
			private static readonly Color[] colors = new Color[]
			{
		new Color(0xFD / 255f, 0xFD / 255f, 0xFD / 255f),//異常なしダメージ ベタ白
		new Color(0xFD / 255f, 0xFB / 255f, 0x00 / 255f),//有利属性 ベタ黄色
		new Color(0xE7 / 255f, 0x7C / 255f, 0xFD / 255f),//不利属性 ベタ紫
				//回復 自陣＝緑,敵陣＝緑(別エフェクト)
				new Color(0x00 / 255f, 0xFD / 255f, 0x00 / 255f),//自陣＝緑
		//異常なしダメージ 自分=赤(別エフェクト)
		new Color(0xFD / 255f, 0x00 / 255f, 0x00 / 255f),//自分=赤
	};

			/// <summary>
			/// Uses the same DamageColorType order as colors. The Heal and OwnDamage entries are
			/// fully transparent, so those numbers draw with no visible outline.
			/// </summary>
			private static readonly Color[] outlineColor = new Color[]
			{
		new Color(0x15 / 255f, 0x15 / 255f, 0x15 / 255f,0x15 / 255f),//異常なしダメージ 数値白、影黒
		new Color(0xDB / 255f, 0x00 / 255f, 0x00 / 255f),//有利属性 数値黄色、影赤
		new Color(0x00 / 255f, 0x06 / 255f, 0x91 / 255f),//不利属性
				//回復 自陣＝緑,敵陣＝緑(別エフェクト)
				new Color(0, 0, 0, 0),//なし
		//異常なしダメージ 自分=赤(別エフェクト) なし
		new Color(0, 0, 0, 0),//なし
	};

			private static readonly float criticalBaseScale = 1.0f;

			/// <summary>
			/// Indexed by CurveType: element 0 is Scale and element 1 is Alpha. The critical scale
			/// curve starts at 1.7, drops to 0.9, wobbles, and settles at 1.0 by 0.2 s. Alpha stays
			/// 1 until about 0.467 s and then falls to 0.5 at 0.6 s.
			/// </summary>
			private static readonly AnimationCurve[] criticalCurves = new AnimationCurve[]
			{
				new AnimationCurve(new Keyframe(0.0f,1.7f),new Keyframe(0.10000001f,0.9f),new Keyframe(0.13333334f,1.1f),new Keyframe(0.16666667f,0.95f),new Keyframe(0.20000002f,criticalBaseScale),new Keyframe(0.6f,criticalBaseScale)),
				new AnimationCurve(new Keyframe(0.0f,1.0f),new Keyframe(0.4666667f,1.0f),new Keyframe(0.6f,0.5f))
			};

			/// <summary>
			/// 19 frames at 30 fps, one frame past the last critical keyframe at 0.6 s.
			/// </summary>
			private static readonly float criticalAnimTime = 0.6333334f;

			private static readonly float normalBaseScale = 1.0f;

			/// <summary>
			/// Indexed by CurveType like criticalCurves. The normal number pops from 0.7 to 1.2 by
			/// 0.067 s and settles at 1.0 by 0.1 s, with alpha fading from 1 at 0.3 s to 0.5 at
			/// 0.433 s.
			/// </summary>
			private static readonly AnimationCurve[] normalCurves = new AnimationCurve[]
			{
				new AnimationCurve(new Keyframe(0f,0.7f),new Keyframe(0.06666667f,1.2f),new Keyframe(0.10000001f,normalBaseScale),new Keyframe(0.43333337f,normalBaseScale)),
				new AnimationCurve(new Keyframe(0.0f,1.0f),new Keyframe(0.3f,1.0f),new Keyframe(0.43333337f,0.5f))
			};

			/// <summary>
			/// 14 frames at 30 fps, one frame past the last normal keyframe at 0.433 s.
			/// </summary>
			private static readonly float normalAnimTime = 0.4666667f;

			/// <summary>
			/// One frame at 30 fps. The keyframe times above are whole multiples of it, for example
			/// 0.4333 s is 13 frames and 0.6 s is 18.
			/// </summary>
			private const float StandardFrameTime = 1.0f / 30f;


			private readonly BattleObject chara;
			private readonly DamageColorType type;
			private readonly int value;
			private readonly bool isCritical;
			private readonly bool isEffective;

			public UICharacterDisplayNumber(BattleObject chara, DamageColorType type, int value, bool isCritical, bool isEffective)
			{
				this.chara = chara;
				this.type = type;
				this.value = value;
				this.isCritical = isCritical;
				this.isEffective = isEffective;
			}

			/// <summary>
			/// Ties the number's lifetime to its character: once chara reports removable, the
			/// number reports itself disposed.
			/// </summary>
			public bool IsDisposed()
			{
				return chara.IsRemovable();
			}

			public int GetDisplayNumber()
			{
				return value;
			}

			public Color GetDisplayColor()
			{
				return colors[(int)type];
			}

			public Color GetDisplayOutlineColor()
			{
				return outlineColor[(int)type];
			}

			/// <summary>
			/// The parameter named type is a CurveType and shadows the DamageColorType field, so
			/// the index here selects Scale (0) or Alpha (1), not a colour.
			/// </summary>
			public AnimationCurve GetDisplayNumderAnimCurves(BattleEffect.CurveType type)
			{
				AnimationCurve curve;
				if (isCritical)
				{
					curve = criticalCurves[(int)type];
				}
				else
				{
					curve = normalCurves[(int)type];
				}

				return curve;
			}

			public float GetDisplayNumberBaseScale()
			{
				if (isCritical)
				{
					return criticalBaseScale;
				}
				else
				{
					return normalBaseScale;
				}
			}

			public float GetDisplayNumberAnimTime()
			{
				float time = 0;
				if (isCritical)
				{
					time = criticalAnimTime;
				}
				else
				{
					time = normalAnimTime;
				}

				return time;
			}

			public bool IsCritical()
			{
				return isCritical;
			}

			public bool IsEffective()
			{
				return isEffective;
			}

		}

		public enum CurveType
		{
			Scale,
			Alpha,
			Max,
		}

		/// <summary>
		/// Its order must match the colors and outlineColor arrays, which are indexed by the cast
		/// value.
		/// </summary>
		public enum DamageColorType
		{
			Normal,
			Advantage, 
			Disadvantage,
			Heal,
			OwnDamage,
		}

		[SerializeField]
		private GameObject billboardUIRoot = null;

		[SerializeField]
		private GameObject rideEnergyUIRoot = null;

		[SerializeField]
		private GameObject effectRoot = null;

		[SerializeField]
		private GameObject gaugeUIRoot = null;

		[SerializeField]
		private GameObject prefabHpGauge = null;

		/// <summary>
		/// Maps each gauge target to its instantiated HP gauge so DestroyHpGauge can find it.
		/// Dictionary.Add throws on a repeated target, so each target may hold only one gauge at a
		/// time.
		/// </summary>
		private Dictionary<UIBattleGauge.IUIBattleGaugeTarget, GameObject> dicHpGauge = new Dictionary<UIBattleGauge.IUIBattleGaugeTarget, GameObject>();

		[SerializeField]
		private GameObject prefabSpActionGauge = null;

		/// <summary>
		/// Maps each gauge target to its special-action gauge. Create, Destroy and
		/// SetSpActionGaugeVisible all look targets up here.
		/// </summary>
		private Dictionary<UIBattleGauge.IUIBattleGaugeTarget, GameObject> dicSpActionGauge = new Dictionary<UIBattleGauge.IUIBattleGaugeTarget, GameObject>();

		[SerializeField]
		private GameObject prefabNumber = null;

		[SerializeField]
		private GameObject prefabRideEnergy = null;

		[SerializeField]
		private GameObject prefabEffectSpecial = null;

		[SerializeField]
		private GameObject prefabEffectBattleStart = null;

		[SerializeField]
		private GameObject prefabEffectCombo = null;

		[SerializeField]
		private GameObject prefabEffectRoundClear = null;

		[SerializeField]
		private GameObject prefabEffectBattleClear = null;

		[SerializeField]
		private GameObject prefabFade = null;

		[SerializeField]
		private GameObject prefabLevelUpParam = null;

		/// <summary>
		/// Not serialized. CreateRiderAppear loads it from the preloaded assets on first use and
		/// keeps it for later calls.
		/// </summary>
		private GameObject prefabRiderAppear = null;

		/// <summary>
		/// Loaded on first use by CreateEnemyAppear, the same way as prefabRiderAppear.
		/// </summary>
		private GameObject prefabEnemyAppear = null;

		[SerializeField]
		private List<Sprite> prefabSpecialAreas = null;

		[SerializeField]
		private List<Sprite> prefabAttributes = null;

		[SerializeField]
		private Sprite prefabShadow = null;

		[SerializeField]
		private Sprite targetArrow = null;

		/// <summary>
		/// Filled by Initialize in the order Gray, Brown, White, Gold, Rainbow. CreateDropItem
		/// indexes it with the reward type minus one.
		/// </summary>
		private List<GameObject> prefabDropContainers = new List<GameObject>();

		/// <summary>
		/// Set by Initialize. CreateSupportCharacterAppear asserts it before instantiating.
		/// </summary>
		private GameObject prefabSupportAppear = null;

		/// <summary>
		/// Holds the running base destruction effect. While it is non-null, PlayBaseDestruction
		/// does nothing, so only one plays at a time.
		/// </summary>
		private GameObject baseDestructionObj = null;

		/// <summary>
		/// Holds every plane made by CreateAreaGrid and CreateTargetMarker. HideSpecialAreaTarget
		/// destroys them all and empties the list, and UpdateArrowTarget keeps looping only while
		/// the list is non-empty.
		/// </summary>
		private List<GameObject> specialAreaList = new List<GameObject>();

		/// <summary>
		/// One shared quad mesh per MeshType, built from the first sprite that SetSpriteToMesh
		/// receives for that type and reused for every later plane of the type.
		/// </summary>
		private UnityEngine.Mesh[] meshs = new UnityEngine.Mesh[(int)MeshType.MAX];

		private BattleEffectBattleClear battleEffectBattleClear = null;
		private BattleEffectRoundClear battleEffectRoundClear = null;
		private BattleEffectLevelUpParam battleLevelUpParam = null;
		private const float AttributeAreaScale = 0.6f;
		private const float SupportAppearEffectTime = 0.6f;
		private const float BaseRecoveryEffectTime = 1f;
		private const float RivalCutInTime = 4f;
		private const float RetreatEffectTime = 0.4f;
		private const float ArrowHeightMax = 3.8f;


		/// <summary>
		/// Set by CreateEffectSpecial and CreateEffectCombo, each call overwriting the last. It is
		/// one of the four effects that make IsUIDisabled return true.
		/// </summary>
		public BattleEffectSpecialBase battleEffectSpecial { get; private set; }
		private BattleEffectBattleStart battleEffectBattleStart { get; set; }

		private static readonly Color SpecialActionNoticeEffectColor = new Color32(251, 255, 0, 255);

		/// <summary>
		/// Special and combo effects are instantiated at x = -1000, far from the origin where most
		/// other effects in this class are placed.
		/// </summary>
		private static readonly Vector3 specialEffectPos = new Vector3(-1000, 0, 0);


		/// <summary>
		/// The target-arrow root bobs down to local y = -0.3 over 1 s in UpdateArrowTarget.
		/// </summary>
		private static readonly float PlayCardSetupMoveToValue = -0.3f;
		private static readonly float PlayCardSetupMoveToTime = 1.0f;
		private GameObject targetArrowRoot;
		/// <summary>
		/// Only y is non-zero. ShowSpecialAreaTarget multiplies it by the model scale to get the
		/// marker height.
		/// </summary>
		private static readonly Vector3 ArrowOffset = new Vector3(0.0f, 2.1f, 0.0f);

		/// <summary>
		/// Added to the material's renderQueue in SetSpriteToMesh, so attribute chips and shadows
		/// go one slot earlier in the render order.
		/// </summary>
		private const int AttributeChipDepth = -1;
		private const int ShadowDepth = -1;

		//********************************************
		// 初期化.
		//********************************************
		public void Initialize()
		{
			// Clearing first keeps repeated calls from appending a second set. The order of the
			// five Adds is the index order CreateDropItem relies on.
			prefabDropContainers.Clear();
			prefabDropContainers.Add(Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.ContainerGray));
			prefabDropContainers.Add(Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.ContainerBrown));
			prefabDropContainers.Add(Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.ContainerWhite));
			prefabDropContainers.Add(Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.ContainerGold));
			prefabDropContainers.Add(Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.ContainerRainbow));

			prefabSupportAppear = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.RiderAppearGuest);
		}

		public Action SpecialSkillResumeAction; // 必殺技演出再開アクション
		public Action SpecialSkillBackKeyAction; // バックキー処理

		//********************************************
		// HP・スペシャルゲージの作成.
		//********************************************
		public void CreateHpGauge(UIBattleGauge.IUIBattleGaugeTarget target, UIBattleHpGauge.IUIBattleHpGaugeAttribute attribute)
		{
			// Dictionary.Add at the end throws if target already has a gauge. The prefab has been
			// instantiated and parented by then.
			GameObject hpGauge = (GameObject)Instantiate(prefabHpGauge);
			UIBattleHpGauge uiHpGauge = hpGauge.GetComponent<UIBattleHpGauge>();
			// worldPositionStays false keeps the prefab's own local layout under the gauge root.
			hpGauge.transform.SetParent(gaugeUIRoot.transform, false);
			uiHpGauge.SetData(target, attribute);
			dicHpGauge.Add(target, hpGauge);
		}

		/// <summary>
		/// HP・アクションゲージの削除.
		/// </summary>
		public void DestroyHpGauge(UIBattleGauge.IUIBattleGaugeTarget target)
		{
			// A null target, or one with no gauge, only logs an error. Nothing is destroyed and
			// nothing is thrown.
			if (target != null && dicHpGauge.ContainsKey(target))
			{
				UnityEngine.Object.Destroy(dicHpGauge[target]);
				dicHpGauge.Remove(target);
			}
			else
			{
				Debug.LogErrorFormat("target is not found. target[" + target + "]");
			}
		}

		//********************************************
		// スペシャルアクション実行ゲージの作成.
		//********************************************
		public void CreateSpActionGauge(UIBattleGauge.IUIBattleGaugeTarget target, UIBattleGauge.IUIBattleGaugeAttribute attribute)
		{
			// Mirrors CreateHpGauge, but stores the gauge in dicSpActionGauge, which has the same
			// one-gauge-per-target rule.
			GameObject gauge = (GameObject)Instantiate(prefabSpActionGauge);
			gauge.transform.SetParent(gaugeUIRoot.transform, false);
			UIBattleSpActionGauge uiGauge = gauge.GetComponent<UIBattleSpActionGauge>();
			uiGauge.SetData(target, attribute);
			dicSpActionGauge.Add(target, gauge);
		}

		/// <summary>
		/// HP・アクションゲージの削除.
		/// </summary>
		public void DestroySpActionGauge(UIBattleGauge.IUIBattleGaugeTarget target)
		{
			if (target != null && dicSpActionGauge.ContainsKey(target))
			{
				UnityEngine.Object.Destroy(dicSpActionGauge[target]);
				dicSpActionGauge.Remove(target);
			}
			else
			{
				Debug.LogErrorFormat("target is not found. target[" + target + "]");
			}
		}

		/// <summary>
		/// 表示・非表示の切り替え.
		/// </summary>
		/// <param name="target">対象IUIBattleGaugeTarget.</param>
		/// <param name="isVisible">表示フラグ.</param>
		/// <param name="isFade">アニメーションの有無.</param>
		public void SetSpActionGaugeVisible(UIBattleGauge.IUIBattleGaugeTarget target, bool isVisible, bool isFade)
		{
			if (target != null && dicSpActionGauge.ContainsKey(target))
			{
				// Forwards to the gauge's own SetVisible. isFade chooses an animated change
				// instead of an instant one.
				dicSpActionGauge[target].GetComponent<UIBattleSpActionGauge>().SetVisible(isVisible, isFade);
			}
			else
			{
				Debug.LogErrorFormat("target is not found. target[" + target + "]");
			}
		}

		//********************************************
		// ダメージ数値の作成.
		//********************************************   
		public UIBattleNumber CreateDamageNumber(UIBattleNumber.IUIBattleNumberTarget target, BattleObject chara, DamageColorType type, bool isCritical, bool isEffective, int value)
		{
			// The critical sound plays before the number object is fetched, so it plays even if
			// setup later fails.
			if (isCritical)
			{
				Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.Critical);
			}

			// Fetches the number object through BattleResourceManager.GetUIObject, keyed by the
			// prefab's name, instead of calling Instantiate.
			GameObject number = Singleton<BattleResourceManager>.Instance.GetUIObject(prefabNumber.name, prefabNumber);
			number.transform.SetParent(billboardUIRoot.transform, false);
			UIBattleNumber uiNumber = number.GetComponent<UIBattleNumber>();
			// Each number gets its own UICharacterDisplayNumber, so colour, curves and lifetime
			// are fixed at creation.
			uiNumber.SetData(target, new UICharacterDisplayNumber(chara, type, value, isCritical, isEffective));
			return uiNumber;
		}

		//********************************************
		// ライダーエナジー生成
		//******************************************** 
		public void CreateRideEnergy(Vector3 startPos, int summonPoint, float timeToGetRideEnergy)
		{
			// Obtained through GetUIObject by prefab name like damage numbers, then configured and
			// played at once.
			var go = Singleton<BattleResourceManager>.Instance.GetUIObject(prefabRideEnergy.name, prefabRideEnergy);
			go.transform.SetParent(rideEnergyUIRoot.transform, false);
			var ride = go.GetComponent<BattleRideEnergy>();
			ride.SetData(startPos, summonPoint, timeToGetRideEnergy);
			ride.Play();
		}

		/// <summary>
		/// Maps a damage multiplier to a colour. A rate within float tolerance of 1.0 is Normal, so
		/// 0.8 gives Disadvantage and 1.5 gives Advantage. Heal and OwnDamage are never returned
		/// here.
		/// </summary>
		public DamageColorType GetColorTypeByRate(float attackRate)
		{
			DamageColorType retColorType;
			// 与ダメージ倍率の色をセット
			if (Mathf.Approximately(attackRate, 1.0f))
			{
				retColorType = DamageColorType.Normal;
			}
			else if (attackRate < 1.0f)
			{
				retColorType = DamageColorType.Disadvantage;
			}
			else
			{
				retColorType = DamageColorType.Advantage;
			}

			return retColorType;
		}

		/// <summary>
		/// Returns true while a special, battle-start, round-clear or battle-clear effect is held.
		/// Otherwise it passes bDisabled through, and type does not affect the result.
		/// </summary>
		public bool IsUIDisabled(BattleUIManager.UISystemType type, bool bDisabled)
		{
			if (battleEffectSpecial != null ||
				battleEffectBattleStart != null ||
					battleEffectRoundClear != null ||
					battleEffectBattleClear != null)
			{
				return true;
			}
			return bDisabled;
		}

		/// <summary>
		/// シーン開始時に生成しているエフェクト以外の削除
		/// バトル終了時用
		/// </summary>
		public void Release()
		{
			// ラウンドクリア演出の削除
			DestroyEffectRoundClear();

			// 勝利時演出の削除
			DestroyEffectBattleStart();

			// バトルクリア演出の削除
			DestroyEffectBattleClear();

			// レベルアップ上昇パラメータの削除
			DestroyEffectLevelUpParam();

			// ゲージ削除
			foreach (var g in dicHpGauge.Values)
			{
				GameObject.Destroy(g);
			}

			// 目標マーカー削除
			if (targetArrowRoot != null)
			{
				GameObject.Destroy(targetArrowRoot);
				targetArrowRoot = null;
			}
		}

		/// <summary>
		/// 必殺演出の作成
		/// </summary>
		public BattleEffectSpecialBase CreateEffectSpecial()
		{
			if (prefabEffectSpecial == null)
			{
				return null;
			}

			GameObject go = (GameObject)Instantiate(
				prefabEffectSpecial,
				specialEffectPos,
				Quaternion.identity
				);
			battleEffectSpecial = go.GetComponent<BattleEffectSpecial>();
			return battleEffectSpecial;
		}
		/// <summary>
		/// 必殺演出の作成
		/// </summary>
		public BattleEffectSpecialBase CreateEffectCombo(int comboId)
		{
			if (prefabEffectCombo == null)
			{
				return null;
			}

			GameObject go = (GameObject)Instantiate(
				prefabEffectCombo,
				specialEffectPos,
				Quaternion.identity
				);
			var baseEffectCombo = go.GetComponent<BattleEffectSpecialCombo>();
			baseEffectCombo.CreateComboEffect(comboId);
			battleEffectSpecial = baseEffectCombo;
			return battleEffectSpecial;
		}

		/// <summary>
		/// 勝利時演出の作成
		/// </summary>
		public BattleEffectBattleStart CreateEffectBattleStart()
		{
			if (battleEffectBattleStart != null)
			{
				return battleEffectBattleStart;
			}

			if (prefabEffectBattleStart == null)
			{
				Debug.LogError("prefabEffectBattleStart is null.");
				return null;
			}

			GameObject go = (GameObject)Instantiate(prefabEffectBattleStart);
			battleEffectBattleStart = go.GetComponent<BattleEffectBattleStart>();
			return battleEffectBattleStart;
		}
		/// <summary>
		/// 勝利時演出の取得
		/// </summary>
		public BattleEffectBattleStart GetEffectBattleStart()
		{
			return battleEffectBattleStart;
		}

		/// <summary>
		/// 勝利時演出の削除
		/// </summary>
		public void DestroyEffectBattleStart()
		{
			if (battleEffectBattleStart != null)
			{
				battleEffectBattleStart.Destroy();
				battleEffectBattleStart = null;
			}
		}

		/// <summary>
		/// ラウンドクリア表示の作成
		/// </summary>
		public BattleEffectRoundClear CreateEffectRoundClear()
		{
			if (battleEffectRoundClear != null)
			{
				return battleEffectRoundClear;
			}

			if (prefabEffectRoundClear == null)
			{
				Debug.LogError("prefabEffectRoundClear is null.");
				return null;
			}

			GameObject go = (GameObject)Instantiate(prefabEffectRoundClear);
			battleEffectRoundClear = go.GetComponent<BattleEffectRoundClear>();
			return battleEffectRoundClear;
		}

		/// <summary>
		/// ラウンドクリア表示の削除
		/// </summary>
		public void DestroyEffectRoundClear()
		{
			if (battleEffectRoundClear != null)
			{
				battleEffectRoundClear.Destroy();
				battleEffectRoundClear = null;
			}
		}

		/// <summary>
		/// バトルクリア表示の作成
		/// </summary>
		public BattleEffectBattleClear CreateEffectBattleClear()
		{
			if (battleEffectBattleClear != null)
			{
				return battleEffectBattleClear;
			}

			if (prefabEffectBattleClear == null)
			{
				Debug.LogError("prefabEffectBattleClear is null.");
				return null;
			}

			GameObject go = (GameObject)Instantiate(prefabEffectBattleClear);
			battleEffectBattleClear = go.GetComponent<BattleEffectBattleClear>();
			return battleEffectBattleClear;
		}

		/// <summary>
		/// バトルクリア表示の取得
		/// </summary>
		public BattleEffectBattleClear GetEffectBattleClear()
		{
			return battleEffectBattleClear;
		}

		/// <summary>
		/// バトルクリア表示の削除
		/// </summary>
		public void DestroyEffectBattleClear()
		{
			if (battleEffectBattleClear != null)
			{
				battleEffectBattleClear.Destroy();
				battleEffectBattleClear = null;
			}
		}

		/// <summary>
		/// レベルアップ上昇パラメータの作成
		/// </summary>
		public BattleEffectLevelUpParam CreateLevelUpParam()
		{
			if (battleLevelUpParam != null)
			{
				return battleLevelUpParam;
			}

			if (prefabLevelUpParam == null)
			{
				Debug.LogError("prefabLevelUpParam is null.");
				return null;
			}

			GameObject go = (GameObject)Instantiate(prefabLevelUpParam);
			battleLevelUpParam = go.GetComponent<BattleEffectLevelUpParam>();
			go.transform.SetParent(transform, false);
			return battleLevelUpParam;
		}

		/// <summary>
		/// レベルアップ上昇パラメータの取得
		/// </summary>
		public BattleEffectLevelUpParam GetLevelUpParam()
		{
			return battleLevelUpParam;
		}

		/// <summary>
		/// レベルアップ上昇パラメータの削除
		/// </summary>
		public void DestroyEffectLevelUpParam()
		{
			if (battleLevelUpParam != null)
			{
				battleLevelUpParam.Destroy();
				battleLevelUpParam = null;
			}
		}

		/// <summary>
		/// ゲージの表示
		/// </summary>
		public void SetGaugeVisible(bool bVisible)
		{
			if (gaugeUIRoot != null)
			{
				gaugeUIRoot.SetActive(bVisible);
			}
		}

		//********************************************
		// フェード作成.
		//********************************************
		/// <summary>
		/// 汎用フェード処理.や該当フェードオブジェクトを画面全体を覆う大きさで、表示しフェードで消す.
		/// </summary>
		/// <param name="setting">フェード設定（色、経過時間、種類、コールバック、自動で消すか）.</param>
		public BattleFadePlate CreateFadePlate(BattleFadeSettings setting)
		{
			if (prefabFade == null)
			{
				return null;
			}

			GameObject go = (GameObject)Instantiate(prefabFade);
			if (setting.root != null)
			{
				go.transform.SetParent(setting.root.transform, false);
			}
			else
			{
				go.transform.SetParent(effectRoot.transform, false);
			}

			var fadePlate = new BattleFadePlate(setting, go);
			return fadePlate;
		}

		/// <summary>
		/// 拠点崩壊演出
		/// </summary>
		/// <param name="pos">崩壊演出場所</param>
		public void PlayBaseDestruction(Vector3 pos, Action completeExplosionCallback)
		{
			if (baseDestructionObj == null)
			{
				GameObject hitFx = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.BaseDestruction);
				BattleAssert.UnexpectedCheck(hitFx);

				baseDestructionObj = GameObject.Instantiate<GameObject>(hitFx);

				//描画レイヤーを設定
				BattleUIUtilitity.SetLayer(baseDestructionObj, LayerMask.NameToLayer(BattleManager.LayerMask3D));

				baseDestructionObj.transform.position = pos;//具體的な格納位置を設定

				// 指定時間後、コールバック
				BattleManager.TimeWaitCoroutine(delegate
				{
					if (completeExplosionCallback != null)
					{
						completeExplosionCallback();
					}
				}, 3.0f);
			}
		}

		/// <summary>
		/// 崩壊演出停止
		/// </summary>
		public void StopBaseDestruction()
		{
			if (baseDestructionObj != null)
			{
				Effect.BaseDestructionFxLoop destructionFx = baseDestructionObj.GetComponent<Effect.BaseDestructionFxLoop>();
				if (destructionFx != null)
				{
					destructionFx.StopSmoothly();
				}
				baseDestructionObj = null;
			}
		}

		/// <summary>
		/// 拠点回復演出
		/// </summary>
		/// <param name="carrier">拠点回復演出場所</param>
		public void CreateBaseRecovery(BattleCarrier carrier, Action action)
		{
			var prefab = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.BaseRecovery);
			BattleAssert.UnexpectedCheck(prefab);
			var recoveryObj = GameObject.Instantiate<GameObject>(prefab);
			BattleUIUtilitity.SetLayer(recoveryObj, LayerMask.NameToLayer(BattleManager.LayerMask3D));
			carrier.AddChild(recoveryObj.transform, false);

			recoveryObj.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));

			BattleManager.TimeWaitCoroutine(() =>
			{
				if (action != null)
				{
					action();
				}
			}, BaseRecoveryEffectTime);
		}

		/// <summary>
		/// The explosion sound plays before the spawn, so it is heard even when Spawn returns null
		/// and no visual appears.
		/// </summary>
		public void CreateLargeExplosion(Vector3 position, bool mute = false)
		{
			if (mute == false)
			{
				Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.LargeExplosion);
			}

			GameObject largeExplosion = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.LargeExplosion);
			BattleAssert.UnexpectedCheck(largeExplosion);

			GameObject fx = App.Util.EffectSpawnManager.Instance.Spawn(largeExplosion);

			if (fx == null)
			{
				return;
			}

			//描画レイヤーを設定
			BattleUIUtilitity.SetLayer(fx, LayerMask.NameToLayer(BattleManager.LayerMask3D));

			//具體的な格納位置を設定
			fx.transform.position = position;
		}

		/// <summary>
		/// Same flow as CreateLargeExplosion but with the MiddleExplosion asset. The sound id is
		/// the same LargeExplosion one.
		/// </summary>
		public void CreateMiddleExplosion(Vector3 position, bool mute = false)
		{
			if (mute == false)
			{
				Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.LargeExplosion);
			}

			GameObject middleExplosion = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.MiddleExplosion);
			BattleAssert.UnexpectedCheck(middleExplosion);

			GameObject fx = App.Util.EffectSpawnManager.Instance.Spawn(middleExplosion);

			if (fx == null)
			{
				return;
			}

			//描画レイヤーを設定
			BattleUIUtilitity.SetLayer(fx, LayerMask.NameToLayer(BattleManager.LayerMask3D));

			//具體的な格納位置を設定
			fx.transform.position = position;
		}

		/// <summary>
		/// Sets localScale and then has ReuseManager, when present, refresh its effect components
		/// with the new scale. A plain localScale change alone may not reach them. A null effect is
		/// ignored.
		/// </summary>
		public static void setXffectComponentScale(GameObject effect, Vector3 scale)
		{
			if (effect == null)
			{
				return;
			}

			//変形倍率を反映
			effect.transform.localScale = scale;

			//コンポーネント強制更新
			ReuseManager xffectReuse = effect.GetComponent<ReuseManager>();
			if (xffectReuse != null)
			{
				xffectReuse.UpdateXfxCompoScale(true);
			}
		}

		/// <summary>
		/// The guard sound plays only after a successful spawn. Position, angles and scale are
		/// applied after the time scaler is added.
		/// </summary>
		public void CreateStatusGuardEffect(Vector3 position, Vector3 eulerAngles, Vector3 scale)
		{
			GameObject prefab = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.StatusGuard);
			BattleAssert.UnexpectedCheck(prefab);

			GameObject fx = App.Util.EffectSpawnManager.Instance.Spawn(prefab);

			if (fx == null)
			{
				return;
			}

			Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.StatusGuard);

			//描画レイヤーを設定
			BattleUIUtilitity.SetLayer(fx, LayerMask.NameToLayer(BattleManager.LayerMask3D));

			//専用の再生速度を設定
			BattleResourceManager.AddEffectTimeScaler(fx);

			//具體的な格納位置を設定
			fx.transform.position = position;

			//角度を設定
			fx.transform.eulerAngles = eulerAngles;

			//変形倍率を設定
			setXffectComponentScale(fx, scale);
		}

		/// <summary>
		/// Unlike most methods here, a missing prefab logs and returns null instead of asserting.
		/// Local position, rotation and scale are reset to identity, and the effect is returned for
		/// the caller to place and own.
		/// </summary>
		public GameObject CreatePoisonEffect()
		{
			GameObject prefab = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.StatusPoison);
			if (prefab == null)
			{
				Debug.LogError("prefab is not found.");
				return null;
			}

			GameObject fx = App.Util.EffectSpawnManager.Instance.Spawn(prefab);

			if (fx == null)
			{
				return null;
			}

			Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.StatusPoison);

			fx.transform.localPosition = Vector3.zero;
			fx.transform.localRotation = Quaternion.identity;
			fx.transform.localScale = Vector3.one;

			//描画レイヤーを設定
			BattleUIUtilitity.SetLayer(fx, LayerMask.NameToLayer(BattleManager.LayerMask3D));

			//専用の再生速度を設定
			BattleResourceManager.AddEffectTimeScaler(fx);

			return fx;
		}

		public GameObject CreateSpecialActionNoticeEffect()
		{
			// Looked up by a string key instead of a PreloadEffectKey.
			GameObject prefab = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect("status_up_C");
			BattleAssert.UnexpectedCheck(prefab);

			GameObject fx = App.Util.EffectSpawnManager.Instance.Spawn(prefab);

			if (fx == null)
			{
				return null;
			}

			Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.PlaySpecialActionNoticeEffect);

			//描画レイヤーを設定
			BattleUIUtilitity.SetLayer(fx, LayerMask.NameToLayer(BattleManager.LayerMask3D));


			fx.transform.localPosition = Vector3.zero;
			fx.transform.localRotation = Quaternion.identity;
			fx.transform.localScale = Vector3.one;


			//Fx専用の再生速度を設定
			BattleResourceManager.AddEffectTimeScalerForLoop(fx);


			//カラー変更
			StatusFxController statusController = fx.GetComponent<StatusFxController>();
			if (statusController != null)
			{
				statusController.color = SpecialActionNoticeEffectColor;
				statusController.colorCheck = true;
			}
			else
			{
				Debug.LogErrorFormat("StatusFxController is not found!");
			}

			return fx;
		}

		/// <param name="effectId">出現エフェクトのリソースID</param>
		/// <param name="soundId">出現音</param>
		public void CreateExtraActionEffect(Transform modelTransform, string effectId, string soundId)
		{
			//変化エフェクト
			GameObject prefab = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(effectId);
			BattleAssert.UnexpectedCheck(prefab);

			GameObject fx = App.Util.EffectSpawnManager.Instance.Spawn(prefab);

			if (fx == null)
			{
				return;
			}

			//描画レイヤーを設定
			BattleUIUtilitity.SetLayer(fx, LayerMask.NameToLayer(BattleManager.LayerMask3D));

			fx.transform.SetParent(modelTransform, false);
			fx.transform.localPosition = Vector3.zero;
			fx.transform.localEulerAngles = Vector3.zero;

			//Fx専用の再生速度を設定
			BattleResourceManager.AddEffectTimeScaler(fx);

			//開始処理
			Singleton<BattleResourceManager>.Instance.PlaySE(soundId);
		}

		/// <summary>
		/// Custom sounds, when the list is non-empty, are scheduled through PlaySound at their own
		/// times. Otherwise the common summon sound plays once.
		/// </summary>
		public void CreateSecondarySkillEffect(Transform modelTransform, List<SeProperty> sounds)
		{
			GameObject prefab = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.SecondarySkillCircle);
			BattleAssert.UnexpectedCheck(prefab);

			GameObject fx = App.Util.EffectSpawnManager.Instance.Spawn(prefab);

			if (fx == null)
			{
				return;
			}

			//描画レイヤーを設定
			BattleUIUtilitity.SetLayer(fx, LayerMask.NameToLayer(BattleManager.LayerMask3D));

			fx.transform.SetParent(modelTransform, false);
			fx.transform.localPosition = Vector3.zero;
			fx.transform.localEulerAngles = Vector3.zero;

			//Fx専用の再生速度を設定
			BattleResourceManager.AddEffectTimeScaler(fx);

			//開始処理
			if (sounds != null && sounds.Count > 0)
			{
				PlaySound(sounds, false);
			}
			else
			{
				Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.RiderSummonCommon);
			}
		}

		/// <summary>
		/// Builds the cut-in panel and a character model inside it. After RivalCutInTime (4 s) it
		/// calls action and then destroys the model and the panel, so the callback runs while both
		/// still exist.
		/// </summary>
		public void PlayRivalCutIn(BattleRivalCutInEffect.Type type, int level, string name, int currentHp, int maxHp, long unitId, System.Action action)
		{
			GameObject prefab = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().RivalCutIn;
			BattleAssert.UnexpectedCheck(prefab);

			GameObject rivalCutInObj = GameObject.Instantiate<GameObject>(prefab);
			BattleRivalCutIn rivalCutIn = rivalCutInObj.GetComponent<BattleRivalCutIn>();

			rivalCutIn.SetType(type);

			rivalCutIn.SetLv(level);
			rivalCutIn.SetName(name);
			rivalCutIn.SetHp(currentHp, maxHp);

			BattleModelForEffect battleModel = new BattleModelForEffect(unitId, rivalCutIn.GetCharacterRoot(), false, false);

			// Rival models use 0.9 scale, and BigRival and ArchEnemy use 1.15. Any other type
			// keeps the model's default scale.
			switch (type)
			{
				case BattleRivalCutInEffect.Type.Rival:
					battleModel.SetScale(0.9f);
					break;

				case BattleRivalCutInEffect.Type.BigRival:
					battleModel.SetScale(1.15f);
					break;

				case BattleRivalCutInEffect.Type.ArchEnemy:
					battleModel.SetScale(1.15f);
					break;
			}

			battleModel.Activate();


			BattleManager.TimeWaitCoroutine(() =>
			{
				if (action != null)
				{
					action();
				}

				battleModel.Destroy();
				GameObject.Destroy(rivalCutInObj);
			}, RivalCutInTime);
		}

		/// <summary>
		/// Shows one enemy character in the cut-in. When the character asset is missing or does not
		/// instantiate, it logs and returns without playing and without calling callback.
		/// </summary>
		public void PlaySpCutInEnemy(long unitId, System.Action callback)
		{
			GameObject prefab = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect("SpCutInEnemy");
			BattleAssert.UnexpectedCheck(prefab);

			GameObject spCutInEnemyObj = GameObject.Instantiate<GameObject>(prefab);
			BattleSpCutIn spCutIn = spCutInEnemyObj.GetComponent<BattleSpCutIn>();

			spCutIn.SetDisplayCharacterNum(1);

			GameObject characterObj = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetCharacter(unitId);
			if (characterObj == null)
			{
				Debug.LogError("Model(" + unitId + ") is null!");
				return;
			}
			GameObject model = GameObject.Instantiate<GameObject>(characterObj);
			if (model == null)
			{
				Debug.LogError("Model(" + unitId + ") Instantiate is failed!");
				return;
			}
			spCutIn.AddCharacter(0, model.transform);


			Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.SpecialActionCutIn);
			// The cut-in object is destroyed before callback runs, so the callback can no longer
			// reach it.
			spCutIn.Play(() =>
			{
				GameObject.Destroy(spCutInEnemyObj);

				if (callback != null)
				{
					callback();
				}
			});
		}


		/// <summary>
		/// 撤退エフェクト
		/// </summary>
		public void PlayRetreatEffect(Vector3 position, Vector3 scale, Action action)
		{
			Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.Retreat);
			GameObject prefab = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.Retreat);
			BattleAssert.UnexpectedCheck(prefab);

			GameObject fx = App.Util.EffectSpawnManager.Instance.Spawn(prefab);

			if (fx == null)
			{
				return;
			}

			//Fx専用の再生速度を設定
			BattleResourceManager.AddEffectTimeScaler(fx);

			//具體的な格納位置を設定
			fx.transform.position = position;

			//変形倍率を設定
			setXffectComponentScale(fx, scale);


			//描画レイヤーを設定
			BattleUIUtilitity.SetLayer(fx, LayerMask.NameToLayer(BattleManager.LayerMask3D));

			// 指定時間後、コールバック	
			BattleManager.TimeWaitCoroutine(delegate
			{
				if (action != null)
				{
					action();
				}
			}, RetreatEffectTime, false);
		}

		/// <summary>
		/// ライダー出現演出の作成
		/// </summary>
		public void CreateRiderAppear(RiderAppearSettings setting)
		{
			if (prefabRiderAppear == null)
			{
				prefabRiderAppear = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.RiderAppear);
			}
			BattleAssert.UnexpectedCheck(prefabRiderAppear);

			GameObject appear = App.Util.EffectSpawnManager.Instance.Spawn(prefabRiderAppear);

			if (appear == null)
			{
				return;
			}

			// The world transform is zeroed before SetParent with worldPositionStays false. That
			// keeps zero as the local values, so the effect sits at the carrier's origin.
			appear.transform.position = Vector3.zero;
			appear.transform.rotation = Quaternion.Euler(Vector3.zero);

			BattleUIUtilitity.SetLayer(appear, LayerMask.NameToLayer(BattleManager.LayerMask3D));

			GameObject carrier = setting.carrier;

			appear.transform.SetParent(carrier.transform, false);

			RiderAppearTarget target = appear.GetComponent<RiderAppearTarget>();
			target.SetTarget(setting.model);

			//Fx専用の再生速度を設定
			BattleResourceManager.AddEffectTimeScaler(appear);

			//開始処理
			if (setting.sounds != null && setting.sounds.Count > 0)
			{
				PlaySound(setting.sounds, false);
			}
			else
			{
				Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.RiderSummonCommon);
			}
		}

		/// <summary>
		/// 敵出現演出の作成
		/// </summary>
		public void CreateEnemyAppear(Vector3 position, Vector3 scale)
		{
			if (prefabEnemyAppear == null)
			{
				prefabEnemyAppear = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.EnemyAppear);
			}
			BattleAssert.UnexpectedCheck(prefabEnemyAppear);

			GameObject appear = App.Util.EffectSpawnManager.Instance.Spawn(prefabEnemyAppear);

			if (appear == null)
			{
				return;
			}

			appear.transform.position = Vector3.zero;

			//Fx専用の再生速度を設定
			BattleResourceManager.AddEffectTimeScaler(appear);

			BattleUIUtilitity.SetLayer(appear, LayerMask.NameToLayer(BattleManager.LayerMask3D));

			appear.transform.position = position;

			//変形倍率を設定
			setXffectComponentScale(appear, scale);
		}

		/// <summary>
		/// GVGでの敵（ボス）出現演出
		/// </summary>
		public GameObject CreateGVGRivalAppear(Transform parent)
		{
			// Looked up by string key. Returns null, not an assertion failure, when the spawn
			// fails.
			GameObject prefab = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect("raid_appear");
			BattleAssert.UnexpectedCheck(prefab);

			GameObject appear = App.Util.EffectSpawnManager.Instance.Spawn(prefab);
			if (appear == null)
			{
				return appear;
			}

			//描画レイヤーを設定
			BattleUIUtilitity.SetLayer(appear, LayerMask.NameToLayer(BattleManager.LayerMask3D));

			appear.transform.SetParent(parent, false);
			appear.transform.localPosition = Vector3.zero;
			appear.transform.localEulerAngles = Vector3.zero;

			//変形倍率を設定
			setXffectComponentScale(appear, Vector3.one);

			return appear;
		}

		//================================================
		// ドロップアイテムのPOPエフェクト
		//================================================
		public void CreateDropItem(Reward.Type type, Vector3 position)
		{
			int containerIndex = (int)type - 1;
			if (containerIndex >= prefabDropContainers.Count)
			{
				containerIndex = 0;
				Debug.LogError("reward type is out of range.");
			}
			var container = prefabDropContainers[containerIndex];

			if (container == null)
			{
				Debug.LogError("Container prefab in not found.");
				return;
			}

			GameObject obj = App.Util.EffectSpawnManager.Instance.Spawn(container);

			if (obj == null)
			{
				return;
			}

			// Only the Rainbow drop plays the rare-drop sound. Other drops are silent.
			if (type == Reward.Type.Rainbow)
			{
				Singleton<BattleResourceManager>.Instance.PlaySE(BattleResourceManager.SystemAndBattleCommonSEId.ItemDropRare);
			}

			//Fx専用の再生速度を設定
			BattleResourceManager.AddEffectTimeScaler(obj);

			BattleUIUtilitity.SetLayer(obj, LayerMask.NameToLayer(BattleManager.LayerMask3D));

			obj.transform.position = position;
		}

		//================================================
		// サポートキャラの出撃エフェクト
		//================================================
		/// <summary>
		/// サポートキャラの出撃エフェクト生成
		/// </summary>
		/// <param name="position"></param>
		/// <returns>再生完了時間</returns>
		public float CreateSupportCharacterAppear(Vector3 position)
		{
			BattleAssert.UnexpectedCheck(prefabSupportAppear);
			GameObject obj = (GameObject)Instantiate(prefabSupportAppear);

			//Fx専用の再生速度を設定
			BattleResourceManager.AddEffectTimeScaler(obj);

			BattleUIUtilitity.SetLayer(obj, LayerMask.NameToLayer(BattleManager.LayerMask3D));

			obj.transform.position = position;
			return SupportAppearEffectTime;
		}
		/// <summary>
		/// サポートキャラの出撃アニメーション
		/// </summary>
		/// <param name="model"></param>
		/// <param name="callback"></param>
		public void PlaySupportCharacterAppear(BattleModel model, Action callback)
		{
			// The coroutine runs on this MonoBehaviour, so it stops if this object is disabled or
			// destroyed.
			StartCoroutine(Singleton<BattleUIManager>.Instance.HeaderModule.PlaySortieSupportAnimation(model, callback));
		}
		/// <summary>
		/// サポートキャラの出撃アニメーション完了
		/// </summary>
		/// <param name="model"></param>
		/// <param name="callback"></param>
		public void PlaySupportCharacterDisapper(BattleModel model, Action callback)
		{
			StartCoroutine(Singleton<BattleUIManager>.Instance.HeaderModule.FinishSortieSupportAnimation(model, callback));
		}

		/// <summary>
		/// エリアを作る
		/// </summary>
		private void CreateAreaGrid(BattleIndexes[] list, float alpha, Vector3 offset)
		{
			if (list == null)
			{
				return;
			}

			Color areaColor = new Color(1.0f, 1.0f, 1.0f, alpha);
			float scale = 1.4949999f;
			foreach (BattleIndexes index in list)
			{
				// Every area plane uses prefabSpecialAreas[0] and the single AREA mesh slot.
				GameObject go = Singleton<BattleResourceManager>.Instance.GetPlane();
				SetSpriteToMesh(go, prefabSpecialAreas[0], MeshType.AREA);
				go.GetComponent<MeshRenderer>().material.color = areaColor;
				go.transform.rotation = Quaternion.identity;
				go.transform.Rotate(90, 45, 0);
				go.transform.localScale = new Vector3(scale, scale, scale);
				Vector2 position = index.ToPosition();
				go.transform.position = new Vector3(position.x + offset.x, 0.002f, position.y + offset.z);
				specialAreaList.Add(go);
			}
		}

		/// <summary>
		/// ターゲットに点滅マーカーを作る
		/// </summary>
		/// <param name="targetPos"></param>
		/// <param name="owner"></param>
		private void CreateTargetMarker(Vector3 targetPos, Transform owner)
		{
			GameObject go = Singleton<BattleResourceManager>.Instance.GetPlane();
			SetSpriteToMesh(go, targetArrow, MeshType.ARROW);
			go.transform.rotation = Quaternion.identity;
			go.transform.Rotate(0, 0, 0);
			go.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			// SetParent keeps world position here, and the world position is then set directly, so
			// the owner's bobbing offset moves the arrow relative to this spot.
			go.transform.SetParent(owner);
			targetPos.y = targetPos.y >= ArrowHeightMax ? ArrowHeightMax : targetPos.y;
			go.transform.position = targetPos;

			specialAreaList.Add(go);
		}

		/// <summary>
		/// Bobs the arrow root: reset to local zero, wait one frame, tween down to y = -0.3 over 1
		/// s of unscaled time, then stop and repeat. It ends once the root is gone or the marker
		/// list has been emptied.
		/// </summary>
		private IEnumerator UpdateArrowTarget()
		{
			// Stops any tween left over from a previous run before the loop resets the position.
			iTween.Stop(targetArrowRoot);
			while (targetArrowRoot != null && specialAreaList.Count > 0)
			{
				targetArrowRoot.transform.localPosition = Vector3.zero;
				yield return null;
				iTween.MoveTo(targetArrowRoot, iTween.Hash("y", PlayCardSetupMoveToValue, "isLocal", true, "time", PlayCardSetupMoveToTime, "ignoretimescale", true));
				yield return new BattleGameTimeController.BattleWaitForSecond(1.0f, BattleGameTimeController.BattleWaitForSecond.Type.UnScaled);
				iTween.Stop(targetArrowRoot);
			}
			yield break;
		}

		/// <summary>
		/// スペシャルアクションエリアのターゲットを作成する
		/// </summary>
		/// <param name="characterArray"></param>
		public void ShowSpecialAreaTarget(BattleObject[] characterArray)
		{
			HideSpecialAreaTarget();
			// Every object is disabled first and the given characters are re-enabled, so only the
			// targets stay active.
			Singleton<BattleObjectList>.Instance.ForEach<BattleObject>((obj) =>
			{
				obj.SetEnable(false);
			});

			Array.ForEach(characterArray, (obj) =>
			{
				obj.SetEnable(true);
			});


			// The root is created once and kept across calls. Release is what destroys it.
			if (targetArrowRoot == null)
			{
				targetArrowRoot = new GameObject();
				targetArrowRoot.name = "TargetArrowRoot";
				targetArrowRoot.AddComponent<RectTransform>();
			}

			foreach (var character in characterArray)
			{
				Vector3 modelPos = character.GetModelPos();
				// The marker takes x and z from the model position, since ArrowOffset's x and z
				// are zero. Its height is 2.1 times the model scale and ignores the model's own y.
				CreateTargetMarker(new Vector3(ArrowOffset.x + modelPos.x, ArrowOffset.y * character.GetModelScale(), ArrowOffset.z + modelPos.z), targetArrowRoot.transform);
			}
			// Started by name so the string overload of StopCoroutine in HideSpecialAreaTarget can
			// stop it. That overload only stops coroutines started by name.
			StartCoroutine("UpdateArrowTarget");
		}

		/// <summary>
		/// Undoes ShowSpecialAreaTarget: re-enables all battle objects, stops the bobbing, and
		/// returns every area and arrow plane to BattleResourceManager. The arrow root is kept for
		/// reuse.
		/// </summary>
		public void HideSpecialAreaTarget()
		{
			Singleton<BattleObjectList>.Instance.ForEach<BattleObject>((obj) =>
			{
				obj.SetEnable(true);
			});
			StopCoroutine("UpdateArrowTarget");
			if (targetArrowRoot != null)
			{
				iTween.Stop(targetArrowRoot);
			}

			foreach (var go in specialAreaList)
			{
				iTween.Stop(go);
				BattleResourceManager.DestoryResource(go);
			}
			specialAreaList.Clear();
		}

		/// <summary>
		/// スプライトからメッシュを作る
		/// </summary>
		/// <param name="sprite"></param>
		/// <returns></returns>
		private UnityEngine.Mesh CreateMesh(Sprite sprite)
		{
			var tex = sprite.texture;
			if (tex != null)
			{
				var r = sprite.textureRect;

				UnityEngine.Mesh mesh = new UnityEngine.Mesh();
				mesh.name = "Mesh_" + sprite.name;
				mesh.vertices = new Vector3[]
				{
					new Vector3(0.5f,0.5f,0),
					new Vector3(-0.5f,-0.5f,0),
					new Vector3(-0.5f,0.5f,0),
					new Vector3(0.5f,-0.5f,0)
				};
				// Two triangles over the four corners: top-right, bottom-left, top-left and
				// bottom-right, bottom-left, top-right.
				mesh.triangles = new[]
				{
					0, 1, 2,
					3, 1, 0
				};
				mesh.uv = new[]
				{
					new Vector2(r.xMax/tex.width, r.yMax/tex.height),
					new Vector2(r.xMin/tex.width, r.yMin/tex.height),
					new Vector2(r.xMin/tex.width, r.yMax/tex.height),
					new Vector2(r.xMax/tex.width, r.yMin/tex.height)
				};
				mesh.RecalculateNormals();

				return mesh;
			}
			return null;
		}

		/// <summary>
		/// スプライトをメッシュにセット
		/// </summary>
		/// <param name="target"></param>
		/// <param name="sprite"></param>
		private void SetSpriteToMesh(GameObject target, Sprite sprite, MeshType type, int depth = 0)
		{
			MeshRenderer meshRenderer = target.GetComponent<MeshRenderer>();
			if (meshRenderer != null)
			{
				meshRenderer.material.mainTexture = sprite.texture;
				meshRenderer.useLightProbes = false;
				meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				meshRenderer.receiveShadows = false;
				meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
				meshRenderer.material.renderQueue += depth;
			}

			// The mesh for a type is built only once. A later sprite for the same type changes the
			// texture but keeps the first sprite's UV rect.
			if (meshs[(int)type] == null)
			{
				meshs[(int)type] = CreateMesh(sprite);
			}

			MeshFilter filter = target.GetComponent<MeshFilter>();
			if (filter != null)
			{
				// bindposeのメモリでリークが発生しているため、名称指定でロードして明示的にリークしないようにしておく
				filter.sharedMesh = meshs[(int)type];
				filter.sharedMesh.RecalculateBounds();
			}
		}

		/// <summary>
		/// 属性チップの作成
		/// 敵陣の候補チップ生成時に呼ばれる.
		/// </summary>
		/// <param name="parent"></param>
		/// <returns></returns>
		public GameObject CreateAttributeChip(Transform parent, int attribute, Vector3 offset)
		{
			if (attribute <= 0)
			{
				Debug.LogWarning("Attribute(" + attribute + ") is not correct.");
				return null;
			}
			if (prefabAttributes.Count == 0)
			{
				Debug.LogWarning("prefabAttributes is not set.");
				return null;
			}
			Sprite prefab = prefabAttributes[(attribute - 1) % prefabAttributes.Count];
			if (prefab == null)
			{
				Debug.LogWarning("prefab is not found.");
				return null;
			}

			GameObject obj = Singleton<BattleResourceManager>.Instance.GetPlane();
			// The mesh slot is attribute - 1 cast to MeshType, so attributes 1–3 map to ATTR_0 to
			// ATTR_2.
			SetSpriteToMesh(obj, prefab, (MeshType)(attribute - 1), AttributeChipDepth);
			obj.transform.position = offset;
			obj.transform.rotation = Quaternion.identity;
			obj.transform.Rotate(90, 45, 0);
			// Setting parent through the property keeps the world position just assigned from
			// offset.
			obj.transform.parent = parent;
			// The two-argument Vector3 leaves z at 0. The quad's vertices all have z = 0, so that
			// axis has no effect.
			obj.transform.localScale = new Vector3(0.89699996f, 0.89699996f);
			return obj;
		}

		/// <summary>
		/// 影の作成
		/// </summary>
		public GameObject CreateModelShadow(Transform parent, Vector3 offset)
		{
			GameObject obj = Singleton<BattleResourceManager>.Instance.GetPlane(); // plane
			SetSpriteToMesh(obj, prefabShadow, MeshType.SHADOW, ShadowDepth);
			obj.transform.position = offset;
			obj.transform.rotation = Quaternion.Euler(90, 0, 0); // 床に寝かせるための回転
			obj.transform.parent = parent;
			obj.transform.localScale = Vector3.one;
			return obj;
		}

		/// <summary>
		/// SectionEffect から 音を鳴らす
		/// </summary>
		/// <param name="effectObject"></param>
		public static EffectSoundController PlaySound(EffectObject effectObject, bool bIgnoreStop)
		{
			return PlaySound(effectObject.se, bIgnoreStop);
		}

		/// <summary>
		/// SectionEffect から 音を鳴らす
		/// </summary>
		/// <param name="sounds"></param>
		public static EffectSoundController PlaySound(List<SeProperty> sounds, bool bIgnoreStop)
		{
			if (sounds == null)
			{
				return null;
			}

			EffectSoundController seController = new EffectSoundController();

			foreach (var setting in sounds)
			{
				// Copies the element into a local so each scheduled closure keeps its own sound.
				SeProperty prop = setting;
				BattleManager.TimeWaitCoroutine(() =>
				{
					if (seController.IsStop)
					{
						return;
					}
					Singleton<BattleResourceManager>.Instance.PlaySE(prop.id);

				}, setting.time, bIgnoreStop);
			}

			return seController;
		}

		/// <summary>
		/// Shared flag between a PlaySound call and its scheduled sounds. Once stopped it stays
		/// stopped, because IsStop is never reset.
		/// </summary>
		public class EffectSoundController
		{
			public bool IsStop { get; private set; }

			public EffectSoundController()
			{
				IsStop = false;
			}

			public void StopSound()
			{
				// StopSE is called on the global resource manager, so it stops whatever sounds are
				// currently playing, not only those from this controller.
				Singleton<BattleResourceManager>.Instance.StopSE();
				IsStop = true;
			}
		}

		/// <summary>
		/// 表示・非表示の切り替え
		/// </summary>
		public void SetVisible(bool bVisible)
		{
			if (billboardUIRoot != null)
			{
				billboardUIRoot.SetActive(bVisible);
			}
		}

		/// <summary>
		/// デバッグ用テキスト取得
		/// </summary>
		public string GetDebugInfo()
		{
			string text = "Effect : ";
			if (battleEffectSpecial != null)
			{
				text += "Special ";
			}
			if (battleEffectBattleStart != null)
			{
				text += "BattleStart ";
			}
			if (battleEffectRoundClear != null)
			{
				text += "RoundClear ";
			}
			if (battleEffectBattleClear != null)
			{
				text += "BattleClear ";
			}
			return text;
		}

		/// <summary>
		/// Drops references and clears the collections. Meshes made with new Mesh are not freed
		/// with the GameObject, so each cached mesh is destroyed explicitly.
		/// </summary>
		private void OnDestroy()
		{
			billboardUIRoot = null;
			rideEnergyUIRoot = null;
			effectRoot = null;

			gaugeUIRoot = null;
			prefabHpGauge = null;
			dicHpGauge.Clear();
			dicHpGauge = null;
			prefabSpActionGauge = null;
			dicSpActionGauge.Clear();
			dicSpActionGauge = null;
			prefabNumber = null;

			prefabRideEnergy = null;

			prefabEffectSpecial = null;
			prefabEffectCombo = null;
			prefabEffectRoundClear = null;
			prefabEffectBattleClear = null;
			prefabFade = null;
			prefabLevelUpParam = null;

			prefabRiderAppear = null;
			prefabEnemyAppear = null;
			prefabSpecialAreas = null;
			prefabAttributes = null;
			prefabShadow = null;

			prefabDropContainers.Clear();
			prefabDropContainers = null;

			specialAreaList.Clear();
			specialAreaList = null;

			prefabSupportAppear = null;

			baseDestructionObj = null;

			battleEffectSpecial = null;
			battleEffectBattleClear = null;
			battleEffectRoundClear = null;

			foreach (var mesh in meshs)
			{
				Destroy(mesh);
			}
		}
	}
}
