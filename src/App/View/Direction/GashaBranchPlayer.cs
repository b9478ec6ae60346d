/*
 * Runs the presentation of a gacha draw, from the opening effect through the card reveal to the
 * rider model. A Gasha overload sets up the effect objects, builds a fan of card copies, spawns
 * the rider model and starts the music. LateUpdate then drives the sequence each frame. It shows
 * the base effect after a delay. Once baseCompo is gone, it switches to the single or multiple
 * camera and turns the multiple camera card by card before a final swing. Skip jumps straight to
 * the fixed cameras. The two callbacks each fire once and are then cleared.
 */
namespace App.View.Direction
{
	using System;
	using UnityEngine;

	public class GashaBranchPlayer : MonoBehaviour
	{
		public float interval = 0.8f;
		[HideInInspector]
		public bool payFlg;
		[HideInInspector]
		public bool rareFlg;
		[Space(20f)]
		[SerializeField]
		private float delay;
		[SerializeField]
		private GameObject baseCompo;
		[SerializeField]
		private GameObject payCompo;
		[SerializeField]
		private GameObject rareCompo;
		[SerializeField]
		private GashaDifferentSpacesColor differentSpaceColor;
		[SerializeField]
		private GameObject normalGashaTimer;
		[SerializeField]
		private GameObject singularResultCompo;
		[SerializeField]
		private GameObject multipleResultCompo;
		[SerializeField]
		private GameObject choiceSwitch;
		[SerializeField]
		private GameObject choiceSwitchSkip;
		[SerializeField]
		private GameObject skipCompo;
		[SerializeField]
		private GameObject skipChoiceGashaCompo;
		// Riderのモデル
		public GameObject riderModel;
		[Header("Camera")]
		[SerializeField]
		private GameObject baseCamera;
		[SerializeField]
		private GameObject singularCamera;
		[SerializeField]
		private GameObject multipleCamera;
		[SerializeField]
		private GameObject singularFixCamera;
		[SerializeField]
		private GameObject multipleFixCamera;
		[Header("Multiple")]
		[SerializeField]
		private GameObject sourceCardObject;
		[SerializeField]
		private GameObject skipSourceCardObject;
		[SerializeField]
		private GameObject mainSourceCardObject;
		[Header("MultipleCameraAnimation")]
		public AnimationCurve rotY = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
		/// <summary>
		/// Easing for the final swing, read from multipleCameraAnimationLastTime / lastRotTime; it
		/// scales both the tilt toward rotX and the yaw toward ±180.
		/// </summary>
		public AnimationCurve lastRotY = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
		public float rotX = 20f;
		[SerializeField]
		private Shader cardShader;
		/// <summary>
		/// Sentinel meaning no step has been handled yet, so the first step index 0 always counts
		/// as new.
		/// </summary>
		private int showedCardNum = int.MinValue;
		private const int maxCard = 10;
		private int card;
		/// <summary>
		/// Yaw of the first card in the fan, set by CardDuplicat, also used as the camera's
		/// starting offset.
		/// </summary>
		private float firstRot;
		private GameObject gameObjectC;
		/// <summary>
		/// Degrees between neighbouring cards; CardDuplicat sets it to -36.
		/// </summary>
		private float rotVal;
		private Transform camRootTransform;
		private bool multipleCameraAnimationFlg;
		private bool camLastFlg;
		private bool camRotYFlg;
		private float camRotX;
		private float camRotY;
		private float lastRotTime;
		private float multipleCameraAnimationTime;
		private float multipleCameraAnimationLastTime;
		private float intervalHalf;
		private float graphTime;
		private float graphTime2;
		// riderModelがActiveになった時間、最初はDateTime.MinValue
		protected DateTime riderModelActiveTime = DateTime.MinValue;
		private bool skip;
		private bool choiceFlg;
		private int showedCardIdx;
		private GashaPlayData gashaPlayData;
		private bool choice;
		private CriAtomSource paidMultipleSE;
		private float thisTime;

