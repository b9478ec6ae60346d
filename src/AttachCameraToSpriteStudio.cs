/*
 * Points this object's SpriteStudio draw manager at the scene's UI camera. Awake finds the manager
 * if it is unset, so Start can assign the camera.
 */
using UnityEngine;

[RequireComponent(typeof(Script_SpriteStudio_ManagerDraw))]
public class AttachCameraToSpriteStudio : MonoBehaviour {

    public Script_SpriteStudio_ManagerDraw ssManagerDraw;

    void Awake()
    {
        if ( ssManagerDraw == null)
        {
            ssManagerDraw = GetComponent<Script_SpriteStudio_ManagerDraw>();
        }
    }

    void Start()
    {
        ssManagerDraw.CameraTarget = Singleton<SceneManager>.Instance.UiCamera;
    }

    void OnDestroy()
    {
        ssManagerDraw = null;
    }
}
