/*
 * Plays a card-enhancement sequence for a rider. Enhanced sets up the rider model, up to twelve
 * fanned cards and the level-up, rank-up and skill-up stages, and LateUpdate then advances the
 * sequence each frame from the state of scene objects. Stages are chained by destruction: the
 * result stage starts once the last card copy is gone, rank-up waits for the level-up object to be
 * destroyed, and skill-up waits for both. Sounds are not played here but raised through OnPlaySE,
 * mostly through delayed Invoke calls, and OnEndAnimation fires once when IsEndAnimation holds.
 * LateUpdate does nothing until Enhanced has created the rider card material.
 */
#pragma warning disable 618
using System.Collections.Generic;
using UnityEngine;
using Effect;
using System;

namespace App.View.Direction
{
	public class EnhancedBranchPlayer : MonoBehaviour
	{
		/// <summary>
		/// Set from Enhanced's arguments; after Enhanced returns, only skillUpFlg is read again, in
		/// IsEndAnimation.
		/// </summary>
		[HideInInspector]
		public bool	rankUpFlg;
		[HideInInspector]
		public bool	skillUpFlg;
		[HideInInspector]
		public bool	levelUpFlg;
		
		public bool skip; 
		/// <summary>
		/// Seconds between the animation starts of successive card copies: copy i is delayed by i *
		/// interval, so copy 2 starts 1.6 s later at the default.
		/// </summary>
		public float interval = 0.8f;

		[SerializeField]
		public GameObject	riderModel;
		[SerializeField]
		private MeshRenderer	cardModelMeshRenderer;
		[SerializeField]
		private Shader          rideCardShader;
		/// <summary>
		/// MeshRenderers below the rider in depth-first order. Entry i - 1 pairs with
		/// riderMaterial[i], because riderMaterial[0] belongs to the skinned body mesh.
		/// </summary>
		private List<MeshRenderer>	meshRenderer = new List<MeshRenderer>();
		/// <summary>
		/// Its world y becomes the disappearing height of every rider material in LateUpdate.
		/// </summary>
		[SerializeField]
		private Transform			emblem;
		[SerializeField]
		private Shader				inkShaderDisappearingHeight;
		[SerializeField]
		private Shader	     		inkShaderAura;
		[SerializeField]
		private Color	auraColor;
		/// <summary>
		/// Checked every LateUpdate; the first time it is active, the rider materials are swapped
		/// once for aura versions.
		/// </summary>
		[SerializeField]
		[Tooltip("When a designation object is on, rider's shader is replaced.")]
		private GameObject	auraShaderChangeTriggerObj;
		[SerializeField]
		[Space(20)]
		private Material bgMaterial;


		/// <summary>
		/// Seconds before the base composition and camera appear, counted from the first LateUpdate
		/// after Enhanced.
		/// </summary>
		[Space(20)]
		[SerializeField]
		private float delay;
		[SerializeField]
		private GameObject	baseCompo;
		/// <summary>
		/// CardDuplicat sets this to the last card copy. Once that copy is destroyed, Unity's null
		/// check turns true and the result stage begins. With a single card nothing is assigned, so
		/// the serialized value stays.
		/// </summary>
		[SerializeField]
		private GameObject	resultTriggerObj;
		[SerializeField]
		private GameObject	levelUpCompo;
		[SerializeField]
		private GameObject	rankUpCompo;
		[SerializeField]
		private GameObject	skillUpCompo;
		[SerializeField]
		private GameObject	resultCompo;
		[SerializeField]
		private GameObject	sourceCardObject;
		[SerializeField]
		private Shader		cardShader;
		[SerializeField]
		[Header("Camera")]
		private Transform CameraTransform;
		[SerializeField]
		private GameObject	baseCamera;

		private float		firstRot;
		private GameObject	gameObjectC;
		private float		rotVal;
		/// <summary>
		/// Keeps the aura swap to a single pass.
		/// </summary>
		private bool		auraFlg = false;

//		material
		private SkinnedMeshRenderer	skinnedMeshRenderer;
		/// <summary>
		/// Created in Enhanced; LateUpdate runs only once this is non-null.
		/// </summary>
		private Material			riderCardMaterial;
		/// <summary>
		/// Materials currently on the rider renderers, with index 0 for the body. After Enhanced
		/// these are the instances it created, which OnDestroy destroys.
		/// </summary>
		private List<Material>		riderMaterial = new List<Material>();

