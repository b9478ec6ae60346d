/*
 * Queues the two emblem BGMs and the skill sprite animation, and stores each result in an
 * EmblemCreateLoadedAssets instance when it loads.
 */
using System.Collections;


namespace App
{
	// エンブレム合成シーンで使うアセットのローダー
	public class EmblemCreateBatchAssetLoader : BatchAssetLoader
	{
		public EmblemCreateLoadedAssets assets = new EmblemCreateLoadedAssets();

		public override void Initialize(Hashtable datas)
		{
			base.Initialize(datas);

			string[] bgmNames = {
				"j_emblem_create",
				"j_emblem_power",
			};

			foreach (string filename in bgmNames)
			{
				this.AddPreloadAdxBgm(filename, OnLoadOneAdx(filename));
			}

			this.AddPreloadSpriteStudio("skill", "J_skill", prefab => assets.skillPrefab = prefab);
		}

		/// <summary>
		/// Captures filename so that each result is stored under its own name, which is the key
		/// that BgmCreate and BgmEnhance look up.
		/// </summary>
		private System.Action<AdxPlayData> OnLoadOneAdx(string filename)
		{
			return adxPlayData => assets.bgms.Add(filename, adxPlayData);
		}
	}
}
