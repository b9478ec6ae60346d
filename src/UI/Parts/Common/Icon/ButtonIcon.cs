/*
 * Icon that acts as a toggle button: each SetIcon overload draws through the base class and then
 * hooks the click listener, which is added only once. A click flips IsSelected and its marks,
 * except for Add icons, then passes the button's parent object to OnClickCallback. With
 * isMultipleSelect set, the multi-select marks are shown too and clicks run an animation hook that
 * subclasses can fill.
 */
using UnityEngine;
using App.Model;
using UI.Parts.Common.Icon;

/// <summary>
/// ボタンアイコン
/// </summary>
namespace UI.Parts.Common.Icon
{
    public class ButtonIcon : IconBase
    {
        [SerializeField]
        private GameObject buttonObject = null;
        [SerializeField]
        private GameObject selectMark = null;
        [SerializeField]
        private GameObject multipleSelectMarkRoot = null;
        [SerializeField]
        private GameObject multipleOnSelectMark = null;
        public bool isMultipleSelect = false;
        /// <summary>
        /// Guards SetEvent so repeated SetIcon calls do not stack listeners.
        /// </summary>
        private bool isSetEvent = false;
        protected GameObject ButtonObject { get { return buttonObject; } }
        /// <summary> クリックイベント </summary>
        public UnityEngine.Events.UnityAction<GameObject> OnClickCallback { get; set; }
        /// <summary> 選択フラグ </summary>
        public bool IsSelected { get; protected set; }

        /// <summary> 初期化 </summary>
        protected override void InitIcon()
        {
            base.InitIcon();

            if (isMultipleSelect)
            {
                // The root is only shown here, never hidden, so an icon without multi-select keeps
                // its prefab state.
                multipleSelectMarkRoot.SetActive(true);
            }
        }

        /// <summary> アイコンセット(Rider) </summary>
        public override void SetIcon(UserRider rider)
        {
            base.SetIcon(rider);
            SetEvent();
        }
        /// <summary> アイコンセット(Item) </summary>
        public override void SetIcon(Item item)
        {
            base.SetIcon(item);
            SetEvent();
        }

        public override void SetIcon(IconType type)
        {
            base.SetIcon(type);
            SetEvent();
        }

        /// <summary> 有効無効の設定 </summary>
        public override void SetEnable(bool isEnable)
        {
            base.SetEnable(isEnable);
            // Only a Button on buttonObject is toggled; if there is none, only the base handling
            // applies.
            UnityEngine.UI.Button button = buttonObject.GetComponent<UnityEngine.UI.Button>();
            if (button != null)
            {
                button.interactable = isEnable;
            }
        }

        /// <summary> 選択状態のセット </summary>
        public virtual void SetSelect(bool isSelect)
        {
            // IsSelected changes together with the mark, so the toggle in OnClick reads the shown
            // state.
            selectMark.SetActive(isSelect);
            IsSelected = isSelect;

            if (isMultipleSelect)
            {
                multipleOnSelectMark.SetActive(isSelect);
            }
        }

        /// <summary> クリック反応 </summary>
        protected virtual void OnClick(GameObject obj)
        {
            // 選択リストアイコンの＋表示は除外
            if (IconType != IconType.Add)
            {
                // Add icons skip the toggle and animation but still fire the callback.
                SetSelect(IsSelected == false);
                ClickAnimation();
            }

            // The callback receives the button's parent, taken as the icon root, not the clicked
            // object itself.
            GameObject iconRoot = obj.transform.parent.gameObject;

            if (OnClickCallback != null) { OnClickCallback(iconRoot); }
        }

        /// <summary> クリック時に発生するアニメーションの指定 </summary>
        protected virtual void ClickAnimation()
        {
            if (isMultipleSelect)
            {
                ClickMultipleSelectAnimation();
            }
        }

        /// <summary>
        /// Empty here; subclasses override it.
        /// </summary>
        protected virtual void ClickMultipleSelectAnimation()
        {
        }

        /// <summary> イベントの追加 </summary>
        private void SetEvent()
        {
            if (isSetEvent) { return; }
            isSetEvent = true;
            AddBtnEventListener(buttonObject, OnClick);
        }
    }
}
