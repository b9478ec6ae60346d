/*
 * Queues the assets the my-page screen needs before it opens. These are the sprite-studio prefabs
 * for the login bonus cutins and the defense button, two login bonus sound cue sheets, a rider
 * appear effect, and each coroutine of the game manager's third init sequence. Each load callback
 * either stores its item in loadedAssets or registers it with the sound manager. Load timing is
 * recorded only while the game manager's IsReachMypage is false: it starts in Initialize and ends
 * in FinishAll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Util;

namespace App
{
	public class MyPageBatchAssetLoader : BatchAssetLoader
	{
		public MyPageLoadedAssets loadedAssets = new MyPageLoadedAssets();

		public override void Initialize(Hashtable sceneParams)
		{
			base.Initialize(sceneParams);
			
			if(!Singleton<GameManager>.Instance.IsReachMypage) Singleton<TimeReportManager>.Instance.Record("BatchAssetLoad");
			
			//ログインボーナス
			loadedAssets.LoginBonusAnimations = new Dictionary<string, GameObject>();
			AddPreloadSpriteStudio("main", "B_cutin",prefab => loadedAssets.LoginBonusAnimations.Add("cutin", prefab));
			// One prefab is stored under both first_flash and loop_flash. Dictionary.Add throws if
			// a key is already present, and the dictionary is replaced at the start of each
			// Initialize.
			AddPreloadSpriteStudio("main", "B_loginBonus",prefab => {
				loadedAssets.LoginBonusAnimations.Add("first_flash", prefab);
				loadedAssets.LoginBonusAnimations.Add("loop_flash", prefab);
			});
			
			//防衛
			AddPreloadSpriteStudio("main", "B_caution",prefab => loadedAssets.DefenseQuestButtonPrefab = prefab);
		
			//SE
			AddPreloadAdxSe("loginBonus_re1", adxPlayData => Singleton<SoundManager>.Instance.AddAdxData("loginBonus_re1",adxPlayData));
			AddPreloadAdxSe("loginBonus_item", adxPlayData => Singleton<SoundManager>.Instance.AddAdxData("loginBonus_item",adxPlayData));
			AddPreloadEffectPrefab("RiderAppearEffect", "MyPageRiderAppear", prefab => loadedAssets.CharacterAnimationPrefab = prefab);
			
			foreach(var enumerator in Singleton<GameManager>.Instance.GetInitializeSequenceThird())
			{
					AddPreloadCoroutine(enumerator);
			}
			
		}

		public MyPageLoadedAssets GetLoadedAssets()
		{
			return loadedAssets;
		}

		protected override void FinishAll()
		{
			base.FinishAll();
			
			// Closes the timing record opened in Initialize; both calls are gated by the same
			// IsReachMypage check.
			if(!Singleton<GameManager>.Instance.IsReachMypage) Singleton<TimeReportManager>.Instance.Finish("BatchAssetLoad");
		}
	}
}
