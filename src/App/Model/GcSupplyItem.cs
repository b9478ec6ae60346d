/*
 * Tracks one required supply item, its target count and how much has been supplied so far. Each
 * supply is capped by the amount held, the remaining need and a fixed maximum.
 */
using UnityEngine;

namespace App.Model
{
    public class GcSupplyItem
    {
        const int MaxSupplyNum = 999;

        public int no;
        public int item_id;
        public int req_num;
        public int supplied_num;    // 現在の供給数

        public Item Item
        {
            get
            {
                return Data.Item.GetByKey(item_id);
            }
        }

        public bool IsSupplied()
        {
            return supplied_num >= req_num;
        }

        /// <summary>
        /// Takes the smallest of the held count, the remaining need and MaxSupplyNum. Example:
        /// holding 5, req_num 10 and supplied_num 3 gives min(5, 7, 999) = 5. Once supplied_num
        /// reaches req_num, the result is 0.
        /// </summary>
        public int GetSuppliableCount()
        {
            if (IsSupplied())
            {
                return 0;
            }
            var candidates = new int[] { UserData.Item.GetCount(item_id), req_num - supplied_num, MaxSupplyNum };
            return Mathf.Min(candidates);
        }

        public int GetSuppliedCount()
        {
            // Clamps to req_num, so over-supply never pushes GetRatio above 1.
            return Mathf.Min(supplied_num, req_num);
        }

        public bool CanSupply(int add)
        {
            return 0 < add && add <= GetSuppliableCount();
        }

        public float GetRatio() { return (float)GetSuppliedCount() / (float)req_num; }

        /// <summary>
        /// Overwrites rather than adds, so callers pass the new total.
        /// </summary>
        public void UpdateSuppliedNum(int num)
        {
            supplied_num = num;
        }
    }
}
