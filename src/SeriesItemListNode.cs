/*
 * List node that shows a series logo for a Series model. It downloads the sprite using the series
 * id formatted as two digits.
 */
using App.Model;
using Resource;
using UnityEngine;
using UnityEngine.UI;

public class SeriesItemListNode
	: ListNode<ModelBase>
{
	[SerializeField] private Image seriesImage;
	[SerializeField] private Image lineImage;
	public override void OnAdd(ModelBase model)
	{
		base.OnAdd(model);

		var seriesData = model as Series;
		// Data that is not a Series, or has an id of zero or below, hides both images.
		if (seriesData == null || seriesData.id <= 0)
		{
			this.seriesImage.gameObject.SetActive(false);
			this.lineImage.gameObject.SetActive(false);
			return;
		}

		// The image stays transparent until the download succeeds. For example, id 7 requests the
		// key "07".
		this.seriesImage.color = Color.clear;

		ImageDownloadService imageDownloadService = new ImageDownloadService();
		App.Core.Coroutine.BeginCoroutine(imageDownloadService.GetSprite(Resource.ImageBundleType.SeriesLogo, string.Format("{0:D2}", seriesData.id),
			(Sprite s) =>
			{
				// The node may be destroyed before the download finishes, so the image is checked
				// first.
				if (this.seriesImage != null)
				{
					this.seriesImage.enabled = true;
					this.seriesImage.color = Color.white;

					this.seriesImage.sprite = s;
				}
			},
			(string err) =>
			{
				Debug.LogError("SeriesLogo LoadError\n Id:" + seriesData.id);
			}, true));
	}
}
