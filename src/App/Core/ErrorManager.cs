/*
 * Runs queued error-handling coroutines one at a time on an object kept across scene loads. Each
 * frame Update starts Show when nothing is showing, and Show takes the oldest request and waits
 * for its routine, so requests run in arrival order. Clear marks every waiting request done and
 * disposed, then drops it without running it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using App.Core;
using UnityEngine;

namespace App.Core
{
    public class ErrorManager : Singleton<ErrorManager>
    {
        public Queue<ErrorHandleRequest> queue = new Queue<ErrorHandleRequest>();
        private bool IsShow;

        public ErrorManager () {}

        private void Awake()
        {
            DontDestroyOnLoad(this);
        }

        // Update は1フレームごとに1回呼び出されます
        private void Update()
        {
            // Show sets IsShow before its first yield, and StartCoroutine runs up to that yield at
            // once, so a second request cannot start while one is running.
            if (!IsShow && queue.Count > 0)
            {
                StartCoroutine(Show());
            }
        }

        private IEnumerator Show()
        {
            IsShow = true;
            ErrorHandleRequest error = queue.Dequeue();
            yield return error.Run();
            IsShow = false;
        }

        public void Clear()
        {
            if (!queue.Any()) return;

            ErrorHandleRequest point = null;
            do
            {
                point = queue.Dequeue();
                point.Dispose();
            } while (queue.Count > 0);
        }
    }

    public class ErrorHandleRequest
    {
        public bool isDone { get; protected set; }
        public bool isDispose { get; protected set; }
        private IEnumerator errorRoutine;

        public ErrorHandleRequest (IEnumerator errorRoutine)
        {
            this.errorRoutine = errorRoutine;
            this.isDone = this.isDispose = false;
        }

        public IEnumerator Run ()
        {
            yield return errorRoutine;
            isDone = true;
        }

        public void Dispose()
        {
            this.isDone = true;
            this.isDispose = true;
        }
    }
}
