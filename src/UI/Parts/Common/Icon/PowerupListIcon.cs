/*
 * Icon for enhancement lists. It shows base, material, protected and level-shortage marks, plays a
 * one-shot grow-and-fade selection pulse, and forwards expiration emblem effect calls to an
 * optional controller. In Stock mode selection only records the flag and skips the parent's
 * handling. Clicks can be vetoed by OnClickPreCallback, which receives the clicked object's
 * parent.
 */
using UnityEngine;
using UnityEngine.UI;
using Logic = BattleScene.Logic;

using System;
using System.Collections;
using App;
using App.Model;
using Icon = UI.Parts.Common.Icon;
using UI.Module.Common;

namespace UI.Parts.Common.Icon
{
    public class PowerupListIcon : ListIconBase
    {
        public enum EnhanceIconType
        {
            Common = 0,
            Stock
        }
        
        [SerializeField]
        GameObject baseMark = null;
        [SerializeField]
        GameObject materialMark = null;
        [SerializeField]
        protected GameObject protectedMark = null;
        [SerializeField]
        RectTransform selectAnimationRect = null;
        [SerializeField]
        Image selectAnimationImage = null;

        [SerializeField]
        Image levelShortageImage = null;

        [SerializeField]
        ExpirationEmblemEffectController expirationEmblemEffectController;

        protected EnhanceIconType enhanceIconType = EnhanceIconType.Common;

        /// <summary>
        /// Null means no filtering; returning false stops the click before the parent's OnClick
        /// runs.
        /// </summary>
        public Func<GameObject,bool> OnClickPreCallback { get; set; }

        public bool isBase { get; private set; }

        public bool isMaterial { get; private set; }


        /// <summary>
        /// True from the start of a selection pulse until its completion callback; calls made
        /// meanwhile are ignored.
        /// </summary>
        private bool isSelectAnimation;

        protected override void Awake()
        {
            base.Awake();

            // The expiration controller is optional; here and in every expiration method a missing
            // one is skipped.
            if (this.expirationEmblemEffectController != null)
            {
                this.expirationEmblemEffectController.Initialize();
            }
        }

        protected override void InitIcon()
        {
            base.InitIcon();
            baseMark.SetActive(false);
            materialMark.SetActive(false);
            SetProtectedMark(false);
            selectAnimationRect.gameObject.SetActive(false);
        }

        public override void SetSelect(bool isSelect)
        {
            if(enhanceIconType == EnhanceIconType.Stock)
            {
                this.IsSelected = isSelect;
                return;
            }
            base.SetSelect(isSelect);
        }

        public void SetEnhancedIconType(EnhanceIconType type)
        {
            enhanceIconType = type;
        }

        public void SetBaseMark(bool isVisible)
        {
            isBase = isVisible;
            baseMark.SetActive(isVisible);
            // Marking disables the icon and clearing enables it. Base and material marks share
            // this call, so clearing either one re-enables the icon: SetBaseMark(true) then
            // SetMaterialMark(false) leaves it enabled while the base mark shows.
            SetEnable(!isVisible);
        }

        public void SetMaterialMark(bool isVisible)
        {
            isMaterial = isVisible;
            materialMark.SetActive(isVisible);
            SetEnable(!isVisible);
        }

        public void SetProtectedMark(bool isVisible)
        {
            if(protectedMark != null)
            {
                protectedMark.SetActive(isVisible);
            }
        }

        public void SetLevelShortageMark(bool isShortage)
        {
            if(levelShortageImage != null)
            {
                levelShortageImage.gameObject.SetActive(isShortage);
            }
        }

        public void SelectIconAnimation()
        {
            // The routine never yields a value, so its whole body runs inside this StartCoroutine
            // call; the object has to be active to start it.
            this.StartCoroutine(this.SelectIconAnimationRoutine());
        }

        IEnumerator SelectIconAnimationRoutine()
        {
            if(this.isSelectAnimation)
            {
                yield break;
            }
            this.isSelectAnimation = true;

            this.selectAnimationRect.gameObject.SetActive(true);

            // Fades to clear while scaling to 1.5 over the same 0.5 seconds; the completion
            // callback, sent by name to this object, restores scale 1 and white color and clears
            // the guard.
            iTween.ColorTo(this.selectAnimationRect.gameObject, Color.clear, 0.5f);
            iTween.ScaleTo(this.selectAnimationRect.gameObject, iTween.Hash(
                "x", 1.5f,
                "y", 1.5f,
                "time", 0.5f,
                "isAnchors", true,
                "oncomplete", "SelectAnimationCallback",
                "oncompletetarget", this.gameObject
                ));
        }

        void SelectAnimationCallback()
        {
            this.selectAnimationRect.gameObject.SetActive(false);
            this.selectAnimationRect.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            this.selectAnimationImage.color = Color.white;
            this.isSelectAnimation = false;
        }

        // 有効期限間近表示用の同期オブジェクトを紐付ける
        public void SetExpirationEmblemEffectSyncer(LoopEffectSyncer effectSyncer)
        {
            if (this.expirationEmblemEffectController != null)
            {
                this.expirationEmblemEffectController.SetExpirationEmblemEffectSyncer(effectSyncer);
            }
        }

        // 有効期限間近表示のアニメーションを再生する
        public void PlayExpirationEmblemEffect()
        {
            if (this.expirationEmblemEffectController != null)
            {
                this.expirationEmblemEffectController.Play();
            }
        }

        // 有効期限間近表示のアニメーションを停止する
        public void StopExpirationEmblemEffect()
        {
            if (this.expirationEmblemEffectController != null)
            {
                this.expirationEmblemEffectController.Stop();
            }
        }

		public void SetEnable( bool isEnable, bool isOnlyColor )
        {
            base.SetEnable( isEnable );

            var button = ButtonObject.GetComponent<UnityEngine.UI.Button>();
            if( button != null )
            {
                // Runs after the parent's SetEnable, so this value is the final one: (false, true)
                // leaves the button interactable, (false, false) does not.
                button.interactable = isEnable || isOnlyColor;
            }
        }
        
        protected override void OnClick(GameObject obj)
        {
            if (OnClickPreCallback != null)
            {
                // The callback gets the parent of the clicked object, so obj has to have a parent.
                var enhanceBase = obj.transform.parent.gameObject;
                if (!OnClickPreCallback(enhanceBase))
                {
                    return;
                }
            }

            base.OnClick(obj);
        }
    }
}