		public Action OnReadyShowChoicePopup;
		public Action OnEndAnimation;
		private const int NormalCardRarity = 3;

		/// <summary>
		/// Clamps the count to 11 and, for more than one card, builds card - 1 copies in both the
		/// animated and the skip fan. It then loads the rider prefab from Resources, with riderID
		/// used as both folder and file name, and parents it under riderModel.
		/// </summary>
		public void Gasha(string riderID, int numberOfCard, Texture2D[] riderCards, bool pay, bool rare, bool _choice)
		{
			if (pay)
			{
				this.payCompo.SetActive(true);
			}
			else
			{
				this.payCompo.SetActive(false);
			}
			if (rare)
			{
				this.rareCompo.SetActive(true);
			}
			else
			{
				this.rareCompo.SetActive(false);
			}
			if (_choice)
			{
				this.normalGashaTimer.SetActive(false);
				this.choiceFlg = true;
			}
			else
			{
				this.normalGashaTimer.SetActive(true);
			}
			// Example: 15 requested becomes 11, so 10 fan cards are built.
			numberOfCard = ((numberOfCard <= 11) ? numberOfCard : 11);
			this.card = numberOfCard;
			if (this.card != 1)
			{
				this.CardDuplicat(this.card - 1, riderCards, this.sourceCardObject);
				// スキップ用のカードオブジェクトも生成
				this.CardDuplicat(this.card - 1, riderCards, this.skipSourceCardObject);
				this.sourceCardObject.SetActive(true);
			}
			UnityEngine.Object @object = UnityEngine.Resources.Load(string.Format("AB/Private/Character/{0}/{0}", riderID), typeof(GameObject));
			GameObject gameObject = UnityEngine.Object.Instantiate(@object as GameObject);
			gameObject.transform.parent = this.riderModel.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localEulerAngles = Vector3.zero;
			// Riderのモーションを変更する為にRiderPoseを追加
			gameObject.AddComponent<RiderPose>();
		}

		private void Awake()
		{
			this.riderModel.SetActive(false);
			this.baseCompo.SetActive(false);
			this.payCompo.SetActive(false);
			this.rareCompo.SetActive(false);
			this.normalGashaTimer.SetActive(false);
			this.singularResultCompo.SetActive(false);
			this.multipleResultCompo.SetActive(false);
			this.mainSourceCardObject.SetActive(false);
			// スキップ用のガシャ演出UIを非アクティブ
			this.skipCompo.SetActive(false);
			// カメラ設定
			this.baseCamera.SetActive(true);
			this.singularCamera.SetActive(false);
			this.multipleCamera.SetActive(false);
			this.singularFixCamera.SetActive(false);
			this.multipleFixCamera.SetActive(false);
			this.sourceCardObject.SetActive(false);
		}

		/// <summary>
		/// Stops the paid multi-draw sound effect if one is playing. It then either opens the
		/// choice popup or restarts the music with the result track; the visual jump happens in the
		/// skip block of LateUpdate.
		/// </summary>
		public void Skip()
		{
			this.skip = true;
			if(paidMultipleSE != null)
			{
				Singleton<SoundManager>.Instance.StopSE(paidMultipleSE);
			}

			if (this.gashaPlayData.IsChoice())
			{
				this.ShowChoicePopup();
			}
			else
			{
				Singleton<SoundManager>.Instance.StopBGM();
				PlayResultBGM();
			}
		}

		/// <summary>
		/// Picks the result track by the highest rarity drawn: 1 and 2 share one track, 3 to 5 each
		/// have their own, and 6 or any other value reuses the rarity-5 track.
		/// </summary>
		private void PlayResultBGM()
		{
			switch (this.gashaPlayData.GetMaxRarity())
			{
			case 1:
			case 2:
				Singleton<SoundManager>.Instance.PlayBGM("j_10ren_rider_level1-2", false);
				break;
			case 3:
				Singleton<SoundManager>.Instance.PlayBGM("j_10ren_rider_level3", false);
				break;
			case 4:
				Singleton<SoundManager>.Instance.PlayBGM("j_10ren_rider_level4", false);
				break;
			case 5:
				Singleton<SoundManager>.Instance.PlayBGM("j_10ren_rider_level5", false);
				break;
			case 6:
			default:
				Singleton<SoundManager>.Instance.PlayBGM("j_10ren_rider_level5", false);
				break;
			}
		}

