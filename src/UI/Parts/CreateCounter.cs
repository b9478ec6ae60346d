/*
 * Counter with plus and minus buttons over an ICreate: Add and Sub change its count, redraw and
 * raise onChangeCount. Init must run first to set the ICreate.
 */
using UnityEngine;
using App.Model;
using UnityEngine.UI;

namespace UI.Parts
{
	public class CreateCounter : MonoBehaviour
	{
		[SerializeField]
		private Text		text;

		[SerializeField]
		private Button addButton;
		[SerializeField]
		private Button subButton;

		protected ICreate create;

		public System.Action onChangeCount;

		public void Init(ICreate create)
		{
			this.create = create;
			UpdateViews();
		}

		public void Add()
		{
			create.AddCreateCount();
			UpdateViews();
			
			if (onChangeCount != null) onChangeCount();
		}
		
		public void Sub()
		{
			create.SubCreateCount();
			UpdateViews();
			
			if (onChangeCount != null) onChangeCount();
		}

		protected void UpdateViews()
		{
			int count = create.GetCreateCount();
			text.text = count.ToString();

			// Plus is enabled only if one more would still be creatable; minus only above 1, e.g.
			// count 1 disables minus.
			addButton.interactable = create.CanCreate(count + 1);

			subButton.interactable = (count > 1);
		}
	}
}