		private float				disappearingHeight;	
		private float				thisTime = 0;
		protected int cardNum;
		/// <summary>
		/// Arms one level-up sound that plays once the level-up object becomes visible.
		/// </summary>
		protected bool isPlayUnitLevelupSE;

		/// <summary>
		/// Called once when IsEndAnimation becomes true, then cleared.
		/// </summary>
		public System.Action OnEndAnimation;
		/// <summary>
		/// Receives every sound request; with no subscriber the requests are dropped.
		/// </summary>
		public Action<SEType> OnPlaySE;

		public enum SEType
		{
			None,
			Appear,
			Flash,
			LevelUp,
			RankUp,
			CardInsert,
		}

		/// <summary>
		/// Hides every stage up front. _Center gets the camera position here because LateUpdate
		/// returns early until Enhanced runs.
		/// </summary>
		void Awake()
		{
			baseCompo.SetActive(false);
			resultCompo.SetActive(false);
			baseCamera.SetActive(false);
			levelUpCompo.SetActive(false);
			rankUpCompo.SetActive(false);
			skillUpCompo.SetActive(false);
			bgMaterial.SetVector("_Center",
				new Vector4(
					CameraTransform.position.x,
					CameraTransform.position.y,
					CameraTransform.position.z,
					0
				)
			);
		}

		void Start()
		{
			// Invoke finds the method by name, so renaming PlaySEAppear silently drops this sound.
			Invoke("PlaySEAppear", 1.0f);
		}

		void LateUpdate()
		{
			if (riderCardMaterial == null)
			{
				return;
			}
			bgMaterial.SetVector("_Center",
				new Vector4(
					CameraTransform.position.x,
					CameraTransform.position.y,
					CameraTransform.position.z,
					0
				)
			);
			thisTime += Time.deltaTime;
			if (thisTime >= delay && baseCompo != null)
			{
				// Runs only on the frame the base first turns on. It schedules the card-insert
				// sounds after the base's Timer duration plus 2.7 s, which is 4 + 2.7 = 6.7 s when
				// the base has no Timer.
				if (!baseCompo.activeSelf)
				{
					Timer timer = baseCompo.GetComponent<Timer>();
					float time = timer != null ? timer.timer : 4.0f;
					float ft = time + 2.7f;
					Invoke("PlaySECards", ft);
				}
				baseCompo.SetActive(true);
				baseCamera.SetActive(true);
				if (emblem != null)
				{
					// Below 0.2 the height is pushed down by the same distance again (2y - 0.2): y
					// = 0.1 gives 0.0 and y = -0.3 gives -0.8.
					disappearingHeight = emblem.position.y;
					if (disappearingHeight < 0.2)
					{
						disappearingHeight -= 1.0f * (0.2f - disappearingHeight);
					}
					foreach (Material mat in riderMaterial)
					{
						mat.SetFloat("_Height", disappearingHeight);
					}
					riderCardMaterial.SetFloat("_Height", disappearingHeight);
				}
			}

			// A destroyed resultTriggerObj compares equal to null, which starts the result stage.
			// Flash plays only on the frame resultCompo first activates.
			if (resultTriggerObj == null && baseCompo != null)
			{
				sourceCardObject.SetActive(false);
				
				if (!resultCompo.activeSelf)
				{
					PlaySE(SEType.Flash);
				}

				resultCompo.SetActive(true);
			}
			if (auraShaderChangeTriggerObj.activeSelf && !auraFlg)
			{
				// Index 0 is the skinned body and the rest map to meshRenderer[i - 1];
				// riderMaterial keeps holding the ink materials.
				for (int i = 0; i < riderMaterial.Count; i++)
				{
					if (i == 0)
					{
						skinnedMeshRenderer.sharedMaterial = ChangeMaterial_Aura(riderMaterial[i]);
					}
					else
					{
						meshRenderer[i - 1].sharedMaterial = ChangeMaterial_Aura(riderMaterial[i]);
					}
				}
				auraFlg = true;
			}

			// The sound waits until the level-up object is visible in the hierarchy, and clearing
			// the flag stops it from being scheduled again.
			if (isPlayUnitLevelupSE && levelUpCompo != null && levelUpCompo.activeInHierarchy)
			{
				Invoke("PlaySELevelUp", 1.5f);
				isPlayUnitLevelupSE = false;
			}

			// Rank-up waits for the result stage and for the level-up object to be destroyed.
			// Activating rankUpCompo makes this test false on later frames.
			if (resultCompo.activeSelf && levelUpCompo == null && rankUpCompo != null && !rankUpCompo.activeSelf)
			{
				Invoke("PlaySERankUp", 1.3f);
				rankUpCompo.SetActive(true);
			}

			// Skill-up follows the same pattern and waits until both the level-up and rank-up
			// objects are gone.
			if (resultCompo.activeSelf && levelUpCompo == null && rankUpCompo == null && skillUpCompo != null && !skillUpCompo.activeSelf)
			{
				Invoke("PlaySELevelUp", 0.5f);
				skillUpCompo.SetActive(true);
			}
			
			CheckEndAnimation();
		}

