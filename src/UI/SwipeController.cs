/*
 * Reports fast horizontal drags on this object through OnSwipe as a unit step vector. OnBeginDrag
 * records the start time. OnEndDrag rejects drags slower than 500 units per second or shorter than
 * 140 units horizontally.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI {
    public class SwipeController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler //コンポーネントのイベントを使うのに必要
    {
        private const float thresholdSwipe = 500.0f; //スワイプの感度
        private const float threshkidDistance = 140.0f; //スワイプの感度

        public System.Action<Vector2> OnSwipe;

        //ドラック開始時に一度だけ呼ばれる
        protected float dragTime;

        public void OnBeginDrag(PointerEventData data) {
            dragTime = Time.time;
        }
        //ドラック中、マウスを上げるまで何度も呼ばれる
        public void OnDrag(PointerEventData data) {
        }
        //ドラック終了、マウスを上げた時に一度だけ呼ばれる
        public void OnEndDrag(PointerEventData data) {
            if (OnSwipe == null) {
                return;
            }
            Vector2 disVec = data.position - data.pressPosition;

            float t = Time.time - dragTime;
            float speed = disVec.magnitude / t;
            // Vertical travel alone never passes, because the horizontal distance check applies on
            // both axes.
            if (speed < thresholdSwipe || Mathf.Abs(disVec.x) < threshkidDistance) {
                return;
            }
            //移動方向を正規化する。(要素を単位ベクトルにする)
            var normalized = disVec / disVec.magnitude;
            // Rounding each normalized component snaps the drag to a direction: travel (300, 100)
            // normalizes to about (0.95, 0.32) and becomes (1, 0).
            var step = new Vector2(Mathf.RoundToInt(normalized.x)
                , Mathf.RoundToInt(normalized.y));

            OnSwipe(step);
        }

    }
}
