/*
 * Lets the player choose how many of one supply item to use, keeping the choice between 1 and the
 * model's suppliable count and showing it beside the stock that UserData reports for that item.
 */
namespace UI.Parts.Feature
{
	using System;
	using UnityEngine;
	using UnityEngine.UI;
	using App.Model;

	public class SupplyCounter : MonoBehaviour
	{
		private int count = 1;
		public Action onChangeCount;
		public int Count { get { return this.count; } }

		[SerializeField] Text supplyNumText;
		[SerializeField] Text currentNumText;
		[SerializeField] Button addButton;
		[SerializeField] Button subButton;

		private GcSupplyItem supply;

		private void Awake()
		{
			this.addButton.onClick.AddListener(Add);
			this.subButton.onClick.AddListener(Sub);
		}

		/// <summary>
		/// Init must run before any button click, because Add and UpdateViews read supply.
		/// </summary>
		public void Init(GcSupplyItem model)
		{
			this.supply = model;
			this.Reload();
		}

		public void Reload()
		{
			// This resets the selection to the maximum, replacing the field's starting value of 1.
			this.count = this.supply.GetSuppliableCount();
			UpdateViews();
		}

		public void Add()
		{
			// Add clamps at the cap: a count of 3 with a suppliable count of 3 stays 3, and
			// onChangeCount still fires.
			this.count = Mathf.Min(this.count + 1, this.supply.GetSuppliableCount());

			UpdateViews();
			if (this.onChangeCount != null) this.onChangeCount();
		}

		public void Sub()
		{
			this.count = Mathf.Max(this.count - 1, 1);
			UpdateViews();
			if (this.onChangeCount != null) this.onChangeCount();
		}

		protected void UpdateViews()
		{
			this.supplyNumText.text = this.count.ToString();
			this.currentNumText.text = UserData.Item.GetCount(this.supply.item_id).ToString();

			// The add button uses CanSupply for the next count, a separate check from the clamp in
			// Add.
			this.addButton.interactable = this.supply.CanSupply(this.count + 1);
			this.subButton.interactable = this.count > 1;
		}
	}
}
