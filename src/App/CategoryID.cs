/*
 * Sound categories with explicit hex IDs, 0x00 through 0x09, each distinct.
 */
namespace App
{
	public enum CategoryID
	{
		BGM_Game	= 0x00,
		SE_Common	= 0x01,
		Sp			= 0x02,
		Trans		= 0x03,
		Rider		= 0x04,
		SE_Battle	= 0x05,
		SE_Ensyutu	= 0x06,
		SE_ADV		= 0x07,
		BGM_Battle	= 0x08,
		BGM_ADV		= 0x09,
	}
}
