/*
 * Implements the web-view service as no-ops: every method returns at once, and none of the
 * optional onClose, onLoad, onReceiveMessage or onEvaluateJavaScript callbacks is ever invoked, so
 * callers that wait on them never hear back.
 */
using System;
using Sollevik;
using UnityEngine;

namespace Sollevik
{
	public class WebViewMockService : IWebViewService
	{
		/// <summary>
		/// Tag is a public static field that is not readonly, so any code can reassign it.
		/// </summary>
		public static string Tag = "WebViewMockService";
	
		public WebViewMockService()
		{
			
		}
	
		public void Open(string id, string url)
		{
		}
	
		public void OpenUrl(string id, string url, Action<string> onClose = null, Action<string> onLoad = null, Action<string, string> onReceiveMessage = null, Action<string, string> onEvaluateJavaScript = null)
		{
		}
	
		public void OpenFile(string id, string file, string root, Action<string> onClose = null, Action<string> onLoad = null, Action<string, string> onReceiveMessage = null, Action<string, string> onEvaluateJavaScript = null)
		{
		}
	
		public void OpenHtml(string id, string html, Action<string> onClose = null, Action<string> onLoad = null, Action<string, string> onReceiveMessage = null, Action<string, string> onEvaluateJavaScript = null)
		{
		}
		
		public void OpenJavaScript(string id, string javaScript, Action<string> onClose = null, Action<string> onLoad = null, Action<string, string> onReceiveMessage = null, Action<string, string> onEvaluateJavaScript = null)
		{
		}
	
		public void EvaluateJavaScript(string id, string javaScript)
		{
		}
	
		public void Close(string id)
		{
		}

		/// <summary>
		/// Write-only and empty, so an assigned configuration is discarded.
		/// </summary>
		public WebViewConfiguration Configuration
		{
			set
			{
			}
		}
	
	}
}
