/*
 * Fetches one kind of book list from the "book/list" endpoint and stores the returned ids in
 * UserData. The unit type fills RiderBookList and the enemy type fills EnemyBookList; both public
 * coroutines delegate to RequestList.
 */
using System.Collections;
using System.Collections.Generic;

namespace App.Service
{
	public class BookService : ServiceBase
	{
		public class ResponseBookList : CommonResponse
		{
			public List<long> list;
		}

		public IEnumerator RequestRiderList()
		{
			yield return RequestList(App.BookType.Unit);
		}

		public IEnumerator RequestEnemyList()
		{
			yield return RequestList(BookType.Enemy);
		}

		protected IEnumerator RequestList(App.BookType bookType)
		{
			var requestParams = new Dictionary<string, string>();
			// The enum name is lower-cased, so BookType.Enemy is sent as type=enemy.
			requestParams.Add("type", bookType.ToString().ToLower());

			var request = new HttpClient<ResponseBookList>("book/list");

			yield return request.Execute(
				requestParams,
				true,
				true,
				null, true
			);

			var result = request.GetResult();
			// On a null or error result, UserData keeps its previous list.
			if (result == null || result.IsError)
			{
				yield break;
			}

			if (bookType == App.BookType.Unit)
			{
				UserData.RiderBookList = result.list;
			}
			else if (bookType == App.BookType.Enemy)
			{
				UserData.EnemyBookList = result.list;
			}
		}
	}
}
