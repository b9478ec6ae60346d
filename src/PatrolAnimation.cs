/*
 * Plays an intro for a UI element. Awake records the element's laid-out position and scale, then
 * hides it. Play snaps it to FromPos/FromSize and tweens it back to the recorded values over
 * dulation while a SpriteStudio animation runs. Update counts elapsed time, and once the
 * SpriteStudio end callback has fired and dulation has passed, Finish hides everything, clears
 * IsPlay and invokes OnFinish. SetSSAnimation must be called before Play, because without it
 * ssFinish never becomes true and Finish is never reached.
 */
using UnityEngine;
using App;

public class PatrolAnimation : Controller
{
    /// <summary>
    /// 開始する相対位置
    /// </summary>
    [SerializeField]
    Vector2 FromPos;

    /// <summary>
    /// 開始するサイズ
    /// </summary>
    [SerializeField]
    Vector3 FromSize;

    /// <summary>
    /// アニメーション秒数
    /// </summary>
    [SerializeField]
    float dulation;

    /// <summary>
    /// 再生するイージングの種類
    /// </summary>
    [SerializeField]
    iTween.EaseType easeType;

    /// <summary>
    /// ソースで出現させる場合のルート
    /// </summary>
    [SerializeField]
    GameObject SSRoot;

    /// <summary>
    /// Sprite Studio のルートコンポーネント
    /// </summary>
    Script_SpriteStudio_Root ssAnime;

    /// <summary>
    /// 何も加工しないときのデフォルト位置
    /// </summary>
    Vector2 defaultPos;

    /// <summary>
    /// 何も加工しないときのデフォルトサイズ
    /// </summary>
    Vector3 defaultScale;

    /// <summary>
    /// Set to true only by the SpriteStudio end callback, and Finish waits for it.
    /// </summary>
    bool ssFinish;

    /// <summary>
    /// Seconds since Play, advanced in Update and compared against dulation.
    /// </summary>
    float animatedTime;
    
    /// <summary>
    /// Cast to int and used as the SpriteStudio animation index, so Return plays 0 and Start plays
    /// 1.
    /// </summary>
    public enum Animations
    {
        Return,
        Start,
    }

    /// <summary>
    /// アニメーション再生中か
    /// </summary>
    public bool IsPlay { get; protected set; }

    /// <summary>
    /// アニメーション終了後に実行する
    /// </summary>
    public System.Action OnFinish { get; set; }

    protected override void Awake()
    {
        base.Awake();
        // Captured before the object is hidden, so these values are the resting layout that every
        // Play tweens back to.
        defaultPos = this.RectTransform.localPosition;
        defaultScale = this.RectTransform.localScale;
        gameObject.SetActive(false);
    }

    public void SetSSAnimation(Script_SpriteStudio_Root ss)
    {
        ssAnime = ss;
        // Passing false keeps the SpriteStudio root's local position, rotation and scale under
        // SSRoot.
        ssAnime.transform.SetParent(SSRoot.transform, false);
    }

    public void ChangeTexture(int index, Texture2D tex)
    {
        ssAnime.TextureChangeTableMaterial(index, tex);
    }

    /// <summary>
    /// アニメーションを再生する
    /// </summary>
    /// <param name="anime">再生するアニメーション</param>
    public void Play(Animations anime)
    {
        IsPlay = true;
        ssFinish = false;
        // These resets let Play restart cleanly after an earlier run or while one is still
        // running.
        animatedTime = 0;

        gameObject.SetActive(true);
        this.RectTransform.localPosition = FromPos;
        this.RectTransform.localScale = FromSize;
        
        iTween.MoveTo(gameObject, iTween.Hash(
            "x", defaultPos.x,
            "y", defaultPos.y,
            "time", dulation,
            "easetype", easeType,
            "isAnchors", true));

        iTween.ScaleTo(gameObject, iTween.Hash(
            "x", defaultScale.x,
            "y", defaultScale.y,
            "time", dulation,
            "easetype", easeType,
            "isAnchors", true));

        PlaySS(anime);
    }

    /// <summary>
    /// アニメーションを再生する（Sprite Studio）
    /// </summary>
    /// <param name="anime">再生するアニメーション</param>
    private void PlaySS(Animations anime)
    {
        if (ssAnime == null)
        {
            return;
        }

        ssAnime.gameObject.SetActive(true);
        
        // Replaced on each play; the callback stops the animation so it rests on its last frame
        // until Finish hides it.
        ssAnime.FunctionPlayEnd = (root, obj) =>
        {
            ssFinish = true;
            root.AnimationStop();
            return true;
        };

        ssAnime.AnimationPlay((int)anime, 1);
    }

    void Finish()
    {
        gameObject.SetActive(false);
        ssAnime.gameObject.SetActive(false);

        IsPlay = false;
        animatedTime = 0;
        if (OnFinish != null)
        {
            OnFinish();
        }
    }

    void Update()
    {
        // Both ends are required, so the later of the tween length and the SpriteStudio end
        // decides when Finish runs. animatedTime also grows while idle, but Play resets it to 0.
        if (IsPlay && ssFinish && animatedTime >= dulation)
        {
            Finish();
        }
        else
        {
            animatedTime += Time.deltaTime;
        }
    }
}
