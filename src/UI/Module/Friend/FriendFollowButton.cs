/*
 * Switches one button image between two sprites set in the inspector: SetFollowImage shows the
 * follow sprite and SetFollowLiftImage the lift sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Friend {
  public class FriendFollowButton : MonoBehaviour {

		[SerializeField] private Image btnImage = null;
		[SerializeField] private Sprite followSprite = null;
		[SerializeField] private Sprite followLiftSprite = null;

    public void SetFollowImage() {

			btnImage.sprite = this.followSprite;
		}

		public void SetFollowLiftImage() {

			btnImage.sprite = this.followLiftSprite;
		}
  }
}
