/*
 * Two book types with explicit values: Unit is 0, Enemy is 1.
 */
namespace App
{
	public enum BookType
	{
		Unit	= 0,
		Enemy	= 1,
	}
}
