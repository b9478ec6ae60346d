/*
 * Plays the box gacha sequence: Initialize starts its music, Skip jumps to the final pose, and
 * Update reports the end once through OnEndAnimation. Skip stops the music and plays a sound. It
 * then removes the camera UI and the Constraint and MeshAnime components so that nothing moves the
 * objects afterwards, and places the camera, halo and lid at fixed values.
 */
using System;
using UnityEngine;
using Effect;

public class GachaBoxPlayManager : MonoBehaviour
{
	public GameObject boxFx;
	public GameObject cameraUi;
	public GameObject mainCamera;
	public GameObject gashaBoxLid;
	public GameObject haloFx;
	public GameObject haloFxGameObject;
	public GameObject haloConstraint;
	public GameObject haloXffectObj;
	private App.AdxPlayData bgmAdxPlayData;

	public System.Action OnEndAnimation;

	public void Initialize()
	{
		App.SoundManager bgmManager = App.SoundManager.Instance;
		bgmManager.PlayBGM("Box_gasha_MA", false);
	}

	public void Skip()
	{
		App.SoundManager bgmManager = App.SoundManager.Instance;
		bgmManager.PlaySE("Box_gasha_se1", "");
		bgmManager.StopBGM();

		this.boxFx.SetActive(true);
		Destroy(this.cameraUi);
		Constraint constraint = this.mainCamera.GetComponent<Constraint>();
		Destroy(constraint);
		this.mainCamera.transform.localPosition = new Vector3(0.0f, 1.76585f, 5.844195f);
		this.mainCamera.transform.localEulerAngles = new Vector3(10.60754f, 180.0f, 0.0f);

		MeshAnime meshAnime = this.gashaBoxLid.GetComponent<MeshAnime>();
		if (meshAnime != null)
		{
			Destroy(meshAnime);
		}
		
		meshAnime = this.haloFx.GetComponent<MeshAnime>();
		Destroy(meshAnime);
		this.haloFx.SetActive(true);
		this.haloFx.transform.localPosition = new Vector3(0.0f, 0.12f, 0.0f);
		this.haloFx.transform.localEulerAngles = new Vector3(0.0f, 0.12f, 0.0f);
		this.haloFx.transform.localScale = new Vector3(1.0f, 0.3f, 1.0f);
		meshAnime = this.haloFxGameObject.GetComponent<MeshAnime>();
		if (meshAnime != null)
		{
			Destroy(meshAnime);
		}
		this.haloFxGameObject.transform.localScale = new Vector3(6.0f, 6.0f, 1.0f);
		Destroy(this.haloConstraint);
		Destroy(this.haloXffectObj);
		// Nulling the field lets IsEndAnimation treat the object as gone in the same frame, before
		// the deferred Destroy completes.
		this.haloXffectObj = null;

		Vector3 ballPos = this.gashaBoxLid.transform.position;
		// Only the height changes; x and z keep the lid's current world position.
		ballPos.y = 0.232f;
		this.gashaBoxLid.transform.position = ballPos;
	}

	/// <summary>
	/// Ends when the halo is active and its Xffect object is missing or inactive; because Skip
	/// clears that object, this is true after Skip.
	/// </summary>
	public bool IsEndAnimation()
	{
		// The end also depends on the halo being visible, which Skip also sets.
		if (!this.haloFx.activeSelf)
		{
			return false;
		}
		if (this.haloXffectObj == null || !this.haloXffectObj.activeSelf)
		{
			return true;
		}
		return false;
	}

	void Update()
	{
		// Clearing the delegate makes the callback fire only once.
		if (this.IsEndAnimation() && this.OnEndAnimation != null)
		{
			this.OnEndAnimation();
			this.OnEndAnimation = null;
		}
	}
}
