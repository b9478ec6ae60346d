using UnityEngine;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's wallet replies.
    /// Nothing in the game subscribes to its replies yet.
    /// </summary>
    public class WalletHandler : MonoBehaviour
    {
    }
}
