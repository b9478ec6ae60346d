/*
 * Drives the footer's fever SpriteStudio animation. Start hides and stops it, and so does any
 * change to None or a Rush state. Only an explicit PlayFeverAnimation call starts the loop.
 * SetRiderNum casts a count straight to FeverState, so 0 is None, 1 to 6 are Rush1 to Rush6, and 7
 * is Fever.
 */
using UnityEngine;

namespace BattleScene.UI
{
	public class BattleSSFeverFooterController : MonoBehaviour 
	{
		public enum SSType
		{
			FeverLoop,
		}

		public enum FeverState
		{
			None,
			Rush1,
			Rush2,
			Rush3,
			Rush4,
			Rush5,
			Rush6,
			Fever,
		}
		
		[SerializeField]
		private BattleSSAttachController ssFeverController = null;
		private FeverState prevState = FeverState.None;
		
		void Start()
		{
			StopAnimation();
		}

		private Script_SpriteStudio_Root GetFeverSS()
		{
			return ssFeverController.TargetSSRoot;
		}

		public void SetRiderNum( int num )
		{
			SetState((FeverState)num);
		}
		
		public void SetState( FeverState state )
		{
			// Setting the same state again does nothing.
			if( prevState == state )
				return;
			
			switch( state )
			{
			case FeverState.None:
			case FeverState.Rush1:
			case FeverState.Rush2:
			case FeverState.Rush3:
			case FeverState.Rush4:
			case FeverState.Rush5:
			case FeverState.Rush6:
				StopAnimation();
				break;

			case FeverState.Fever:
				// Entering Fever leaves the animation as it is; PlayFeverAnimation must be called
				// to start it.
				break;
			}

			prevState = state;
		}

		public void PlayFeverAnimation()
		{
			Script_SpriteStudio_Root ssRoot = GetFeverSS();
			ssRoot.HideSetForce( -1, false, false );
			ssRoot.AnimationPlay( (int)SSType.FeverLoop, 0 );
			ssRoot.FunctionPlayEnd = null; 
		}
		
		private void StopAnimation()
		{
			GetFeverSS().HideSetForce( -1, true, true );
			GetFeverSS().AnimationStop();
		}

		void OnDestroy()
		{
			ssFeverController = null;
		}
	}
}
