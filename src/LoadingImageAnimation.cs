/*
 * Runs a loading overlay that lives across scene loads. While it is shown, two arrow images swing
 * back and forth through chained iTween rotations, and a row of dots lights one more each second
 * until all are lit, then clears. Show puts the overlay above its siblings and starts the rotation
 * chain. Hide stops the tweens and resets the angles, dots and timer. The isShowAnimation flag
 * gates Update and turns a repeated Show into a no-op.
 */
using UnityEngine;
using System.Collections.Generic;

public class LoadingImageAnimation : MonoBehaviour {
    [SerializeField]
    private GameObject rootContent;
    [SerializeField]
    private GameObject rootCollider;

    [SerializeField]
    private GameObject backArrow;
    [SerializeField]
    private GameObject frontArrow;
    [SerializeField]
    private RectTransform backArrowRect;
    [SerializeField]
    private RectTransform frontArrowRect;

    [SerializeField]
    private List<GameObject> dotList;
    /// <summary>
    /// Seconds between dot steps. Update compares the float timer against it strictly, so a step
    /// fires on the first frame after more than one second has passed.
    /// </summary>
    private static readonly int dotAnimationInterval = 1;
    private int dotCounter = 0;
    private float dotTimer = 0f;

    private static readonly float arrowRotateInterval = 0.75f;

    private static readonly Vector3 defaultEulerAngles = new Vector3(0f, 0f, 90f);

    private bool isShowAnimation = false;

    /// <summary>
    /// Awake this instance.
    /// </summary>
    void Awake() {
        DontDestroyOnLoad(this.gameObject);
        ResetAngles();
        iTween.Init(backArrow);
        iTween.Init(frontArrow);
        // Awake ends with Hide, so the overlay starts invisible with arrows and dots reset.
        Hide();
    }
	
	void Update () {
        if(isShowAnimation == false) {
            return;
        }

        dotTimer += Time.deltaTime;
        if(dotTimer > dotAnimationInterval) {
            // Each step lights dots 0 through dotCounter, then advances the counter. With three
            // dots, the steps show 1, 2 and then 3 dots. On the fourth step dotCounter equals the
            // count, so all dots clear and the counter restarts at zero.
            if(dotCounter != dotList.Count) {
                for(int i = 0 ; i < dotList.Count ; ++i) {
                    dotList[i].SetActive(true);
                    if(i >= dotCounter) {
                        break;
                    }
                }
                dotCounter += 1;
            } else {
                HideAllDots();
            }
            dotTimer = 0f;
        }
    }

    public void Show() {

        if(isShowAnimation) {
            return;
        }
        isShowAnimation = true;

        // In the UI hierarchy the last sibling is drawn over the others, so the overlay covers the
        // rest of the screen.
        gameObject.transform.SetAsLastSibling();
        rootContent.SetActive(true);
        rootCollider.SetActive(true);
        RotateToRight();
    }

    public void Hide() {
        iTween.Stop(backArrow);
        iTween.Stop(frontArrow);
        rootContent.SetActive(false);
        rootCollider.SetActive(false);
        ResetAngles();
        dotTimer = 0f;
        HideAllDots();
        isShowAnimation = false;
    }

    public void SetActiveCollider(bool active)
    {
        rootCollider.SetActive(active);
    }

    private void RotateToRight() {
        ResetAngles();
        // Only the back arrow's tween has a completion callback, and it calls RotateToLeft by name
        // on this object. The two methods then call each other in turn until Hide stops both
        // tweens.
        iTween.RotateAdd(backArrow, iTween.Hash(
                "z", -180, "delay", 0.001f, "time", arrowRotateInterval, "oncompletetarget", this.gameObject,
                "oncomplete", "RotateToLeft", "easeType", iTween.EaseType.easeInOutSine));
        iTween.RotateAdd(frontArrow, iTween.Hash(
                "z", -180, "delay", 0.001f, "time", arrowRotateInterval, "easeType", iTween.EaseType.easeInOutSine));
    }

    private void RotateToLeft() {
        // Sets fixed starting angles for this half turn, with the back arrow mirrored around Y.
        // Both arrows then rotate 180 degrees, the front arrow now in the opposite direction.
        backArrowRect.transform.eulerAngles = new Vector3(0f, 180f, 90f);
        frontArrowRect.transform.eulerAngles = new Vector3(0f, 0f, -90f);
        iTween.RotateAdd(backArrow, iTween.Hash(
                "z", -180, "delay", 0.001f, "time", arrowRotateInterval, "oncompletetarget", this.gameObject,
                "oncomplete", "RotateToRight", "easeType", iTween.EaseType.easeInOutSine));
        iTween.RotateAdd(frontArrow, iTween.Hash(
                "z", 180, "delay", 0.001f, "time", arrowRotateInterval, "easeType", iTween.EaseType.easeInOutSine));
    }

    private void HideAllDots() {
        dotCounter = 0;
        foreach(GameObject dotObject in dotList) {
            dotObject.SetActive(false);
        }
    }

    private void ResetAngles() {
        this.backArrowRect.transform.eulerAngles = defaultEulerAngles;
        this.frontArrowRect.transform.eulerAngles = defaultEulerAngles;
    }

}
