/*
 * Model pairing an adventure's numeric id with its script string.
 */
namespace App.Model 
{
	public class Adv : ModelBase
	{
		public int		id;
		public string	script;
	}
}
