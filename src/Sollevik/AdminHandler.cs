using UnityEngine;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's admin replies.
    /// Nothing in the game subscribes to its replies yet.
    /// </summary>
    public class AdminHandler : MonoBehaviour
    {
    }
}
