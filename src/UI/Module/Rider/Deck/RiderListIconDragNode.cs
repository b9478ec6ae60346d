using UnityEngine;
using UnityEngine.EventSystems;
using UI.Parts.DragNode;

/// <summary>
/// ライダー一覧アイコンのドラッグノード
/// </summary>
namespace UI.Module.Rider.Deck
{
    /// <summary>
    /// Drag node for list icons; drop and hover are ignored so the list itself is never edited by
    /// dragging.
    /// </summary>
    public class RiderListIconDragNode : DragNodeBase
    {
        /// <summary> ドロップ時に起きる処理 </summary>
        public override void OnDrop(PointerEventData eventData)
        {
            // 一覧からの操作はしない
        }

        /// <summary> オブジェクト上にカーソル移動開始 </summary>
        public override void OnPointerEnter(PointerEventData eventData)
        {
            // 何もしない
        }

        /// <summary> オブジェクト上からカーソル待避 </summary>
        public override void OnPointerExit(PointerEventData eventData)
        {
            // 何もしない
        }
    }
}
