/*
 * Base class for a MonoBehaviour singleton. Instance caches the first T found in the scene, or
 * creates a GameObject named after T if none exists. CachedInstance returns the cache without
 * searching and may return null.
 */
using System.Collections.Generic;
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T instance;

    public static T CachedInstance
    {
        get
        {
            return instance;
        }
    }

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = GetInstance();
                if (instance == null)
                {
                    Debug.LogError(string.Format("Get Instance Fail[{0}]", typeof(T).Name));
                }
            }

            return instance;
        }
    }

    private static T GetInstance()
    {
        T result = null;

        T[] ts = FindObjectsOfType<T>();
        List<T> list = new List<T>(ts);
        if (list.Count == 0)
        {
            GameObject gameObject = new GameObject(typeof(T).Name, typeof(T));
            result = gameObject.GetComponent<T>();
        }
        else
        {
            // The first instance found is kept, and the GameObjects of all the others are
            // destroyed.
            result = list[0];
            for (int i = 1; i < list.Count; i++) 
            {
                Destroy (list [i].gameObject);
            }
        }

        return result;
    }
}
