/*
 * Keeps the background material's _Center vector at the camera's world position, and puts it back
 * to zero when this component is destroyed.
 */
using UnityEngine;

namespace App.View.Direction
{
    public class DirectionBgMaterialAnime : MonoBehaviour
    {
    	// シーン開始時点のマテリアル
    	[SerializeField]
    	private Material bgMaterial;

    	// カメラ
    	[SerializeField]
    	private Transform CameraTransform;

    	void Awake()
    	{
    		// The w component is always 0, so only the camera's XYZ position reaches the shader.
    		this.bgMaterial.SetVector("_Center", new Vector4(this.CameraTransform.position.x, this.CameraTransform.position.y, this.CameraTransform.position.z, 0));
    	}

    	void LateUpdate()
    	{
    		// LateUpdate runs after every Update, so camera moves made this frame are already
    		// applied when the value is written.
    		this.bgMaterial.SetVector("_Center", new Vector4(this.CameraTransform.position.x, this.CameraTransform.position.y, this.CameraTransform.position.z, 0));
    	}

    	/// <summary>
        /// マテリアルを初期状態に戻す
        /// 戻しておかないとアプリを再起動するまで編集されたままになる
        /// </summary>
    	public void ResetMaterial()
    	{
            this.bgMaterial.SetVector("_Center", new Vector4(0, 0, 0, 0));
        }

        void OnDestroy()
        {
            ResetMaterial();
        }
    }
}
