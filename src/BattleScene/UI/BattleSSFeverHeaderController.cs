/*
 * Plays the header's fever and rush animations on one SpriteStudio root as a small state machine
 * keyed by FeverState. Any change to a state other than None shows the root and plays that state's
 * Start animation once. An end handler then clears itself and switches to the matching Loop
 * animation. None hides and stops the root. For Fever, OnStartFeverLoopAnimation is raised once
 * the start animation ends. Calls that repeat the current state are ignored.
 */
using System;
using UnityEngine;

namespace BattleScene.UI
{
	public class BattleSSFeverHeaderController : MonoBehaviour 
	{
		/// <summary>
		/// Each value is cast to int and passed to AnimationPlay as the animation index, so the
		/// member order decides which animation plays.
		/// </summary>
		public enum SSType
		{
			FeverLoop,
			FeverStart,
			Rush1Loop,
			Rush1Start,
			Rush2Loop,
			Rush2Start,
			Rush3Loop,
			Rush3Start,
			Rush4Loop,
			Rush4Start,
			Rush5Loop,
			Rush5Start,
			Rush6Loop,
			Rush6Start,
		}

		/// <summary>
		/// Values line up with rider counts through SetRiderNum: 0 is None, 1 to 6 are Rush1 to
		/// Rush6, and 7 is Fever.
		/// </summary>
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
		
		/// <summary>
		/// Raised when the fever start animation finishes and the loop begins, not when Fever is
		/// entered.
		/// </summary>
		public event Action OnStartFeverLoopAnimation; 
		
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
			if( prevState == state )
				return;
			
			switch( state )
			{
			case FeverState.None:
				StopAnimation();
				break;

			case FeverState.Rush1:
				PlayRush1Animation();
				break;

			case FeverState.Rush2:
				PlayRush2Animation();
				break;

			case FeverState.Rush3:
				PlayRush3Animation();
				break;

			case FeverState.Rush4:
				PlayRush4Animation();
				break;

			case FeverState.Rush5:
				PlayRush5Animation();
				break;

			case FeverState.Rush6:
				PlayRush6Animation();
				break;

			case FeverState.Fever:
				PlayFeverAnimation();
				break;
			}

			prevState = state;
		}

		private void PlayFeverAnimation()
		{
			Script_SpriteStudio_Root ssRoot = GetFeverSS();
			ssRoot.HideSetForce( -1, false, false );
			ssRoot.AnimationPlay( (int)SSType.FeverStart, 1 );
			// If another Rush or Fever state is entered before this start animation ends, that
			// state's handler replaces this one.
			ssRoot.FunctionPlayEnd = EndPlayFeverAnimation;
		}
		
		private bool EndPlayFeverAnimation( Script_SpriteStudio_Root root, GameObject ObjectControl )
		{
			// Cleared first, so the handler runs only once per start animation.
			root.FunctionPlayEnd = null;
			root.AnimationPlay( (int)SSType.FeverLoop, 0 );

			if( OnStartFeverLoopAnimation != null )
				OnStartFeverLoopAnimation();
			
			return true;
		}
		
		/// <summary>
		/// Rush1 to Rush6 all follow the same start-then-loop pattern, each with its own SSType
		/// pair.
		/// </summary>
		private void PlayRush1Animation()
		{
			Script_SpriteStudio_Root ssRoot = GetFeverSS();
			ssRoot.HideSetForce( -1, false, false );
			ssRoot.AnimationPlay( (int)SSType.Rush1Start, 1 );
			ssRoot.FunctionPlayEnd = EndPlayRush1Animation;
		}
		
		private bool EndPlayRush1Animation( Script_SpriteStudio_Root root, GameObject ObjectControl )
		{
			root.FunctionPlayEnd = null;
			root.AnimationPlay( (int)SSType.Rush1Loop, 0 );
			return true;
		}

		private void PlayRush2Animation()
		{
			Script_SpriteStudio_Root ssRoot = GetFeverSS();
			ssRoot.HideSetForce( -1, false, false );
			ssRoot.AnimationPlay( (int)SSType.Rush2Start, 1 );
			ssRoot.FunctionPlayEnd = EndPlayRush2Animation;
		}
		
		private bool EndPlayRush2Animation( Script_SpriteStudio_Root root, GameObject ObjectControl )
		{
			root.FunctionPlayEnd = null;
			root.AnimationPlay( (int)SSType.Rush2Loop, 0 );
			return true;
		}

		private void PlayRush3Animation()
		{
			Script_SpriteStudio_Root ssRoot = GetFeverSS();
			ssRoot.HideSetForce( -1, false, false );
			ssRoot.AnimationPlay( (int)SSType.Rush3Start, 1 );
			ssRoot.FunctionPlayEnd = EndPlayRush3Animation;
		}
		
		private bool EndPlayRush3Animation( Script_SpriteStudio_Root root, GameObject ObjectControl )
		{
			root.FunctionPlayEnd = null;
			root.AnimationPlay( (int)SSType.Rush3Loop, 0 );
			return true;
		}

		private void PlayRush4Animation()
		{
			Script_SpriteStudio_Root ssRoot = GetFeverSS();
			ssRoot.HideSetForce( -1, false, false );
			ssRoot.AnimationPlay( (int)SSType.Rush4Start, 1 );
			ssRoot.FunctionPlayEnd = EndPlayRush4Animation;
		}
		
		private bool EndPlayRush4Animation( Script_SpriteStudio_Root root, GameObject ObjectControl )
		{
			root.FunctionPlayEnd = null;
			root.AnimationPlay( (int)SSType.Rush4Loop, 0 );
			return true;
		}

		private void PlayRush5Animation()
		{
			Script_SpriteStudio_Root ssRoot = GetFeverSS();
			ssRoot.HideSetForce( -1, false, false );
			ssRoot.AnimationPlay( (int)SSType.Rush5Start, 1 );
			ssRoot.FunctionPlayEnd = EndPlayRush5Animation;
		}
		
		private bool EndPlayRush5Animation( Script_SpriteStudio_Root root, GameObject ObjectControl )
		{
			root.FunctionPlayEnd = null;
			root.AnimationPlay( (int)SSType.Rush5Loop, 0 );
			return true;
		}

		private void PlayRush6Animation()
		{
			Script_SpriteStudio_Root ssRoot = GetFeverSS();
			ssRoot.HideSetForce( -1, false, false );
			ssRoot.AnimationPlay( (int)SSType.Rush6Start, 1 );
			ssRoot.FunctionPlayEnd = EndPlayRush6Animation;
		}
		
		private bool EndPlayRush6Animation( Script_SpriteStudio_Root root, GameObject ObjectControl )
		{
			root.FunctionPlayEnd = null;
			root.AnimationPlay( (int)SSType.Rush6Loop, 0 );
			return true;
		}

		private void StopAnimation()
		{
			// Passing true hides the root; the play methods pass false to show it again.
			GetFeverSS().HideSetForce( -1, true, true );
			GetFeverSS().AnimationStop();
		}

		void OnDestroy()
		{
			ssFeverController = null;
		}
	}
}
