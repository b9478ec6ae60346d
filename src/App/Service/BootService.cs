/*
 * Sends the device's free storage in megabytes to "boot/check" and keeps the parsed response in
 * ResponseCheck for the caller to read once the coroutine ends. Where storage cannot be measured,
 * the value sent is -1.
 */
using System.Collections;
using System.Collections.Generic;
using App.Service;
using UnityEngine;

namespace App.Service
{
	public class BootService : ServiceBase
	{
		public ResponseBootCheck ResponseCheck{ get; protected set;}

		//----------------------------------------------------
		public IEnumerator RequestCheck()
		{
			var reqParams = new Dictionary<string, string>();
			reqParams.Add("available_storage", StorageUtil.GetAvailableStorageMB().ToString());
            var httpClient = new HttpClient<ResponseBootCheck>("boot/check");

			yield return httpClient.Execute(
					reqParams,
					true,
					true,
					null,
                    true
			);

			ResponseCheck = httpClient.GetResult();
		}
	}
}
