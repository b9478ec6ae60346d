/*
 * Static helpers for UI layout and hierarchy: stretch a RectTransform to fill its parent, or
 * parent a given or freshly instantiated object under another, returning the parent rather than
 * the child.
 */
using UnityEngine;

public class ObjectUtil : MonoBehaviour {
    public static void StretchRectTransform(RectTransform rect) {
        rect.anchorMin = new Vector2(0f, 0f);
        rect.anchorMax = new Vector2(1f, 1f);
        rect.offsetMin = new Vector2(0f, 0f);
        rect.offsetMax = new Vector2(0f, 0f);
    }

    public static GameObject AddChild(GameObject parent, GameObject child) {
        child.transform.SetParent(parent.transform, false);

        return parent;
    }

    public static GameObject AddChildByPrefab(GameObject parent, GameObject prefab) {
        var child = Instantiate(prefab);

        return AddChild(parent, child);
    }
}
