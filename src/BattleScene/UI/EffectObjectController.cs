/*
 * Wraps one loaded EffectObject and plays it on a list of character objects. Callers add view
 * objects and, if needed, camera and world roots. PlayEffect then creates one DamageEffect per
 * effect entry, picks its target by characterNumber, and starts the effect's sounds. Release
 * releases those effects and drops the lists, after which PlayEffect returns at once because
 * viewObjList is null. The other getters expose parts of the effect data, and the list getters
 * return null when the effect or that part is missing.
 */
using UnityEngine;
using System.Collections.Generic;
using BattleScene.Logic;

namespace BattleScene.UI
{
	/// <summary>
	/// SkillData情報をシーンに表示するエフェクトに変換するクラス
	/// エフェクトオブジェクトをキャラに適応して
	/// 実際にシーン上に配置する。
	/// </summary>
	public class EffectObjectController
	{
		/// <summary>
		/// ダメージ演出を表示するオブジェクトの指定で使用
		/// </summary>
		public enum RangeType
		{
			Near,
			Far,
			Unique
		}
		/// <summary>
		/// Holds names for Near and Far only; GetRangeType compares spAttackRange against these and
		/// falls back to Unique.
		/// </summary>
		private static string[] RangeTypeName = {"Near","Far"};
		
		private EffectObject			effectObject;		// エフェクトはそれぞれ単体で呼び出す。
		private List<GameObject>		viewObjList = new List<GameObject>() ;	// 各キャラのオブジェクトデータをもつ
		private List<DamageEffect>		effectList = new List<DamageEffect>() ;	// 発動中のエフェクトをもつ
		private GameObject				cameraObj = null ;	// 現在のカメラ座標
		private GameObject				worldObj = null ;	// 敵の親オブジェクト
		public	bool					isMainTarget = false ;

		private BattleEffect.EffectSoundController	seController;

		/// <summary>
		/// A characterNumber equal to this value targets the first view object.
		/// </summary>
		private	const int				Undefined = -1;

		public EffectObjectController( EffectObject effectObject )
		{
			this.effectObject = effectObject ;
		}
		
		/// <summary>
		/// 指定のエフェクトが非同期でロードできてない場合にnullがはいる。
		/// </summary>
		/// <param name="effectId">エフェクトId.</param>
		/// <param name="viewObj">適応するオブジェクト.</param>
		public EffectObjectController( string effectId, GameObject viewObj ):this(
			Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffectObject(effectId) 
			)
		{
			// The view object is added even when the lookup returned null; PlayEffect then does
			// nothing.
			AddViewObj( viewObj );
		}

		public void AddViewObj( GameObject viewObj )
		{
			viewObjList.Add(viewObj);
		}

		public void SetCameraObj( GameObject cameraObj )
		{
			this.cameraObj = cameraObj;
		}

		public void SetWorldRootObj( GameObject worldObj )
		{
			this.worldObj = worldObj;
		}

		public void PlayEffect( bool bIgnoreGameStop )
		{
			if( effectObject == null )
			{
				return ;
			}
			if( viewObjList == null )
			{
				return ;
			}
			
			foreach( EffectProperty e in effectObject.effect )
			{
				GameObject chaObj = null;
				// Undefined takes the first view object; otherwise the indexed one is used, and a
				// null slot leaves chaObj null, which is still passed to DamageEffect.
				if(e.characterNumber == Undefined)
				{
					chaObj = viewObjList[0];
				}
				else if( viewObjList[e.characterNumber] != null )
				{
					chaObj = viewObjList[e.characterNumber];
				}
				
				DamageEffect damageEffect = new DamageEffect(chaObj, e, cameraObj, worldObj );
				// Kept so that Release can release each effect later.
				effectList.Add( damageEffect );
				damageEffect.Play( bIgnoreGameStop );
			}

			// SE再生
			seController = BattleEffect.PlaySound(effectObject, bIgnoreGameStop);
		}

		public void StopSound()
		{
			if ( seController != null )
			{
				seController.StopSound();
			}
		}

