/*
 * Declares WebView as an empty class with only a parameterless constructor.
 */
using Sollevik;
using UnityEngine;

namespace Sollevik
{
	public class WebView
	{

		public WebView()
		{
			
		}
	}
}
