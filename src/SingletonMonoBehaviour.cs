/*
 * Gives subclasses a static Instance that is searched for in the scene on first access and then
 * cached; a failed search logs an error and returns null.
 */
using UnityEngine;
  
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour 
{  
    private static T instance;
  
    public static T Instance 
    {
        get
        {
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));
              
                if (instance == null) { Debug.LogError(typeof(T) + "is nothing"); }
            }
          
            return instance;
        }
    }
}