		/// <summary>
		/// アニメーションの最終段階にいるかどうか.
		/// </summary>
		public bool IsEndAnimation()
		{
			return resultCompo.activeSelf
				&& levelUpCompo == null
				&& rankUpCompo == null
				&& (!skillUpFlg || (skillUpCompo != null && skillUpCompo.transform.childCount <= 1));
		}

		protected void CheckEndAnimation()
		{
			// Clearing the delegate after the call makes the end callback fire only once.
			if (OnEndAnimation != null && this.IsEndAnimation())
			{
				OnEndAnimation();
				OnEndAnimation = null;
			}
		}

		/// <summary>
		/// Must be called before the sequence can run. Entry i of cardTextures and cardColors goes
		/// to card i, and entry 0 goes to the source card.
		/// </summary>
		public void Enhanced( GameObject riderPrefabObj
							, Texture2D riderCard
							, int numberOfCard
							, Texture2D[] cardTextures
							, Color[] cardColors
							, bool levelUp
							, bool rankUp
							, bool skillUp
							)
		{
			riderMaterial.Clear();
			meshRenderer.Clear();

			levelUpFlg = levelUp;
			rankUpFlg = rankUp;
			skillUpFlg = skillUp;
			if (levelUpFlg)
			{
				levelUpCompo.SetActive(true);
				isPlayUnitLevelupSE = true;
			}
			else
			{
				// Unneeded stages are destroyed rather than hidden, because LateUpdate and
				// IsEndAnimation treat a destroyed stage object as finished.
				Destroy(levelUpCompo);
			}
			if (!rankUp)
			{
				Destroy(rankUpCompo);
			}
			if (!skillUp)
			{
				Destroy(skillUpCompo);
			}

			// At most 12 cards are shown; 15 becomes 12.
			cardNum = numberOfCard > 12 ? 12 : numberOfCard;

			CardDuplicat(cardNum, cardTextures, cardColors, sourceCardObject);

			riderCardMaterial = new Material(rideCardShader);
			riderCardMaterial.SetTexture("_MainTex", riderCard);
			cardModelMeshRenderer.material = riderCardMaterial;

//			riderModel
			GameObject riderObj = Instantiate(riderPrefabObj);
			riderObj.transform.SetParent(riderModel.transform);
			riderObj.transform.localPosition = Vector3.zero;
			riderObj.transform.localEulerAngles = Vector3.zero;

			// The prefab must contain geo_Gp/bodyGeo with a SkinnedMeshRenderer; that renderer's
			// material becomes riderMaterial[0].
			GameObject rider = riderObj.transform.Find("geo_Gp/bodyGeo").gameObject;
			skinnedMeshRenderer = rider.GetComponent<SkinnedMeshRenderer>();
			riderMaterial.Add(skinnedMeshRenderer.sharedMaterial);

			// Appends each MeshRenderer below the rider root together with its material, so both
			// lists stay in the same order.
			SerchChildMeshRenderer(riderObj.transform);

			// Each shared material is replaced by a new ink instance, and that instance is stored
			// back. The source materials are only read, and OnDestroy frees just what was created
			// here.
			for (int i = 0; i < riderMaterial.Count; i++)
			{
				if (i == 0)
				{
					skinnedMeshRenderer.sharedMaterial = ChangeMaterial_inkShaderDisappearingHeight(riderMaterial[i]);
					riderMaterial[i] = skinnedMeshRenderer.sharedMaterial;
				}
				else
				{
					meshRenderer[i - 1].sharedMaterial = ChangeMaterial_inkShaderDisappearingHeight(riderMaterial[i]);
					riderMaterial[i] = meshRenderer[i - 1].sharedMaterial;
				}
			}
		}

