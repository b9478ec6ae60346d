/*
 * Shows one guild's guild-versus-guild match info: icon, name, rank, EP, buff marks, active unit
 * icons and win mark. Null info switches to unknown placeholders instead. The buff display is
 * rebuilt on each update. Any running flash tween is stopped and the text hidden. A positive buff
 * count then shows up to five marks and starts a flash that chains itself through oncomplete, once
 * per buff.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UI.Parts.Common.Icon;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Feature
{
	public class GvgInfoGuildDetail : MonoBehaviour
	{
		private const int MaxBuffMarkNum = 5;
		[SerializeField]
		private IconBase icon;
		[SerializeField]
		private ScrollText name;
		[SerializeField]
		private Text rank;
		[SerializeField]
		private Text ep;
		[SerializeField]
		private Text buff;
		[SerializeField]
		private Image buffFlash;
		[SerializeField]
		private Image winMark;

		[SerializeField]
		private List<IconBase> activeUnitIcons;

		public void UpdateView(App.Model.GvgMatch.MatchGuildInfo info, bool showWinMark)
		{
			if (info == null)
			{
				UpdateViewNone();
				return;
			}


			// A negative icon id leaves the previous icon in place.
			if (0 <= info.series_icon_id)
			{
				icon.SetIcon(info.series_icon_id);
			}
			name.SetTextWithAnimation(info.name);
			// A negative rank shows "-".
			rank.text = 0 <= info.rank ? info.rank.ToString() : "-";
			ep.text = info.ep.ToString();

			this.SetBuffStr(info.buff_num);

			int iconIdx = 0;
			int len = info.active_unit_ids.Count;
			// Walks the fixed pool of icons: slots past the id count are hidden, ids past the pool
			// are ignored, and an id with no unit data leaves that slot as it was.
			foreach (var icon in activeUnitIcons)
			{
				if (len <= iconIdx)
				{
					icon.gameObject.SetActive(false);
				}
				else
				{
					var unit = App.Data.Unit.GetByKey(info.active_unit_ids[iconIdx]);
					if (unit != null)
					{
						icon.gameObject.SetActive(true);
						// Each active unit is drawn as a level-1 rider.
						icon.SetIcon(App.Model.UserRider.CreateFromUnit(unit, 1));
					}
				}

				++iconIdx;
			}

			winMark.gameObject.SetActive(showWinMark);
		}

		private void SetBuffStr(int buffNum)
		{
			iTween.Stop(this.buffFlash.gameObject);

			this.buff.gameObject.SetActive(false);
			if (buffNum <= 0)
			{
				return;
			}

			var buffIntroText = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GVG_BUFF_STR");
			var markText = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GVG_BUFF_MARK");
			// Caps the repeated marks: a buffNum of 7 shows five marks but still flashes seven
			// times.
			var buffMarkNum = Mathf.Min(buffNum, GvgInfoGuildDetail.MaxBuffMarkNum);
			string buffMark = new StringBuilder().Insert(0, markText, buffMarkNum).ToString();
			this.buff.text = buffIntroText + buffMark;
			this.buff.gameObject.SetActive(true);

			StartBuffFlashAnimation(buffNum);
		}

		private void StartBuffFlashAnimation(int loopNum)
		{
			if (loopNum <= 0)
			{
				return;
			}

			// Each sweep starts at y -100, waits 1 s, then moves to y 100 over 1 s.
			this.buffFlash.transform.localPosition = new Vector3(0, -100, 0);
			// The pre-decremented count is passed to the next call: 3 gives sweeps with 2, 1 and 0
			// remaining, and the call with 0 returns, so there are three sweeps.
			iTween.MoveTo(this.buffFlash.gameObject, iTween.Hash(
				"y",
				100f,
				"delay",
				1.0f,
				"time",
				1.0f,
				"isAnchors",
				true,
				"oncomplete",
				"StartBuffFlashAnimation",
				"oncompletetarget",
				this.gameObject,
				"oncompleteparams",
				--loopNum
			));
		}

		/// <summary>
		/// Leaves the icon, unit icons and win mark as they were.
		/// </summary>
		public void UpdateViewNone()
		{
			name.SetTextWithAnimation(Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GVG_TARGET_NAME_UNKNOWN"));
			rank.text = "-";
			ep.text = Singleton<LocaleTextManager>.Instance.GetText("FEATURE_GVG_TARGET_EP_UNKNOWN");
			this.SetBuffStr(0);
		}
	}
}
