/*
 * Abstract base for card views that splits a refresh into Fetch, which decides whether there is
 * data, and ShowEmpty or ShowStatus, which subclasses implement; UpdateView joins them. It also
 * stores the display type and offers a coroutine that downloads a card sprite and assigns it to an
 * image.
 */
using System.Linq;
using App.Model;
using Resource;
using UI.Module.Rider.Deck;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Common
{
	public abstract class CardModuleBase : ModuleBase
	{
		protected CardDisplayType dispType;

		protected abstract void ResetStatus();
		protected abstract bool Fetch();

		protected abstract void ShowEmpty();

		protected abstract void ShowStatus();
		
		/// <summary>
		/// カード画像をサーバから取得
		/// </summary>
		/// <param name="resourceUnitId">Resource unit identifier.</param>
		/// <param name="image">Image.</param>
		protected System.Collections.IEnumerator LoadAndSetRiderImage(long resourceUnitId, Image image)
		{
			var service = new CharacterDownloadService();
			yield return App.Core.Coroutine.BeginCoroutine(
			                                    service.GetDeckImage(resourceUnitId, ( Sprite sp ) => {
				// ダウンロードしている間に画面を閉じた際にimageが消えている可能性があるので確認する
				if(image == null)
				{
                    return;
				}

				image.gameObject.SetActive( true );
				image.sprite	= sp;
			}, ( string errMsg ) => {
                // Failures are only logged together with the unit id, and the image keeps its
                // previous sprite.
                Debug.LogError(errMsg + "\n" + resourceUnitId);
			}, false), Singleton<ResourceManager>.Instance);
		}

		/// <summary>
		/// Updates the view.
		/// </summary>
		public void UpdateView()
		{
			if(!Fetch()) {
				ShowEmpty();
                }
                else {
				ShowStatus();
            }
		}

		public void SetDisplayType( CardDisplayType dispType )
		{
			this.dispType = dispType;
		}

		protected bool AnyNull(params Object[] objects)
		{
			// Object resolves to UnityEngine.Object here, so its overloaded equality also treats
			// destroyed components as null.
			return objects.Any(obj => obj == null);
		}
	}
}
