// Unity engine stand-in: LayerMask (Unity's built-in layers; other layer names get user layers 8-31 in the
// order they are first named), TextAnchor, TouchScreenKeyboard (none on this platform) and
// AndroidJavaObject/AndroidJavaClass (there is no Java VM here: a call throws AndroidJavaException, except,
// while Application.platform is Android, calls and static fields of a Java class that a stand-in stands
// for: a static C# class marked [JavaClassStandIn("java.class.Name")], found by name, whose static
// methods also answer an object's calls; Unity's own com.unity3d.player.UnityPlayer gives its
// currentActivity).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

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
        // Supported on the phone players, as in Unity.
        public static bool isSupported { get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer; } }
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

        /// The stand-in class for this Java class, when the platform has Java and one is written.
        Type StandIn()
        {
            if (Application.platform != RuntimePlatform.Android) return null;
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => t.GetCustomAttributes(typeof(JavaClassStandInAttribute), false).Any(x => ((JavaClassStandInAttribute)x).ClassName == m_ClassName));
        }

        object Static(string member, object[] args, bool field)
        {
            var t = StandIn();
            if (t == null) throw NoJava(member);
            if (field)
            {
                var f = t.GetField(member, BindingFlags.Public | BindingFlags.Static);
                if (f == null) throw new AndroidJavaException("java.lang.NoSuchFieldError: " + m_ClassName + "." + member);
                return f.GetValue(null);
            }
            var m = t.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(x => x.Name == member && x.GetParameters().Length == (args ?? new object[0]).Length);
            if (m == null) throw new AndroidJavaException("java.lang.NoSuchMethodError: " + m_ClassName + "." + member);
            try { return m.Invoke(null, args); }
            catch (TargetInvocationException e) { throw new AndroidJavaException(e.InnerException.GetType().Name + ": " + e.InnerException.Message); }
        }

        public void Call(string methodName, params object[] args) { Static(methodName, args, false); }
        public T Call<T>(string methodName, params object[] args) { return (T)Static(methodName, args, false); }
        public void CallStatic(string methodName, params object[] args) { Static(methodName, args, false); }
        public T CallStatic<T>(string methodName, params object[] args) { return (T)Static(methodName, args, false); }
        public T Get<T>(string fieldName) { throw NoJava(fieldName); }
        public void Set<T>(string fieldName, T val) { throw NoJava(fieldName); }
        public T GetStatic<T>(string fieldName) { return (T)Static(fieldName, null, true); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    /// Not Unity API: marks a static class as the stand-in for a Java class of a plug-in's native side.
    [AttributeUsage(AttributeTargets.Class)]
    public class JavaClassStandInAttribute : Attribute
    {
        public JavaClassStandInAttribute(string className) { ClassName = className; }
        public string ClassName { get; private set; }
    }

    /// Unity's own Java class on Android: the activity the player runs in.
    [JavaClassStandIn("com.unity3d.player.UnityPlayer")]
    static class UnityPlayerStandIn
    {
        public static readonly AndroidJavaObject currentActivity = new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
    }
}
