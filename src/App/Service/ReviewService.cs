/*
 * Sends four parameterless review requests: increase, show, reward and decline. Each reply is
 * parsed as ResponseReview, but the client is a local variable and the result is never stored. The
 * coroutines therefore only signal that the request has finished, and callers cannot see an error
 * or the result flag.
 */
using System.Collections.Generic;

namespace App.Service
{
    public class ReviewService : ServiceBase
    {
        /// <summary>インゲーム内のスコア増加</summary>
        public System.Collections.IEnumerator RequestIncrease()
        {
            // The client goes out of scope when the coroutine ends, taking the parsed reply with
            // it.
            HttpClient<ResponseReview> client = new HttpClient<ResponseReview>("review/increase");
            yield return client.Execute();
        }

        /// <summary>レビューを行うように通知が来たこととする</summary>
        public System.Collections.IEnumerator RequestShow()
        {
            HttpClient<ResponseReview> client = new HttpClient<ResponseReview>("review/show");
            yield return client.Execute();
        }

        /// <summary>レビュー報酬</summary>
        public System.Collections.IEnumerator RequestReward()
        {
            HttpClient<ResponseReview> client = new HttpClient<ResponseReview>("review/reward");
            yield return client.Execute();
        }
        
        /// <summary>レビュー辞退</summary>
        public System.Collections.IEnumerator RequestDecline()
        {
            HttpClient<ResponseReview> client = new HttpClient<ResponseReview>("review/decline");
           yield return  client.Execute();
        }

        public class ResponseReview : CommonResponse
        {
            /// <summary>
            /// Defaults to false, so a reply that omits the field reads as false.
            /// </summary>
            public bool result = false;
        }
    }
}
