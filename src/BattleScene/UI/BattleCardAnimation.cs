/*
 * Drives the visual effects of one battle card: a MonoBehaviour that owns up to five effect
 * groups, each bound to a serialized root object and keyed by AnimationGroup. PlayAnimation maps
 * an AnimationType to its group and hands it to that group's shared base class. The base stops
 * whatever the group was playing, resets its objects and starts a coroutine chosen by the
 * subclass. Some coroutines tween objects directly with iTween on unscaled time; others only pass
 * objects to the shared BattleCardAnimationSync, which must be set through SetCardAnimationSync
 * before any play or stop. The gauge group exists only after AddGaugeAnimation has been called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BattleScene.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace BattleScene.UI
{
	/// <summary>
	/// MagiaCard用アニメーションコンポーネント
	/// </summary>
	public class BattleCardAnimation : MonoBehaviour
	{
		/// <summary>アニメーショングループ列挙</summary>
		public enum AnimationGroup
		{
			/// <summary>
			/// Never added to dicAnimationGroups. GetAnimationGroup returns it only for a type
			/// missing from its switch, and the dictionary lookup in PlayAnimation then throws
			/// KeyNotFoundException.
			/// </summary>
			Invalid = 0, //!< 無効

			Life, //!< ライフ状態
			SpecialSkill, //!< 必殺技状態
			SecondarySkill, //!< 対象カード状態
			Level, //!< レベルアップ状態
			Gauge, //!< ゲージ状態
		}

		/// <summary>アニメーションタイプ列挙</summary>
		public enum AnimationType
		{
			/// <summary>
			/// Each value must belong to one group in GetAnimationGroup and have a case in that
			/// group's PlayAnimationSelector. A value without a group throws on lookup. A value
			/// without a selector case only runs the stop-and-reset and then reports true.
			/// </summary>
			CardReadyIn, //!< カード準備完了

			CardReadyLoop, //!< カード準備完了メインループ

			Close, //!< カードを閉じる
			Danger, //!< ダメージ時

			Death, //!< カード死亡

			LevelUp, //!< レベルアップ回復
			LevelUpStart, //!< レベルアップ開始
			LevelUpWait, //!< レベルアップ待機

			Open, //!< カードを開く

			SpecialSkillSetup, //!< 必殺技セットアップ完了
			SpecialSkillSetupReady, //!< 必殺技セットアップ準備

			SecondarySkillSetup, //!< 対象カード選択完了
			SecondarySkillWait, //!< 対象カード待機

			GaugeLevelLow, //!< ゲージレベル低パターン
			GaugeLevelHigh, //!< ゲージレベル高パターン
			GaugeLevelMax, //!< ゲージレベル満タンパターン
		}

		/// <summary>ゲージカラー列挙</summary>
		public enum GaugeColor
		{
			/// <summary>
			/// GaugeAnimation's constructor appends the value's name to the child object name it
			/// searches for, so renaming a value changes which Orb child is found.
			/// </summary>
			Red, //!< 赤
			Green, //!< 緑
			Blue, //!< 青

		}

		//	各グループのルートオブジェクト
		[SerializeField]
		private GameObject LifeGroupRoot;
		[SerializeField]
		private GameObject SpecialSkillGroupRoot;
		[SerializeField]
		private GameObject SecondarySkillGroupRoot;
		[SerializeField]
		private GameObject LevelGroupRoot;
		/// <summary>
		/// Read only when AddGaugeAnimation runs. The other four roots are searched by the group
		/// constructors in Awake.
		/// </summary>
		[SerializeField]
		private GameObject GaugeGroupRoot;

		//	カードアニメーション同期
		private BattleCardAnimationSync cardAnimationSync;

		//	アニメーショングループ
		private Dictionary<AnimationGroup, AnimationGroupBase> dicAnimationGroups = new Dictionary<AnimationGroup, AnimationGroupBase>();

		/// <summary>初期化</summary>
		private void Awake()
		{
			// Each constructor searches its root for named children at once, so the four roots
			// must be assigned before Awake. Gauge is left out here and is added by
			// AddGaugeAnimation.
			dicAnimationGroups.Add(AnimationGroup.Life, new LifeAnimation(this, LifeGroupRoot));
			dicAnimationGroups.Add(AnimationGroup.SpecialSkill, new SpecialSkillAnimation(this, SpecialSkillGroupRoot));
			dicAnimationGroups.Add(AnimationGroup.SecondarySkill, new SecondarySkillAnimation(this, SecondarySkillGroupRoot));
			dicAnimationGroups.Add(AnimationGroup.Level, new LevelAnimation(this, LevelGroupRoot));
		}

		/// <summary>破棄</summary>
		private void OnDestroy()
		{
			// StopAnimation is not called here, so any pending completion callbacks are dropped
			// with the groups when the dictionary is cleared, without being invoked.
			LifeGroupRoot = null;
			SpecialSkillGroupRoot = null;
			SecondarySkillGroupRoot = null;
			LevelGroupRoot = null;
			GaugeGroupRoot = null;
			cardAnimationSync = null;
			dicAnimationGroups.Clear();
		}

		/// <summary>カードアニメーション同期の設定</summary>
		public void SetCardAnimationSync(BattleCardAnimationSync cardAnimationSync)
		{
			// Must run before any PlayAnimation or StopAnimation. Every group's StopAnimation
			// dereferences this field, and each play calls StopAnimation first.
			this.cardAnimationSync = cardAnimationSync;
		}

		/// <summary>ゲージアニメーションの追加</summary>
		public void AddGaugeAnimation(GaugeColor color)
		{
			// Dictionary.Add throws ArgumentException on a second call, so the gauge group can be
			// added only once per component. The color fixes which Orb child it binds, and it
			// cannot be changed afterwards. GaugeGroupRoot must be assigned, because the
			// constructor searches it.
			dicAnimationGroups.Add(AnimationGroup.Gauge, new GaugeAnimation(this, GaugeGroupRoot, color));
		}

		/// <summary>アニメーション再生</summary>
		public void PlayAnimation(AnimationType type, Action<bool> action = null)
		{
			// Example: Danger maps to Life, so playing it stops whatever the life group was
			// running, such as CardReadyLoop, before it starts. Types in different groups run side
			// by side. Any Gauge type played before AddGaugeAnimation throws KeyNotFoundException
			// here.
			AnimationGroup group = GetAnimationGroup(type);
			// action receives true when the operator coroutine finishes on its own. It receives
			// false when the group is stopped, or when the group is played again first.
			dicAnimationGroups[group].PlayAnimation(type, action);
		}

		/// <summary>アニメーション停止</summary>
		public void StopAnimation(AnimationGroup animGroup)
		{
			// Takes a group rather than a type, so it ends whichever type that group is running
			// and calls its pending callback with false. A group that was never added throws
			// KeyNotFoundException.
			dicAnimationGroups[animGroup].StopAnimation();
		}

		/// <summary>アニメーションタイプからグループを取得</summary>
		private AnimationGroup GetAnimationGroup(AnimationType type)
		{
			AnimationGroup group = AnimationGroup.Invalid;
			switch (type)
			{
				case AnimationType.CardReadyIn:
				case AnimationType.CardReadyLoop:
				case AnimationType.Close:
				case AnimationType.Danger:
				case AnimationType.Death:
				case AnimationType.Open:
					group = AnimationGroup.Life;
					break;
				case AnimationType.SpecialSkillSetup:
				case AnimationType.SpecialSkillSetupReady:
					group = AnimationGroup.SpecialSkill;
					break;
				case AnimationType.SecondarySkillSetup:
				case AnimationType.SecondarySkillWait:
					group = AnimationGroup.SecondarySkill;
					break;
				case AnimationType.LevelUp:
				case AnimationType.LevelUpStart:
				case AnimationType.LevelUpWait:
					group = AnimationGroup.Level;
					break;
				case AnimationType.GaugeLevelLow:
				case AnimationType.GaugeLevelHigh:
				case AnimationType.GaugeLevelMax:
					group = AnimationGroup.Gauge;
					break;
			}
			return group;
		}

		#region Animation Group Base
		/// <summary>アニメーショングループ用ベース</summary>
		public class AnimationGroupBase
		{
			/// <summary>アニメーションオペレーター</summary>
			protected delegate IEnumerator AnimationOperator();

			//	定数
			public static readonly Vector3 InitialScaleValue = new Vector3(1.0f, 1.0f, 1.0f); //!< 初期スケール値
			/// <summary>
			/// White with zero alpha. The play coroutines use it as a reset so that their fades
			/// start from invisible.
			/// </summary>
			public static readonly Color InitialColorHiddenValue = new Color(1.0f, 1.0f, 1.0f, 0.0f); //!< 初期色・不可視値
			public static readonly Color InitialColorVisibleValue = new Color(1.0f, 1.0f, 1.0f, 1.0f); //!< 初期色・可視値
			//	親
			protected BattleCardAnimation parent;
			//	オブジェクト
			protected GameObject rootObject;

			//	コルーチン
			private Coroutine currentCoroutine;
			//	終了したときの呼び出し処理
			private Action<bool> OnAnimationCompleted;

			/// <summary>コンストラクタ</summary>
			public AnimationGroupBase(BattleCardAnimation parent, GameObject root)
			{

				// The parent hosts every coroutine this group starts, so they all run on the
				// BattleCardAnimation component and stop with it. Nested classes can read the
				// parent's private cardAnimationSync.
				this.parent = parent;
				rootObject = root;
			}

			/// <summary>デストラクタ</summary>
			~AnimationGroupBase()
			{
				// Runs only when the garbage collector finalizes the object. It clears references
				// and stops nothing.
				currentCoroutine = null;
				OnAnimationCompleted = null;
				rootObject = null;
				parent = null;
			}

			/// <summary>アニメーション再生</summary>
			public void PlayAnimation(AnimationType type, Action<bool> action)
			{
				//	アニメーションの停止
				StopAnimation();

				//	終了時の処理を保存
				OnAnimationCompleted = action;

				//	アニメーション再生コルーチンの実行
				parent.StartCoroutine(PlayAnimationCoroutine(type));
			}
			//--------------------------------------------------------------------	
			/// <summary>アニメーション再生コルーチン</summary>
			private IEnumerator PlayAnimationCoroutine(AnimationType type)
			{
				//	アニメーションオペレーターのチェック
				AnimationOperator animationOperator = PlayAnimationSelector(type);
				// A null operator skips straight to the completion code below, so an unmatched
				// type still reports true after the group has been reset.
				if (animationOperator != null)
				{
					//	アニメーション用コルーチンの実行
					Coroutine operatorCoroutine;
					// StartCoroutine runs the operator up to its first yield before returning, and
					// only then is its handle stored in currentCoroutine. The outer coroutine
					// executing this line is never stored, so StopAnimation cannot stop it
					// directly.
					yield return operatorCoroutine = currentCoroutine = parent.StartCoroutine(animationOperator());

					//	停止または再生し直された場合は何もしない
					if (currentCoroutine != operatorCoroutine)
					{
						// StopAnimation sets currentCoroutine to null and a replay overwrites it,
						// so a mismatch means another call now owns the callback. Leaving here
						// keeps a stale run from clearing the new handle or invoking the new
						// callback.
						yield break;
					}
				}

				//	コルーチン終了
				currentCoroutine = null;

				//	アニメーション終了時の呼び出し処理があった場合は実行
				if (OnAnimationCompleted != null)
				{
					// The callback is copied and cleared before it is invoked. A callback that
					// starts a new animation on this group can then store its own callback without
					// it being wiped afterwards.
					Action<bool> callback = OnAnimationCompleted;
					OnAnimationCompleted = null;
					callback(true);
				}
			}

			/// <summary>アニメーションオペレーター取得</summary>
			protected virtual AnimationOperator PlayAnimationSelector(AnimationType type)
			{
				//	オペレーターが存在しない場合は何もしない
				return null;
			}
			//--------------------------------------------------------------------	
			/// <summary>現在のコルーチン参照を取得</summary>
			protected Coroutine GetCurrentCoroutine()
			{
				// Death and LevelUpWait poll this through WaitUntil. While their operator runs it
				// becomes null only in StopAnimation, because the outer coroutine clears it only
				// after the operator has ended. Those two effects therefore hold until they are
				// stopped or replayed.
				return (currentCoroutine);
			}
			//--------------------------------------------------------------------	
			/// <summary>アニメーション停止</summary>
			public void StopAnimation()
			{
				//	アニメーション同期の停止
				parent.cardAnimationSync.StopAnimation(this);

				//	iTweenの停止
				iTween.Stop(rootObject, true);

				//	初期化時は必ず非表示
				//	パーティクル関係はそのままでは非表示になってくれないので
				//	アクティブを全て落とす
				foreach (Transform child in rootObject.transform)
				{
					// Only the root's direct children are switched off, not deeper descendants.
					// This runs at the start of every PlayAnimation, so each animation begins from
					// a hidden group and must turn on what it needs.
					child.gameObject.SetActive(false);
				}

				//	コルーチンの停止
				if (currentCoroutine != null)
				{
					// Stops only the operator coroutine. Any outer PlayAnimationCoroutine waiting
					// on it is left to the handle check after its yield.
					parent.StopCoroutine(currentCoroutine);
					currentCoroutine = null;
				}

				//	アニメーション終了時の呼び出し処理があった場合は実行
				if (OnAnimationCompleted != null)
				{
					//	呼び出し処理
					Action<bool> callback = OnAnimationCompleted;
					//	呼び出し処理のクリア
					OnAnimationCompleted = null;
					//	今回は　実行完了によらず　呼び出しを実行する
					callback(false);
				}
			}			
			//////////////////////////////////////////////////////////////////////	
			//////////////////////////////////////////////////////////////////////	
			//////////////////////////////////////////////////////////////////////		
		}
		#endregion		
		
		#region Life Animation
		/// <summary>ライフアニメーション</summary>
		private class LifeAnimation : BattleCardAnimation.AnimationGroupBase
		{
			/// <summary>ライフグループオブジェクト</summary>
			private enum LifeGroupObject
			{
				/// <summary>
				/// Each value is looked up by its string in LifeGroupObjectNames. A value whose
				/// child is not found under the root is left out of lifeGroupObjects, and indexing
				/// it later throws KeyNotFoundException.
				/// </summary>
				LightFrame, //!< ライトフレーム
				LightFrame2, //!< ライトフレーム2
				LightFrame3, //!< ライトフレーム3

				GaugeLight, //!< ゲージライト
				GaugeFlash, //!< ゲージフラッシュ

				DangerFrame, //!< ダンジャーフレーム
				DangerFlash, //!< ダンジャーフラッシュ
				DangerLight, //!< ダンジャーライト

				/// <summary>
				/// Listed from top to bottom. PlayCardClose, PlayCardDeath and PlayCardOpen build
				/// their arrays in this order and rely on it for positions and for which shutters
				/// shake.
				/// </summary>
				ShutterTop, //!< シャッタートップ
				ShutterMiddle1, //!< シャッターミドル1
				ShutterMiddle2, //!< シャッターミドル2
				ShutterMiddle3, //!< シャッターミドル3
				ShutterMiddle4, //!< シャッターミドル4
				ShutterMiddle5, //!< シャッターミドル5
				ShutterMiddle6, //!< シャッターミドル6
				ShutterBottom, //!< シャッターボトム

			}
			/// <summary>ライフグループオブジェクト名称マッピング</summary>
			private static readonly Dictionary<LifeGroupObject, string> LifeGroupObjectNames = new Dictionary<LifeGroupObject, string>()
			{
				{ LifeGroupObject.LightFrame, "LightFrame" }, //!< ライトフレーム
				{ LifeGroupObject.LightFrame2, "LightFrame2" }, //!< ライトフレーム2
				{ LifeGroupObject.LightFrame3, "LightFrame3" }, //!< ライトフレーム3

				{ LifeGroupObject.GaugeLight, "GaugeLight" }, //!< ゲージライト
				{ LifeGroupObject.GaugeFlash, "GaugeFlash" }, //!< ゲージフラッシュ

				{ LifeGroupObject.DangerFrame, "DangerFrame" }, //!< ダンジャーフレーム
				{ LifeGroupObject.DangerFlash, "DangerFlash" }, //!< ダンジャーフラッシュ
				{ LifeGroupObject.DangerLight, "DangerLight" }, //!< ダンジャーライト

				{ LifeGroupObject.ShutterTop, "ShutterTop" }, //!< シャッタートップ
				{ LifeGroupObject.ShutterMiddle1, "ShutterMiddle1" }, //!< シャッターミドル1
				{ LifeGroupObject.ShutterMiddle2, "ShutterMiddle2" }, //!< シャッターミドル2
				{ LifeGroupObject.ShutterMiddle3, "ShutterMiddle3" }, //!< シャッターミドル3
				{ LifeGroupObject.ShutterMiddle4, "ShutterMiddle4" }, //!< シャッターミドル4
				{ LifeGroupObject.ShutterMiddle5, "ShutterMiddle5" }, //!< シャッターミドル5
				{ LifeGroupObject.ShutterMiddle6, "ShutterMiddle6" }, //!< シャッターミドル6
				{ LifeGroupObject.ShutterBottom, "ShutterBottom" }, //!< シャッターボトム

			};

			//	シャッター初期Y位置
			private const float ShutterTopInitialPositionY = 74.0f; //!< シャッタートップY初期値
			/// <summary>
			/// Index i in the shutter arrays gets local y 74 + (-20 × i). ShutterTop sits at 74,
			/// ShutterMiddle1 at 54, and so on, and ShutterBottom (i = 7) at -66.
			/// </summary>
			private const float ShutterPositionYOffset = -20.0f; //!< シャッター座標Yオフセット
			//	カードが準備完了状態のループ処理開始時のゲージ処理初期値
			private const float PlayCardReadyInGaugeLightInitialAlpha = 0.8f; //!< カードゲージライト透明度初期値
			/// <summary>
			/// Start x for GaugeLight. PlayCardReadyIn moves it to 45.5, a 62-unit sweep over 0.6
			/// s, and keeps its y and z.
			/// </summary>
			private const float PlayCardReadyInGaugeLightInitialPositionX = -16.5f; //!< カードゲージライト座標初期値X
			//	カードが準備完了状態のループ処理開始時のゲージ処理移動終了値
			private const float PlayCardReadyInGaugeLightMoveToValue = 45.5f; //!< カードゲージライト移動終了値
			private const float PlayCardReadyInGaugeFlashColorToValue = 0.8f; //!< カードゲージフラッシュ色変更値
			/// <summary>
			/// Shared by the GaugeLight sweep and the GaugeFlash fade-in, which start together and
			/// so finish together at 0.6 s.
			/// </summary>
			private const float PlayCardReadyInGaugeEffectTime = 0.6f; //!< カードゲージ演出時間
			//	カードが準備完了状態のループ処理のフェードイン・アウト時間
			private const float PlayCardReadyInFadeInOutTime = 0.2f; //!< カードフェードインアウト時間
			//	カードが準備完了状態のループ処理のフレームスケール終了値
			private const float PlayCardReadyInLightFrameScaleToValue = 1.3f; //!< カードライトフレームスケール終了値
			//	カードが準備完了状態の光演出時間
			private const float PlayCardReadyInLightFrameTime = 1.8f; //!< カードライトフレーム演出時間

			//	カードが危険状態のエフェクトの輝度終了値
			private const float PlayCardDangerLightColorToValue = 0.7f; //!< カード危険状態エフェクト輝度終了値
			//	カードが危険状態のエフェクトのフェードイン・アウト時間
			private const float PlayCardDangerFadeInOutTime = 0.5f; //!< カード危険状態エフェクト演出時間

			//	カードが閉じるのシャッター処理の下降時間
			private const float PlayCardCloseShutterDownTime = 0.03f; //!< カードシャッター下降時間
			//	カードが閉じるのシャッター処理の揺れバリエーション
			private const float PlayCardCloseShutterShakeVariation = 0.02f; //!< カードシャッター揺れて移動量
			//	カードが閉じるのシャッター処理の揺れ時間
			private const float PlayCardCloseShutterShakeTime = 0.6f; //!< カードシャッター揺れ時間
			//	カード閉じるアニメーションの揺らす対象の数
			private const int PlayCardShutterShakeTargetCount = 3; //!< カードシャッター揺れる対象の数

			//	カードが開くのシャッター処理の上昇時間
			private const float PlayCardOpenShutterUpTime = 0.03f; //!< カードシャッター上昇時間


			/// <summary>
			/// Filled once by the constructor. The play coroutines index it directly with no
			/// presence check.
			/// </summary>
			private Dictionary<LifeGroupObject, GameObject> lifeGroupObjects = new Dictionary<LifeGroupObject, GameObject>();

			/// <summary>
			/// Example for "GaugeFlash": GetComponentsInChildren(true) lists the root and every
			/// descendant, active or not, and Find checks each one's direct children for that name.
			/// The first hit wins, so a second object with the same name elsewhere under the root
			/// is ignored. Each key is tried once, so Add never sees a duplicate key.
			/// </summary>
			public LifeAnimation(BattleCardAnimation parent, GameObject root) : base(parent, root)
			{
				//	ゲームオブジェクトの取得
				foreach (KeyValuePair<LifeGroupObject, string> obj in LifeGroupObjectNames)
				{
					//	非アクティブなオブジェクトも含めて、子オブジェクトを再帰的に探す（これだけで見つけてくれる）
					Transform[] childs = rootObject.GetComponentsInChildren<Transform>(true);
					foreach (Transform child in childs)
					{
						Transform target = child.Find(obj.Value);
						if (target != null)
						{
							lifeGroupObjects.Add(obj.Key, target.gameObject);
							// Ends the search for this name only; the outer loop goes on to the
							// next name.
							break;
						}
					}
				}
			}

			/// <summary>デストラクタ</summary>
			~LifeAnimation()
			{
				lifeGroupObjects.Clear();
				lifeGroupObjects = null;
			}

			/// <summary>アニメーションオペレーター取得</summary>
			protected override AnimationOperator PlayAnimationSelector(AnimationType type)
			{
				//	アニメーションタイプ分岐
				switch (type)
				{
					// ReadyLoop and Danger only hand objects to cardAnimationSync and end at once,
					// so their callback gets true as soon as they hand off, not when any visible
					// effect ends. Death holds until it is stopped.
					case AnimationType.CardReadyLoop:
						return PlayCardReadyLoop;
					case AnimationType.CardReadyIn:
						return PlayCardReadyIn;
					case AnimationType.Danger:
						return PlayCardDanger;
					case AnimationType.Close:
						return PlayCardClose;
					case AnimationType.Death:
						return PlayCardDeath;
					case AnimationType.Open:
						return PlayCardOpen;
				}

				//	アニメーションタイプにマッチしたオペレーターがない場合はnull
				return null;
			}
			//--------------------------------------------------------------------	
			/// <summary>カードアニメーション・準備完了（ループ）を再生</summary>
			private IEnumerator PlayCardReadyLoop()
			{
				///	外枠光エフェクト処理
				//	外枠光オブジェクトを取得
				var lightFrameObj = lifeGroupObjects[LifeGroupObject.LightFrame];
				//	再生パラメーター
				var animParam = new BattleCardAnimationSync.PlayCardReadyLoopParam(this, lightFrameObj);
				//	同期アニメーション再生
				parent.cardAnimationSync.PlayAnimation(animParam);

				// Ending here lets PlayAnimationCoroutine report completion immediately. The param
				// carries this group so that cardAnimationSync can be told later which group to
				// stop.
				yield break;
			}

			/// <summary>カードアニメーション・準備完了（イン）を再生</summary>
			private IEnumerator PlayCardReadyIn()
			{
				//	背景光オブジェクトの取得
				var lightFrameObjs = new GameObject[]
					{
						lifeGroupObjects[LifeGroupObject.LightFrame],
						lifeGroupObjects[LifeGroupObject.LightFrame2],
						lifeGroupObjects[LifeGroupObject.LightFrame3],
					};

				//	ゲージ演出用オブジェクトの取得
				var gaugeLight = lifeGroupObjects[LifeGroupObject.GaugeLight];
				var gaugeFlash = lifeGroupObjects[LifeGroupObject.GaugeFlash];

				//	各アニメーションオブジェクトの初期化
				foreach (var lightFrameObj in lightFrameObjs)
				{
					//	背景光をアクティブにする
					lightFrameObj.SetActive(true);

					//	初期化
					lightFrameObj.transform.localScale = InitialScaleValue;

					// Each frame starts at scale 1 and alpha 0, so the staggered fade-ins below
					// begin from invisible.
					var lightFrameImage = lightFrameObj.GetComponent<Image>();
					lightFrameImage.color = InitialColorHiddenValue;
				}

				//	背景ゲージの初期化
				gaugeLight.SetActive(true);
				// Only x is reset, and y and z keep their current values. The sweep below also
				// moves only x.
				gaugeLight.transform.localPosition = new Vector3(PlayCardReadyInGaugeLightInitialPositionX, gaugeLight.transform.localPosition.y, gaugeLight.transform.localPosition.z);
				Image gaugeLightImage = gaugeLight.GetComponent<Image>();
				// Unlike the flash, the gauge light starts visible at alpha 0.8 and fades out only
				// after the frame loop.
				gaugeLightImage.color = new Color(1.0f, 1.0f, 1.0f, PlayCardReadyInGaugeLightInitialAlpha);

				//	背景フラッシュ演出の初期化
				gaugeFlash.SetActive(true);
				gaugeFlash.transform.localScale = InitialScaleValue;
				Image gaugeFlashImage = gaugeFlash.GetComponent<Image>();
				gaugeFlashImage.color = InitialColorHiddenValue;

				//	１フレームを待機
				yield return null;

				//	アニメーション開始

				//	ゲージ・光演出開始
				iTween.MoveTo(gaugeLight, iTween.Hash(
								"x", PlayCardReadyInGaugeLightMoveToValue,
								"isLocal", true,
								"time", PlayCardReadyInGaugeEffectTime,
								"ignoretimescale", true)
						);

				//	フラッシュ演出開始
				iTween.ColorTo(gaugeFlash, iTween.Hash(
								"a", PlayCardReadyInGaugeFlashColorToValue,
								"time", PlayCardReadyInGaugeEffectTime,
								"ignoretimescale", true)
						);

				//	外枠光のエフェクト
				foreach (var lightFrameObj in lightFrameObjs)
				{
					//	光演出開始
					iTween.ColorTo(lightFrameObj, iTween.Hash(
								"a", 1.0f,
								"time", PlayCardReadyInFadeInOutTime,
								"ignoretimescale", true)
						);

					//	フェードイン演出待機
					yield return new BattleGameTimeController.BattleWaitForSecond(PlayCardReadyInFadeInOutTime, BattleGameTimeController.BattleWaitForSecond.Type.UnScaled);

					//	外枠拡大の開始
					iTween.ScaleTo(lightFrameObj, iTween.Hash(
								"x", PlayCardReadyInLightFrameScaleToValue,
								"y", PlayCardReadyInLightFrameScaleToValue,
								"time", PlayCardReadyInLightFrameTime,
								"easetype", iTween.EaseType.easeOutCirc,
								"ignoretimescale", true)
						);
					// The scale to 1.3 and the fade to 0 share 1.8 s and easeOutCirc, so each
					// frame grows as it vanishes. The frames start fading in at 0, 0.2 and 0.4 s
					// and start this at 0.2, 0.4 and 0.6 s. The last one therefore ends at 2.4 s,
					// which is where the final 1.8 s wait ends.
					iTween.ColorTo(lightFrameObj, iTween.Hash(
								"a", 0.0f,
								"time", PlayCardReadyInLightFrameTime,
								"easetype", iTween.EaseType.easeOutCirc,
								"ignoretimescale", true)
						);
				}

				//	背景フェードアウト開始
				iTween.ColorTo(gaugeLight, iTween.Hash(
								"a", 0.0f,
								"time", PlayCardReadyInFadeInOutTime,
								"ignoretimescale", true)
						);
				// These 0.2 s fades start after the loop's three 0.2 s waits, at 0.6 s, just as
				// the 0.6 s gauge sweep and flash fade-in end.
				iTween.ColorTo(gaugeFlash, iTween.Hash(
								"a", 0.0f,
								"time", PlayCardReadyInFadeInOutTime,
								"ignoretimescale", true)
						);

				//	外枠光の演出終了時間待機
				yield return new BattleGameTimeController.BattleWaitForSecond(PlayCardReadyInLightFrameTime, BattleGameTimeController.BattleWaitForSecond.Type.UnScaled);
			}

			/// <summary>カードアニメーション・危険を再生</summary>
			private IEnumerator PlayCardDanger()
			{
				//	危険状態のフレームの演出

				//	危険態オブジェクトの取得
				var frame = lifeGroupObjects[LifeGroupObject.DangerFrame];
				var flash = lifeGroupObjects[LifeGroupObject.DangerFlash];
				var light = lifeGroupObjects[LifeGroupObject.DangerLight];

				//	危険状態アニメーションパラメーターの生成
				var param = new BattleCardAnimationSync.PlayCardDangerParam(this, frame, flash, light);

				//	危険状態を再生
				parent.cardAnimationSync.PlayAnimation(param);

				yield break;
			}
				

			/// <summary>カードアニメーション・クローズを再生</summary>
			private IEnumerator PlayCardClose()
			{
				//	取得シャッター配列
				var shutters = new GameObject[]
					{
						lifeGroupObjects[LifeGroupObject.ShutterTop],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle1],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle2],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle3],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle4],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle5],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle6],
						lifeGroupObjects[LifeGroupObject.ShutterBottom],
					};

				//	シャッターを非表示にして指定位置へ
				for (int i = 0; i < shutters.Length; i++)
				{
					// Each shutter is hidden before it is moved, so nothing shows at the reset
					// positions until the stagger below reveals them.
					shutters[i].SetActive(false);
					shutters[i].transform.localPosition = new Vector3(shutters[i].transform.localPosition.x, ShutterTopInitialPositionY + ShutterPositionYOffset * i, shutters[i].transform.localPosition.z);
				}

				//	１フレーム待機
				yield return null;

				//	シャッターを順に降ろしていく
				foreach (var shutter in shutters)
				{
					// Eight shutters at 0.03 s each appear from top to bottom in about 0.24 s.
					shutter.SetActive(true);
					yield return new BattleGameTimeController.BattleWaitForSecond(PlayCardCloseShutterDownTime, BattleGameTimeController.BattleWaitForSecond.Type.UnScaled);
				}

				//	シャッター揺れ処理を実行
				for (int i = (shutters.Length - PlayCardShutterShakeTargetCount); i < shutters.Length; i++)
				{
					// The loop starts at 8 - 3 = 5, so ShutterMiddle5, ShutterMiddle6 and
					// ShutterBottom shake by 0.02 in y for 0.6 s. The wait below uses the same 0.6
					// s.
					iTween.ShakePosition(shutters[i], iTween.Hash(
								"y", PlayCardCloseShutterShakeVariation,
								"time", PlayCardCloseShutterShakeTime,
								"ignoretimescale", true)
					);
				}

				//	アニメーションシーケンス終了の待機
				yield return new BattleGameTimeController.BattleWaitForSecond(PlayCardCloseShutterShakeTime, BattleGameTimeController.BattleWaitForSecond.Type.UnScaled);
			}

			/// <summary>カードアニメーション・死亡を再生</summary>
			private IEnumerator PlayCardDeath()
			{
				//	取得シャッター配列
				var shutters = new GameObject[]
					{
						lifeGroupObjects[LifeGroupObject.ShutterTop],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle1],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle2],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle3],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle4],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle5],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle6],
						lifeGroupObjects[LifeGroupObject.ShutterBottom],
					};

				//	シャッターを表示して指定位置へ
				for (int i = 0; i < shutters.Length; i++)
				{
					// Death shows the closed stack at once, with no tween or stagger. It then
					// waits until GetCurrentCoroutine returns null, which only StopAnimation
					// causes while it runs. The stack stays shown, and completion is reported as
					// false when the group is stopped or replayed.
					shutters[i].SetActive(true);
					shutters[i].transform.localPosition = new Vector3(shutters[i].transform.localPosition.x, ShutterTopInitialPositionY + ShutterPositionYOffset * i, shutters[i].transform.localPosition.z);
				}

				//	完全にアニメーションが終わるまでは待つ
				yield return new WaitUntil(() => GetCurrentCoroutine() == null);
			}

			/// <summary>カードアニメーション・オープンを再生</summary>
			private IEnumerator PlayCardOpen()
			{
				//	取得シャッター配列
				var shutters = new GameObject[]
					{
						lifeGroupObjects[LifeGroupObject.ShutterTop],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle1],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle2],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle3],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle4],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle5],
						lifeGroupObjects[LifeGroupObject.ShutterMiddle6],
						lifeGroupObjects[LifeGroupObject.ShutterBottom],
					};

				//	シャッターを表示して指定位置へ
				for (int i = 0; i < shutters.Length; i++)
				{
					// All shutters are first shown in their closed positions, so Open works
					// whether or not Close ran before. The reset in PlayAnimation has just hidden
					// them.
					shutters[i].SetActive(true);
					shutters[i].transform.localPosition = new Vector3(shutters[i].transform.localPosition.x, ShutterTopInitialPositionY + ShutterPositionYOffset * i, shutters[i].transform.localPosition.z);
				}

				//	１フレーム待機
				yield return null;

				//	シャッターを順に上げていく
				Array.Reverse(shutters);
				// After Array.Reverse the loop hides ShutterBottom first and ShutterTop last, 0.03
				// s apart, so all eight are gone after about 0.24 s.
				foreach (var shutter in shutters)
				{
					shutter.SetActive(false);
					yield return new BattleGameTimeController.BattleWaitForSecond(PlayCardOpenShutterUpTime, BattleGameTimeController.BattleWaitForSecond.Type.UnScaled);
				}
			}
			//////////////////////////////////////////////////////////////////////	
			//////////////////////////////////////////////////////////////////////	
			//////////////////////////////////////////////////////////////////////		
		}
		#endregion
		#region Special Skill Animation
		/// <summary>必殺技アニメーション</summary>
		private class SpecialSkillAnimation : BattleCardAnimation.AnimationGroupBase
		{
			/// <summary>スキルグループオブジェクト</summary>
			private enum SkillGroupObject
			{
				/// <summary>
				/// PlayCardSetupReady animates SpecialAttack and SpecialAttack2 together.
				/// PlayCardSetup passes only SpecialAttack and the pointer to cardAnimationSync.
				/// </summary>
				SpecialAttack, //!< 必殺技１
				SpecialAttack2, //!< 必殺技２
				SpecialAttackPointer, //!< 必殺技ポインタ
			}
			/// <summary>スキルグループオブジェクト名称マッピング</summary>
			private static readonly Dictionary<SkillGroupObject, string> SkillGroupObjectNames = new Dictionary<SkillGroupObject, string>()
			{
				{ SkillGroupObject.SpecialAttack, "SpecialAttack" }, //!< 必殺技１
				{ SkillGroupObject.SpecialAttack2, "SpecialAttack2" }, //!< 必殺技２
				{ SkillGroupObject.SpecialAttackPointer, "SpecialAttackPointer" }, //!< 必殺技ポインタ
			};
			//	必殺技用画像初期スケール
			private static readonly Vector3 _playCardSetupReadyInitialScale = new Vector3(1.8f, 1.8f, 0.0f); //!< カード用セットアップ開始時スケール初期値
			//	必殺技のフェードイン時間
			private const float _playCardSetupReadyAlphaInTime = 0.8f; //!< カード用セットアップ開始時透明度上昇時間
			//	必殺技のそれぞれのスケール待機時間
			private const float _playCardSetupReadyDelayTime = 0.2f; //!< カード用セットアップ開始時スケール遅延時間

			private Dictionary<SkillGroupObject, GameObject> skillGroupObjects = new Dictionary<SkillGroupObject, GameObject>();

			/// <summary>
			/// Uses the same name search as LifeAnimation: the first match of each name among the
			/// direct children of the root or of any descendant, inactive ones included.
			/// </summary>
			public SpecialSkillAnimation(BattleCardAnimation parent, GameObject root) : base(parent, root)
			{
				//	ゲームオブジェクトの取得
				foreach (KeyValuePair<SkillGroupObject, string> obj in SkillGroupObjectNames)
				{
					//	非アクティブなオブジェクトも含めて、子オブジェクトを再帰的に探す（これだけで見つけてくれる）
					Transform[] childs = rootObject.GetComponentsInChildren<Transform>(true);
					foreach (Transform child in childs)
					{
						Transform target = child.Find(obj.Value);
						if (target != null)
						{
							skillGroupObjects.Add(obj.Key, target.gameObject);
							break;
						}
					}
				}
			}

			/// <summary>デストラクタ</summary>
			~SpecialSkillAnimation()
			{
				skillGroupObjects.Clear();
				skillGroupObjects = null;
			}

			/// <summary>アニメーションオペレーター取得</summary>
			protected override AnimationOperator PlayAnimationSelector(AnimationType type)
			{
				//	アニメーションタイプ分岐
				switch (type)
				{
					case AnimationType.SpecialSkillSetupReady:
						return PlayCardSetupReady;
					case AnimationType.SpecialSkillSetup:
						return PlayCardSetup;
				}

				//	アニメーションタイプにマッチしたオペレーターがない場合はnull
				return null;
			}
			//--------------------------------------------------------------------	
			/// <summary>カードアニメーション・セットアップ準備完了を再生</summary>
			private IEnumerator PlayCardSetupReady()
			{
				//	両スペシャルアタック画像ゲームオブジェクトの取得
				var specialAttacks = new GameObject[]
					{
					skillGroupObjects[SkillGroupObject.SpecialAttack],
					skillGroupObjects[SkillGroupObject.SpecialAttack2],
					};

				//	初期化
				foreach (var specialAttack in specialAttacks)
				{
					//	スペシャルアタックをアクティブにする
					specialAttack.SetActive(true);

					//	初期化
					specialAttack.transform.localScale = _playCardSetupReadyInitialScale;

					// The initial z scale is 0, and ScaleTo below sets only x and y. z therefore
					// stays 0 while x and y shrink from 1.8 to 1.
					var specialAtttackImage = specialAttack.GetComponent<Image>();
					specialAtttackImage.color = InitialColorHiddenValue;
				}

				//	１フレーム待機
				yield return null;

				//	アニメーション開始
				foreach (var obj in specialAttacks)
				{
					//	必殺技開くアニメーション開始
					iTween.ScaleTo(obj, iTween.Hash(
									"x", 1.0f,
									"y", 1.0f,
									"time", _playCardSetupReadyAlphaInTime,
									"easetype", iTween.EaseType.easeOutCirc,
									"ignoretimescale", true)
							);
					// Scale and fade share 0.8 s and easeOutCirc. The second image starts 0.2 s
					// after the first and ends at 1.0 s. The loop's two 0.2 s waits plus the final
					// 0.8 s wait end at 1.2 s, after both images have settled.
					iTween.ColorTo(obj, iTween.Hash(
									"a", 1.0f,
									"time", _playCardSetupReadyAlphaInTime,
									"easetype", iTween.EaseType.easeOutCirc,
									"ignoretimescale", true)
							);

					//	次の必殺技演出待機
					yield return new BattleGameTimeController.BattleWaitForSecond(_playCardSetupReadyDelayTime, BattleGameTimeController.BattleWaitForSecond.Type.UnScaled);
				}

				//	完全にアニメーションが終わるまで待つ
				yield return new BattleGameTimeController.BattleWaitForSecond(_playCardSetupReadyAlphaInTime, BattleGameTimeController.BattleWaitForSecond.Type.UnScaled);

			}

			/// <summary>カードアニメーション・セットアップを再生</summary>
			private IEnumerator PlayCardSetup()
			{
				//	必殺技用画像
				var specialInfo = skillGroupObjects[SkillGroupObject.SpecialAttack];
				//	必殺技ポインタ
				var specialPointer = skillGroupObjects[SkillGroupObject.SpecialAttackPointer];

				//	必殺技セットアップアニメーションパラメーターの生成
				var param = new BattleCardAnimationSync.PlayCardSetupParam(this, specialInfo, specialPointer);

				//	カードセットアップを再生
				parent.cardAnimationSync.PlayAnimation(param);

				// Completion fires once this returns, so SpecialSkillSetup reports true right
				// after the hand-off.
				yield break;
			}
			//////////////////////////////////////////////////////////////////////	
			//////////////////////////////////////////////////////////////////////	
			//////////////////////////////////////////////////////////////////////		
		}
		#endregion
		#region SecondarySkillAnimation
		/// <summary>対象スキルアニメーション</summary>
		private class SecondarySkillAnimation : BattleCardAnimation.AnimationGroupBase
		{
			/// <summary>スキルグループオブジェクト</summary>
			private enum SkillGroupObject
			{
				/// <summary>
				/// PlayCardWait hands LightFrame and Highlight to cardAnimationSync. PlayCardSetup
				/// tweens SecondarySkillPointer directly.
				/// </summary>
				LightFrame, //!< 外枠の光
				Highlight, //!< 外枠ハイライト
				SecondarySkillPointer, //!< 対象スキルポインタ
			}
			/// <summary>スキルグループオブジェクト名称マッピング</summary>
			private static readonly Dictionary<SkillGroupObject, string> SkillGroupObjectNames = new Dictionary<SkillGroupObject, string>()
			{
				{ SkillGroupObject.LightFrame, "LightFrame" }, //!< 外枠の光
				{ SkillGroupObject.Highlight, "Highlight" }, //!< 外枠ハイライト
				{ SkillGroupObject.SecondarySkillPointer, "SecondarySkillPointer" }, //!< 対象スキルポインタ
			};

			//	対象スキルポインタ初期座標値
			private const float PlayCardSetupMoveFromValue = 64.0f; //!< カードセットアップ移動開始値
			//	対象スキル選択した時の移動先
			private const float PlayCardSetupMoveToValue = 88.0f; //!< カードセットアップ移動終了値
			//	対象スキル選択した時の時間
			private const float PlayCardSetupMoveToTime = 1.0f; //!< カードセットアップ移動時間
			//	対象スキル選択した時のフェードイン・アウト演出時間
			private const float PlayCardSetupFadeInOutTime = 0.2f; //!< カードセットアップフェードインアウト時間


			//	初期値
			private static readonly Vector3 PlayCardSetupInitialPosition = new Vector3(0.0f, PlayCardSetupMoveFromValue, 0.0f); //!< カードセットアップ初期座標
			//	移動制御
			private static readonly Hashtable PlayCardSetupMoveToHash = iTween.Hash(
															"y", PlayCardSetupMoveToValue,
															"isLocal", true,
															"time", PlayCardSetupMoveToTime,
															"ignoretimescale", true);
			//	フェードイン
			private static readonly Hashtable PlayCardSetupFadeInHash = iTween.Hash(
															"a", 1.0f,
															"time", PlayCardSetupFadeInOutTime,
															"ignoretimescale", true);

			//	フェードアウト
			private static readonly Hashtable PlayCardSetupFadeOutHash = iTween.Hash(
															"a", 0.0f,
															"time", PlayCardSetupFadeInOutTime,
															"ignoretimescale", true);

			private Dictionary<SkillGroupObject, GameObject> skillGroupObjects = new Dictionary<SkillGroupObject, GameObject>();

			public SecondarySkillAnimation(BattleCardAnimation parent, GameObject root) : base(parent, root)
			{
				//	ゲームオブジェクトの取得
				foreach (KeyValuePair<SkillGroupObject, string> obj in SkillGroupObjectNames)
				{
					//	非アクティブなオブジェクトも含めて、子オブジェクトを再帰的に探す（これだけで見つけてくれる）
					Transform[] childs = rootObject.GetComponentsInChildren<Transform>(true);
					foreach (Transform child in childs)
					{
						Transform target = child.Find(obj.Value);
						if (target != null)
						{
							skillGroupObjects.Add(obj.Key, target.gameObject);
							break;
						}
					}
				}
			}

			/// <summary>デストラクタ</summary>
			~SecondarySkillAnimation()
			{
				skillGroupObjects.Clear();
				skillGroupObjects = null;
			}

			/// <summary>アニメーションオペレーター取得</summary>
			protected override AnimationOperator PlayAnimationSelector(AnimationType type)
			{
				//	アニメーションタイプ分岐
				switch (type)
				{
					// SecondarySkillSetup runs the wait hand-off and then loops forever, so only
					// StopAnimation ends it, and it reports false. SecondarySkillWait reports true
					// right after its hand-off.
					case AnimationType.SecondarySkillWait:
						return PlayCardWait;
					case AnimationType.SecondarySkillSetup:
						return PlayCardSetup;
				}

				//	アニメーションタイプにマッチしたオペレーターがない場合はnull
				return null;
			}
			//--------------------------------------------------------------------	
			/// <summary>カードアニメーション・待機を再生</summary>
			private IEnumerator PlayCardWait()
			{
				//	光演出用ゲームオブジェクトの取得
				var frameLight = skillGroupObjects[SkillGroupObject.LightFrame];
				var frameHighlight = skillGroupObjects[SkillGroupObject.Highlight];

				//	外枠演出パラメーターの生成
				var param = new BattleCardAnimationSync.PlayExTypeHighlightParam(this, frameLight, frameHighlight);

				//	拡張タイプハイライトを再生
				parent.cardAnimationSync.PlayAnimation(param);

				yield break;
			}

			/// <summary>カードアニメーション・セットアップを再生</summary>
			private IEnumerator PlayCardSetup()
			{
				//	待機
				yield return PlayCardWait();

				///	対象カード用ポインタバー演出
				//	画像ゲームオブジェクトの取得
				var pointerObject = skillGroupObjects[SkillGroupObject.SecondarySkillPointer];
				// The yield return of PlayCardWait just above runs it inline as a nested iterator,
				// so the hand-off to cardAnimationSync happens before the pointer loop starts.
				var pointerImage = pointerObject.GetComponent<Image>();

				//	オブジェクトをアクティブにする
				pointerObject.SetActive(true);

				///	フェードイン移動・フェードアウト移動を無限ループ
				//	フェードイン移動・フェードアウト移動をループ
				for (; ; )
				{
					//	初期値代入
					pointerObject.transform.localPosition = PlayCardSetupInitialPosition;
					// Each pass resets the pointer to (0, 64, 0) and alpha 0 and waits a frame. It
					// then moves to y 88 over 1.0 s while fading in over 0.2 s. The fade-out
					// starts at 0.8 s (1.0 - 0.2) and ends at 1.0 s together with the move, so one
					// pass lasts about 1.0 s plus a frame.
					pointerImage.color = InitialColorHiddenValue;

					//	1フレーム待機
					yield return null;

					//	フェードイン移動開始
					iTween.MoveTo(pointerObject, PlayCardSetupMoveToHash);
					// The three Hashtables are static, so every instance and every pass uses the
					// same objects.
					iTween.ColorTo(pointerObject, PlayCardSetupFadeInHash);

					//	上の演出が終わるまで待つ
					yield return new BattleGameTimeController.BattleWaitForSecond(PlayCardSetupMoveToTime - PlayCardSetupFadeInOutTime, BattleGameTimeController.BattleWaitForSecond.Type.UnScaled);

					//	フェードアウト演出開始
					iTween.ColorTo(pointerObject, PlayCardSetupFadeOutHash);

					//	上の演出が終わるまで待つ
					yield return new BattleGameTimeController.BattleWaitForSecond(PlayCardSetupFadeInOutTime, BattleGameTimeController.BattleWaitForSecond.Type.UnScaled);

					//	停止を明示的に行う
					iTween.Stop(pointerObject);
				}
			}
			//////////////////////////////////////////////////////////////////////	
			//////////////////////////////////////////////////////////////////////	
			//////////////////////////////////////////////////////////////////////		
		}
		#endregion
		#region Level Animation
		/// <summary>レベルアップアニメーション</summary>
		private class LevelAnimation : BattleCardAnimation.AnimationGroupBase
		{
			/// <summary>レベルグループオブジェクト</summary>
			private enum LevelGroupObject
			{
				/// <summary>
				/// Heal and HealBack are placed and moved by the start and wait effects,
				/// HealBackMask is only switched on, and only the LevelUp type uses Recovery.
				/// </summary>
				Heal, //!< 回復
				HealBack, //!< 回復背景
				HealBackMask, //!< 回復マスク
				Recovery, //!< 回復演出
			}
			/// <summary>レベルグループオブジェクト名称マッピング</summary>
			private static readonly Dictionary<LevelGroupObject, string> LevelGroupObjectNames = new Dictionary<LevelGroupObject, string>()
			{
				{ LevelGroupObject.Heal, "Heal" }, //!< 回復
				{ LevelGroupObject.HealBack, "HealBack" }, //!< 回復背景
				{ LevelGroupObject.HealBackMask, "HealBackMask" }, //!< 回復マスク
				{ LevelGroupObject.Recovery, "Recovery" }, //!< 回復演出
			};

			/// <summary>レベルアップ用回復バー初期座標値</summary>
			private static readonly Vector3 PlayCardLevelUpStartHealInitialPosition = new Vector3(-20.0f, -34.0f, 0.0f); //!< カードレベルアップ（開始）回復初期座標
			/// <summary>レベルアップ用回復バー背景初期座標値</summary>
			private static readonly Vector3 PlayCardLevelUpStartHealBackInitialPosition = new Vector3(40.0f, -34.0f, 0.0f); //!< カードレベルアップ（開始）回復背景初期座標
			/// <summary>レベルアップ用回復バー移動終了値</summary>
			private const float PlayCardLevelUpStartHealMoveToValue = 20f; //!< カードレベルアップ（開始）回復移動座標x
			/// <summary>レベルアップ用回復バー時間</summary>
			private const float PlayCardLevelUpStartTime = 1f; //!< カードレベルアップ（開始）回復時間

			/// <summary>レベルアップ終了用回復バー初期座標値</summary>
			private static readonly Vector3 PlayCardLevelUpWaitHealInitialPosition = new Vector3(20f, -34.0f, 0.0f); //!< カードレベルアップ（終了）回復初期座標
			/// <summary>レベルアップ終了用回復バー背景初期座標値</summary>
			private static readonly Vector3 PlayCardLevelUpWaitHealBackInitialPosition = new Vector3(0, -34.0f, 0.0f); //!< カードレベルアップ（終了）回復背景初期座標

			/// <summary>レベルアップ回復演出初期座標値</summary>
			private static readonly Vector3 PlayCardLevelUpRecoveryInitialPosition = new Vector3(-1.5f, -65f, 0.0f); //!< カードレベルアップ回復演出初期座標値
			/// <summary>レベルアップ回復演出時間</summary>
			private const float PlayCardLevelUpRecoveryTime = 1f; //!< カードレベルアップ用移動時間
			/// <summary>レベルアップ用フェードイン・アウト時間</summary>
			private const float PlayCardLevelUpRecoveryFadeInOutTime = 0.2f; //!< カードレベルアップ用透明値移動時間
			/// <summary>レベルアップ用透明度移動終了値</summary>
			private const float PlayCardLevelUpRecoveryAlphaValue = 0.6f; //!< カードレベルアップ用透明度
			/// <summary>レベルアップ用移動終了値</summary>
			private const float PlayCardLevelUpRecoveryMoveToValue = 72f; //!< カードレベルアップ用移動座標y

			private Dictionary<LevelGroupObject, GameObject> levelGroupObjects = new Dictionary<LevelGroupObject, GameObject>();

			public LevelAnimation(BattleCardAnimation parent, GameObject root) : base(parent, root)
			{
				//	ゲームオブジェクトの取得
				foreach (KeyValuePair<LevelGroupObject, string> obj in LevelGroupObjectNames)
				{
					//	非アクティブなオブジェクトも含めて、子オブジェクトを再帰的に探す（これだけで見つけてくれる）
					Transform[] childs = rootObject.GetComponentsInChildren<Transform>(true);
					foreach (Transform child in childs)
					{
						Transform target = child.Find(obj.Value);
						if (target != null)
						{
							levelGroupObjects.Add(obj.Key, target.gameObject);
							break;
						}
					}
				}
			}

			/// <summary>デストラクタ</summary>
			~LevelAnimation()
			{
				levelGroupObjects.Clear();
				levelGroupObjects = null;
			}

			/// <summary>アニメーションオペレーター取得</summary>
			protected override AnimationOperator PlayAnimationSelector(AnimationType type)
			{
				//	アニメーションタイプ分岐
				switch (type)
				{
					// LevelUpStart slides the bars in and ends. LevelUpWait holds them in their
					// end positions until stopped. LevelUp plays the separate rising recovery
					// effect.
					case AnimationType.LevelUpStart:
						return PlayCardLevelUpStart;
					case AnimationType.LevelUpWait:
						return PlayCardLevelUpWait;
					case AnimationType.LevelUp:
						return PlayCardLevelUpRecovery;
				}

				//	アニメーションタイプにマッチしたオペレーターがない場合はnull
				return null;
			}
			//--------------------------------------------------------------------	
			/// <summary>カードアニメーション・レベルアップ開始を再生</summary>
			private IEnumerator PlayCardLevelUpStart()
			{
				///	カードレベルアップ開始演出
				//	レベルアップ開始演出用ゲームオブジェクトの取得
				var healInfo = levelGroupObjects[LevelGroupObject.Heal];
				var healBackInfo = levelGroupObjects[LevelGroupObject.HealBack];
				var healBackMaskInfo = levelGroupObjects[LevelGroupObject.HealBackMask];

				//	オブジェクトをアクティブにする
				healInfo.SetActive(true);
				// Heal starts at x -20 and moves to x 20, and HealBack starts at x 40 and moves to
				// x 0, both at y -34. Both moves take 1 s with easeOutCirc, which the final 1 s
				// wait matches.
				healInfo.transform.localPosition = PlayCardLevelUpStartHealInitialPosition;

				healBackInfo.SetActive(true);
				healBackInfo.transform.localPosition = PlayCardLevelUpStartHealBackInitialPosition;

				// The mask is only switched on; no code in this group moves it.
				healBackMaskInfo.SetActive(true);

				//	１フレーム待機
				yield return null;

				//	移動演出を開始
				iTween.MoveTo(healInfo, iTween.Hash(
								"x", PlayCardLevelUpStartHealMoveToValue,
								"isLocal", true,
								"time", PlayCardLevelUpStartTime,
								"easetype", iTween.EaseType.easeOutCirc,
								"ignoretimescale", true));
				iTween.MoveTo(healBackInfo, iTween.Hash(
								"x", 0.0f,
								"isLocal", true,
								"time", PlayCardLevelUpStartTime,
								"easetype", iTween.EaseType.easeOutCirc,
								"ignoretimescale", true));

				//	演出終了待機
				yield return new BattleGameTimeController.BattleWaitForSecond(PlayCardLevelUpStartTime, BattleGameTimeController.BattleWaitForSecond.Type.UnScaled);
			}

			/// <summary>カードアニメーション・レベルアップ待機を再生</summary>
			private IEnumerator PlayCardLevelUpWait()
			{
				///	カードレベルアップ待機演出
				//	レベルアップ待機演出用ゲームオブジェクトの取得
				var healInfo = levelGroupObjects[LevelGroupObject.Heal];
				var healBackInfo = levelGroupObjects[LevelGroupObject.HealBack];
				var healBackMaskInfo = levelGroupObjects[LevelGroupObject.HealBackMask];

				//	オブジェクトをアクティブにする
				healInfo.SetActive(true);
				// These are the end positions of LevelUpStart, Heal at x 20 and HealBack at x 0.
				// LevelUpWait after LevelUpStart therefore shows the bars where the slide left
				// them, even though the group reset hid them in between.
				healInfo.transform.localPosition = PlayCardLevelUpWaitHealInitialPosition;

				healBackInfo.SetActive(true);
				healBackInfo.transform.localPosition = PlayCardLevelUpWaitHealBackInitialPosition;

				// The WaitUntil below ends only through StopAnimation, so this state persists
				// until the group is stopped or replayed, and it then reports false.
				healBackMaskInfo.SetActive(true);

				//	手動コルーチン終了待機
				yield return new WaitUntil(() => GetCurrentCoroutine() == null);
			}

			/// <summary>カードアニメーション・レベルアップ回復を再生</summary>
			private IEnumerator PlayCardLevelUpRecovery()
			{
				///	カードレベルアップ回復演出
				//	回復演出用ゲームオブジェクトの取得
				var recoveryInfo = levelGroupObjects[LevelGroupObject.Recovery];
				// Recovery starts hidden at (-1.5, -65) and rises to y 72 over 1 s with
				// easeInOutQuart. It fades to alpha 0.6 in 0.2 s and starts fading out at 0.8 s (1
				// - 0.2), so it is invisible when the move ends at 1 s.
				var recoveryImage = recoveryInfo.GetComponent<Image>();

				//	オブジェクトをアクティブにする
				recoveryInfo.SetActive(true);

				//	座標初期化
				recoveryInfo.transform.localPosition = PlayCardLevelUpRecoveryInitialPosition;

				//	色初期化
				recoveryImage.color = InitialColorHiddenValue;

				//	１フレーム待機
				yield return null;

				//	移動演出開始
				iTween.MoveTo(recoveryInfo, iTween.Hash(
								"y", PlayCardLevelUpRecoveryMoveToValue,
								"isLocal", true,
								"time", PlayCardLevelUpRecoveryTime,
								"easetype", iTween.EaseType.easeInOutQuart,
								"ignoretimescale", true));

				//	フェードイン演出開始
				iTween.ColorTo(recoveryInfo, iTween.Hash(
									"a", PlayCardLevelUpRecoveryAlphaValue,
									"isLocal", true,
									"time", PlayCardLevelUpRecoveryFadeInOutTime,
									"ignoretimescale", true));

				//	移動終了時間まで待機
				yield return new BattleGameTimeController.BattleWaitForSecond(PlayCardLevelUpRecoveryTime - PlayCardLevelUpRecoveryFadeInOutTime, BattleGameTimeController.BattleWaitForSecond.Type.UnScaled);

				//	フェードアウト演出開始
				iTween.ColorTo(recoveryInfo, iTween.Hash(
									"a", 0.0f,
									"isLocal", true,
									"time", PlayCardLevelUpRecoveryFadeInOutTime,
									"ignoretimescale", true));

				//	フェードアウト演出終了時間待機
				yield return new BattleGameTimeController.BattleWaitForSecond(PlayCardLevelUpRecoveryFadeInOutTime, BattleGameTimeController.BattleWaitForSecond.Type.UnScaled);
			}
			//////////////////////////////////////////////////////////////////////	
			//////////////////////////////////////////////////////////////////////	
			//////////////////////////////////////////////////////////////////////		
		}
		#endregion
		#region Gauge Animation
		/// <summary>ゲージアニメーション</summary>
		private class GaugeAnimation : BattleCardAnimation.AnimationGroupBase
		{
			/// <summary>ゲージグループオブジェクト</summary>
			private enum GaugeGroupObject
			{
				/// <summary>
				/// The constructor completes the Orb name with the color name; the other three
				/// names are used as written.
				/// </summary>
				MatOrb, //!< オーブマット
				Orb, //!< オーブ
				Light, //!< ライト
				Particle, //!< パーティクル
			}
			/// <summary>ゲージグループオブジェクト名称マッピング</summary>
			private static readonly Dictionary<GaugeGroupObject, string> GaugeGroupObjectNames = new Dictionary<GaugeGroupObject, string>()
			{
				{ GaugeGroupObject.MatOrb, "MatOrb" }, //!< オーブマット
				{ GaugeGroupObject.Orb, "Orb" }, //!< オーブ
				{ GaugeGroupObject.Light, "Light" }, //!< ライト
				{ GaugeGroupObject.Particle, "Particle" }, //!< パーティクル
			};

			/// <summary>ゲージレベル低下アニメーション時間</summary>
			private const float PlayGaugeLevelLowTime = 1.2f; //!< カードゲージ（低）時間
			/// <summary>ゲージレベル上昇アニメーション時間</summary>
			private const float PlayGaugeLevelHighTime = 1.0f; //!< カードゲージ（高）時間
			/// <summary>ゲージレベルMAXアニメーション時間</summary>
			private const float PlayGaugeLevelMaxTime = 0.8f; //!< カードゲージ（MAX）時間

			private Dictionary<GaugeGroupObject, GameObject> gaugeGroupObjects = new Dictionary<GaugeGroupObject, GameObject>();

			/// <summary>
			/// color is used only during this search and is not stored.
			/// </summary>
			public GaugeAnimation(BattleCardAnimation parent, GameObject root, GaugeColor color) : base(parent, root)
			{
				//	ゲームオブジェクトの取得
				foreach (KeyValuePair<GaugeGroupObject, string> obj in GaugeGroupObjectNames)
				{
					//	非アクティブなオブジェクトも含めて、子オブジェクトを再帰的に探す（これだけで見つけてくれる）
					Transform[] childs = rootObject.GetComponentsInChildren<Transform>(true);
					foreach (Transform child in childs)
					{
						// objName is rebuilt for every candidate child, so the color suffix is
						// added once per check and does not accumulate.
						var objName = obj.Value;

						//	オーブの場合は色情報分のオブジェクトを取得
						if (obj.Key == GaugeGroupObject.Orb)
						{
							//	オーブのみ、ゲージの色に応じたアニメーションオブジェクトを取得する
							var colorName = System.Enum.GetName(typeof(GaugeColor), color);
							// With GaugeColor.Red, Enum.GetName returns "Red", and the search
							// looks for a child named "OrbRed".
							objName = objName + colorName;
						}

						Transform target = child.Find(objName);
						if (target != null)
						{
							gaugeGroupObjects.Add(obj.Key, target.gameObject);
							break;
						}
					}
				}
			}

			/// <summary>デストラクタ</summary>
			~GaugeAnimation()
			{
				gaugeGroupObjects.Clear();
				gaugeGroupObjects = null;
			}

			/// <summary>アニメーションオペレーター取得</summary>
			protected override AnimationOperator PlayAnimationSelector(AnimationType type)
			{
				//	アニメーションタイプ分岐
				switch (type)
				{
					// All three gauge types only hand objects to cardAnimationSync and end at
					// once, so each reports true immediately. High and Max use the color-specific
					// Orb, and Low uses MatOrb.
					case AnimationType.GaugeLevelLow:
						return PlayGaugeLevelLow;
					case AnimationType.GaugeLevelHigh:
						return PlayGaugeLevelHigh;
					case AnimationType.GaugeLevelMax:
						return PlayGaugeLevelMax;
				}

				//	アニメーションタイプにマッチしたオペレーターがない場合はnull
				return null;
			}

			/// <summary>カードアニメーション・ゲージレベル（低）を再生</summary>
			private IEnumerator PlayGaugeLevelLow()
			{
				///	カードゲージレベル低演出
				//	オーブマットゲームオブジェクトの取得
				var orbMatObj = gaugeGroupObjects[GaugeGroupObject.MatOrb];

				//	ゲージの低演出アニメーションパラメーターの生成
				var param = new BattleCardAnimationSync.PlayGaugeLevelLowParam(this, orbMatObj);

				//	カードのゲージ演出（低）を再生
				parent.cardAnimationSync.PlayAnimation(param);

				yield break;
			}

			/// <summary>カードアニメーション・ゲージレベル（高）を再生</summary>
			private IEnumerator PlayGaugeLevelHigh()
			{
				///	カードゲージレベル高演出
				//	オーブゲームオブジェクトの取得
				var orb = gaugeGroupObjects[GaugeGroupObject.Orb];

				//	ゲージの高演出アニメーションパラメーターの生成
				var param = new BattleCardAnimationSync.PlayGaugeLevelHighParam(this, orb);

				//	カードのゲージ演出（高）を再生
				parent.cardAnimationSync.PlayAnimation(param);

				yield break;
			}

			/// <summary>カードアニメーション・ゲージレベル（MAX）を再生</summary>
			private IEnumerator PlayGaugeLevelMax()
			{
				///	カードゲージレベルMAX演出
				//	オーブゲームオブジェクトの取得
				var gaugeOrb = gaugeGroupObjects[GaugeGroupObject.Orb];
				//	パーティクルゲームオブジェクトの取得
				var gaugeParticle = gaugeGroupObjects[GaugeGroupObject.Particle];
				//	ライトゲームオブジェクトの取得
				var gaugeLight = gaugeGroupObjects[GaugeGroupObject.Light];

				//	ゲージのMAX演出アニメーションパラメーターの生成
				var param = new BattleCardAnimationSync.PlayGaugeLevelMaxParam(this, gaugeOrb, gaugeLight, gaugeParticle);

				//	カードのゲージ演出（MAX）を再生
				parent.cardAnimationSync.PlayAnimation(param);

				yield break;
			}
			//////////////////////////////////////////////////////////////////////	
			//////////////////////////////////////////////////////////////////////	
			//////////////////////////////////////////////////////////////////////		
		}
		#endregion
	}
}
