using System;
using System.Reflection;
using UnityEngine;
using System.Text.RegularExpressions;
public class ModuleFactory
{
    /// <summary>
    /// タイプからUI作成して返す
    /// </summary>
    public static GameObject Create(Type moduleType)
    {
        string moduleComponentTypeName = string.IsNullOrEmpty(moduleType.Namespace) ? moduleType.Name : moduleType.Namespace + "." + moduleType.Name;

        Match match = Regex.Match(moduleType.Name, @"(Module)");
        int moduleStringIndex = match.Index != 0 ? match.Index : moduleType.Name.Length;
        string prefabPath = (string.IsNullOrEmpty(moduleType.Namespace) ? "" : moduleType.Namespace.Replace(".", "/") + "/") + moduleType.Name.Substring(0, moduleStringIndex);
        string path = "Prefab/" + prefabPath;
        var prefab = (GameObject)Resources.Load(path);
        var module = GameObject.Instantiate(prefab) as GameObject;

        // ModuleControllerの取得 or 作成
        ModuleBase moduleComponent = GetModuleComponent(module);
#if UNITY_EDITOR
        Debug.Log(moduleComponent);
#endif
        if (moduleComponent == null)
        {
            Type component = Type.GetType(moduleComponentTypeName);
            if (component != null)
            {
                moduleComponent = module.AddComponent(component) as ModuleBase;
            }
            else
            {
                moduleComponent = module.AddComponent<ModuleBase>();
            }
        }
        moduleComponent.Initialize();
        return module;
    }

    public static GameObject Create(GameObject prefab)
    {
        // インスタンス化
        GameObject go = GameObject.Instantiate(prefab);

        // 初期化
        ModuleBase moduleComponent = GetModuleComponent(go);
        if (moduleComponent != null)
        {
            moduleComponent.Initialize();
        }

        return go;
    }

    public static T CreateModule<T>() where T : ModuleBase
    {
        GameObject prefab = Create(typeof(T));
        return GetModuleComponent(prefab) as T;
    }

    public static ModuleBase GetModuleComponent(GameObject module)
    {
        if ( module == null )
        {
            return null;
        }
        return module.GetComponent<ModuleBase>();
    }
}
