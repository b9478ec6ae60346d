using System;
using UnityEngine;

namespace Sollevik
{
    /// <summary>
    /// Receives the platform web view's events, each as "id" or "id\nvalue": a page closed or
    /// loaded, a message sent from the page, a script result. Subscribers stay until the view closes.
    /// </summary>
    public class WebViewHandler : MonoBehaviour
    {
        public static event Action<string> didCloseEvent;
        public static event Action<string> didLoadEvent;
        public static event Action<string, string> didReceiveMessageEvent;
        public static event Action<string, string> didEvaluateJavaScriptEvent;

        public void DidClose(string id)
        {
            var callback = didCloseEvent;
            RemoveAllDelegates();
            if (callback != null) callback(id);
        }

        public void DidLoad(string id)
        {
            if (didLoadEvent != null) didLoadEvent(id);
        }

        public void DidReceiveMessage(string message)
        {
            string[] pair = Split(message);
            if (didReceiveMessageEvent != null) didReceiveMessageEvent(pair[0], pair[1]);
        }

        public void DidEvaluateJavaScript(string message)
        {
            string[] pair = Split(message);
            if (didEvaluateJavaScriptEvent != null) didEvaluateJavaScriptEvent(pair[0], pair[1]);
        }

        private static string[] Split(string message)
        {
            int i = message.IndexOf('\n');
            return i < 0 ? new[] { message, string.Empty } : new[] { message.Substring(0, i), message.Substring(i + 1) };
        }

        protected void RemoveAllDelegates()
        {
            didCloseEvent = null;
            didLoadEvent = null;
            didReceiveMessageEvent = null;
            didEvaluateJavaScriptEvent = null;
        }
    }
}