		private void LateUpdate()
		{
			// Time since this component began updating; compared against delay to turn on the base
			// effect.
			this.thisTime += Time.deltaTime;
			if (this.thisTime >= this.delay && this.baseCompo != null)
			{
				this.baseCompo.SetActive(true);
			}
			// A destroyed Unity object compares equal to null, so this switch happens once
			// baseCompo has been destroyed. The skip block also turns off baseCamera, which keeps
			// this switch from running after a skip.
			if (this.baseCompo == null && this.baseCamera.activeSelf)
			{

				if (this.card == 1)
				{
					this.singularResultCompo.SetActive(true);
					this.baseCamera.SetActive(false);
					this.singularCamera.SetActive(true);

					PlayResultBGM();
				}
				else
				{
					this.multipleResultCompo.SetActive(true);
					this.baseCamera.SetActive(false);
					this.multipleCamera.SetActive(true);
					this.camRootTransform = this.multipleCamera.transform;
					// Step timing is offset by half an interval. With interval 0.8, step 0 begins
					// 0.4 s after the camera switch, step 1 at 1.2 s, and so on.
					this.intervalHalf = this.interval * 0.5f;
					this.camRootTransform.localEulerAngles = new Vector3(this.camRootTransform.localEulerAngles.x, 180f + this.firstRot, this.camRootTransform.localEulerAngles.z);
					this.multipleCameraAnimationFlg = true;
				}
			}
			if (this.multipleCameraAnimationFlg)
			{
				this.multipleCameraAnimationTime += Time.deltaTime;
				float num = this.multipleCameraAnimationTime - this.intervalHalf;
				if (Mathf.Approximately(num, 0f))
				{
					this.graphTime = 0f;
				}
				else
				{
					// Before the offset has passed, num is negative, so num2 floors to -1 and no
					// card sound plays.
					this.graphTime = num / this.interval;
				}
				int num2 = Mathf.FloorToInt(this.graphTime);
				// Each new integer step plays at most one card sound, for the card at
				// showedCardIdx, and then advances the index. Outside a choice draw the last rider
				// is left out, matching the fan built with one card fewer.
				if (0 <= num2 && this.showedCardNum != num2)
				{
					this.showedCardNum = num2;
					int num3 = this.gashaPlayData.IsChoice() ? this.gashaPlayData.UserRiderList.Count : (this.gashaPlayData.UserRiderList.Count - 1);
					while (this.showedCardIdx >= 0 && this.showedCardIdx < num3)
					{
						if (this.skip)
						{
							break;
						}
						App.Model.UserRider userRider = this.gashaPlayData.UserRiderList[this.showedCardIdx];
						// Rarity 3 or lower plays the normal card sound; higher rarity plays the
						// special one.
						bool flag = userRider.unit.rarity <= NormalCardRarity;
						if (flag)
						{
							Singleton<SoundManager>.Instance.PlaySE("card_normal", string.Empty);
						}
						else
						{
							Singleton<SoundManager>.Instance.PlaySE("card_special", string.Empty);
						}
						break;
					}
					this.showedCardIdx++;
				}

				if (0f < graphTime)
				{
					// Number of steps the camera turns through before the final swing; it matches
					// the number of fan cards minus one.
					int num4 = this.gashaPlayData.IsChoice() ? (this.card - 1) : (this.card - 2);
					if (num2 < num4)
					{
						this.graphTime2 = this.graphTime % 1f;
						// Each finished step adds rotVal and the curve eases within the current
						// step. Example: step 2, curve 0.5, rotVal -36, firstRot 162 gives 0.5*-36
						// + -72 + 180 + 162 = 252 degrees.
						this.camRootTransform.localEulerAngles = new Vector3(0f, this.rotY.Evaluate(this.graphTime2) * this.rotVal + this.rotVal * (float)num2 + 180f + this.firstRot, 0f);
					}
					else
					{
						// Runs once. Invoke calls by method name after the delay, so renaming
						// ShowChoicePopup or PlayResultBGM would silently break the call.
						if (!this.camLastFlg)
						{
							if (this.gashaPlayData.IsChoice())
							{
								base.Invoke("ShowChoicePopup", 2.5f);
							}
							else
							{
								base.Invoke("PlayResultBGM", 2.0f);
							}

							this.camRotX = this.camRootTransform.localEulerAngles.x;
							this.camRotY = this.camRootTransform.localEulerAngles.y;
							this.camLastFlg = true;
							// The swing time grows with the distance to cover. For a yaw of 50 it
							// is 1.8 + 50*0.018 = 2.7 s; for a yaw of 120 it is 1.5 + 60*0.015 =
							// 2.4 s.
							if (this.camRotY < 90f)
							{
								this.camRotYFlg = true;
								this.lastRotTime = 1.8f + this.camRotY * 0.018f;
							}
							else
							{
								this.lastRotTime = 1.5f + (180f - this.camRotY) * 0.015f;
							}
						}
						this.multipleCameraAnimationLastTime += Time.deltaTime;
						this.graphTime = this.multipleCameraAnimationLastTime / this.lastRotTime;
						if (this.camRotYFlg)
						{
							// Below 90 degrees the yaw eases toward -180; otherwise it eases
							// toward +180, both measured from the captured camRotY.
							this.camRootTransform.localEulerAngles = new Vector3(this.lastRotY.Evaluate(this.graphTime) * this.rotX, this.lastRotY.Evaluate(this.graphTime) * (-180f - this.camRotY) + this.camRotY, 0f);
						}
						else
						{
							this.camRootTransform.localEulerAngles = new Vector3(this.lastRotY.Evaluate(this.graphTime) * this.rotX, this.lastRotY.Evaluate(this.graphTime) * (180f - this.camRotY) + this.camRotY, 0f);
						}
						// The main card object appears after 40% of the swing time, for example
						// after 1.08 s of a 2.7 s swing.
						if (this.graphTime > 0.4f)
						{
							this.mainSourceCardObject.SetActive(true);
						}
					}
				}
			}
			// Applied again every frame while skip is set, so these objects stay forced into the
			// skipped state.
			if (this.skip)
			{
				if (this.card == 1)
				{
					this.skipSourceCardObject.SetActive(false);
					this.sourceCardObject.SetActive(false);
					this.baseCamera.SetActive(false);
					this.singularCamera.SetActive(false);
					this.singularFixCamera.SetActive(true);
				}
				else
				{
					this.baseCamera.SetActive(false);
					this.multipleCamera.SetActive(false);
					this.multipleFixCamera.SetActive(true);
				}
				if (this.baseCompo != null)
				{
					UnityEngine.Object.Destroy(this.baseCompo);
				}
				this.singularResultCompo.SetActive(false);
				this.multipleResultCompo.SetActive(false);
				// In a choice draw the rider model stays hidden here; choice-draw setup also
				// leaves it without a spawned prefab.
				if (!this.choiceFlg)
				{
					this.skipChoiceGashaCompo.SetActive(false);
					this.riderModel.SetActive(true);
				}
				this.skipCompo.SetActive(true);
			}
			// 確定後選択用表示
			if (this.choice)
			{
				this.choiceSwitch.SetActive(true);
				this.choiceSwitchSkip.SetActive(true);
			}

			CheckEndAnimation();
		}