		public void Release()
		{
			// A second Release call returns here, because the first call set the list to null.
			if( effectList == null )
			{
				return ;
			}
			foreach(DamageEffect de in effectList)
			{
				de.Release();
			}
			effectList.Clear();
			effectList = null ;
			viewObjList.Clear();
			viewObjList = null;
			cameraObj = null;
			worldObj = null;
			seController = null;
		}
		
		
		/// <summary>
		/// Returns the hit effect object ids in data order, or null, not an empty list, when they
		/// are absent.
		/// </summary>
		public List<string> GetHitEffectObjectId()
		{
			if( effectObject == null )
			{
				return null;
			}
			if( effectObject.hitEffectObject == null )
			{
				return null;
			}
			
			List<string> idlist = new List<string>();
			foreach( ObjectProperty op in effectObject.hitEffectObject )
			{
				idlist.Add( op.id );
			}
			return idlist;
		}
		
		
		public List<string> GetGuardEffectObjectId()
		{
			if( effectObject == null )
			{
				return null;
			}
			if( effectObject.guardEffectObject == null )
			{
				return null;
			}

			List<string> idlist = new List<string>();
			foreach( ObjectProperty op in effectObject.guardEffectObject )
			{
				idlist.Add( op.id );
			}
			return idlist;
		}


		/// <summary>
		/// Unlike GetSpHitEffectObjectId, this returns the data's own list instead of a new list of
		/// ids.
		/// </summary>
		public List<ObjectProperty> GetSpHitEffectObject()
		{
			if( effectObject == null )
			{
				return null;
			}
			if( effectObject.spAttackHitEffectObject == null )
			{
				return null;
			}
			return effectObject.spAttackHitEffectObject;
		}
		
		public List<string> GetSpHitEffectObjectId()
		{
			if( effectObject == null )
			{
				return null;
			}
			if( effectObject.spAttackHitEffectObject == null )
			{
				return null;
			}
			
			List<string> idlist = new List<string>();
			foreach( ObjectProperty op in effectObject.spAttackHitEffectObject )
			{
				idlist.Add( op.id );
			}
			return idlist;
		}
		
		
		public List<CaneraZoomProperty> GetCameraZoomProperty()
		{
			if( effectObject == null )
			{
				return null;
			}
			if( effectObject.cameraZoom == null )
			{
				return null;
			}
			return effectObject.cameraZoom;
		}

		public List<CaneraShakeProperty> GetCameraShakeProperty()
		{
			if( effectObject == null )
			{
				return null;
			}
			if( effectObject.cameraShake == null )
			{
				return null;
			}
			return effectObject.cameraShake;
		}

		public List<SeProperty> GetSeProperty()
		{
			if( effectObject == null )
			{
				return null;
			}
			if( effectObject.se == null )
			{
				return null;
			}
			return effectObject.se;
		}
		
		/// <summary>
		/// These getters need effectObject to be set; unlike the list getters, they have no null
		/// check.
		/// </summary>
		public string GetCameraAnimationClipId()
		{
			return effectObject.cameraAnimeClip;
		}
		
		public string GetEnemyAnimationClipId()
		{
			return effectObject.enemyPosAnimeClip;
		}
		
		public float GetSpAttackTime()
		{
			return effectObject.spAttackTime;
		}
		
		public RangeType GetRangeType()
		{
			// Loops over Near and Far only, since Unique has the value 2. Example: "Far" returns
			// Far, while any other string, including null, returns Unique.
			for( int i=0;i < (int)RangeType.Unique ; i++ )
			{
				if (effectObject.spAttackRange == RangeTypeName[i])
				{
					return (RangeType)i;
				}
			}
			return RangeType.Unique;
		}

		public List<ComboCharacterProperty> GetComboCharacterProperty()
		{
			if( effectObject == null )
			{
				return null;
			}
			if( effectObject.character == null )
			{
				return null;
			}
			return effectObject.character;
		}
	}
}
