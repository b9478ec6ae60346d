// Stand-in for the UniWebView plug-in (UniWebView 2): a web view that shows and loads nothing. Load
// raises OnLoadBegin at once and OnLoadComplete (success, as no page can fail to load) in the next
// frame of the engine's frame loop; Show/Hide keep the visibility and call their finish action.
// ReceivedMessage and ReceivedKeyCode are where the native side hands in a page's scheme message or
// a key press; they raise OnReceivedMessage and OnReceivedKeyCode. UniWebViewMessage and
// UniWebViewEdgeInsets are the project's own files in src/.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum UniWebViewTransitionEdge
{
	None = 0,
	Top,
	Left,
	Bottom,
	Right
}

public class UniWebView : MonoBehaviour
{
	public delegate void LoadBeginDelegate(UniWebView webView, string loadingUrl);
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
	public delegate void ReceivedKeyCodeDelegate(UniWebView webView, int keyCode);

	public event LoadBeginDelegate OnLoadBegin;
	public event LoadCompleteDelegate OnLoadComplete;
	public event ReceivedMessageDelegate OnReceivedMessage;
	public event ReceivedKeyCodeDelegate OnReceivedKeyCode;

	public string url;
	public UniWebViewEdgeInsets insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
	public bool backButtonEnable = true;
	public bool bouncesEnable;
	public bool autoShowWhenLoadComplete;
	public float alpha = 1f;

	private readonly List<string> urlSchemes = new List<string> { "uniwebview" };
	private bool loadPending;

	public string currentUrl { get; private set; }
	public bool IsShowing { get; private set; }
	public bool ShowSpinnerWhenLoading { get; private set; }
	public Color BackgroundColor { get; private set; } = Color.white;

	public void AddUrlScheme(string scheme)
	{
		if (!urlSchemes.Contains(scheme))
		{
			urlSchemes.Add(scheme);
		}
	}

	public void SetShowSpinnerWhenLoading(bool show)
	{
		ShowSpinnerWhenLoading = show;
	}

	public void SetBackgroundColor(Color color)
	{
		BackgroundColor = color;
	}

	public void CleanCache()
	{
	}

	public void Load()
	{
		Load(url);
	}

	public void Load(string aUrl)
	{
		currentUrl = aUrl;
		loadPending = true;
		if (OnLoadBegin != null)
		{
			OnLoadBegin(this, aUrl);
		}
	}

	public void Reload()
	{
		Load(currentUrl);
	}

	public void Stop()
	{
		loadPending = false;
	}

	public void Show(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
	{
		IsShowing = true;
		if (finishAction != null)
		{
			finishAction();
		}
	}

	public void Hide(bool fade = false, UniWebViewTransitionEdge direction = UniWebViewTransitionEdge.None, float duration = 0.4f, Action finishAction = null)
	{
		IsShowing = false;
		if (finishAction != null)
		{
			finishAction();
		}
	}

	/// <summary>A message from the page, in the form "scheme://path?key=value".</summary>
	public void ReceivedMessage(string rawMessage)
	{
		UniWebViewMessage message = new UniWebViewMessage(rawMessage);
		if (OnReceivedMessage != null)
		{
			OnReceivedMessage(this, message);
		}
	}

	public void ReceivedKeyCode(int keyCode)
	{
		if (OnReceivedKeyCode != null)
		{
			OnReceivedKeyCode(this, keyCode);
		}
	}

	private void Update()
	{
		if (!loadPending)
		{
			return;
		}
		loadPending = false;
		if (autoShowWhenLoadComplete)
		{
			Show();
		}
		if (OnLoadComplete != null)
		{
			OnLoadComplete(this, true, null);
		}
	}
}
