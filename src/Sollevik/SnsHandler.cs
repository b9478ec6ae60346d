using UnityEngine;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's SNS replies.
    /// Nothing in the game subscribes to its replies yet.
    /// </summary>
    public class SnsHandler : MonoBehaviour
    {
    }
}
