/*
 * Owns one RenderTexture sized from serialized settings and binds it to an optional RawImage and
 * an optional camera target. Create builds the texture once, and Release unbinds it and destroys
 * it, so the pair can be repeated.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class RenderTextureUtil
{
	[SerializeField]
	private int width;  // 繝・け繧ｹ繝://繝ｬ繝ｳ繝繝ｼ繝・け繧ｹ繝茨ｼ宣GA・峨・蟷・ｒ謖・ｮ壹＠縺ｾ縺呻ｼ井ｾ具ｼ俄・00・峨ら畑騾費ｼ壼ｹｳ蝣ｴ鬲荳也阜縺ｮ謠冗判逕ｻ髱｢蛻・ｊ謠帙∴縺ｫ菴ｿ逕ｨ縺励∪縺・°
	[SerializeField]
	private int height; // 逕ｨ騾費ｼ壼ｹｳ蝣ｴ鬲荳也阜縺ｮ謠冗判逕ｻ髱｢蛻・ｊ謠帙∴縲・繧ｹ繝昴ャ繝域署遉ｺ縺ｫ菴ｿ逕ｨ縺・∞蜷台ｸ芽ｲ蜀冗函邉ｻUI・壽署遉ｺ繝代Λ繝｡繝ｼ繧ｿ縺ｯ蟶ｸ譎茨ｼ亜lways
	[SerializeField]
	private RenderTextureFormat format; // Texture繝輔か繝ｼ繝槭ャ繝茨ｼ兵䱬隱橸ｼ宴odefine蜻ｼ蜃ｺ縺励・・・┳ 譬ｼ邏阪ヰ繝・ヵ繧｡鬆伜沺縺ｫ蜈･繧句､阪・蠖｢蠑丞錐繧呈欠螳壹　⇒ 隱ｿ譟ｻ菫ｮ豁｣
	[SerializeField]
	private int depth;  // 繝ｳ繝峨Ν・亥､腸料・峨梧綾・《IRST・井ｾ具ｼ磯。蜀咲函邉ｻUI縺ｧ謠冗判蜊∝・・牙､蠕後↓謠冗判縺吶ｋ驥榊現・峨・譛蜑肴署逋ｻ髱｢縺九ｉ謠冗判

	[SerializeField]
	private RawImage rawImage;
	[SerializeField]
	private Camera renderCamera;

	
	private RenderTexture texture;
	public RenderTexture Texture {
		get {
			return texture ;
		}
	}

	/// <summary>
	/// 蛻晄悄蛹悶Γ繧ｽ繝・ラ
	/// 謠冗判逕ｨ譛遉ｦRenderTexture鬆伜沺縺檎函謌舌＆繧後ｋ
	/// </summary>
	public void Create(){
		// Runs only when no texture exists and both sizes are positive: a second call does
		// nothing, and a width or height of 0 leaves Texture null. depth is passed as the
		// depth-buffer bit count of the RenderTexture constructor.
		if ( texture == null && width > 0 && height > 0) {
			texture = new RenderTexture (width, height, depth, format);
			texture.Create ();
			if( rawImage != null ){
				rawImage.texture = texture;
			}
			if( renderCamera != null ){
				renderCamera.targetTexture = texture;
			}
		}
	}

	/// <summary>
	/// 隗｣謾ｾ辟｡譛陦ｨ遉ｺ繧ｪ繝悶ず繧ｧ繧ｯ繝域・谿倥＠閧・ｮ凝DderTexture・丞・譬ｼ邏阪・繧ｯ繝ｪ繧｢騾壼多・・
	/// 菴ｿ逕ｨ蜑阪↓蜿門ｾ励＠縺碁攸繧願ｾｼ縺難exture・峨↓豸亥悉蜃ｦ逅・ｒ蛻ｩ逕ｨ
	/// </summary>
	public void Release(){
		if (texture != null) {
			// The image and camera are unbound before the texture is released and destroyed, so
			// neither is left pointing at a destroyed texture.
			if (rawImage != null) {
				rawImage.texture = null;
			}
			if (renderCamera != null) {
				renderCamera.targetTexture = null;
			}
			texture.Release ();
			GameObject.Destroy (texture);
			// Clearing the field lets a later Create build a new texture.
			texture = null;
		}
	}

}
