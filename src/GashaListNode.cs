/*
 * Fills a gacha banner row from an App.Model.IGasha. It loads the banner image from a web path
 * built from the gacha type and banner name. It sets the draw-count badge and notice icon by the
 * concrete gacha type. The banner sprite arrives through a callback and is destroyed with the
 * node.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GashaListNode : ScrollListNode {
	[SerializeField]
	private Button button;

	// ガシャのNEWアイコン
	[SerializeField]
	private GameObject newIcon;

	// ガシャの引ける回数バッジ
	[SerializeField]
	private GameObject badge;

	// ガシャのお知らせアイコン
	[SerializeField]
	private GameObject noticeIcon;

	// ガシャの引ける回数テキスト
	[SerializeField]
	private Text lotCount;

	[SerializeField]
	private Image bannerImg;

	private void Awake () {
		// Clicking the banner selects this node in its list.
		button.onClick.AddListener (SelectNode);
	}

	protected override void UpdateNodeInner(object data) {
		var gasha = data as App.Model.IGasha;
		if (gasha == null) {
			Debug.LogError ("invalid data type.");
			return;
		}

		newIcon.SetActive (false);

		string type = string.Empty;
		// The directory is the lower-cased type name, with "_gasha" appended for every type but
		// Other; a type X gives x_gasha.
		if (gasha.GetGashaType () == App.Model.GashaType.Other) {
			type = App.Model.GashaType.Other.ToString ().ToLower ();
		}
		else {
			type = string.Format ("{0}_gasha", gasha.GetGashaType ().ToString ().ToLower ());
		}
		this.LoadBanner (type, gasha.BannerName);

		var freeGasha = gasha as App.Model.FreeGasha;
		if (freeGasha != null) {
			var count = freeGasha.CalcLotCount (UserData.OwnUser.friend_point, 99);
			// The badge shows only when the count computed from the user's friend points is above
			// zero.
			badge.SetActive (0 < count);
			lotCount.text = count.ToString ();
		}
		else {
			badge.SetActive (false);
		}

		var otherGasha = gasha as App.Model.OtherGasha;
		if (otherGasha != null) {
			noticeIcon.SetActive (otherGasha.notice_mark);
		}
		else {
			noticeIcon.SetActive (false);
		}

		// This runs after the OtherGasha step, so for a PayGasha the notice icon follows
		// CanPayOnly with the user's last pay-only date.
		var payGasha = gasha as App.Model.PayGasha;
		if (payGasha != null) {
			noticeIcon.SetActive (payGasha.CanPayOnly(UserData.OwnUser.last_gasha_pay_only_date));
		}
	}

	private void LoadBanner(string dir, string file) {
		var url = PathManager.Combine (PathManager.GetGashaBannerURL (), dir);
		url = PathManager.Combine (url, string.Format ("{0}.png", file));
		Singleton<NetManager>.Instance.GetSpriteFromWebOrCache (url, (sp) => {
			// The node may be destroyed before the download returns; Unity's null check on
			// destroyed objects then skips touching the image.
			if (this != null) {
				bannerImg.sprite = sp;
				bannerImg.color = Color.white;
			}
		});
	}

	private void OnDestroy() {
		// The banner sprite is destroyed together with this node.
		if (bannerImg.sprite != null) {
			Destroy (bannerImg.sprite);
		}
	}
}
