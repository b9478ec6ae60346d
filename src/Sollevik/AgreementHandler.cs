using UnityEngine;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's agreement replies.
    /// Nothing in the game subscribes to its replies yet.
    /// </summary>
    public class AgreementHandler : MonoBehaviour
    {
    }
}