		/// <summary>
		/// Depth-first walk over the descendants; the transform passed in is not itself checked.
		/// </summary>
		private void SerchChildMeshRenderer(Transform transform)
		{
			foreach (Transform child in transform)
			{
				MeshRenderer meshremderer = child.GetComponent<MeshRenderer>();
				if (meshremderer != null)
				{
					meshRenderer.Add(meshremderer);
					riderMaterial.Add(meshremderer.sharedMaterial);
				}
				SerchChildMeshRenderer(child);
			}
		}

		/// <summary>
		/// Builds a new material on inkShaderDisappearingHeight and copies texture, outline and
		/// colours from the given one. _Height starts at -1 until LateUpdate sets it from the
		/// emblem.
		/// </summary>
		private Material ChangeMaterial_inkShaderDisappearingHeight(Material material)
		{
			Texture2D tex = material.GetTexture("_Color_Texture") as Texture2D;
			float outline = material.GetFloat("_OutLine");
			Color outline_Color = material.GetColor("_OutLine_Color");
			Color color = material.GetColor("_Color");

			material = new Material(inkShaderDisappearingHeight);
			material.SetTexture("_Color_Texture", tex);
			material.SetFloat("_OutLine", outline);
			material.SetColor("_OutLine_Color", outline_Color);
			material.SetColor("_Color", color);
			material.SetFloat("_Height", -1.0f);

			return material;
		}

		/// <summary>
		/// Works like the ink copy, except that the outline colour becomes auraColor and _Height is
		/// not set.
		/// </summary>
		private Material ChangeMaterial_Aura(Material material)
		{
			Texture2D tex = material.GetTexture("_Color_Texture") as Texture2D;
			float outline = material.GetFloat("_OutLine");
			Color color = material.GetColor("_Color");

			Material AuraMaterial = new Material(inkShaderAura);
			AuraMaterial.SetTexture("_Color_Texture", tex);
			AuraMaterial.SetFloat("_OutLine", outline);
			AuraMaterial.SetColor("_OutLine_Color", auraColor);
			AuraMaterial.SetColor("_Color", color);

			return AuraMaterial;
		}

		/// <summary>
		/// Fans the copies around the Y axis 150° apart, starting at -45°, or at 15° for a single
		/// card. Three cards sit at -45°, 105° and 255°.
		/// </summary>
		private void CardDuplicat(int numberOfCard, Texture2D[] cardTextures, Color[] cardColors, GameObject sourceCardObj)
		{
			rotVal = 150.0f;
			if (numberOfCard != 1)
			{
				firstRot = -45.0f;
			}
			else
			{
				firstRot = 15.0f;
			}
			// The first child of sourceCardObj is card 0, and the copies are parented beside it.
			GameObject sourceObject = sourceCardObj.transform.GetChild(0).gameObject;
			sourceObject.transform.localEulerAngles = new Vector3(0.0f, firstRot, 0.0f);

			for (int i = 1; i < numberOfCard; ++i)
			{
				GameObject obj = Instantiate(sourceObject);
				obj.transform.parent = sourceCardObj.transform;
				obj.transform.localPosition = Vector3.zero;
				obj.transform.localEulerAngles = new Vector3(0.0f, firstRot + (i * rotVal), 0.0f);
				ChangeCard(obj, cardTextures[i], cardColors[i]);
				SetAnimeInterval(obj, i * interval);
				if (i == numberOfCard - 1) resultTriggerObj = obj;	
			}

			// Card 0 is textured only after cloning, so the copies don't inherit its material or
			// its MeshVertexColor components.
			ChangeCard(sourceObject, cardTextures[0], cardColors[0]);
		}

