/*
 * Fetches an adv record by id and reports an adv as done for a stage, each as a coroutine over
 * HttpClient; only the fetch keeps its response, in AdvGet.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using App.Model;
namespace App.Service{
    public class AdvService : ServiceBase
    {
        public class ResponseAdvGet : CommonResponse
        {
            public Adv adv;
        }
        public ResponseAdvGet AdvGet { get; protected set; }
        /// <summary>
        /// Converts the id with ToString and delegates, so both overloads send the same adv_id
        /// field.
        /// </summary>
        public IEnumerator RequestGet( int id )
        {
            yield return RequestGet( id.ToString() );
        }
        public IEnumerator RequestGet( string id )
        {
            var datas = new Dictionary<string, string> 
            {
                { "adv_id", id },
            };
            var client = new HttpClient<ResponseAdvGet>( "adv/get" ) ;
            yield return client.Execute( datas, true, true ) ;
            // AdvGet is overwritten on every call and holds the latest result once the coroutine
            // finishes.
            AdvGet = client.GetResult();
        }
        public IEnumerator RequestDone( int stageId, int advId )
        {
            var datas = new Dictionary<string, string> 
            {
                { "stage_id", stageId.ToString() },
                { "adv_id", advId.ToString() },
            };
            var client = new HttpClient<CommonResponse>( "adv/done" ) ;
            yield return client.Execute( datas, true, true ) ;
        }
    }
}
