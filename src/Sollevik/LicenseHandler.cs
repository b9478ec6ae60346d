using UnityEngine;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's license page replies.
    /// Nothing in the game subscribes to its replies yet.
    /// </summary>
    public class LicenseHandler : MonoBehaviour
    {
    }
}
