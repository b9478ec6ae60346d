// Stand-in for the SpriteStudio 5 player's draw manager (Script_SpriteStudio_ManagerDraw): keeps the
// camera it draws for; nothing is drawn.
using UnityEngine;

public class Script_SpriteStudio_ManagerDraw : MonoBehaviour
{
	public Camera CameraTarget;
}
