/*
 * Shows the areas the player can enter and slides in and out horizontally. Initialize runs once:
 * it sets the show-start callback and the list's selection handler. At show start the list is
 * rebuilt from CreatePlayableAreas only when the area ids differ; otherwise it is refreshed.
 * ShowAnimation slides in from the side given by IsAnimationAdvance and then enables the quest
 * package's transitions. HideAnimation slides out to the other side and deactivates the object.
 * Selecting an area marks it, passes it to onSelectArea and hides the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using App.Model;
using UnityEngine;

namespace UI.Module.QuestSelect
{
	/// <summary>
	/// First window of the quest screen: the list of areas the player can enter. Choosing one hands
	/// it to onSelectArea and slides the window out.
	/// </summary>
	public class AreaSelectWindowModule : ModuleBase
	{
		/// <summary>
		/// Must be set before showing; at the default 0 the window appears and leaves without
		/// moving.
		/// </summary>
		public float SlideWidth { private get; set; }
		/// <summary>
		/// Initialize sets it to true; false reverses both the entry side and the exit side.
		/// </summary>
		public bool IsAnimationAdvance { get; set; }

		[SerializeField]
		private ScrollListController listAreas;

		[SerializeField]
		private UI.Module.Common.Window.TweenPosition mainWindowTweenPosition;

		public Action<UserArea> onSelectArea;

		public override void Initialize()
		{
			if (IsInitialize)
			{
				return;
			}

			base.Initialize();

			this.ShowStartCallBack = OnStartShowCallback;

			this.listAreas.Initialize();
			this.listAreas.onSelectNode = OnSelectArea;
			this.IsAnimationAdvance = true;
		}

		protected override IEnumerator ShowAnimation()
		{
			// Advancing enters from +SlideWidth and leaves toward -SlideWidth. Going back mirrors
			// this, so the window moves the same way the navigation goes.
			float startSlidePosX = this.IsAnimationAdvance ? this.SlideWidth : -this.SlideWidth;
			yield return StartCoroutine(this.mainWindowTweenPosition.Play(new Vector3(startSlidePosX, 0.0f, 0.0f), 0.0f, new Vector2(0.0f, 0.0f), 0.5f, OnFinishShowSlide));
		}

		private void OnFinishShowSlide()
		{
			var package = Singleton<SceneManager>.Instance.GetCurrentPackageScript() as QuestSelectPackage;
			if (package != null)
			{
				package.SetTransitionEnable(true);
			}
		}

		protected override IEnumerator HideAnimation()
		{
			float endSlidePosX = this.IsAnimationAdvance ? -this.SlideWidth : this.SlideWidth;
			yield return StartCoroutine(this.mainWindowTweenPosition.Play(new Vector3(0.0f, 0.0f), 0.0f, new Vector3(endSlidePosX, 0.0f, 0.0f), 0.5f, null));
			this.gameObject.SetActive(false);
		}

		private void OnStartShowCallback()
		{
			this.listAreas.gameObject.SetActive(true);
			var userAreas = CreatePlayableAreas();
			// The rebuild is skipped when the same area ids are listed; Refresh then updates the
			// existing rows.
			if (!listAreas.IsSameListElements(userAreas, x => x.area_id))
			{
				this.listAreas.UpdateList(userAreas);
			}
			else
			{
				this.listAreas.Refresh();
			}
		}

		/// <summary>
		/// 挑戦できるエリア（チュートリアルを除く）を、表示優先度の高い順・同じなら新しい順に並べる
		/// </summary>
		public static List<UserArea> CreatePlayableAreas()
		{
			var playableAreas = new List<UserArea>();
			foreach (var userArea in UserData.Area.List)
			{
				// The area is resolved from master data once and stored on the UserArea, so the
				// sort and the story lookup can read it.
				if (userArea.Area == null)
				{
					userArea.Area = App.Data.Area.GetByAreaId(userArea.area_id);
				}
				var area = userArea.Area;
				// Areas without master data or a quest are skipped, and so are tutorial areas.
				if (area == null || area.Quest == null || area.Quest.IsTutorial())
				{
					continue;
				}
				if (!UserArea.CanPlayableArea(area, null))
				{
					continue;
				}
				playableAreas.Add(userArea);
			}
			// Priorities 3, 5, 5 on area ids 10, 20, 30 give the order 30, 20, 10. Higher priority
			// comes first, and within the same priority the higher id comes first.
			playableAreas.Sort(delegate (UserArea a, UserArea b) {
				int priority = b.Area.priority - a.Area.priority;
				return priority != 0 ? priority : b.area_id - a.area_id;
			});
			return playableAreas;
		}

		/// <summary>
		/// チュートリアル：ストーリーの最新エリアを選ぶ（SendMessage で呼ばれる）
		/// </summary>
		private void OnSelectStoryLastArea()
		{
			var list = this.listAreas.GetList<UserArea>();
			if (list == null)
			{
				return;
			}
			// Takes the story area with the highest area_id wherever it sits in the list, not the
			// first one found.
			int last = -1;
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].Area.Quest.IsStory() && (last < 0 || list[i].area_id > list[last].area_id))
				{
					last = i;
				}
			}
			if (last >= 0)
			{
				OnSelectArea(last);
			}
		}

		/// <summary>
		/// The signature matches the list's onSelectNode; the extra arguments are not used.
		/// </summary>
		private void OnSelectArea(int index, object _ = null, ScrollListNode __ = null)
		{
			var userArea = this.listAreas.GetDataAtIndex<UserArea>(index);
			if (userArea == null)
			{
				return;
			}
			// 一度開いたエリアは NEW 表示をやめる
			userArea.isSelected = true;
			if (onSelectArea != null)
			{
				onSelectArea(userArea);
				// Hides only when a handler took the area; without one the window stays and logs.
				this.Hide();
			}
			else
			{
				Debug.LogError("onSelectArea is null.");
			}
		}
	}
}
