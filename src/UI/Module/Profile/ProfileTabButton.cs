/*
 * MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace UI.Module.Profile
{
	public class ProfileTabButton : MonoBehaviour
	{
	}
}
