/*
 * Moves a UI arrow back and forth along X with an iTween ping-pong loop. It starts by itself on
 * Start unless script control is set, and it snaps back to its recorded anchored position when
 * stopped or destroyed. The isAnimation flag makes a second start ignored while one is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UI.Module.Tutorial
{
	public class ArrowAnimation : MonoBehaviour
	{
		/// <summary>
		/// 移動方向のタイプ
		/// </summary>
		public enum MoveDirection
		{
			Left,		//左移動
			Right,		//右移動
		}

		/// <summary>
		/// スクリプトから固定移動させるか
		/// </summary>
		public bool isScriptControl;

		/// <summary>
		/// アニメーションにかける時間
		/// </summary>
		public float animationTime = 0.5f;

		/// <summary>
		/// 移動量のX座標範囲
		/// </summary>
		public float moveRangePosX = 20f;

		/// <summary>
		/// 移動方向のタイプ
		/// </summary>
		public MoveDirection direction = MoveDirection.Right;

		/// <summary>
		/// 矢印が逆向きかどうか
		/// </summary>
		public bool isReverse { get; private set; }

		/// <summary>
		/// アニメーション中かどうか
		/// </summary>
		public bool isAnimation { get; private set; }

		/// <summary>
		/// 元居た座標の記憶用
		/// </summary>
		private Vector2 orgAnchoredPosition;

		/// <summary>
		/// Awake
		/// </summary>
		void Awake()
		{
			this.isReverse = false;
			this.isAnimation = false;

			//初期の座標を記録
			this.orgAnchoredPosition = this.gameObject.GetComponent<RectTransform>().anchoredPosition;
		}

		/// <summary>
		/// Startは、最初のフレームの更新の前に呼び出されます
		/// </summary>
		void Start()
		{
			// With script control on, the owner has to call StartAnimation itself.
			if (!this.isScriptControl)
			{
				this.StartAnimation(this.direction);
			}
		}

		/// <summary>
		/// GameObjectの消滅時
		/// </summary>
		private void OnDestroy()
		{
			this.StopAnimation();
		}

		/// <summary>
		/// 指定した方向にアニメーション
		/// </summary>
		/// <param name="toDirection">To direction.</param>
		public void StartAnimation(MoveDirection toDirection)
		{
			if (this.isAnimation)
			{
				return;
			}

			this.isAnimation = true;

			// Left negates the range, so the default 20 sends the arrow to 20 units left of its
			// starting X; Right keeps it positive.
			float movePos = this.moveRangePosX;

			switch (toDirection)
			{
				case MoveDirection.Left:
					movePos = -this.moveRangePosX;
					break;
				case MoveDirection.Right:
					break;
			}

			this.StartCoroutine(this.AnimationRoutine(movePos));
		}

		/// <summary>
		/// アニメーションの停止
		/// </summary>
		public void StopAnimation()
		{
			this.StopAllCoroutines();
			iTween.Stop(this.gameObject);
			// Restores the position captured in Awake, so the next loop starts from the same
			// origin rather than wherever the tween was cut off.
			this.gameObject.GetComponent<RectTransform>().anchoredPosition = this.orgAnchoredPosition;
			this.isAnimation = false;
		}

		/// <summary>
		/// 矢印の反転
		/// </summary>
		public void ReverseRotation()
		{
			// Only orientation changes; the tween still moves the anchored X toward the same side.
			this.transform.Rotate(new Vector3(0f, 0f, 180f));
			this.isReverse = !this.isReverse;
		}

		/// <summary>
		/// アニメーションのルーチン
		/// </summary>
		private IEnumerator AnimationRoutine(float movePos)
		{
			// The delay runs inside the coroutine, so StopAnimation during it cancels the move
			// before the tween is created.
			yield return new WaitForSeconds(0.1f);

			var hash = new Hashtable();
			hash.Add("x", this.orgAnchoredPosition.x + movePos);
			hash.Add("time", this.animationTime);
			hash.Add("isAnchors", true);
			hash.Add("loopType", iTween.LoopType.pingPong);
			hash.Add("easeType", iTween.EaseType.easeOutQuint);

			iTween.MoveTo(this.gameObject, hash);
		}
	}
}
