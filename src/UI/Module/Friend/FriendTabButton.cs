/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Module.Friend {
  public class FriendTabButton : MonoBehaviour {

  }
	
}
