/*
 * Render queue priorities from Background at 1000 up to Overlay at 4000.
 */
namespace App
{
	// Std/Xft-Instanceで使われているrenderQueue
	public enum RenderQueue
	{
		Background	= 1000,
		Geometry	= 2000,
		AlphaTest	= 2500,
		Transparent	= 3000,
		Overlay		= 4000,
	}
}
