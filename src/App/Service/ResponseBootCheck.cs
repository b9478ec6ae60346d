/*
 * Version numbers returned by "boot/check", stored by BootService in ResponseCheck.
 */
namespace App.Service
{
	public class ResponseBootCheck : CommonResponse
	{
		public int master_version;
		public int master_server_version;
        public int ab_version;
        public int revision;
    }
}
