using UnityEngine;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform web view's events.
    /// Nothing in the game subscribes to its replies yet.
    /// </summary>
    public class WebViewHandler : MonoBehaviour
    {
    }
}