		public void ChoiceComplete()
		{
			this.choice = true;
			Singleton<SoundManager>.Instance.StopBGM();
			PlayResultBGM();
		}

		// ガシャアニメーション終了待ち入りましたか？
		public bool IsEndAnimation()
		{
			if (this.riderModel.activeSelf)
			{
				if (this.riderModelActiveTime != DateTime.MinValue)
				{
					return (App.Util.AppTime.Now.Subtract(this.riderModelActiveTime).TotalSeconds > 1d);
				}
				this.riderModelActiveTime = App.Util.AppTime.Now;
			}
			return false;
		}

		// チェックガシャアニメーション終了待ち入りましたか？
		protected void CheckEndAnimation()
		{
			// Checked every LateUpdate; clearing the delegate makes it fire at most once per
			// assignment.
			if(OnEndAnimation != null && IsEndAnimation())
			{
				OnEndAnimation.Invoke();
				OnEndAnimation = null;
			}
		}

		/// <summary>
		/// Reads counts from CardTextureList and clamps them to 11. A choice draw builds a fan with
		/// every card and spawns no rider; otherwise the fan has one card fewer and the main rider
		/// prefab is spawned. Effect flags come from the play data before the music starts.
		/// </summary>
		public void Gasha(GashaPlayData gashaData)
		{
			this.gashaPlayData = gashaData;
			this.payCompo.SetActive(gashaData.GashaRequestData.IsPay());
			this.rareCompo.SetActive(gashaData.IsUseRareEffect());
			this.differentSpaceColor.SetRainbow(gashaData.IsUseRainbowEffect());
			this.normalGashaTimer.SetActive(!gashaData.IsChoice());
			this.choiceFlg = gashaData.IsChoice();
			int num = Mathf.Min(gashaData.CardTextureList.Count, 11);
			this.card = num;
			if (this.card != 1)
			{
				int numberOfCard = gashaData.IsChoice() ? this.card : (this.card - 1);
				Texture2D[] riderCards = gashaData.CardTextureList.ToArray();
				this.CardDuplicat(numberOfCard, riderCards, this.sourceCardObject);
				// スキップ用のカードオブジェクトも生成
				this.CardDuplicat(numberOfCard, riderCards, this.skipSourceCardObject);
				this.sourceCardObject.SetActive(true);
			}
			if (!this.gashaPlayData.IsChoice())
			{
				this.InitRiderModel(this.gashaPlayData.MainRiderPrefab);
			}

			// ガシャ演出のBGMを再生
			PlayGachaBgm();
		}