		/// <summary>
		/// A null texture leaves the card unchanged. Otherwise the face gets a new cardShader
		/// material, and the light, mark and flash objects each get a MeshVertexColor tinted with
		/// cardColor.
		/// </summary>
		private void ChangeCard(GameObject obj, Texture2D cardTexture, Color cardColor)
		{
			if (cardTexture != null)
			{
				EnhancedCard enhancedcard = obj.GetComponent<EnhancedCard>();
				GameObject cardObject = enhancedcard.cardObject;
				Material material = new Material(cardShader);
				material.SetTexture("_MainTex", cardTexture);
				cardObject.GetComponent<MeshRenderer>().material = material;
				GameObject cardLightObject = enhancedcard.cardLightObject;
				GameObject markObject = enhancedcard.markObject;
				GameObject flashbject = enhancedcard.flashbject;

				MeshVertexColor MVC = cardLightObject.AddComponent<MeshVertexColor>();
				MVC.color = cardColor;

				MVC = markObject.AddComponent<MeshVertexColor>();
				MVC.color = cardColor;

				MVC = flashbject.AddComponent<MeshVertexColor>();
				MVC.color = cardColor;
			}
		}

		/// <summary>
		/// Recursively shifts the StartTime of MeshAnime and Xft.EffectLayer components on obj and
		/// all its descendants by st seconds.
		/// </summary>
		private void SetAnimeInterval(GameObject obj, float st)
		{
			MeshAnime[] meshAnims = obj.GetComponents<MeshAnime>();
			DirectionMeshAnime[] DirectCompos = obj.GetComponents<DirectionMeshAnime>();

			// Once a MeshAnime is found among the DirectionMeshAnime components, the flag stays
			// set. That entry and every later one in the array then shift by 2 * st; earlier ones
			// shift by st.
			bool skip = false;
			foreach (MeshAnime meshAnime in meshAnims)
			{
				foreach (DirectionMeshAnime directAnim in DirectCompos)
				{
					if (directAnim == meshAnime)
					{
						skip = true;
					}
				}
				if (skip)
				{
					meshAnime.StartTime += st * 2.0f;
				}
				else
				{
					meshAnime.StartTime += st;
				}
			}

			Xft.EffectLayer xEffect = obj.GetComponent<Xft.EffectLayer>();
			if (xEffect != null)
			{
				xEffect.StartTime += st;
			}

			for (int i = 0; i < obj.transform.childCount; i++)
			{
				GameObject child = obj.transform.GetChild(i).gameObject;
				SetAnimeInterval(child, st);
			}
		}
		public void PlaySEAppear()
		{
			this.PlaySE(SEType.Appear);
		}
		public void PlaySECardInsert()
		{
			this.PlaySE(SEType.CardInsert);
		}
		public void PlaySELevelUp()
		{
			this.PlaySE(SEType.LevelUp);
		}
		public void PlaySERankUp()
		{
			this.PlaySE(SEType.RankUp);
		}
		/// <summary>
		/// Schedules one card-insert sound per card, 0.1 s apart: three cards play at 0, 0.1 and
		/// 0.2 s.
		/// </summary>
		public void PlaySECards()
		{
			float space = 0.0f;
			for(int i = 0; i < this.cardNum; i ++)
			{
				this.Invoke("PlaySECardInsert", space);	
				space = space + 0.1f;
			}
		}

		public void PlaySE(SEType type )
		{
			if( this.OnPlaySE != null )
				this.OnPlaySE(type );
		}

		/// <summary>
		/// Values set on bgMaterial live on that material rather than on this object, so _Center is
		/// zeroed when the player is destroyed.
		/// </summary>
		public void ResetMaterial()
		{
			bgMaterial.SetVector("_Center",
				new Vector4(
					0,
					0,
					0,
					0
				)
			);
		}

		void OnDestroy()
		{
			ResetMaterial();

			// Destroys the ink material instances and the rider card material that Enhanced
			// created.
			for (int i = 0; i < riderMaterial.Count; i++)
			{
				if (riderMaterial[i] != null)
				{
					Destroy(riderMaterial[i]);
					riderMaterial[i] = null;
				}
			}

			if (riderCardMaterial != null)
			{
				Destroy(riderCardMaterial);
				riderCardMaterial = null;
			}
		}

	}
}
