/*
 * Base component that tracks initialization and runs show and hide sequences as coroutines. Show
 * and Hide set IsShow at once, then invoke the optional start callback. They wait for the
 * overridable animation coroutine and finally invoke the finish callback. Subclasses change the
 * timing by overriding ShowAnimation or HideAnimation, which end immediately by default. Each
 * callback is set through a write-only property and holds one delegate, so assigning a new one
 * replaces the previous one.
 */
using UnityEngine;
using System.Collections;

public class ModuleBase : Controller
{
	protected int id;

    public bool IsInitialize { get; private set; }

    public override void Initialize()
    {
        base.Initialize();
        // This is set after the base call, so subclasses such as the log popup can check it to
        // return early on a second Initialize.
        IsInitialize = true;
    }

    public virtual void Destroy()
    {
    }

    public delegate void CallbackEvent();
    public delegate void CallbackEvent_GameObject(GameObject param);
    public delegate void CallbackEvent_Int(int param);

    public bool IsShow { get; protected set; }
    private CallbackEvent showStartCallBack;
    public CallbackEvent ShowStartCallBack
    {
        set { showStartCallBack = value; }
    }

	private CallbackEvent showFinishCallBack;
	public CallbackEvent ShowFinishCallBack
	{
		set { showFinishCallBack = value; }
	}

    public void Show()
    {
        // Calling Show again before an earlier run finishes starts another coroutine beside it,
        // and the callbacks then fire once per call.
        StartCoroutine(ShowCoroutine());
        return;
    }

    private IEnumerator ShowCoroutine()
    {
        IsShow = true;
        OnStartShow();
        yield return StartCoroutine(ShowAnimation());
        OnFinishShow();
    }

    protected virtual void OnStartShow()
    {
        if ( showStartCallBack != null )
        {
	        showStartCallBack();
        }
    }

    protected virtual void OnFinishShow()
    {
		if ( showFinishCallBack != null )
		{
			showFinishCallBack();
		}
    }

    protected virtual IEnumerator ShowAnimation()
    {
        yield break;
    }

    private CallbackEvent hideFinishCallBack;
    public CallbackEvent HideFinishCallBack
    {
        set { hideFinishCallBack = value; }
    }

    private CallbackEvent hideStartCallBack;
    public CallbackEvent HideStartCallBack {
        set { hideStartCallBack = value; }
    }

    public void Hide()
    {
        StartCoroutine(HideCoroutine());
    }

    private IEnumerator HideCoroutine()
    {
        // IsShow becomes false before the hide animation runs, not after it ends.
        IsShow = false;
        OnStartHide();
        yield return StartCoroutine(HideAnimation());
        OnFinishHide();
    }

    protected virtual void OnStartHide()
    {
        if (hideStartCallBack != null)
        {
            hideStartCallBack();
        }
    }

    protected virtual void OnFinishHide()
    {
        if (hideFinishCallBack != null)
        {
            hideFinishCallBack();
        }
    }

    protected virtual IEnumerator HideAnimation()
    {
        yield break;
    }
}
