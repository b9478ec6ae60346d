/*
 * Turns failed HTTP responses, WWW downloads, download operations or explicit error codes into an
 * AppError. It picks an ErrorAction for that error's action type through ErrorActionFactory, and
 * hands the action's coroutine to the shared ErrorManager singleton, waiting until the manager
 * marks the request done. Each OnErrorRoutine overload must be started as a coroutine. The
 * overloads that inspect a source skip the action and reset the static flag when no error is
 * present.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using App.Service;
using App.Error;

using System;

namespace App
{
    namespace Core
    {
        public class ErrorHandler
        {
            /// <summary>
            /// Static, so one value is shared by every handler instance; the no-error branches of
            /// the overloads reset it to false.
            /// </summary>
            private static bool isShowError = false;

            public static bool IsShowError
            {
				get {
					return isShowError;
				}
            }

            public ErrorHandler ()
            {

            }

            #region Error handle Routine

            public IEnumerator OnErrorRoutine (HttpClient hc)
            {
                // A null response is treated as no error and takes the reset branch.
                if (hc.response != null && hc.response.isError) {
                    AppError error = new AppError (hc.response);
                    App.Error.Action.ErrorAction act = App.Error.Action.ErrorActionFactory.Create (error.actionType);
                    // The action's coroutine is wrapped by Run rather than started directly, so it
                    // waits in the ErrorManager queue; this routine resumes only after that
                    // request reports done.
                    yield return Coroutine.BeginCoroutine (Run (act.Run (hc)));

                } else {
                    isShowError = false;
                    yield break;
                }
            }

            public IEnumerator OnErrorRoutine (WWW www)
            {
                // A null or empty error string means the download succeeded.
                if (!String.IsNullOrEmpty (www.error)) {
                    AppError error = new AppError (www);
                    App.Error.Action.ErrorAction act = App.Error.Action.ErrorActionFactory.Create (error.actionType);
                    yield return Coroutine.BeginCoroutine (Run (act.Run (www)));

                } else {
                    isShowError = false;
                    yield break;
                }
            }

            public IEnumerator OnErrorRoutine (IDownloadOperation op)
            {
                if (op.IsError ()) {
                    AppError error = new AppError (op);
                    App.Error.Action.ErrorAction act = App.Error.Action.ErrorActionFactory.Create (error.actionType);
                    yield return Coroutine.BeginCoroutine (Run (act.Run (op)));

                } else {
                    isShowError = false;
                    yield break;
                }
            }

            /// <summary>
            /// There is no success check here, so calling this always builds and dispatches an
            /// error.
            /// </summary>
            public IEnumerator OnErrorRoutine (ErrorCode code, string msg)
            {
                AppError error = new AppError (code, msg);
                App.Error.Action.ErrorAction act = App.Error.Action.ErrorActionFactory.Create (error.actionType);
                yield return Coroutine.BeginCoroutine (Run (act.Run (error)));
            }

            /// <summary>
            /// The action comes from the given actionType, and the retry and dispose callbacks
            /// reach it inside the AppError.
            /// </summary>
            public IEnumerator OnErrorRoutine (ErrorCode code, string msg, ErrorActionType actionType, System.Action onRetry = null, System.Action onDispose = null)
            {
                AppError error = new AppError (code, msg, actionType, onRetry, onDispose);
                App.Error.Action.ErrorAction act = App.Error.Action.ErrorActionFactory.Create (actionType);
                yield return Coroutine.BeginCoroutine (Run (act.Run (error)));
            }

            /// <summary>
            /// Variant taking an integer code, with no retry or dispose callbacks.
            /// </summary>
            public IEnumerator OnErrorRoutine (int code, string msg, ErrorActionType actionType)
            {
                AppError error = new AppError (code, msg, actionType, null, null);
                App.Error.Action.ErrorAction act = App.Error.Action.ErrorActionFactory.Create (actionType);
                yield return Coroutine.BeginCoroutine (Run (act.Run (error)));
            }

            /// <summary>
            /// Enqueues the coroutine instead of running it. WaitUntil re-checks req.isDone each
            /// frame, so the caller stays suspended until the manager completes the request.
            /// </summary>
            private IEnumerator Run (IEnumerator coroutine)
            {
                ErrorHandleRequest req = new ErrorHandleRequest (coroutine);
                Singleton<ErrorManager>.Instance.queue.Enqueue (req);
                yield return new WaitUntil (() => req.isDone);
            }

            #endregion

            #region Error Stop

            /// <summary>
            /// Clears the singleton manager, so it affects errors queued by any handler instance.
            /// </summary>
            public static void StopAllErrors ()
            {
                Singleton<ErrorManager>.Instance.Clear ();
            }

            #endregion

        }
    }
}
