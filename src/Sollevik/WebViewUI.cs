/*
 * Declares an empty MonoBehaviour with an explicit parameterless constructor and no other members.
 */
using Sollevik;
using UnityEngine;

namespace Sollevik
{
	public class WebViewUI : MonoBehaviour
	{
		public WebViewUI()
		{
			
		}
	}
}
