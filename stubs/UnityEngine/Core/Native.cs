// Unity engine stand-in: LayerMask (Unity's built-in layers; other layer names get user layers 8-31 in the
// order they are first named), TextAnchor, TouchScreenKeyboard (none on this platform) and
// AndroidJavaObject/AndroidJavaClass (there is no Java VM here: every call throws AndroidJavaException).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly List<string> s_Names = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", ""
        };

        public int value { get; set; }
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            int i = s_Names.IndexOf(layerName);
            if (i >= 0) return i;
            if (s_Names.Count >= 32) return -1;
            s_Names.Add(layerName);
            return s_Names.Count - 1;
        }

        public static string LayerToName(int layer) { return layer >= 0 && layer < s_Names.Count ? s_Names[layer] : ""; }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    public enum TextAnchor
    {
        UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
        LowerLeft = 6, LowerCenter = 7, LowerRight = 8
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5,
        NamePhonePad = 6, EmailAddress = 7, Social = 9, Search = 10
    }

    /// This platform has no touch keyboard: isSupported is false. A keyboard opened anyway keeps the text
    /// it is given until its owner (or a test) sets done.
    public class TouchScreenKeyboard
    {
        public static bool isSupported { get { return false; } }
        public static bool hideInput { get; set; }
        public static bool visible { get { return false; } }

        public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection = true,
            bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            return new TouchScreenKeyboard { text = text, type = keyboardType, active = true };
        }

        public string text { get; set; }
        public TouchScreenKeyboardType type { get; private set; }
        public bool active { get; set; }
        public bool done { get; set; }
        public bool wasCanceled { get; set; }
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : IDisposable
    {
        readonly string m_ClassName;

        public AndroidJavaObject(string className, params object[] args) { m_ClassName = className; }

        Exception NoJava(string member)
        {
            return new AndroidJavaException("No Java VM on this platform: " + m_ClassName + "." + member);
        }

        public void Call(string methodName, params object[] args) { throw NoJava(methodName); }
        public T Call<T>(string methodName, params object[] args) { throw NoJava(methodName); }
        public void CallStatic(string methodName, params object[] args) { throw NoJava(methodName); }
        public T CallStatic<T>(string methodName, params object[] args) { throw NoJava(methodName); }
        public T Get<T>(string fieldName) { throw NoJava(fieldName); }
        public void Set<T>(string fieldName, T val) { throw NoJava(fieldName); }
        public T GetStatic<T>(string fieldName) { throw NoJava(fieldName); }
        public void SetStatic<T>(string fieldName, T val) { throw NoJava(fieldName); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
