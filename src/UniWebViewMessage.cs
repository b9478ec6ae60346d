using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * Data type for a message sent from a web view by a URL of the form "scheme://path?key=value".
 */
public struct UniWebViewMessage {
    public UniWebViewMessage(string rawMessage) : this() {
        this.rawMessage = rawMessage;
        // Splits on every "://". The later pieces are joined back without the separator, so a
        // second "://" inside the path is lost.
        string[] schemeSpliter = rawMessage.Split(new string[] { "://" }, StringSplitOptions.None);

        if (schemeSpliter.Length >= 2) {
            //Got the scheme
            scheme = schemeSpliter[0];

            string pathString = string.Empty;
            for (int i = 1; i < schemeSpliter.Length; ++i) {
                pathString += schemeSpliter[i];
            }

            //path + query splitting
            string[] messageSpliter = pathString.Split("?"[0]);

            //Got the path
            path = messageSpliter[0].TrimEnd(new char[] { '/' });

            //Got the args
            args = new Dictionary<string, string>();

            if (messageSpliter.Length > 1) {
                string[] queryString = messageSpliter[1].Split("&"[0]);
                foreach (var argSet in queryString) {
                    string[] keyValuePair = argSet.Split("="[0]);
                    // Pairs without '=' are skipped. Only the part before a second '=' is kept. A
                    // repeated key keeps its last value.
                    if (keyValuePair.Length > 1) {
                        args[keyValuePair[0]] = WWW.UnEscapeURL(keyValuePair[1]);
                    }
                }
            }
        } else {
            // On a bad scheme, scheme, path and args stay null.
            Debug.LogError("Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage);
        }
    }

    /**
     * The original message in raw text.
	 */
    public string rawMessage { get; private set; }

    /**
     * The URL scheme part of the message.
	 */
    public string scheme { get; private set; }

    /**
     * The path part of the message.
	 */
    public string path { get; private set; }

    /**
     * The args carried by the message.
	 */
    public Dictionary<string, string> args { get; private set; }
}
