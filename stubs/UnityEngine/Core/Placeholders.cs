// Unity engine stand-in: blank placeholders for the art that is not written (prefabs, sprites,
// textures, materials, sounds, animations, fonts). Data the code parses (TextAsset) is no art.
using System;

namespace UnityEngine
{
    public static class Placeholders
    {
        /// True for an art type, which a placeholder may stand for; TextAsset is data.
        public static bool IsArt(Type type)
        {
            return typeof(Object).IsAssignableFrom(type) && !typeof(TextAsset).IsAssignableFrom(type) && type != typeof(Object);
        }

        /// A blank placeholder of the asked type, named name; origin says where it was asked for (for the log).
        public static Object Make(Type type, string name, string origin)
        {
            Object o;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = EngineLoop.NewPrefab(name);
                o = type == typeof(GameObject) ? (Object)go : go.GetComponent(type) ?? go.AddComponent(type);
            }
            else o = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            o.name = name;
            return o;
        }
    }
}
