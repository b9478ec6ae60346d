/*
 * List row for one GC supply item, showing the item icon, name, required count, supplied count, a
 * percentage and a fill gauge. Button clicks go through the base OnClick to the controller, and
 * Select and Remove toggle a highlight frame. A cached supplied count makes the first fill set the
 * gauge directly, while later fills animate it only when the count has risen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using App.Model;
using UI.Parts.Common.Icon;

namespace UI.Module.QuestSelect
{
    public class SupplyListNode : ScrollSelectListNode
    {
        [SerializeField]
        private Button button;
        [SerializeField]
        private IconContent iconContent;
        [SerializeField]
        private Text itemName;
        [SerializeField]
        private Text reqCount;
        [SerializeField]
        private Text suplliedCount;
        [SerializeField]
        private Text suplliedRatio;
        [SerializeField]
        private GameObject frame;
        [SerializeField]
        private Image fillGauge;

        /// <summary>
        /// -1 means the row has not been filled yet. After each SetNode it holds the last supplied
        /// count.
        /// </summary>
        private int supplyCountCache = -1;

        private GcSupplyItem Supply
        {
            get { return (GcSupplyItem)this.Data; }
        }

        private void Awake()
        {
            button.onClick.AddListener(OnClick);
        }

        protected override void UpdateNodeInner(object data)
        {
            base.UpdateNodeInner(data);
            // Supply casts the stored data, so data must be a GcSupplyItem. The frame stays off
            // until Select.
            SetNode(Supply);
            SetActiveFrame(false);
        }

        public override void Select()
        {
            base.Select();
            SetActiveFrame(true);
        }

        public override void Remove()
        {
            base.Remove();
            SetActiveFrame(false);
        }

        public override void Reset()
        {
            base.Reset();
            SetNode(Supply);
        }

        public void SetNode(GcSupplyItem supply)
        {
            if (supply == null)
            {
                return;
            }

            this.iconContent.SetIconContent(supply.Item);
            itemName.text = supply.Item.name;
            reqCount.text = string.Format("x{0}", supply.req_num);
            suplliedCount.text = supply.GetSuppliedCount().ToString();
            // The percentage is floored, e.g. a ratio of 0.456 shows "(45%)".
            suplliedRatio.text = string.Format("({0}%)", Mathf.FloorToInt(supply.GetRatio() * 100f));

            // 初回はアニメーションせずにゲージへ反映
            if (supplyCountCache == -1)
            {
                fillGauge.fillAmount = supply.GetRatio();
            }
            // 供給している場合のみアニメーションを再生
            else if (supplyCountCache < supply.GetSuppliedCount())
            {
                StartGaugeAnimation(supply.GetRatio());
            }

            supplyCountCache = supply.GetSuppliedCount();
        }


        public void SetActiveFrame(bool active)
        {
            frame.SetActive(active);
        }

        public void FixAnimation()
        {
            // Does nothing before data is set. Otherwise it stops any running tween and snaps the
            // gauge to the current ratio.
            if (data == null)
            {
                return;
            }
            iTween.Stop(fillGauge.gameObject);
            fillGauge.fillAmount = Supply.GetRatio();
        }

        // ゲージアニメーション
        private void StartGaugeAnimation(float toValue)
        {
            float from = fillGauge.fillAmount;
            // The duration in seconds equals the fill distance, e.g. going from 0.2 to 0.5 takes
            // 0.3 s.
            float time = toValue - from;
            Hashtable hash = new Hashtable();
            hash.Add("from", from);
            hash.Add("to", toValue);
            hash.Add("time", time);
            // iTween calls OnUpdateGaugeAnimation by name on this node's GameObject with each
            // interpolated value. Any earlier tween on the gauge is stopped first.
            hash.Add("onupdate", "OnUpdateGaugeAnimation");
            hash.Add("onupdatetarget", this.gameObject);
            iTween.Stop(fillGauge.gameObject);
            iTween.ValueTo(fillGauge.gameObject, hash);
        }

        private void OnUpdateGaugeAnimation(float value)
        {
            fillGauge.fillAmount = value;
        }
    }
}
