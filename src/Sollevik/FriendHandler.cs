using UnityEngine;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's friend replies.
    /// Nothing in the game subscribes to its replies yet.
    /// </summary>
    public class FriendHandler : MonoBehaviour
    {
    }
}
