/*
 * Fetches the home screen's news summary from whatsnew/index and keeps it in ResponseIndex. The
 * response holds the whats_new data, present and report flags, the user's quest defense state and
 * a broadcast list.
 */
using System.Collections.Generic;
using System.Collections;
using App.Model;

namespace App.Service
{
	public class WhatsnewService : ServiceBase
	{
		public ResponseWhatsnewIndex ResponseIndex { get; protected set;}

		/// <summary>
		/// ホーム取得
		/// </summary>
		public IEnumerator RequestIndex()
		{
			var client = new HttpClient<ResponseWhatsnewIndex>("whatsnew/index");
			yield return client.Execute ();
			ResponseIndex = client.GetResult();
		}
	}

	public class ResponseWhatsnewIndex : CommonResponse
	{
		public WhatsNew whats_new;
		public bool has_present;
		public bool has_report;
		public QuestDefense user_quest_defense;
		public List<Broadcast> broadcast;
	}
}
