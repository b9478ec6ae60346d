/*
 * Runs seven repeating UI effects so that every card showing the same effect stays in step with
 * the others. Each effect has one nested sync object. It owns a template set of objects, found by
 * child name under a serialized root, and one coroutine animates that template with iTween. Every
 * card that registers a param is reset to the effect's starting state. After that, on each
 * LateUpdate, the card copies colour and, for some effects, scale, position or rotation from the
 * template. PlayAnimation adds a card's param and starts the coroutine if none is running.
 * StopAnimation removes a target from all seven lists. Awake must run before any other call,
 * because it builds the syncs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static BattleScene.Logic.BattleGameTimeController;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace BattleScene.UI
{
	public class BattleCardAnimationSync : MonoBehaviour
	{
		/// <summary>
		/// Links one card's animation group to its light frame. The Image is fetched once here so
		/// that the per-frame copy in LateUpdate needs no GetComponent call. The template instance
		/// is built with a null target. The constructor dereferences lightFrameObj, so that
		/// argument must not be null.
		/// </summary>
		public class PlayCardReadyLoopParam
		{
			public BattleCardAnimation.AnimationGroupBase TargetAnimation { get; private set; }

			public GameObject LightFrameObj { get; private set; }

			public Image LightFrameImage { get; private set; }

			public PlayCardReadyLoopParam(BattleCardAnimation.AnimationGroupBase target, GameObject lightFrameObj)
			{
				TargetAnimation = target;
				LightFrameObj = lightFrameObj;
				LightFrameImage = LightFrameObj.GetComponent<Image>();
			}
		}

		/// <summary>
		/// Links one card's animation group to its three danger objects and caches each object's
		/// Image once. All three GameObjects must be non-null, because the constructor calls
		/// GetComponent on each of them.
		/// </summary>
		public class PlayCardDangerParam
		{
			public BattleCardAnimation.AnimationGroupBase TargetAnimation { get; private set; }

			public GameObject LightFrameObj { get; private set; }

			public GameObject DangerFlashObj { get; private set; }

			public GameObject DangerLightObj { get; private set; }

			public Image LightFrameImage { get; private set; }

			public Image DangerFlashImage { get; private set; }

			public Image DangerLightImage { get; private set; }

			public PlayCardDangerParam(BattleCardAnimation.AnimationGroupBase target, GameObject lightFrameObj, GameObject dangerFlashObj, GameObject dangerLightObj)
			{
				TargetAnimation = target;
				LightFrameObj = lightFrameObj;
				DangerFlashObj = dangerFlashObj;
				DangerLightObj = dangerLightObj;
				LightFrameImage = LightFrameObj.GetComponent<Image>();
				DangerFlashImage = DangerFlashObj.GetComponent<Image>();
				DangerLightImage = DangerLightObj.GetComponent<Image>();
			}
		}

		/// <summary>
		/// Links one card to its special-attack objects. PlayAnimation resets both objects, but
		/// LateUpdate only copies the pointer's position and colour, so the SpecialAttack image
		/// keeps whatever PlayAnimation set.
		/// </summary>
		public class PlayCardSetupParam
		{
			public BattleCardAnimation.AnimationGroupBase TargetAnimation { get; private set; }

			public GameObject SpecialAttack { get; private set; }

			public GameObject SpecialAttackPointer { get; private set; }

			public Image SpecialAttackImage { get; private set; }

			public Image SpecialAttackPointerImage { get; private set; }

			public PlayCardSetupParam(BattleCardAnimation.AnimationGroupBase target, GameObject specialAttack, GameObject specialAttackPointer)
			{
				TargetAnimation = target;
				SpecialAttack = specialAttack;
				SpecialAttackPointer = specialAttackPointer;
				SpecialAttackImage = SpecialAttack.GetComponent<Image>();
				SpecialAttackPointerImage = SpecialAttackPointer.GetComponent<Image>();
			}
		}

		/// <summary>
		/// Links one card to its light frame and highlight objects. LateUpdate copies only the
		/// colours of these two images, so no transform data is cached.
		/// </summary>
		public class PlayExTypeHighlightParam
		{
			public BattleCardAnimation.AnimationGroupBase TargetAnimation { get; private set; }

			public GameObject LightFrameObject { get; private set; }

			public Image LightFrameImage { get; private set; }

			public GameObject HighlightObject { get; private set; }

			public Image HighlightImage { get; private set; }

			public PlayExTypeHighlightParam(BattleCardAnimation.AnimationGroupBase target, GameObject lightFrameObject, GameObject highlightObject)
			{
				TargetAnimation = target;
				LightFrameObject = lightFrameObject;
				LightFrameImage = lightFrameObject.GetComponent<Image>();
				HighlightObject = highlightObject;
				HighlightImage = highlightObject.GetComponent<Image>();
			}
		}

		/// <summary>
		/// Links one card to its orb for the low gauge effect. Only the orb's Image colour is
		/// copied each frame.
		/// </summary>
		public class PlayGaugeLevelLowParam
		{
			public BattleCardAnimation.AnimationGroupBase TargetAnimation { get; private set; }

			public GameObject MatOrbObj { get; private set; }

			public Image MatOrbImage { get; private set; }

			public PlayGaugeLevelLowParam(BattleCardAnimation.AnimationGroupBase target, GameObject matOrbObj)
			{
				TargetAnimation = target;
				MatOrbObj = matOrbObj;
				MatOrbImage = MatOrbObj.GetComponent<Image>();
			}
		}

		/// <summary>
		/// Links one card to its orb for the high gauge effect. It has the same shape as the low
		/// param, but the sync also resizes the orb's RectTransform.
		/// </summary>
		public class PlayGaugeLevelHighParam
		{
			public BattleCardAnimation.AnimationGroupBase TargetAnimation { get; private set; }

			public GameObject MatOrbObj { get; private set; }

			public Image MatOrbImage { get; private set; }

			public PlayGaugeLevelHighParam(BattleCardAnimation.AnimationGroupBase target, GameObject matOrbObj)
			{
				TargetAnimation = target;
				MatOrbObj = matOrbObj;
				MatOrbImage = MatOrbObj.GetComponent<Image>();
			}
		}

		/// <summary>
		/// Links one card to its orb, light and particle objects. Only the orb's Image is cached,
		/// because LateUpdate copies the orb colour and the light's rotation. The particle object
		/// is only activated and positioned.
		/// </summary>
		public class PlayGaugeLevelMaxParam
		{
			public BattleCardAnimation.AnimationGroupBase TargetAnimation { get; private set; }

			public GameObject MatOrbObj { get; private set; }

			public GameObject LightObj { get; private set; }

			public GameObject ParticleObj { get; private set; }

			public Image MatOrbImage { get; private set; }

			public PlayGaugeLevelMaxParam(BattleCardAnimation.AnimationGroupBase target, GameObject matOrbObj, GameObject lightObj, GameObject particleObj)
			{
				TargetAnimation = target;
				MatOrbObj = matOrbObj;
				LightObj = lightObj;
				ParticleObj = particleObj;
				MatOrbImage = MatOrbObj.GetComponent<Image>();
			}
		}

		/// <summary>
		/// Template pattern that the other six sync classes repeat. The coroutine animates only the
		/// template objects. Every registered card copies the template's result in LateUpdate, so
		/// all cards share one phase, however many are added. A card that joins mid-cycle snaps to
		/// the template's current scale and colour on the next LateUpdate instead of starting its
		/// own cycle.
		/// </summary>
		private class PlayCardReadyLoopSync
		{
			private BattleCardAnimationSync parent;

			private PlayCardReadyLoopParam playCardReadyLoopParamRoot;

			/// <summary>
			/// Doubles as the running flag. It is non-null while the loop runs and is cleared as
			/// the coroutine's last step, so a later PlayAnimation restarts the loop.
			/// </summary>
			private Coroutine playCardReadyLoopCoroutine;

			/// <summary>
			/// The fade-in time (0.1 s) plus the fade-out time (0.9 s) equals the 1 s time of the
			/// scale tween. This lets one cycle's scale and colour finish together.
			/// </summary>
			private const float PlayCardReadyLoopFadeInTime = 0.1f;

			private const float PlayCardReadyLoopFadeOutTime = 0.9f;

			private const float PlayCardReadyLoopScaleToValue = 1.15f;

			private List<PlayCardReadyLoopParam> playCardReadyLoopParams = new List<PlayCardReadyLoopParam>();

			/// <summary>
			/// The hashes are built once and reused by every cycle. Their "ignoretimescale" flag,
			/// together with the UnScaled waits in the coroutine, keeps the pulse running at real
			/// speed when Time.timeScale is changed.
			/// </summary>
			private static readonly Hashtable PlayCardReadyLoopScaleToHash = iTween.Hash("x", PlayCardReadyLoopScaleToValue, "y", PlayCardReadyLoopScaleToValue, "time", 1f, "easetype", iTween.EaseType.easeOutCirc, "ignoretimescale", true);

			private static readonly Hashtable PlayCardReadyLoopFadeInHash = iTween.Hash("a", 1f, "time", PlayCardReadyLoopFadeInTime, "ignoretimescale", true);

			private static readonly Hashtable PlayCardReadyLoopFadeOutHash = iTween.Hash("a", 0f, "time", PlayCardReadyLoopFadeOutTime, "easetype", iTween.EaseType.easeOutCirc, "ignoretimescale", true);

			public PlayCardReadyLoopSync(BattleCardAnimationSync parent)
			{
				this.parent = parent;
				playCardReadyLoopParamRoot = new PlayCardReadyLoopParam(null, parent.CardReadyLoopRoot.transform.Find("LightFrame").gameObject);
			}

			/// <summary>
			/// Only drops references. It does not stop the coroutine, which belongs to the parent
			/// MonoBehaviour.
			/// </summary>
			~PlayCardReadyLoopSync()
			{
				parent = null;
				playCardReadyLoopParams.Clear();
				playCardReadyLoopParamRoot = null;
				playCardReadyLoopCoroutine = null;
			}

			/// <summary>
			/// Called from the parent's LateUpdate, which Unity runs after all Update calls, so the
			/// values copied here are the ones the template's tweens produced this frame. The cost
			/// grows with the number of registered cards.
			/// </summary>
			public void LateUpdate()
			{
				foreach (PlayCardReadyLoopParam playCardReadyLoopParam in playCardReadyLoopParams)
				{
					playCardReadyLoopParam.LightFrameObj.transform.localScale = playCardReadyLoopParamRoot.LightFrameObj.transform.localScale;
					playCardReadyLoopParam.LightFrameImage.color = playCardReadyLoopParamRoot.LightFrameImage.color;
				}
			}

			/// <summary>
			/// Removes every entry whose target matches, including duplicates from repeated
			/// PlayAnimation calls. It does not deactivate or reset the card's objects, so they
			/// keep the last values copied to them. The loop ends at the end of its current cycle
			/// once the list is empty.
			/// </summary>
			public void StopAnimation(BattleCardAnimation.AnimationGroupBase target)
			{
				playCardReadyLoopParams.RemoveAll((PlayCardReadyLoopParam param) => param.TargetAnimation == target);
			}

			/// <summary>
			/// Shows the card's frame and resets it to the starting scale and a hidden colour. The
			/// next LateUpdate then overwrites both with the template's values. Adding the same
			/// param twice makes it copied twice per frame, and one StopAnimation removes both
			/// copies.
			/// </summary>
			public void PlayAnimation(PlayCardReadyLoopParam param)
			{
				param.LightFrameObj.SetActive(true);
				param.LightFrameObj.transform.localScale = BattleCardAnimation.AnimationGroupBase.InitialScaleValue;
				param.LightFrameImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorHiddenValue;
				playCardReadyLoopParams.Add(param);
				// Only the first registration starts the loop. Later cards join the loop that is
				// already running.
				if (playCardReadyLoopCoroutine == null)
				{
					playCardReadyLoopCoroutine = parent.StartCoroutine(PlayCardReadyLoopCoroutine());
				}
			}

			/// <summary>
			/// One pass proceeds as follows. The template is reset and then waits one frame. The
			/// scale then tweens toward 1.15 over 1 s while the alpha rises to 1 over 0.1 s. After
			/// 0.1 s the alpha is forced to visible and fades to 0 over 0.9 s. After 0.9 s all
			/// tweens on the template are stopped. The do-while runs at least one full pass, even
			/// if the list empties in the meantime.
			/// </summary>
			private IEnumerator PlayCardReadyLoopCoroutine()
			{
				playCardReadyLoopParamRoot.LightFrameObj.SetActive(true);
				do
				{
					playCardReadyLoopParamRoot.LightFrameObj.transform.localScale = BattleCardAnimation.AnimationGroupBase.InitialScaleValue;
					playCardReadyLoopParamRoot.LightFrameImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorHiddenValue;
					// The one-frame yield lets the reset values take effect, so the tweens started
					// next begin from the starting scale and a hidden colour.
					yield return null;
					iTween.ScaleTo(playCardReadyLoopParamRoot.LightFrameObj, PlayCardReadyLoopScaleToHash);
					iTween.ColorTo(playCardReadyLoopParamRoot.LightFrameObj, PlayCardReadyLoopFadeInHash);
					yield return new BattleWaitForSecond(PlayCardReadyLoopFadeInTime, BattleWaitForSecond.Type.UnScaled);
					// Forces full visibility before the fade-out, so each fade-out starts from the
					// same colour even if the fade-in tween has not quite reached alpha 1.
					playCardReadyLoopParamRoot.LightFrameImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorVisibleValue;
					iTween.ColorTo(playCardReadyLoopParamRoot.LightFrameObj, PlayCardReadyLoopFadeOutHash);
					yield return new BattleWaitForSecond(PlayCardReadyLoopFadeOutTime, BattleWaitForSecond.Type.UnScaled);
					// Stops the scale tween, whose 1 s matches the two waits, so no tween from
					// this pass overlaps the next pass's tweens on the same object.
					iTween.Stop(playCardReadyLoopParamRoot.LightFrameObj);
				}
				while (!playCardReadyLoopParams.IsNullOrEmpty());
				// Once no card is registered, the template frame is hidden. The handle is then
				// cleared so that PlayAnimation can start a new loop.
				playCardReadyLoopParamRoot.LightFrameObj.SetActive(false);
				playCardReadyLoopCoroutine = null;
			}
		}

		/// <summary>
		/// Pulses a danger glow on every registered card in one shared phase, using the same
		/// template pattern as the ready loop. Each cycle is one frame plus a 0.5 s fade-in and a
		/// 0.5 s fade-out. LateUpdate copies only colours, so the frame scale set in PlayAnimation
		/// stays fixed. When the loop ends, the template objects are left active.
		/// </summary>
		private class PlayCardDangerSync
		{
			private BattleCardAnimationSync parent;

			private PlayCardDangerParam playCardDangerParamRoot;

			private Coroutine playCardDangerCoroutine;

			private const float PlayCardDangerLightColorToValue = 0.7f;

			private const float PlayCardDangerFadeInOutTime = 0.5f;

			private List<PlayCardDangerParam> playCardDangerParams = new List<PlayCardDangerParam>();

			/// <summary>
			/// Its alpha is 0, so each cycle starts invisible. The colour tweens change only alpha,
			/// so this RGB is kept throughout.
			/// </summary>
			private static readonly Color PlayCardDangerLightFrameInitialColor = new Color(1f, 0.29411766f, 0.32941177f, 0f);

			/// <summary>
			/// The light frame and the danger light fade to alpha 0.7, while the flash uses its own
			/// hash and fades to full alpha 1. All fades take 0.5 s.
			/// </summary>
			private static readonly Hashtable PlayCardDangerLightFadeInHash = iTween.Hash("a", PlayCardDangerLightColorToValue, "time", PlayCardDangerFadeInOutTime, "ignoretimescale", true);

			private static readonly Hashtable PlayCardDangerFlashFadeInHash = iTween.Hash("a", 1f, "time", PlayCardDangerFadeInOutTime, "ignoretimescale", true);

			private static readonly Hashtable PlayCardDangerFadeOutHash = iTween.Hash("a", 0f, "time", PlayCardDangerFadeInOutTime, "ignoretimescale", true);

			public PlayCardDangerSync(BattleCardAnimationSync parent)
			{
				this.parent = parent;
				playCardDangerParamRoot = new PlayCardDangerParam(null, parent.DangerRoot.transform.Find("LightFrame").gameObject, parent.DangerRoot.transform.Find("DangerFlash").gameObject, parent.DangerRoot.transform.Find("DangerLight").gameObject);
			}

			~PlayCardDangerSync()
			{
				parent = null;
				playCardDangerParams.Clear();
				playCardDangerParamRoot = null;
				playCardDangerCoroutine = null;
			}

			public void LateUpdate()
			{
				foreach (PlayCardDangerParam playCardDangerParam in playCardDangerParams)
				{
					playCardDangerParam.LightFrameImage.color = playCardDangerParamRoot.LightFrameImage.color;
					playCardDangerParam.DangerFlashImage.color = playCardDangerParamRoot.DangerFlashImage.color;
					playCardDangerParam.DangerLightImage.color = playCardDangerParamRoot.DangerLightImage.color;
				}
			}

			public void StopAnimation(BattleCardAnimation.AnimationGroupBase target)
			{
				playCardDangerParams.RemoveAll((PlayCardDangerParam param) => param.TargetAnimation == target);
			}

			public void PlayAnimation(PlayCardDangerParam param)
			{
				param.LightFrameObj.SetActive(true);
				param.DangerFlashObj.SetActive(true);
				param.DangerLightObj.SetActive(true);
				param.LightFrameObj.transform.localScale = BattleCardAnimation.AnimationGroupBase.InitialScaleValue;
				// The card's frame gets the effect's own starting colour rather than the shared
				// hidden colour, so the next copy from the template changes only its alpha.
				param.LightFrameImage.color = PlayCardDangerLightFrameInitialColor;
				param.DangerFlashImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorHiddenValue;
				param.DangerLightImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorHiddenValue;
				playCardDangerParams.Add(param);
				if (playCardDangerCoroutine == null)
				{
					playCardDangerCoroutine = parent.StartCoroutine(PlayCardDangerCoroutine());
				}
			}

			/// <summary>
			/// Each pass resets all three template objects, waits one frame, fades them in for 0.5
			/// s, then fades them out for 0.5 s. The list is checked after the fade-out, so a card
			/// removed mid-cycle ends the loop only at the end of that pass.
			/// </summary>
			private IEnumerator PlayCardDangerCoroutine()
			{
				playCardDangerParamRoot.LightFrameObj.SetActive(true);
				playCardDangerParamRoot.DangerFlashObj.SetActive(true);
				playCardDangerParamRoot.DangerLightObj.SetActive(true);
				do
				{
					playCardDangerParamRoot.LightFrameObj.transform.localScale = BattleCardAnimation.AnimationGroupBase.InitialScaleValue;
					playCardDangerParamRoot.LightFrameImage.color = PlayCardDangerLightFrameInitialColor;
					playCardDangerParamRoot.DangerFlashImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorHiddenValue;
					playCardDangerParamRoot.DangerLightImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorHiddenValue;
					yield return null;
					iTween.ColorTo(playCardDangerParamRoot.LightFrameObj, PlayCardDangerLightFadeInHash);
					iTween.ColorTo(playCardDangerParamRoot.DangerLightObj, PlayCardDangerLightFadeInHash);
					iTween.ColorTo(playCardDangerParamRoot.DangerFlashObj, PlayCardDangerFlashFadeInHash);
					yield return new BattleWaitForSecond(PlayCardDangerFadeInOutTime, BattleWaitForSecond.Type.UnScaled);
					iTween.ColorTo(playCardDangerParamRoot.LightFrameObj, PlayCardDangerFadeOutHash);
					iTween.ColorTo(playCardDangerParamRoot.DangerLightObj, PlayCardDangerFadeOutHash);
					iTween.ColorTo(playCardDangerParamRoot.DangerFlashObj, PlayCardDangerFadeOutHash);
					yield return new BattleWaitForSecond(PlayCardDangerFadeInOutTime, BattleWaitForSecond.Type.UnScaled);
				}
				while (!playCardDangerParams.IsNullOrEmpty());
				playCardDangerCoroutine = null;
			}
		}

		/// <summary>
		/// Moves a pointer down and fades it in and out on every registered card in step. The
		/// SpecialAttack image itself is held at full visibility but is not animated, and
		/// LateUpdate copies only the pointer's local position and colour.
		/// </summary>
		private class PlayCardSetupSync
		{
			private BattleCardAnimationSync parent;

			private PlayCardSetupParam playCardSetupParamRoot;

			private Coroutine playCardSetupCoroutine;

			/// <summary>
			/// The pointer starts at local y = -10 and the move tween sends it to y = -40, so each
			/// pass moves it 30 units down over 1 s.
			/// </summary>
			private static readonly Vector3 PlayCardSetupInitialPosition = new Vector3(0f, -10f, 0f);

			private const float PlayCardSetupMoveToValue = -40f;

			private const float PlayCardSetupMoveToTime = 1f;

			private const float PlayCardSetupFadeInOutTime = 0.2f;

			private List<PlayCardSetupParam> playCardSetupParams = new List<PlayCardSetupParam>();

			/// <summary>
			/// The hashes repeat -40, 1 and 0.2 as literals instead of using the constants above,
			/// so changing the constants alone does not change the motion.
			/// </summary>
			private static readonly Hashtable PlayCardSetupMoveToHash = iTween.Hash("y", -40f, "isLocal", true, "time", 1f, "ignoretimescale", true);

			private static readonly Hashtable PlayCardSetupFadeInHash = iTween.Hash("a", 1f, "time", 0.2f, "ignoretimescale", true);

			private static readonly Hashtable PlayCardSetupFadeOutHash = iTween.Hash("a", 0f, "time", 0.2f, "ignoretimescale", true);

			public PlayCardSetupSync(BattleCardAnimationSync parent)
			{
				this.parent = parent;
				playCardSetupParamRoot = new PlayCardSetupParam(null, parent.SetupRoot.transform.Find("SpecialAttack").gameObject, parent.SetupRoot.transform.Find("SpecialAttackPointer").gameObject);
			}

			~PlayCardSetupSync()
			{
				parent = null;
				playCardSetupParams.Clear();
				playCardSetupParamRoot = null;
				playCardSetupCoroutine = null;
			}

			public void LateUpdate()
			{
				foreach (PlayCardSetupParam playCardSetupParam in playCardSetupParams)
				{
					playCardSetupParam.SpecialAttackPointer.transform.localPosition = playCardSetupParamRoot.SpecialAttackPointer.transform.localPosition;
					playCardSetupParam.SpecialAttackPointerImage.color = playCardSetupParamRoot.SpecialAttackPointerImage.color;
				}
			}

			public void StopAnimation(BattleCardAnimation.AnimationGroupBase target)
			{
				playCardSetupParams.RemoveAll((PlayCardSetupParam param) => param.TargetAnimation == target);
			}

			public void PlayAnimation(PlayCardSetupParam param)
			{
				param.SpecialAttack.SetActive(true);
				param.SpecialAttackPointer.SetActive(true);
				param.SpecialAttack.transform.localScale = BattleCardAnimation.AnimationGroupBase.InitialScaleValue;
				param.SpecialAttackImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorVisibleValue;
				// Starting the card's pointer at the same position as the template keeps it from
				// jumping before the first LateUpdate copy.
				param.SpecialAttackPointer.transform.localPosition = PlayCardSetupInitialPosition;
				param.SpecialAttackPointerImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorHiddenValue;
				playCardSetupParams.Add(param);
				if (playCardSetupCoroutine == null)
				{
					playCardSetupCoroutine = parent.StartCoroutine(PlayCardSetupCoroutine());
				}
			}

			/// <summary>
			/// One pass proceeds as follows. The pointer moves from y = -10 to y = -40 over 1 s and
			/// fades in over 0.2 s. After 0.8 s it fades out over 0.2 s. At the 1 s mark, when the
			/// move should also be complete, its tweens are stopped. The next pass then snaps it
			/// back to y = -10.
			/// </summary>
			private IEnumerator PlayCardSetupCoroutine()
			{
				playCardSetupParamRoot.SpecialAttack.SetActive(true);
				playCardSetupParamRoot.SpecialAttackPointer.SetActive(true);
				do
				{
					playCardSetupParamRoot.SpecialAttack.transform.localScale = BattleCardAnimation.AnimationGroupBase.InitialScaleValue;
					playCardSetupParamRoot.SpecialAttackImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorVisibleValue;
					playCardSetupParamRoot.SpecialAttackPointer.transform.localPosition = PlayCardSetupInitialPosition;
					playCardSetupParamRoot.SpecialAttackPointerImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorHiddenValue;
					// The one-frame yield lets the reset position and colour apply before MoveTo
					// and ColorTo read their starting values.
					yield return null;
					iTween.MoveTo(playCardSetupParamRoot.SpecialAttackPointer, PlayCardSetupMoveToHash);
					iTween.ColorTo(playCardSetupParamRoot.SpecialAttackPointer, PlayCardSetupFadeInHash);
					yield return new BattleWaitForSecond(0.8f, BattleWaitForSecond.Type.UnScaled);
					iTween.ColorTo(playCardSetupParamRoot.SpecialAttackPointer, PlayCardSetupFadeOutHash);
					yield return new BattleWaitForSecond(0.2f, BattleWaitForSecond.Type.UnScaled);
					iTween.Stop(playCardSetupParamRoot.SpecialAttackPointer);
				}
				while (!playCardSetupParams.IsNullOrEmpty());
				playCardSetupCoroutine = null;
			}
		}

		/// <summary>
		/// Makes the light frame and highlight blink on every registered card in one phase. Instead
		/// of a timed pass, it starts one endless ping-pong fade and then waits until the list is
		/// empty.
		/// </summary>
		private class PlayExTypeHighlightSync
		{
			private BattleCardAnimationSync parent;

			private PlayExTypeHighlightParam playExTypeHighlightParamRoot;

			private Coroutine playExTypeHighlightCoroutine;

			private const float PlayHighlightLoopFadeTime = 1f;

			private List<PlayExTypeHighlightParam> playExTypeHighlightParams = new List<PlayExTypeHighlightParam>();

			/// <summary>
			/// With "pingPong", the alpha goes from its current value to 1 over 1 s, then back over
			/// 1 s, and repeats with linear easing until the object stops.
			/// </summary>
			private static readonly Hashtable PlayHighlightLoopFadeHash = iTween.Hash("a", 1f, "loopType", "pingPong", "time", 1f, "easetype", iTween.EaseType.linear, "ignoretimescale", true);

			public PlayExTypeHighlightSync(BattleCardAnimationSync parent)
			{
				this.parent = parent;
				playExTypeHighlightParamRoot = new PlayExTypeHighlightParam(null, parent.ExTypeRoot.transform.Find("LightFrame").gameObject, parent.ExTypeRoot.transform.Find("Highlight").gameObject);
			}

			~PlayExTypeHighlightSync()
			{
				parent = null;
				playExTypeHighlightParams.Clear();
				playExTypeHighlightParamRoot = null;
				playExTypeHighlightCoroutine = null;
			}

			public void LateUpdate()
			{
				foreach (PlayExTypeHighlightParam playExTypeHighlightParam in playExTypeHighlightParams)
				{
					playExTypeHighlightParam.LightFrameImage.color = playExTypeHighlightParamRoot.LightFrameImage.color;
					playExTypeHighlightParam.HighlightImage.color = playExTypeHighlightParamRoot.HighlightImage.color;
				}
			}

			public void StopAnimation(BattleCardAnimation.AnimationGroupBase target)
			{
				playExTypeHighlightParams.RemoveAll((PlayExTypeHighlightParam param) => param.TargetAnimation == target);
			}

			public void PlayAnimation(PlayExTypeHighlightParam param)
			{
				param.LightFrameObject.SetActive(true);
				param.LightFrameImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorHiddenValue;
				param.HighlightObject.SetActive(true);
				param.HighlightImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorHiddenValue;
				playExTypeHighlightParams.Add(param);
				if (playExTypeHighlightCoroutine == null)
				{
					playExTypeHighlightCoroutine = parent.StartCoroutine(PlayExTypeHighlightCoroutine());
				}
			}

			/// <summary>
			/// The template starts hidden, so the first ping-pong leg fades from alpha 0 up to 1.
			/// </summary>
			private IEnumerator PlayExTypeHighlightCoroutine()
			{
				playExTypeHighlightParamRoot.LightFrameObject.SetActive(true);
				playExTypeHighlightParamRoot.HighlightObject.SetActive(true);
				playExTypeHighlightParamRoot.LightFrameImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorHiddenValue;
				playExTypeHighlightParamRoot.HighlightImage.color = BattleCardAnimation.AnimationGroupBase.InitialColorHiddenValue;
				yield return null;
				iTween.ColorTo(playExTypeHighlightParamRoot.LightFrameObject, PlayHighlightLoopFadeHash);
				iTween.ColorTo(playExTypeHighlightParamRoot.HighlightObject, PlayHighlightLoopFadeHash);
				// The condition is checked every frame, so the template is hidden on the first
				// frame after StopAnimation empties the list, not at the end of a cycle.
				yield return new WaitUntil(() => playExTypeHighlightParams.IsNullOrEmpty() ? true : false);
				playExTypeHighlightParamRoot.LightFrameObject.SetActive(false);
				playExTypeHighlightParamRoot.HighlightObject.SetActive(false);
				playExTypeHighlightCoroutine = null;
			}
		}

		/// <summary>
		/// Flickers the gauge orb on every registered card in one phase. It uses one endless
		/// ping-pong fade on the template, like the highlight sync, but the template is left active
		/// when the list empties.
		/// </summary>
		private class PlayGaugeLevelLowSync
		{
			private BattleCardAnimationSync parent;

			private PlayGaugeLevelLowParam playGaugeLevelLowParamRoot;

			private Coroutine playGaugeLevelLowCoroutine;

			private static readonly Color PlayGaugeLevelDefaultColor = Color.white;

			/// <summary>
			/// The template and every card orb are placed at this same local position. The low,
			/// high and max syncs all use it.
			/// </summary>
			private static readonly Vector3 PlayGaugeLevelLowOrbInitialPosition = new Vector3(-35.5f, 67.2f, 0f);

			private const float PlayGaugeLevelLowTime = 1.2f;

			private List<PlayGaugeLevelLowParam> playGaugeLevelLowParams = new List<PlayGaugeLevelLowParam>();

			/// <summary>
			/// Fades alpha from 1 (white) down to 0 and back, with each leg taking 1.2 s.
			/// easeInQuint keeps the orb nearly opaque for most of each leg before it drops
			/// quickly.
			/// </summary>
			private static readonly Hashtable PlayGaugeLevelLowFadeHash = iTween.Hash("a", 0f, "loopType", "pingPong", "time", 1.2f, "easetype", iTween.EaseType.easeInQuint, "ignoretimescale", true);

			public PlayGaugeLevelLowSync(BattleCardAnimationSync parent)
			{
				this.parent = parent;
				playGaugeLevelLowParamRoot = new PlayGaugeLevelLowParam(null, parent.GaugeLevelLowRoot.transform.Find("MatOrb").gameObject);
			}

			~PlayGaugeLevelLowSync()
			{
				parent = null;
				playGaugeLevelLowParams.Clear();
				playGaugeLevelLowParamRoot = null;
				playGaugeLevelLowCoroutine = null;
			}

			public void LateUpdate()
			{
				foreach (PlayGaugeLevelLowParam playGaugeLevelLowParam in playGaugeLevelLowParams)
				{
					playGaugeLevelLowParam.MatOrbImage.color = playGaugeLevelLowParamRoot.MatOrbImage.color;
				}
			}

			public void StopAnimation(BattleCardAnimation.AnimationGroupBase target)
			{
				playGaugeLevelLowParams.RemoveAll((PlayGaugeLevelLowParam param) => param.TargetAnimation == target);
			}

			public void PlayAnimation(PlayGaugeLevelLowParam param)
			{
				// The orb is forced to white at the shared position. From then on, only its colour
				// follows the template.
				param.MatOrbObj.SetActive(true);
				param.MatOrbObj.transform.localPosition = PlayGaugeLevelLowOrbInitialPosition;
				param.MatOrbImage.color = PlayGaugeLevelDefaultColor;
				playGaugeLevelLowParams.Add(param);
				if (playGaugeLevelLowCoroutine == null)
				{
					playGaugeLevelLowCoroutine = parent.StartCoroutine(PlayGaugeLevelLowCoroutine());
				}
			}

			/// <summary>
			/// Sets up the template, waits one frame so the fade starts from white, starts the
			/// endless fade, then holds until no card remains before clearing the handle.
			/// </summary>
			private IEnumerator PlayGaugeLevelLowCoroutine()
			{
				playGaugeLevelLowParamRoot.MatOrbObj.SetActive(true);
				playGaugeLevelLowParamRoot.MatOrbObj.transform.localPosition = PlayGaugeLevelLowOrbInitialPosition;
				playGaugeLevelLowParamRoot.MatOrbImage.color = PlayGaugeLevelDefaultColor;
				yield return null;
				iTween.ColorTo(playGaugeLevelLowParamRoot.MatOrbObj, PlayGaugeLevelLowFadeHash);
				yield return new WaitUntil(() => playGaugeLevelLowParams.IsNullOrEmpty() ? true : false);
				playGaugeLevelLowCoroutine = null;
			}
		}

		/// <summary>
		/// The same flicker as the low sync, but on the template's "OrbRed" child, with a 1 s leg
		/// and the orb resized to 32 by 32.
		/// </summary>
		private class PlayGaugeLevelHighSync
		{
			private BattleCardAnimationSync parent;

			private PlayGaugeLevelHighParam playGaugeLevelHighParamRoot;

			private Coroutine playGaugeLevelHighCoroutine;

			private static readonly Color PlayGaugeLevelDefaultColor = Color.white;

			private static readonly Vector3 PlayGaugeLevelHighOrbInitialPosition = new Vector3(-35.5f, 67.2f, 0f);

			private static readonly Vector2 PlayGaugeLevelHighOrbSize = new Vector2(32f, 32f);

			private const float PlayGaugeLevelHighTime = 1f;

			private List<PlayGaugeLevelHighParam> playGaugeLevelHighParams = new List<PlayGaugeLevelHighParam>();

			private static readonly Hashtable PlayGaugeLevelHighFadeHash = iTween.Hash("a", 0f, "loopType", "pingPong", "time", 1f, "easetype", iTween.EaseType.easeInQuint, "ignoretimescale", true);

			public PlayGaugeLevelHighSync(BattleCardAnimationSync parent)
			{
				this.parent = parent;
				playGaugeLevelHighParamRoot = new PlayGaugeLevelHighParam(null, parent.GaugeLevelHighRoot.transform.Find("OrbRed").gameObject);
			}

			~PlayGaugeLevelHighSync()
			{
				parent = null;
				playGaugeLevelHighParams.Clear();
				playGaugeLevelHighParamRoot = null;
				playGaugeLevelHighCoroutine = null;
			}

			public void LateUpdate()
			{
				foreach (PlayGaugeLevelHighParam playGaugeLevelHighParam in playGaugeLevelHighParams)
				{
					playGaugeLevelHighParam.MatOrbImage.color = playGaugeLevelHighParamRoot.MatOrbImage.color;
				}
			}

			public void StopAnimation(BattleCardAnimation.AnimationGroupBase target)
			{
				playGaugeLevelHighParams.RemoveAll((PlayGaugeLevelHighParam param) => param.TargetAnimation == target);
			}

			public void PlayAnimation(PlayGaugeLevelHighParam param)
			{
				param.MatOrbObj.SetActive(true);
				param.MatOrbObj.transform.localPosition = PlayGaugeLevelHighOrbInitialPosition;
				param.MatOrbImage.color = PlayGaugeLevelDefaultColor;
				// The orb must have a RectTransform, because the size is set through sizeDelta on
				// the cast result.
				RectTransform rectTransform = param.MatOrbObj.transform as RectTransform;
				rectTransform.sizeDelta = PlayGaugeLevelHighOrbSize;
				playGaugeLevelHighParams.Add(param);
				if (playGaugeLevelHighCoroutine == null)
				{
					playGaugeLevelHighCoroutine = parent.StartCoroutine(PlayGaugeLevelHighCoroutine());
				}
			}

			/// <summary>
			/// It sets up the same orb size as PlayAnimation so the template and the cards match.
			/// Otherwise it runs like the low sync's coroutine.
			/// </summary>
			private IEnumerator PlayGaugeLevelHighCoroutine()
			{
				playGaugeLevelHighParamRoot.MatOrbObj.SetActive(true);
				playGaugeLevelHighParamRoot.MatOrbObj.transform.localPosition = PlayGaugeLevelHighOrbInitialPosition;
				playGaugeLevelHighParamRoot.MatOrbImage.color = PlayGaugeLevelDefaultColor;
				RectTransform orbRect = playGaugeLevelHighParamRoot.MatOrbObj.transform as RectTransform;
				orbRect.sizeDelta = PlayGaugeLevelHighOrbSize;
				yield return null;
				iTween.ColorTo(playGaugeLevelHighParamRoot.MatOrbObj, PlayGaugeLevelHighFadeHash);
				yield return new WaitUntil(() => playGaugeLevelHighParams.IsNullOrEmpty() ? true : false);
				playGaugeLevelHighCoroutine = null;
			}
		}

		/// <summary>
		/// The strongest gauge effect. The orb flickers and the light spins, and both are shared
		/// across cards. LateUpdate copies the light's local rotation and the orb's colour. The
		/// particle object is only shown and placed, with nothing synced per frame.
		/// </summary>
		private class PlayGaugeLevelMaxSync
		{
			private BattleCardAnimationSync parent;

			private PlayGaugeLevelMaxParam playGaugeLevelMaxParamRoot;

			private Coroutine playGaugeLevelMaxCoroutine;

			private static readonly Color PlayGaugeLevelDefaultColor = Color.white;

			private static readonly Vector3 PlayGaugeLevelMaxOrbInitialPosition = new Vector3(-35.5f, 67.2f, 0f);

			private static readonly Vector2 PlayGaugeLevelMaxOrbSize = new Vector2(48f, 48f);

			/// <summary>
			/// The rotate tween drives the light's local z rotation toward 440 degrees. Its "loop"
			/// type restarts from the starting rotation every 0.8 s.
			/// </summary>
			private static readonly Vector3 PlayGaugeLevelMaxLightRotation = new Vector3(0f, 0f, 440f);

			private static readonly Vector2 PlayGaugeLevelMaxLightSize = new Vector2(45f, 45f);

			/// <summary>
			/// The rotation loop and each fade leg both last 0.8 s, as written in the two hashes
			/// below.
			/// </summary>
			private const float PlayGaugeLevelMaxTime = 0.8f;

			private List<PlayGaugeLevelMaxParam> playGaugeLevelMaxParams = new List<PlayGaugeLevelMaxParam>();

			private static readonly Hashtable PlayGaugeLevelMaxRotateHash = iTween.Hash("rotation", PlayGaugeLevelMaxLightRotation, "isLocal", true, "loopType", "loop", "time", 0.8f, "easetype", iTween.EaseType.linear, "ignoretimescale", true);

			private static readonly Hashtable PlayGaugeLevelMaxFadeHash = iTween.Hash("a", 0f, "loopType", "pingPong", "time", 0.8f, "easetype", iTween.EaseType.easeInQuint, "ignoretimescale", true);

			public PlayGaugeLevelMaxSync(BattleCardAnimationSync parent)
			{
				this.parent = parent;
				playGaugeLevelMaxParamRoot = new PlayGaugeLevelMaxParam(null, parent.GaugeLevelMaxRoot.transform.Find("OrbRed").gameObject, parent.GaugeLevelMaxRoot.transform.Find("Light").gameObject, parent.GaugeLevelMaxRoot.transform.Find("Particle").gameObject);
			}

			~PlayGaugeLevelMaxSync()
			{
				parent = null;
				playGaugeLevelMaxParams.Clear();
				playGaugeLevelMaxParamRoot = null;
				playGaugeLevelMaxCoroutine = null;
			}

			public void LateUpdate()
			{
				foreach (PlayGaugeLevelMaxParam playGaugeLevelMaxParam in playGaugeLevelMaxParams)
				{
					playGaugeLevelMaxParam.LightObj.transform.localRotation = playGaugeLevelMaxParamRoot.LightObj.transform.localRotation;
					playGaugeLevelMaxParam.MatOrbImage.color = playGaugeLevelMaxParamRoot.MatOrbImage.color;
				}
			}

			public void StopAnimation(BattleCardAnimation.AnimationGroupBase target)
			{
				playGaugeLevelMaxParams.RemoveAll((PlayGaugeLevelMaxParam param) => param.TargetAnimation == target);
			}

			public void PlayAnimation(PlayGaugeLevelMaxParam param)
			{
				param.MatOrbObj.SetActive(true);
				param.MatOrbObj.transform.localPosition = PlayGaugeLevelMaxOrbInitialPosition;
				param.MatOrbImage.color = PlayGaugeLevelDefaultColor;
				param.LightObj.SetActive(true);
				param.LightObj.transform.localPosition = PlayGaugeLevelMaxOrbInitialPosition;
				// The card's light starts unrotated, matching the template's start, before
				// LateUpdate begins copying the spinning rotation.
				param.LightObj.transform.localRotation = Quaternion.identity;
				param.ParticleObj.SetActive(true);
				param.ParticleObj.transform.localPosition = PlayGaugeLevelMaxOrbInitialPosition;
				// The orb is sized to 48 by 48 and the light to 45 by 45. Both objects must have a
				// RectTransform.
				RectTransform orbRect = param.MatOrbObj.transform as RectTransform;
				orbRect.sizeDelta = PlayGaugeLevelMaxOrbSize;
				RectTransform lightRect = param.LightObj.transform as RectTransform;
				lightRect.sizeDelta = PlayGaugeLevelMaxLightSize;
				playGaugeLevelMaxParams.Add(param);
				if (playGaugeLevelMaxCoroutine == null)
				{
					playGaugeLevelMaxCoroutine = parent.StartCoroutine(PlayGaugeLevelMaxCoroutine());
				}
			}

			/// <summary>
			/// Resets the template's orb, particle and light to the values PlayAnimation gives each
			/// card. After one frame it starts the endless spin and fade, then holds until the list
			/// is empty. The objects are left active afterwards.
			/// </summary>
			private IEnumerator PlayGaugeLevelMaxCoroutine()
			{
				playGaugeLevelMaxParamRoot.MatOrbObj.SetActive(true);
				playGaugeLevelMaxParamRoot.MatOrbObj.transform.localPosition = PlayGaugeLevelMaxOrbInitialPosition;
				playGaugeLevelMaxParamRoot.MatOrbImage.color = PlayGaugeLevelDefaultColor;
				RectTransform orbRect = playGaugeLevelMaxParamRoot.MatOrbObj.transform as RectTransform;
				orbRect.sizeDelta = PlayGaugeLevelMaxOrbSize;
				playGaugeLevelMaxParamRoot.ParticleObj.SetActive(true);
				playGaugeLevelMaxParamRoot.ParticleObj.transform.localPosition = PlayGaugeLevelMaxOrbInitialPosition;
				playGaugeLevelMaxParamRoot.LightObj.SetActive(true);
				playGaugeLevelMaxParamRoot.LightObj.transform.localPosition = PlayGaugeLevelMaxOrbInitialPosition;
				playGaugeLevelMaxParamRoot.LightObj.transform.localRotation = Quaternion.identity;
				RectTransform lightRect = playGaugeLevelMaxParamRoot.LightObj.transform as RectTransform;
				lightRect.sizeDelta = PlayGaugeLevelMaxLightSize;
				yield return null;
				iTween.RotateTo(playGaugeLevelMaxParamRoot.LightObj, PlayGaugeLevelMaxRotateHash);
				iTween.ColorTo(playGaugeLevelMaxParamRoot.MatOrbObj, PlayGaugeLevelMaxFadeHash);
				yield return new WaitUntil(() => playGaugeLevelMaxParams.IsNullOrEmpty() ? true : false);
				playGaugeLevelMaxCoroutine = null;
			}
		}

		/// <summary>
		/// Each root must have the child objects that its sync looks up by name in Awake. A missing
		/// child throws there, because the constructors read .gameObject from the result of Find.
		/// </summary>
		[SerializeField]
		private GameObject CardReadyLoopRoot;

		[SerializeField]
		private GameObject DangerRoot;

		[SerializeField]
		private GameObject SetupRoot;

		[SerializeField]
		private GameObject ExTypeRoot;

		[SerializeField]
		private GameObject GaugeLevelLowRoot;

		[SerializeField]
		private GameObject GaugeLevelHighRoot;

		[SerializeField]
		private GameObject GaugeLevelMaxRoot;

		/// <summary>
		/// Created in Awake. Every public method and LateUpdate use these without null checks, so
		/// nothing may call into this component before Awake or after OnDestroy.
		/// </summary>
		private PlayCardReadyLoopSync playCardReadyLoopSync;

		private PlayCardDangerSync playCardDangerSync;

		private PlayCardSetupSync playCardSetupSync;

		private PlayExTypeHighlightSync playExTypeHighlightSync;

		private PlayGaugeLevelLowSync playGaugeLevelLowSync;

		private PlayGaugeLevelHighSync playGaugeLevelHighSync;

		private PlayGaugeLevelMaxSync playGaugeLevelMaxSync;

		/// <summary>
		/// Builds all seven syncs and resolves their template objects. Their coroutines are started
		/// on this component, so they stop if the component's GameObject is destroyed.
		/// </summary>
		private void Awake()
		{
			playCardReadyLoopSync = new PlayCardReadyLoopSync(this);
			playCardDangerSync = new PlayCardDangerSync(this);
			playCardSetupSync = new PlayCardSetupSync(this);
			playExTypeHighlightSync = new PlayExTypeHighlightSync(this);
			playGaugeLevelLowSync = new PlayGaugeLevelLowSync(this);
			playGaugeLevelHighSync = new PlayGaugeLevelHighSync(this);
			playGaugeLevelMaxSync = new PlayGaugeLevelMaxSync(this);
		}

		/// <summary>
		/// Drops the serialized roots and sync references. Unity stops the coroutines that these
		/// syncs started when this component is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			CardReadyLoopRoot = null;
			DangerRoot = null;
			SetupRoot = null;
			GaugeLevelLowRoot = null;
			GaugeLevelHighRoot = null;
			GaugeLevelMaxRoot = null;
			playCardReadyLoopSync = null;
			playCardDangerSync = null;
			playCardSetupSync = null;
			playExTypeHighlightSync = null;
			playGaugeLevelLowSync = null;
			playGaugeLevelHighSync = null;
			playGaugeLevelMaxSync = null;
		}

		/// <summary>
		/// Each sync copies from its own template to its own registered cards, so all seven lists
		/// are refreshed once per frame after Update.
		/// </summary>
		private void LateUpdate()
		{
			playCardReadyLoopSync.LateUpdate();
			playCardDangerSync.LateUpdate();
			playCardSetupSync.LateUpdate();
			playExTypeHighlightSync.LateUpdate();
			playGaugeLevelLowSync.LateUpdate();
			playGaugeLevelHighSync.LateUpdate();
			playGaugeLevelMaxSync.LateUpdate();
		}

		/// <summary>
		/// Clears the target from all seven effects in one call. Effects that never registered the
		/// target simply find nothing to remove.
		/// </summary>
		public void StopAnimation(BattleCardAnimation.AnimationGroupBase target)
		{
			playCardReadyLoopSync.StopAnimation(target);
			playCardDangerSync.StopAnimation(target);
			playCardSetupSync.StopAnimation(target);
			playExTypeHighlightSync.StopAnimation(target);
			playGaugeLevelLowSync.StopAnimation(target);
			playGaugeLevelHighSync.StopAnimation(target);
			playGaugeLevelMaxSync.StopAnimation(target);
		}

		/// <summary>
		/// The overload is chosen by the param type, and each overload forwards to the matching
		/// sync.
		/// </summary>
		public void PlayAnimation(PlayCardReadyLoopParam param)
		{
			playCardReadyLoopSync.PlayAnimation(param);
		}

		public void PlayAnimation(PlayCardDangerParam param)
		{
			playCardDangerSync.PlayAnimation(param);
		}

		public void PlayAnimation(PlayCardSetupParam param)
		{
			playCardSetupSync.PlayAnimation(param);
		}

		public void PlayAnimation(PlayExTypeHighlightParam param)
		{
			playExTypeHighlightSync.PlayAnimation(param);
		}

		public void PlayAnimation(PlayGaugeLevelLowParam param)
		{
			playGaugeLevelLowSync.PlayAnimation(param);
		}

		public void PlayAnimation(PlayGaugeLevelHighParam param)
		{
			playGaugeLevelHighSync.PlayAnimation(param);
		}

		public void PlayAnimation(PlayGaugeLevelMaxParam param)
		{
			playGaugeLevelMaxSync.PlayAnimation(param);
		}
	}
}
