// Stand-in for DisplayMetricsAndroid, the Android helper that reads the device's real display size
// (android.util.DisplayMetrics) through the Java bridge. The device here is the engine stand-in's
// screen, so the pixel sizes are Screen.width and Screen.height.
using UnityEngine;

public class DisplayMetricsAndroid
{
	public static int WidthPixels
	{
		get { return Screen.width; }
	}

	public static int HeightPixels
	{
		get { return Screen.height; }
	}
}
