/*
 * Turns a custom-action message into a type, a path and an argument string, and carries it out
 * with Transition. The message is either a bare string or the part of a URL after "://". The type
 * is chosen by the message's prefix, and Create returns null for an unknown prefix or a URL with
 * no "://". Scene actions load a labelled scene with optional query values, webview and openurl
 * actions need one url= argument, and function actions run a named handler from a fixed table.
 */
using System;
using System.Collections;
using UnityEngine;

namespace App
{
	/// <summary>
	///	カスタムアクション管理クラス.
	/// </summary>
	public class CustomAction
	{
		const string ScenePrefix = "scene/";
		const string WebviewPrefix = "webview";
		const string OpenUrlPrefix = "openurl";
		const string FunctionPrefix = "function/";

		enum Type
		{
			None,
			Scene,
			Webview,
			OpenURL,
			Function,
		}
		
		Type type;
		string path;
		string args;

		CustomAction ()
		{
		}

		/// <summary>
		/// Create the specified message.
		/// </summary>
		/// <param name="message">ページの読み込みを開始するURIもしくはカスタムアクションのmessage部分.</param>
		public static CustomAction Create (string message)
		{
			Type type = GetTypeFromMessage (message);
			if (type == Type.None)
				return null;
			
			// The message is split only at the first '?', so "scene/Home/?a=1" gives path
			// "scene/Home" after trailing slashes are trimmed, and args "a=1".
			string[] elems = message.Split (new char[]{'?'}, 2);
			string path = elems [0].TrimEnd (new char[]{'/'});
			string args = elems.Length > 1 ? elems [1] : string.Empty;
			return new CustomAction () {
				type = type,
				path = path,
				args = args,
			};
		}

		/// <summary>
		/// Create the specified message.
		/// </summary>
		/// <param name="message">UniWebViewが取得した、ページの読み込みを開始するURIもしくはカスタムアクションのmessage部分.</param>
		public static CustomAction Create (ref UniWebViewMessage message)
		{
			string separator = "://";
			int index = message.rawMessage.IndexOf (separator);
			if (index != -1) {
				return Create (message.rawMessage.Substring (index + separator.Length));
			} else {
				Debug.LogErrorFormat ("invalid url scheme = {0}.", message.rawMessage);
				return null;
			}
		}

		/// <summary>
		/// Prefixes are tested in this order, and webview and openurl have no trailing slash, so
		/// "webviewer" also counts as a Webview action.
		/// </summary>
		static Type GetTypeFromMessage (string message)
		{
			if (message.StartsWith (ScenePrefix))
				return Type.Scene;
			if (message.StartsWith (WebviewPrefix))
				return Type.Webview;
			if (message.StartsWith (OpenUrlPrefix))
				return Type.OpenURL;
			if (message.StartsWith (FunctionPrefix))
				return Type.Function;
			
			Debug.LogErrorFormat ("invalid message:{0}.", message);
			return Type.None;
		}

		public bool IsScene ()
		{
			return type == Type.Scene;
		}

		public bool IsWebview ()
		{
			return type == Type.Webview;
		}

		public bool IsOpenURL ()
		{
			return type == Type.OpenURL;
		}

		public bool IsFunction ()
		{
			return type == Type.Function;
		}

		/// <summary>
		/// カスタムアクションに従って遷移
		/// </summary>
		public void Transition()
		{
			switch (type) {
			case Type.Scene:
				TransitionScene ();
				break;
			case Type.Webview:
				TransitionWebview ();
				break;
			case Type.OpenURL:
				TransitionOpenURL ();
				break;
			case Type.Function:
				TransitionFunction ();
				break;
			default:
				break;
			}
			
		}

		void TransitionScene ()
		{
			// The path must have exactly two segments, e.g. "scene/Home", and the second one is
			// the scene key.
			string[] elems = path.Split (new char[]{'/'});
			if (elems.Length != 2) {
				Debug.LogError ("invalid scene path.");
				return;
			}
			SceneLabel label = SceneTable.GetUnitySceneLabel (elems [1]);
			if (label == SceneLabel.None) {
				Debug.LogErrorFormat ("invalid scene label:{0}.", elems [1]);
				return;
			}
			if (string.IsNullOrEmpty (args)) {
				SceneManager.Instance.NextScene (label, true);
			} else {
				Hashtable table = new Hashtable ();
				// Pairs are joined by '&'; items without '=' are skipped, a repeated key keeps its
				// last value, and "k=x=y" stores "x".
				string[] items = args.Split (new char[]{'&'});
				foreach (string item in items) {
					string[] prop = item.Split (new char[]{'='});
					if (prop.Length > 1) {
						table [prop [0]] = WWW.UnEscapeURL (prop [1]);
					}
				}
				SceneManager.Instance.NextScene (label, true, UI.TransitionEffect.EffectType.None, table, false);
			}
		}

		void TransitionWebview ()
		{
			string url;
			if (TryGetUrlFromArgs (out url)) {
				SceneManager.Instance.ShowWebviewRelativeUrl (url, null);
			} else {
				Debug.LogError ("url parameter is requried.");
			}
		}

		void TransitionOpenURL ()
		{
			string url;
			if (TryGetUrlFromArgs (out url)) {
				Application.OpenURL (url);
			} else {
				Debug.LogError ("url parameter is requried.");
			}
		}

		void TransitionFunction ()
		{
			string[] elems = path.Split (new char[]{'/'});
			if (elems.Length != 2) {
				Debug.LogError ("invalid function path.");
				return;
			}
			var function = FunctionTable.GetFunction (elems [1]);
			if (function == null) {
				Debug.LogErrorFormat ("invalid function:{0}.", elems [1]);
				return;
			}

			function ();
		}

		bool TryGetUrlFromArgs (out string url)
		{
			string[] kvs = args.Split (new char[]{'='}, 2);
			if (kvs.Length == 2 && kvs [0] == "url") {
				url = kvs [1];
				return true;
			}
			url = null;
			Debug.LogErrorFormat ("invalid args:{0}", args);
			return false;
		}

		static class FunctionTable
		{
			/// <summary>
			/// Handlers are matched by method name, so "function/OpenPayment" runs OpenPayment. A
			/// new handler must be a static method listed here.
			/// </summary>
			static Action[] functionTable = { OpenPayment };

			public static Action GetFunction (string funcName)
			{
				Action result = null;
				foreach (var function in functionTable) {
					if (function.Method.Name == funcName) {
						result = function;
						break;
					}
				}
				return result;
			}


			static void OpenPayment ()
			{
				SceneLabel nowScene = SceneManager.Instance.NowScene;
				// Payment is refused when there is no current scene or on the title scene.
				if (nowScene == SceneLabel.None || nowScene == SceneLabel.Title) {
					Debug.LogError ("cannot carry out a function[OpenPayment] in this scene.");
				} else {
					App.Core.Coroutine.BeginCoroutine (IAPManager.Instance.StartPayment ());
				}
			}
		}
	}
}
