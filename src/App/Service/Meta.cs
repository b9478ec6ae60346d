/*
 * Plain data holders for response metadata and per-path updates. Fields are public with defaults:
 * cache false, errcode 0, expires DateTime.MaxValue, so a Meta left unset never expires.
 */
using System;

namespace App.Service
{
	public class Meta
	{
		public bool cache       = false;
		public string path      = null;
		public DateTime timestamp;
		public DateTime expires = DateTime.MaxValue;
		public Update[] updates = null;
		public int errcode      = 0;
		public string message   = null;
		public int master_api_version;
		public int image_version;
		public bool maintenance;
		public bool require_upgrade;
		public bool suspend;
		public string[] progress_ids;
		public bool	is_multiple_requesting;
	}

	public class Update
	{
		public string path          = null;
		public object content       = null;
		public DateTime expires;
		public DateTime updated;
	}
}