		/// <summary>
		/// A null prefab is ignored. The instance is placed at the origin of riderModel, and the
		/// shader of the first renderer's material is replaced by the shader that Shader.Find
		/// returns for the same name.
		/// </summary>
		public void InitRiderModel(GameObject prefab)
		{
			if (prefab == null)
			{
				return;
			}
			GameObject gameObject = UnityEngine.Object.Instantiate(prefab);
			gameObject.transform.parent = this.riderModel.transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localEulerAngles = Vector3.zero;
			Renderer[] componentsInChildren = gameObject.GetComponentsInChildren<Renderer>();
			if (componentsInChildren.Length > 0)
			{
				componentsInChildren[0].material.shader = Shader.Find(componentsInChildren[0].material.shader.name);
			}
		}

		/// <summary>
		/// The callback runs once and is then cleared, so both the skip path and the delayed Invoke
		/// can reach this without triggering it twice.
		/// </summary>
		private void ShowChoicePopup()
		{
			if(OnReadyShowChoicePopup != null)
			{
				OnReadyShowChoicePopup.Invoke();
				OnReadyShowChoicePopup = null;
			}
		}

		// ガシャ演出のBGMを再生
		private void PlayGachaBgm()
		{
			// The single-card or multi-card choice depends on UserRiderList, not on the clamped
			// card count. Only the paid or premium multi-draw keeps its sound effect handle so
			// that Skip can stop it.
			int cardCount = this.gashaPlayData.UserRiderList.Count;
			// 有料ガシャ
			if (this.gashaPlayData.GashaType == App.Model.GashaType.Pay || 
				this.gashaPlayData.GashaType == App.Model.GashaType.Premium)
			{
				if (cardCount == 1) //１枚
				{
					Singleton<SoundManager>.Instance.PlayBGM("Gasya_YuryouTanpatsu_MA", false);
				}
				else //複数枚
				{
					Singleton<SoundManager>.Instance.PlayBGM("Gasya_BGM", false);
					paidMultipleSE = Singleton<SoundManager>.Instance.PlaySE("Gasya_Yuryou10ren", string.Empty);
				}
			}
			else // 無料ガシャ
			{
				if (cardCount == 1) //１枚
				{
					Singleton<SoundManager>.Instance.PlayBGM("Gasya_MuryouTanpatsu_MA", false);
				}
				else //複数枚
				{
					Singleton<SoundManager>.Instance.PlayBGM("Gasya_Muryou10ren_MA", false);
				}
			}
		}

