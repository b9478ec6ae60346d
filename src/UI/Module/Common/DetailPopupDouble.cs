using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Common
{
	/// <summary>
	/// A detail popup with a second titled section under the first (for example a skill above an
	/// ability). The second section reads the Keys2 entries; a missing key shows an empty string.
	/// </summary>
	public class DetailPopupDouble : DetailPopup
	{
		public enum Keys2
		{
			Title2,
			ContentTitle2,
			Content2,
		}

		[SerializeField]
		protected Text title2;
		[SerializeField]
		protected Text contentTitleText2;
		[SerializeField]
		protected Text contentText2;

		protected override void SetupText(Hashtable datas)
		{
			base.SetupText(datas);
			title2.text = datas.ContainsKey(Keys2.Title2) ? datas[Keys2.Title2] as string : string.Empty;
			contentTitleText2.text = datas.ContainsKey(Keys2.ContentTitle2) ? (datas[Keys2.ContentTitle2] as string).Replace("#n", string.Empty) : string.Empty;
			contentText2.text = datas.ContainsKey(Keys2.Content2) ? datas[Keys2.Content2] as string : string.Empty;
		}
	}
}
