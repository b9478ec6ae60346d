using UnityEngine;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's realtime messaging replies.
    /// Nothing in the game subscribes to its replies yet.
    /// </summary>
    public class RmsHandler : MonoBehaviour
    {
    }
}