		/// <summary>
		/// Fans the cards symmetrically around yaw 0. Example: for 10 cards, firstRot = -36*9*-0.5
		/// = 162, so the yaws run from 162 down to -162. Copy i starts its animations i*interval
		/// later, which gives 2.4 s for i = 3 with interval 0.8. With one card, firstRot keeps its
		/// previous value.
		/// </summary>
		private void CardDuplicat(int numberOfCard, Texture2D[] riderCards, GameObject sourceCardObj)
		{
			this.rotVal = 36f;
			this.rotVal *= -1f;
			if (numberOfCard != 1)
			{
				this.firstRot = this.rotVal * (float)(numberOfCard - 1) * -0.5f;
			}
			GameObject gameObject = sourceCardObj.transform.GetChild(0).gameObject;
			gameObject.transform.localEulerAngles = new Vector3(0f, this.firstRot, 0f);
			// Copies come from the first child before it gets its own texture at the end. Texture
			// i goes on copy i, so riderCards needs at least numberOfCard entries.
			for (int i = 1; i < numberOfCard; i++)
			{
				GameObject gameObject2 = UnityEngine.Object.Instantiate(gameObject);
				gameObject2.transform.parent = sourceCardObj.transform;
				gameObject2.transform.localPosition = Vector3.zero;
				gameObject2.transform.localEulerAngles = new Vector3(0f, this.firstRot + (float)i * this.rotVal, 0f);
				this.ChangeCard(gameObject2, riderCards[i]);
				this.SetAnimeInterval(gameObject2, (float)i * this.interval);
			}
			this.ChangeCard(gameObject, riderCards[0]);
		}

		/// <summary>
		/// A null texture leaves the card's current material in place. Otherwise each card gets a
		/// new material built from cardShader, read through its GashaCard component.
		/// </summary>
		private void ChangeCard(GameObject obj, Texture2D cardTexture)
		{
			if (cardTexture != null)
			{
				GameObject cardObject = obj.GetComponent<GashaCard>().cardObject;
				Material material = new Material(this.cardShader);
				material.SetTexture("_MainTex", cardTexture);
				cardObject.GetComponent<MeshRenderer>().material = material;
			}
		}

		/// <summary>
		/// Adds the offset to the existing StartTime of every MeshAnime and EffectLayer on the
		/// object and all its descendants. Each call therefore shifts the copied template timing
		/// again rather than setting it.
		/// </summary>
		private void SetAnimeInterval(GameObject obj, float st)
		{
			Effect.MeshAnime component = obj.GetComponent<Effect.MeshAnime>();
			if (component != null)
			{
				component.StartTime += st;
			}
			Xft.EffectLayer component2 = obj.GetComponent<Xft.EffectLayer>();
			if (component2 != null)
			{
				component2.StartTime += st;
			}
			for (int i = 0; i < obj.transform.childCount; i++)
			{
				GameObject gameObject = obj.transform.GetChild(i).gameObject;
				this.SetAnimeInterval(gameObject, st);
			}
		}
	}
}
