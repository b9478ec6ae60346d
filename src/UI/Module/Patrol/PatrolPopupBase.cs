using System.Collections;
using Resource;
using UnityEngine;
using UnityEngine.UI;
using UI.Module.Common.Popup;

namespace UI.Module.Patrol
{
	/// <summary>
	/// Base of the patrol popups: reads the Patrol from the "Patrol" entry of the view data, shows its
	/// name and loads its thumbnail, which the package reuses for the start and return animation.
	/// </summary>
	public class PatrolPopupBase : PopupBase
	{
		[SerializeField]
		protected Text nameText = null;

		[SerializeField]
		protected RawImage thumbnail = null;

		public App.Model.Patrol Patrol { get; protected set; }

		public Texture2D ThumbnailTexture { get; protected set; }

		public override void UpdateView(Hashtable datas)
		{
			base.UpdateView(datas);
			if (datas == null || !datas.ContainsKey("Patrol"))
			{
				return;
			}
			this.Patrol = datas["Patrol"] as App.Model.Patrol;
			if (this.Patrol == null)
			{
				return;
			}
			if (nameText != null)
			{
				nameText.text = this.Patrol.name;
			}
			LoadThumbnail(this.Patrol.resource_id);
		}

		private void LoadThumbnail(int resourceId)
		{
			this.ThumbnailTexture = null;
			if (thumbnail != null)
			{
				thumbnail.enabled = false;
			}
			var service = new PatrolDownloadService();
			App.Core.Coroutine.BeginCoroutine(service.GetThumb<Texture2D>(resourceId, (Texture2D tex) =>
			{
				this.ThumbnailTexture = tex;
				if (thumbnail == null) return;
				thumbnail.texture = tex;
				thumbnail.enabled = true;
			}, null));
		}
	}
}
