using App.Model;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Battle
{
	/// <summary>
	/// One quest mission row on the pause and win screens: its description and, once cleared, a
	/// clear stamp. On the win screen the stamp of a mission cleared in this battle pops in.
	/// </summary>
	public class MissionCondition : MonoBehaviour
	{
		private const float StampTime = 0.3f;

		[SerializeField]
		private Text descriptionText = null;

		[SerializeField]
		private GameObject clearStamp = null;

		private Mission mission;

		public void SetMission(Mission mission)
		{
			this.mission = mission;
			gameObject.SetActive(true);
			descriptionText.text = mission.description;
			clearStamp.SetActive(mission.cleared);
			clearStamp.transform.localScale = Vector3.one;
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// クリア済みならスタンプを拡大から押す
		/// </summary>
		public void StartMissionAnimation()
		{
			if (mission == null || !mission.cleared)
			{
				return;
			}
			clearStamp.SetActive(true);
			clearStamp.transform.localScale = new Vector3(2f, 2f, 1f);
			iTween.ScaleTo(clearStamp, iTween.Hash("x", 1f, "y", 1f, "z", 1f, "time", StampTime, "easetype", iTween.EaseType.easeOutBack));
		}

		public void ForceCompleteAnimation()
		{
			if (mission == null)
			{
				return;
			}
			iTween.Stop(clearStamp);
			clearStamp.SetActive(mission.cleared);
			clearStamp.transform.localScale = Vector3.one;
		}
	}
}
