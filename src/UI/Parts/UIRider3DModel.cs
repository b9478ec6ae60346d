/*
 * Loads a rider model by resource id through CharacterDownloadService and places it under a parent
 * transform. Load stops any earlier load and starts a download coroutine. The success callback
 * destroys the previous model and handlers, instantiates the new model, applies the ink shader,
 * parents it and optionally attaches rotate and random-action input handlers. finishedLoadModel
 * gates Reset, so objects are not torn down while a download is still running.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using Resource;

namespace UI.Parts
{
	
	public class UIRider3DModel : MonoBehaviour
	{
		public RectTransform colliderTarget;
		
		public GameObject Model { get; private set; }
		public Transform ParentTransform { get; private set; }
		public UnityAction<GameObject> LoadCompleteCallback { get; private set; }
		public UnityAction LoadErrorCallback { get; private set; }
		/// <summary>
		/// When true, the success callback attaches the rotate and action input handlers to
		/// colliderTarget, or to the parent when colliderTarget is null.
		/// </summary>
		public bool EventEnable { get; private set; }

		private UIRider3DModel_YAxisRotateEventHandler rotateEventHandler;
		private UIRider3DModel_RandomActionEventHandler actionEventHandler;

		private Shader inkShader;
		
		public UIRider3DModel ()
		{
			this.Model = null;
		}

		public void destory ()
		{
			this.Model = null;
		}

		public void Load (long resourceUnitId, Transform parentTransform, bool eventEnable, UnityAction<GameObject> loadCompleteCallback, UnityAction loadErrorCallback)
		{
			this.ParentTransform = parentTransform;
			this.LoadCompleteCallback = loadCompleteCallback;
			this.LoadErrorCallback = loadErrorCallback;
			this.EventEnable = eventEnable;

			// Stopping first keeps an earlier download from delivering its model after this
			// request; finishedLoadModel is then set back to false for the new load.
			ForceStopLoad ();
			finishedLoadModel = false;

			CharacterDownloadService downloadService = new CharacterDownloadService ();
			loadingCoroutine = downloadService.GetModel (resourceUnitId, LoadSuccessCallback, LoadFailureCallback);

			if (this != null) {
				// On an inactive object the coroutine is created and stored but not started, so no
				// callback arrives until another Load.
				if (isActiveAndEnabled) {
					StartCoroutine (loadingCoroutine);
				} else {
					Debug.LogWarning ("MonoBehaviour object is inactive");
				}
			} else {
				App.Core.Coroutine.BeginCoroutine (loadingCoroutine);
			}
		}

		private bool finishedLoadModel;
		private IEnumerator loadingCoroutine;

		public void ForceStopLoad ()
		{
			// StopAllCoroutines also stops every other coroutine running on this behaviour.
			if (loadingCoroutine != null) {
				StopCoroutine (loadingCoroutine);
			}
			StopAllCoroutines ();

			// Counts a stopped load as finished so that Reset can clear the objects.
			finishedLoadModel = true;
		}

		public void Reset ()
		{
			// Nothing is cleared without a parent or while a load is running; the success callback
			// sets the flag before it calls Reset.
			if (ParentTransform == null) {
				return;
			}

			if (finishedLoadModel == false) {
				return;
			}

			if (rotateEventHandler != null) {
				DestroyObject (rotateEventHandler);
				rotateEventHandler = null;
			}

			if (actionEventHandler != null) {
				DestroyObject (actionEventHandler);
				actionEventHandler = null;
			}

			if (Model != null) {
				DestroyObject (Model);
				Model = null;
			}
		}

		private void LoadSuccessCallback (GameObject originModel)
		{
			// Unity's overloaded equality makes a destroyed component compare equal to null, so a
			// download that ends after destruction is ignored.
			if (this == null) {
				return;
			}

			finishedLoadModel = true;
			loadingCoroutine = null;

			// Clears the previous model and handlers, so AddEvent below creates fresh handlers.
			Reset ();

			Vector3 position = new Vector3 ();
			Quaternion modelRotation = new Quaternion ();
			// The model is created at the origin turned 180 degrees around Y.
			modelRotation.eulerAngles = new Vector3 (0.0f, 180.0f, 0.0f);
			Model = (GameObject)Instantiate (originModel, position, modelRotation);
			if (Model == null) {
				Debug.LogError ("Get model failed");
			}

			InitializeInkShaderToModel ();

			Model.name = "RiderModel";
			if (ParentTransform != null) {
				// SetParent without a second argument keeps the world position and rotation set at
				// instantiation.
				Model.transform.SetParent (ParentTransform);
			}

			if (EventEnable == true) {
				AddEvent ((colliderTarget == null) ? ParentTransform.gameObject : colliderTarget.gameObject, Model);
			}

			if (LoadCompleteCallback != null) {
				LoadCompleteCallback (Model);
			}
		}

		public void InitializeInkShaderToModel ()
		{
			Renderer[] renderers = Model.GetComponentsInChildren<Renderer> ();
			// Only the first renderer found gets the ink shader; accessing .material gives that
			// renderer its own material instance. The shader is looked up once and cached.
			if (renderers.Length > 0) {
				if (inkShader == null) {
					inkShader = Shader.Find("Rider/Ink_Shader");
				}
				renderers [0].material.shader = inkShader;
			}
		}

		private void LoadFailureCallback (string errorMessage)
		{
			Debug.LogError (errorMessage);

			// The error is logged even after destruction, but the state and callback are skipped
			// then.
			if (this == null) {
				return;
			}

			loadingCoroutine = null;
			finishedLoadModel = true;

			if (LoadErrorCallback != null) {
				LoadErrorCallback ();
			}
		}

		private void AddEvent (GameObject inputTarget, GameObject outoutTarget)
		{
			// Each handler is added to the input object only once and is pointed at the new model
			// on later loads.
			if (rotateEventHandler == null) {
				rotateEventHandler = inputTarget.AddComponent<UIRider3DModel_YAxisRotateEventHandler> ();
			}
			rotateEventHandler.SetOutputTarget (outoutTarget);

			if (actionEventHandler == null) {
				actionEventHandler = inputTarget.AddComponent<UIRider3DModel_RandomActionEventHandler> ();
			}
			actionEventHandler.SetOutputTarget (outoutTarget);
		}

		private void OnDestroy ()
		{
			if (Model != null) {
				DestroyObject (Model);
				Model = null;
			}
		}
	}
}
