/*
 * Shows one patrol entry in a list: OnAdd binds a Patrol model, then fills in the title, id and
 * thumbnail, and starts the remaining-time timer if a patrol is running. Every frame, Update polls
 * the patrol state, and when a patrol goes from running to finished it tells the current
 * PatrolPackage. The thumbnail also swings sideways: Update moves the phase forward and works out
 * the x offset, and FixedUpdate writes the stored position onto the thumbnail.
 */
using UnityEngine;
using UnityEngine.UI;
using App.Model;
using Resource;

/// <summary>
/// 一覧Nodeクラス.
/// </summary>
public class PatrolListNode : ListNode<ModelBase>
{
	[SerializeField]
	private Text title;

	[SerializeField]
	private GameObject patrolingObj;

	[SerializeField]
	private Text remainTime;

	[SerializeField]
	private StringFormatTimer timer; 

	[SerializeField]
	private Image thumbnail;

	[SerializeField]
	private GameObject ssRoot;

	[SerializeField]
	private GameObject isPatrolingSSRoot;

	[SerializeField]
	private GameObject isPatrolingDisplay;

	[SerializeField]
	private AnimationCurve swingAnimateCurve; 

	protected bool isPatrol;

	protected Patrol patrol;

	protected UserPatrol userPatrol;

	bool isAnimate;
	float animateTime;
	/// <summary>
	/// Taken from the thumbnail's starting position. Animate changes only x, so y stays where it
	/// began.
	/// </summary>
	Vector2 animatePos;
	[SerializeField]
	float swingPowerX=130.0f;
	[SerializeField]
	float dulation = 1.0f;

	private void Awake()
	{
		// The starting phase is dulation times a random value from 3 to 10, so nodes created
		// together swing out of step.
		StartSwingAnimation(UnityEngine.Random.Range(3f, 10f));
	}

	public override void OnAdd(ModelBase model)
	{
		base.OnAdd(model);
		patrol = model as Patrol;
		userPatrol = patrol.user_patrol;
		title.text = patrol.name;
		SetId(patrol.id);
		// isPatrol is set before PatrolStateUpdate runs, so the old and new states match here. The
		// timer starts if a patrol is running, but OnFinishPatrol is never fired when the node is
		// added.
		isPatrol = IsPatrol();
		PatrolStateUpdate(isPatrol);
		SetThumbnail(patrol.resource_id);
		SetPatrolingImage(true);
	}

	public void StartSwingAnimation(float startAnimateTime)
	{
		isAnimate = true;
		animateTime = dulation * startAnimateTime;
		animatePos = thumbnail.rectTransform.anchoredPosition;
	}


	void FixedUpdate()
	{
		if(!isAnimate) return;
		thumbnail.rectTransform.anchoredPosition = animatePos;
	}

	public void AttachNoizeAnimation(Script_SpriteStudio_Root noizeAnimation)
	{
		noizeAnimation.transform.SetParent(ssRoot.transform, false);
		noizeAnimation.gameObject.SetActive(true);
		noizeAnimation.AnimationPlay();
	}

	public void AttachIsPatrolingAnimation(Script_SpriteStudio_Root isPatrolingAnimation)
	{
		isPatrolingAnimation.transform.SetParent(isPatrolingSSRoot.transform, false);
		isPatrolingAnimation.gameObject.SetActive(true);
		isPatrolingAnimation.AnimationPlay(1,0);
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		if(isAnimate) Animate();
		if (this.userPatrol == null)
		{
			return;
		}

		TryStateUpdate();
	}

	void Animate()
	{
		animateTime += Time.fixedDeltaTime;
		// Example with dulation 1: at animateTime π/2, val is 1, so x is curve(1) times
		// swingPowerX (130 by default). Past π, val turns negative and x mirrors to the left.
		float val =Mathf.Sin(animateTime / dulation);
		animatePos.x = swingAnimateCurve.Evaluate(Mathf.Abs(val)) * swingPowerX * (val > 0 ? 1 : -1);
	}
	/// <summary>
	/// パトロール中の場合にリアルタイム情報を更新.
	/// </summary>
	private void TryStateUpdate()
	{
		var currentState = this.IsPatrol();
		// Work is done only when the state changes, so the timer restarts, and OnFinishPatrol
		// fires, once per transition rather than every frame.
		if (this.isPatrol == currentState)
		{
			return;
		}

		PatrolStateUpdate(currentState);
	}

	/// <summary>
	/// パトロール状態を変更.
	/// </summary>
	/// <param name="state">パトロール状態.</param>
	private void PatrolStateUpdate(bool state)
	{
		var oldPatrol = this.isPatrol;
		this.isPatrol = state;
		this.patrolingObj.SetActive(state);

		if (this.isPatrol)
		{
			timer.Stop();
			// duration is multiplied by 60 before it is passed on; for example, 30 becomes 1800.
			timer.Initialize(this.userPatrol.start_date, this.userPatrol.duration * 60);
			timer.Play();
		}

		//以前パトロール中だったが、今は終わっている.
		if (oldPatrol && !state)
		{
			OnFinishPatrol();
		}
	}

	/// <summary>
	/// パトロールが経過時間で終了した時イベント.
	/// </summary>
	private void OnFinishPatrol()
	{
		var package = Singleton<SceneManager>.Instance.GetCurrentPackageScript() as PatrolPackage;
		package.OnFinishPatrol();
	}

	/// <summary>
	/// パトロール中かを判定.
	/// </summary>
	/// <returns><c>true</c>, if patrol was ised, <c>false</c> otherwise.</returns>
	private bool IsPatrol()
	{
		// user_patrol is read from the model again on every call, so a UserPatrol object that has
		// been replaced on the Patrol is picked up.
		userPatrol = patrol.user_patrol;
		return userPatrol.IsPatroling() && !userPatrol.IsEnded();
	}

	/// <summary>
	/// サムネイルを設定.
	/// </summary>
	/// <param name="id">Identifier.</param>
	private void SetThumbnail(int id)
	{
		var service = new PatrolDownloadService();
		// The image stays hidden until the sprite arrives, so no empty or old image is shown in
		// the meantime.
		thumbnail.enabled=false;
		App.Core.Coroutine.BeginCoroutine(service.GetThumb<Sprite>(id, (Sprite sp) =>{
			// A destroyed Unity object compares equal to null, so a download that finishes after
			// the node is gone changes nothing.
			if(thumbnail == null) return;
			thumbnail.sprite = sp;
			thumbnail.enabled=true;
		}, null));
	}

	private void SetPatrolingImage(bool isActive){
		isPatrolingDisplay.SetActive (isActive);
	}
	/// <summary>
	/// Raises the click event.
	/// </summary>
	public override void OnClick()
	{
		//親コントローラのコールバックを発火.
		this.controller.onClickNode(patrol.id);
	}
}
