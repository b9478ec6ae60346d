using UnityEngine;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform's application profile replies.
    /// Nothing in the game subscribes to its replies yet.
    /// </summary>
    public class AppProfilesHandler : MonoBehaviour
    {
    }
}
