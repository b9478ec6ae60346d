using UnityEngine;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's terms replies.
    /// Nothing in the game subscribes to its replies yet.
    /// </summary>
    public class TermsHandler : MonoBehaviour
    {
    }
}
