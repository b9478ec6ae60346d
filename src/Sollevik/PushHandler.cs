using UnityEngine;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's push registration replies.
    /// Nothing in the game subscribes to its replies yet.
    /// </summary>
    public class PushHandler : MonoBehaviour
    {
    }
}
