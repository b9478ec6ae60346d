/*
 * Carries one drawn rider, its sprite, and whether a guaranteed slot produced it.
 */
namespace App.Model
{
    public class GashaResult : ModelBase
	{
		public UserRider rider;
		/// <summary>渡す場合は動的生成されたものを使うようにしてください</summary>
		public UnityEngine.Sprite sprite;
		/// <summary>確定枠で生成されたか</summary>
		public bool is_fixed;
	}
}
