/*
 * Runs battle actions automatically while auto mode is on, driven by a per-frame Update that reads
 * Time.deltaTime. Pending requests sit in a queue and are handled one at a time. While any request
 * is pending, nothing else runs. When the queue is empty, it tries an automatic rider summon and,
 * failing that, a special skill through the battle footer. Enable queues a two-second wait before
 * the first automatic action. Disable empties the queue, so work still pending is dropped.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using BattleScene.UI;
using UI.Module.Battle;

namespace BattleScene.Logic
{
	/// <summary>
	/// バトルの自動行動を実現するためのクラス
	/// </summary>
	public class BattleAutoModeManager : Singleton<BattleAutoModeManager>
	{
		/// <summary> 処理間隔: AutoModeが有効になってから何秒後に実行するか </summary>
		private const float EnableWaitTime = 2.0f;

		/// <summary>
		/// Gate for Update; set only by Enable and Disable, so nothing runs until Initalize or
		/// Enable is called.
		/// </summary>
		private bool isEnabled = false;
		/// <summary>
		/// Handled front-first: only index 0 advances its timer each frame, so a request's delay
		/// starts counting only once every request ahead of it has finished.
		/// </summary>
		private List<Request> requestQueue = new List<Request>();

		/// <summary>
		/// Auto mode is turned on only when the saved battle setting asks for it and no tutorial is
		/// running; in every other case Disable runs, which also resets the sleep timeout.
		/// </summary>
		public void Initalize()
		{
			// オートモードが有効な状態でチュートリアルを開始した場合は機能しない
			if (BattleSaveDataController.Instance.GetBattleConfigeAutoMode() == true  && BattleTutorialManager.IsInTutorial() == false)
			{
				Enable();
			}
			else
			{
				Disable();
			}
		}

		private void Update()
		{
			if (isEnabled == false)
				return;

			float deltaTime = Time.deltaTime;
			
			// 内部リクエストキューが存在する場合は優先して対応する。
			// 内部リクエストキューだけを捌く間は、バトルシーンでのユーザの行動を止める。
			if (requestQueue.Count > 0)
			{
				Request request = requestQueue[0];
				// Execute adds this frame's delta to the head's own timer and reports whether it
				// has run; the head is removed only then, so a waiting request stays in front
				// across frames.
				if (request.Execute(deltaTime) == true) {
					requestQueue.RemoveAt(0);
				}
				// Returning here keeps the summon and special-skill checks from running in any
				// frame where a request is still queued.
				return;
			}

			// 以下では処理する内容がない場合は即処理を終えること

			if (ExecuteAutoSummonRider() == true)
				return;

			// Reached only when no rider was summoned this frame, so a summon and a special skill
			// never both start in the same frame.
			if (ExecuteAutoSpecialSkill() == true)
				return;
		}

		public void Release()
		{
			requestQueue.Clear();
		}

		public bool IsEnabled()
		{
			return isEnabled;
		}

		public void Enable()
		{
			// 電源自動オフの抑制
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			
			isEnabled = true;
			// The request has a null action, so it does nothing when it completes; it only blocks
			// automatic actions for EnableWaitTime (2 seconds) after enabling.
			RequestAction(this, null, EnableWaitTime);
		}

		public void Disable()
		{
			// 電源自動オフの抑制の解除
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			
			isEnabled = false;
			// Any requests not yet run, including ones queued by other owners, are discarded and
			// will not run if auto mode is enabled again.
			requestQueue.Clear();
		}

		/// <summary>
		/// マネージャのリクエスト処理キューにバトル操作リクエストを登録する。
		/// </summary>
		/// <param name="owner">リクエストの作成者を示すオブジェクト。</param>
		/// <param name="action">処理を行うメソッドへのデリゲート</param>
		/// <param name="delayTime">リクエスト登録時（本メソッド実行時）からの経過時間。管理上はこの経過時間に達した際に処理が実行されます。</param>
		public void RequestAction(object owner, System.Action action, float delayTime = 0.0f)
		{
			Request request = new Request(owner, action, delayTime);
			requestQueue.Add(request);
		}

		/// <summary>
		/// AutoModeManagerが管理するリクエストキューから該当オーナーのAction処理リクエストを削除する。
		///
		/// RequestActionで登録される処理は非同期処理なので、本メソッドの様な迂遠な方法での処理停止しか方法がない。
		/// </summary>
		/// <param name="owner">リクエストの作成者。本メソッドから判定に利用されます。</param>
		public void CancelAction(object owner)
		{
			// Owner matching uses reference equality, and every request from that owner is
			// removed, whether it is at the head or further back.
			requestQueue.RemoveAll(req => req.IsOwner(owner));
		}

		/// <summary>
		/// 召喚リストにあるライダーから順に召喚して良いか判定し、召喚可能なライダーを召喚します
		/// </summary>
		/// <returns> 召喚した場合はtrue,しなかった場合はfalseを返します</returns>
		private bool ExecuteAutoSummonRider()
		{
			BattleUIManager uiManager = BattleUIManager.Instance;
			BattleFooterModule footer = uiManager.FooterModule;

			if (footer.SummonPossibleRiderFromLeftInOrder() == true)
				return true;

			return false;
		}

		/// <summary>
		/// 召喚積みライダーを左から探して順次必殺技発動させる
		///
		/// 本メソッドを通して必殺技を発動した場合は一度呼んだら次回呼出まで次の必殺技は発動させないため、演出の被りは発生しない。
		///
		/// </summary>
		/// <returns> リクエストを登録した場合はtrue,しなかった場合はfalseを返します</returns>
		private bool ExecuteAutoSpecialSkill()
		{
			BattleUIManager uiManager = BattleUIManager.Instance;
			BattleFooterModule footer = uiManager.FooterModule;

			// 召喚積みのライダーが必殺技を発動出来るか
			if (footer.InsertSpecialSkillAvaiableRider() == true)
			{
				// With no delay, this request runs in the next Update. The queue is not empty
				// until then, so no second special skill can be chosen before this one fires.
				RequestAction(this, () =>
					{
						footer.DoSpecialSlill();
					}
				);

				return true;
			}

			return false;
		}

		private void OnDestroy()
		{
			// 電源自動オフの抑制の解除
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
		
		/// <summary>
		/// AutoModeManagerのリクエストキューが受け取るリクエスト
		/// </summary>
		private class Request
		{
			private object owner;
			private Action action;
			private float delayTime;
			/// <summary>
			/// Accumulates the deltas passed to Execute. Example: with delayTime 2.0 and frames of
			/// 0.5 seconds, the sum reaches 2.0 on the fourth call, and the action runs then.
			/// </summary>
			private float totalElapsedTime;

			public Request(object owner, Action action, float delayTime = 0.0f)
			{
				this.owner = owner;
				this.action = action;
				this.delayTime = delayTime;
				this.totalElapsedTime = 0.0f;
			}

			public bool Execute(float elapsedTime)
			{
				this.totalElapsedTime += elapsedTime;
				// A delay of 0 or less passes on the first call, so such a request runs in the
				// first frame it reaches the head.
				if (this.totalElapsedTime >= this.delayTime) {
					if (action != null) {
						action();
					}
					return true;
				}
				return false;
			}

			/// <summary>
			/// オーナー確認用のメソッド
			/// </summary>
			/// <returns><c>オーナー</c>になっている場合はtrue, そうでない場合はfalseを返す </returns>
			/// <param name="obj">オーナー判定対象のObject</param>
			public bool IsOwner(object obj)
			{
				return owner == obj;
			}
		}
	}
}
