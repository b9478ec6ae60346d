/*
 * Base MonoBehaviour for UI controllers that bundles common scene-graph helpers. It caches the
 * object's RectTransform, finds descendants by name with a recursive depth-first search, and
 * attaches click listeners to Buttons found by name or reference. It can also switch Button
 * enabled flags across a subtree, snapshot those flags by instance ID and restore them later.
 * Finally it loads prefabs from Resources, instantiates them and parents them under this object, a
 * given transform or a labelled canvas. Both Initialize overloads funnel into the same
 * RectTransform caching that Awake performs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Assertions;
using System.Collections;
using System.Collections.Generic;

public class Controller : MonoBehaviour
{
    /// <summary> 自分のオブジェクトのRectTransformを自動的に取得するか </summary>
    public bool autoGetRectTransform = true;
	/// <summary>
	/// Subclasses that override Awake should call the base version, or RectTransform stays unset
	/// until Initialize runs.
	/// </summary>
	protected virtual void Awake()
	{
        AutoUpdateRectTransform();
	}
    /// <summary>
    /// The base version ignores datas. Overrides that read the table may still call base to get the
    /// RectTransform caching.
    /// </summary>
    public virtual void Initialize(Hashtable datas)
    {
        Initialize();
    }
    public virtual void Initialize()
    {
        AutoUpdateRectTransform();
    }

    /// <summary>
    /// Fetches only while the property is null, so a value a subclass assigned through the
    /// protected setter is kept.
    /// </summary>
    void AutoUpdateRectTransform()
    {
        if (autoGetRectTransform && RectTransform == null)
        {
            UpdateRectTransform();
        }
    }
    /// <summary>
    /// 自分のRectTransformを更新します
    /// </summary>
    void UpdateRectTransform()
    {
        // GetComponent yields null on an object without a RectTransform, and IsRectTransform then
        // reports false.
        this.RectTransform = GetComponent<RectTransform>();
    }
    /// <summary> 自分のRectTransform </summary>
    public RectTransform RectTransform { get; protected set; }

    /// <summary>
    /// RectTransformのコンポーネントがあるのかどうか
    /// </summary>
    /// <returns><c>true</c> if this instance is rect transform; otherwise, <c>false</c>.</returns>
    public bool IsRectTransform()
    {
        return RectTransform != null;
    }
    /// <summary>
    /// 指定のゲームオブジェクトがないのなら、指定の名前で探します
    /// GamemObject型　メソッドの省略形
    /// </summary>
    /// <returns>The check object.</returns>
    public GameObject findCheckObject(GameObject obj, string name)
    {
        // A reference already set, for example from the inspector, wins, and the name search runs
        // only when it is null.
        if( obj == null)
        {
            obj = findObject(name);
        }
        return obj;
    }
    /// <summary>
    /// 指定のTransformがないのなら、指定の名前で探します
    /// Transform型　メソッドの省略形
    /// </summary>
    /// <returns>The check object.</returns>
    public Transform findCheckObject(Transform trans, string name)
    {
        if( trans == null)
        {
            GameObject obj = findObject(name);
            if( obj != null)
            {
                trans = obj.transform;
            }
        }
        return trans;
    }
    /// <summary>
    /// 指定の名前のゲームオブジェクトを自分自身の子階層から探す
    /// </summary>
    /// <returns>The object.</returns>
    /// <param name="name">Name.</param>
    public GameObject findObject(string name)
    {
        // The search covers descendants only, so this object's own name never matches, and a miss
        // logs a warning before returning null.
        GameObject obj = null;
        obj = findObject(name, this.gameObject.transform);
        if( obj == null)
        {
            Debug.LogWarning("Not Find Object Name : "+ name + " ( Controller Name : " + this.gameObject.name + ")");
            return null;
        }
        return obj;
    }
    /// <summary>
    /// 指定の名前のゲームオブジェクトを指定の親階層から探す
    /// </summary>
    /// <returns>The object.</returns>
    /// <param name="name">Name.</param>
    public GameObject findObject(string name, Transform parentTrans)
    {
        if( parentTrans == null)
        {
            Debug.LogError("Not Find Object Name : "+ name + " ( Controller Name : " + this.gameObject.name + ")");
            return null;
        }
        // Transform.Find checks direct children first and also accepts slash-separated paths such
        // as "Panel/Button".
        Transform trans = parentTrans.Find(name);
        if( trans != null)
        {
            return trans.gameObject;
        }
        // Then it goes depth-first, searching each child's whole subtree before moving to the next
        // child. For example, if child A has a child named X and child B is itself named X, Find
        // already returns B. If only A's subtree holds X, that one is returned.
        for(int i=0; i < parentTrans.childCount; i++)
        {
            Transform childTrans = parentTrans.GetChild(i);
            GameObject childObj = findObject (name, childTrans);
            if ( childObj != null)
            {
                return childObj;
            }
            
            if( childTrans.name != name)
            {
                continue;
            }
            return childTrans.gameObject;
        }
        return null;
    }
    /// <summary>
    /// 指定の名前のゲームオブジェクトをクリックイベントを登録する
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="callback">Callback.</param> 
    public GameObject AddBtnEventListener(string name, UnityEngine.Events.UnityAction callback)
    {
        GameObject obj = findObject(name);
        return AddBtnEventListener(obj , callback);
    }
    /// <summary>
    /// 指定の名前のゲームオブジェクトをクリックイベントを登録する
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="callback">Callback.</param>    
    public GameObject AddBtnEventListener(GameObject obj, UnityEngine.Events.UnityAction callback)
    {
        // obj must not be null. A failed name lookup upstream passes null here and the call
        // throws.
        Button btn = obj.GetComponent<Button>(); 
        if( btn == null)
        {
            Debug.LogError("AddBtnEventListener Not Button Component : " + obj.name );
            return null;
        }
        // The callback is wrapped in a new lambda, so each call adds another listener: registering
        // twice runs the callback twice per click. RemoveListener with the original delegate will
        // not detach it.
        btn.onClick.AddListener( () => { callback();});

        return obj;
    }

        /// <summary>
        /// 指定の名前のゲームオブジェクトをクリックイベントを登録する
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="callback">Callback.</param> 
        public GameObject AddBtnEventListener(string name, UnityEngine.Events.UnityAction<GameObject> callback)
    {
        GameObject obj = findObject(name);
        return AddBtnEventListener(obj, callback);
    }
    /// <summary>
    /// 指定の名前のゲームオブジェクトをクリックイベントを登録する
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="callback">Callback.</param>    
    public GameObject AddBtnEventListener(GameObject obj, UnityEngine.Events.UnityAction<GameObject> callback)
    {
        Button btn = obj.GetComponent<Button>();
        if (btn == null)
        {
            Debug.LogError("AddBtnEventListener Not Button Component : " + obj.name);
            return null;
        }
        // The clicked GameObject is handed to the callback, which lets one handler serve several
        // buttons.
        btn.onClick.AddListener(() => { callback(obj); });

        return obj;
    }

    /// <summary>
    /// 指定の複数ゲームオブジェクトをクリックイベントを登録する
    /// </summary>
    /// <param name="list">List.</param>
    public void AddBtnEventListeners(Dictionary<string, UnityEngine.Events.UnityAction> list) 
    {
        // Each key goes through the name search, so a missing name leads to a null object and a
        // throw in the overload it calls.
        foreach (KeyValuePair<string, UnityEngine.Events.UnityAction> pair in list)
        {
            AddBtnEventListener(pair.Key, pair.Value);
        }
    }
    /// <summary>
    /// 指定の複数ゲームオブジェクトをクリックイベントを登録する
    /// </summary>
    /// <param name="list">List.</param>
    public void AddBtnEventListeners(Dictionary<GameObject, UnityEngine.Events.UnityAction> list) 
    {
        foreach (KeyValuePair<GameObject, UnityEngine.Events.UnityAction> pair in list)
        {
            AddBtnEventListener(pair.Key, pair.Value);
        }
    }

    /// <summary>
    /// 自分自身のゲームオブジェクトの全子階層のクリックイベント設定を切り替え
    /// </summary>
    /// <param name="enable">If set to <c>true</c> enable.</param>
    public void setEventEnableAll(bool enable)
    {
        setEventEnableChildren(this.gameObject.transform, enable);
    }
    /// <summary>
    /// 指定の親階層から子階層を辿ってクリックイベントを切り替え
    /// </summary>
    /// <param name="parentTrans">Parent trans.</param>
    /// <param name="enable">If set to <c>true</c> enable.</param>
    public void setEventEnableChildren(Transform parentTrans, bool enable)
    {
        // Visits the given transform first and then every descendant depth-first, so the whole
        // subtree including its root is switched.
        setEventEnable(parentTrans, enable);
        for(int i=0; i < parentTrans.childCount; i++)
        {
            Transform childTrans = parentTrans.GetChild(i);
            setEventEnableChildren (childTrans, enable);
        }
    }
    /// <summary>
    /// 指定の親階層のクリックイベントを切り替え
    /// </summary>
    /// <param name="parentTrans">Parent trans.</param>
    /// <param name="enable">If set to <c>true</c> enable.</param>
    public void setEventEnable(Transform parentTrans, bool enable)
    {
        // Only the Button component is toggled, and objects without one are skipped.
        Button button = parentTrans.gameObject.GetComponent<Button>();
        if( button)
        {
            button.enabled = enable;
        }
    }
    /// <summary>
    /// 指定の親階層のクリックイベントを切り替え2
    /// </summary>
    /// <param name="parentTrans">Parent trans.</param>
    /// <param name="enable">If set to <c>true</c> enable.</param>
    public void setEventEnable(string name, bool enable)
    {
        // A name that findObject cannot find returns null, and reading .transform from it throws.
        setEventEnable(this.findObject(name).transform, enable);
    }
    /// <summary>
    /// ゲームオブジェクトの全子階層のクリックイベント設定を取得
    /// </summary>
    /// <returns>The event information.</returns>
    public Dictionary<int, bool> getEventInformation()
    {
        return getEventInformation(this.gameObject.transform);
    }
    /// <summary>
    /// 指定の親階層から子階層のクリックイベント設定を取得
    /// </summary>
    /// <returns>The event information.</returns>
    /// <param name="parentTrans">Parent trans.</param>
    public Dictionary<int, bool> getEventInformation(Transform parentTrans)
    {
        // Keys are GetInstanceID values, which differ for every live object, so merging the child
        // results with Add does not collide within one hierarchy.
        Dictionary<int, bool> eventInfo = new Dictionary<int, bool>();
        Button button = parentTrans.gameObject.GetComponent<Button>();
        if( button)
        {
            int instnsID = parentTrans.gameObject.GetInstanceID();
            eventInfo.Add(instnsID, button.enabled);
        }
        for(int i=0; i < parentTrans.childCount; i++)
        {
            Transform childTrans = parentTrans.GetChild(i);
            Dictionary<int, bool> childInfo = getEventInformation (childTrans);
            // Child results are folded into this level's table, and the returned map covers the
            // entire subtree.
            foreach (int key in childInfo.Keys) {
                eventInfo.Add(key, childInfo [key]);
            }
        }
        return eventInfo;
    }
    /// <summary>
    /// ゲームオブジェクトの全子階層のクリックイベント設定を取得したものを返還する
    /// </summary>
    /// <returns>The event information.</returns>
    /// <param name="eventInfo">Event info.</param>
    public void setEventInformation(Dictionary<int, bool> eventInfo)
    {
        setEventInformation(eventInfo, this.gameObject.transform);
    }
    /// <summary>
    /// 指定の親階層から子階層のクリックイベント設定を取得したものを返還する
    /// </summary>
    /// <returns>The event information.</returns>
    /// <param name="eventInfo">Event info.</param>
    /// <param name="parentTrans">Parent trans.</param>
    public void setEventInformation(Dictionary<int, bool> eventInfo, Transform parentTrans)
    {
        // Restores flags saved by getEventInformation. A Button whose ID is absent, such as one
        // created after the snapshot, keeps its current state.
        Button button = parentTrans.gameObject.GetComponent<Button>();
        if( button)
        {
            int instnsID = parentTrans.gameObject.GetInstanceID();
            foreach (int key in eventInfo.Keys) {
                if (instnsID == key) {
                    button.enabled = eventInfo[key];
                }
            }
        }
        for(int i=0; i < parentTrans.childCount; i++)
        {
            Transform childTrans = parentTrans.GetChild(i);
            setEventInformation (eventInfo, childTrans);
        }
    }
    /// <summary>
    /// 指定のリソースのファイルパスを渡して、そのオブジェクトを自分自身に追加する
    /// </summary>
    /// <param name="resPath">Res path.</param>
    public GameObject loadObject(string resPath, string name)
    {
        return loadObject(resPath, name, transform);
    }
    /// <summary>
    /// 指定のリソースのファイルパスを渡して、そのオブジェクトを指定の親階層オブジェクトに追加する
    /// </summary>
    /// <param name="resPath">Res path.</param>
    /// <param name="parent">Parent.</param>
    public GameObject loadObject(string resPath, string name, Transform parent)
    {
        // The path is relative to a Resources folder and has no extension. A missing asset logs an
        // error and returns null, and an asset that is not a GameObject makes the cast in
        // loadResources throw.
        GameObject res = loadResources(resPath);
        if( res == null)
        {
            Debug.LogError("Error Load Object Name : " +  name + " resPath : " +  resPath);
            return null;

        }
        return createObject(res, name, parent);
    }

    /// <summary>
    /// 指定のリソースを渡して、そのオブジェクトを自分自身に追加する
    /// </summary>
    /// <param name="res">Res.</param>
    /// <param name="name">Name.</param>
    public GameObject createObject(GameObject res, string name)
    {
        return createObject(res , name, transform);
    }
    /// <summary>
    /// 指定のリソースを渡して、そのオブジェクトを指定の親階層オブジェクトに追加する
    /// </summary>
    /// <param name="res">Res.</param>
    /// <param name="name">Name.</param>
    /// <param name="parent">Parent.</param>
    public GameObject createObject(GameObject res, string name, Transform parent)
    {
        // Instantiate returns a clone, and addObject then renames it, replacing Unity's default
        // "(Clone)" suffix with the given name.
        GameObject obj = Instantiate(res);
        addObject(obj, name, parent);

        return obj;
    }
    /// <summary>
    /// 指定のゲームオブジェクトを、指定の名前で自分自身の親階層オブジェクトに追加する
    /// </summary>
    /// <param name="obj">Object.</param>
    /// <param name="name">Name.</param>
    public void addObject(GameObject obj, string name)
    {
        addObject(obj, name, transform);
    }
    /// <summary>
    /// 指定のゲームオブジェクトを、指定の名前で指定の親階層オブジェクトに追加する
    /// </summary>
    /// <param name="obj">Object.</param>
    /// <param name="name">Name.</param>
    /// <param name="parent">Parent.</param>
    public void addObject(GameObject obj, string name, Transform parent)
    {
        obj.name = name;
        // Passing false keeps the object's local position, rotation and scale rather than its
        // world placement, which suits UI prefabs parented under a canvas.
        obj.transform.SetParent(parent, false);
    }
    /// <summary>
    /// 指定のCanvasラベル名のルートにオブジェクトを追加する
    /// </summary>
    /// <param name="obj">Object.</param>
    /// <param name="name">Name.</param>
    /// <param name="parent">Parent.</param>
    public void AddObject(GameObject obj, string name, CanvasLabel canvas)
    {
        // The parent is the canvas that SceneManager returns for the label, not this controller.
        var parent = Singleton<SceneManager>.Instance.GetCanvas(canvas).transform;
        addObject(obj, name, parent);
    }

    public static GameObject loadResources(string name)
    {
        return (GameObject)Resources.Load(name);
    }
    public static Sprite loadSprite(string name)
    {
        // Returns null when nothing at the path loads as a Sprite.
        return Resources.Load<Sprite>(name);   
    }
}
