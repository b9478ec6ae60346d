/*
 * Each frame, rescales this RectTransform to match the nearest parent CanvasScaler's current
 * canvas size against its reference resolution, so content laid out at the reference size fills
 * the canvas. Start caches the components, and Update dispatches through a table keyed by the
 * scaler's screen match mode. Only MatchWidthOrHeight has an entry, so other modes leave the
 * transform untouched.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// 親の RectTransform が大きくなった場合に追従できるようにしたスケーラー
[ExecuteInEditMode]
public class CanvasSubScaler : MonoBehaviour {

    [Range(0f, 1f)]
    [SerializeField]
    protected float matchWidthOrHeight = 0f;

    private RectTransform myRectTransform = null;
    private CanvasScaler parentCanvasScaler = null;
    private RectTransform canvasRectTransform = null;

    private readonly Dictionary<CanvasScaler.ScreenMatchMode, System.Action> calculateMethod;

    public CanvasSubScaler() {
        calculateMethod = new Dictionary<CanvasScaler.ScreenMatchMode, System.Action>() {
            { CanvasScaler.ScreenMatchMode.MatchWidthOrHeight, MatchWidthOrHeight },
        };
    }

    // ------------------------------------------------------------
    void Start() {
        myRectTransform = GetComponent<RectTransform>();
        parentCanvasScaler = GetComponentInParent<CanvasScaler>();

        if (parentCanvasScaler != null) {
            canvasRectTransform = parentCanvasScaler.GetComponent<RectTransform>();

        }
    }

    // ------------------------------------------------------------
    void Update() {
        // Start leaves these null when no CanvasScaler is above this object, and then nothing is
        // ever scaled.
        if (myRectTransform == null || parentCanvasScaler == null || canvasRectTransform == null) {
            return;
        }

        if (calculateMethod.ContainsKey(parentCanvasScaler.screenMatchMode)) {
            calculateMethod[parentCanvasScaler.screenMatchMode]();
        }
    }

    /// <summary>
    /// Last applied scale factor; it starts at zero, so the first nonzero factor is always applied.
    /// </summary>
    float setRetio = 0f;

    // ------------------------------------------------------------
    void MatchWidthOrHeight() {
        // Blends the width and height ratios: a canvas of 1600x900 against a reference of 800x600
        // gives 2 and 1.5, and a match of 0.5 yields 1.75.
        float scaleFactor = Mathf.Lerp(
            canvasRectTransform.sizeDelta.x / parentCanvasScaler.referenceResolution.x,
            canvasRectTransform.sizeDelta.y / parentCanvasScaler.referenceResolution.y,
            Mathf.Clamp01(matchWidthOrHeight)
            );

        // Leaves the transform alone while the factor is unchanged from the last applied one.
        if (Mathf.Abs(scaleFactor - setRetio) > float.Epsilon) {
            myRectTransform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
            myRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            myRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            // Dividing by the factor keeps the rendered size equal to the canvas: about 914 local
            // units at scale 1.75 cover 1600.
            myRectTransform.sizeDelta = canvasRectTransform.sizeDelta / scaleFactor;
            setRetio = scaleFactor;
        }
    }
}
