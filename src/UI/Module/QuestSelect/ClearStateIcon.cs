using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.QuestSelect
{
	/// <summary>
	/// Badge on an area or stage row: nothing, NEW, CLEAR or ALL CLEAR, one sprite per state.
	/// </summary>
	public class ClearStateIcon : MonoBehaviour
	{
		public enum State
		{
			None,
			New,
			Clear,
			AllClear,
		}

		[SerializeField]
		private Image image = null;

		/// <summary>New, Clear, AllClear の順</summary>
		[SerializeField]
		private Sprite[] stateSprites = null;

		public State CurrentState { get; private set; }

		public void SetIcon(State state)
		{
			CurrentState = state;
			int index = (int)state - 1;
			if (state == State.None || stateSprites == null || index >= stateSprites.Length)
			{
				image.enabled = false;
				return;
			}
			image.sprite = stateSprites[index];
			image.enabled = true;
		}
	}
}
