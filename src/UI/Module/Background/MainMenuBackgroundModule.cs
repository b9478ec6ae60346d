/*
 * Coroutine that swaps the menu background. An empty name blanks it to black, and the name already
 * on screen is skipped. Any other name is downloaded as a texture from the MenuBackground group
 * and turned into a sprite that uses the shared material. A failed download raises a load error
 * whose action goes to the title.
 */
using UnityEngine;
using System.Collections;
using Resource;

namespace UI.Module.Background
{
	public class MainMenuBackgroundModule : ModuleBase
	{
		#region Attributes
		[SerializeField]
		UnityEngine.UI.Image bgImage;
		[SerializeField]
		private Material bgMaterial;

		private string nowImageName = string.Empty;

		#endregion
		
		#region Functions
		public IEnumerator SetImage(string name)
		{
			if(string.IsNullOrEmpty(name))
			{
				bgImage.sprite = null;
				bgImage.material = null;
				bgImage.color = Color.black;

				nowImageName = string.Empty;

				yield break;
			}
			
			if(name == nowImageName)
			{
				yield break;
			}

			ImageDownloadService imageService = new ImageDownloadService();

			yield return StartCoroutine(imageService.GetTexture2D(
				"MenuBackground", name, AccessType.Public, DownloadType.Basic,

				tex => {
				bgImage.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
				bgImage.material = bgMaterial;
				bgImage.color = Color.white;
				// Recorded only after a successful load, so a name that failed is tried again on
				// the next call instead of being skipped.
				nowImageName = name;
			}, err => {
				int errorCode = 30201;

				App.Core.AppError e = new App.Core.AppError(errorCode.ToString(), "ロードに失敗しました",App.Core.ErrorActionType.Title);
				App.Error.Action.ErrorAction action = App.Error.Action.ErrorActionFactory.Create(e.actionType);
				StartCoroutine(action.Run(e));
			}, true));
		}
		#endregion
	}
}
