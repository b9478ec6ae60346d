/*
 * Fills a shared icon widget for many kinds of models through overloaded SetIconContent calls; the
 * widget has a content picture, a frame, a rarity star, optional emblem layers and an add mark.
 * Each overload first runs the Awake setup if it has not happened yet. Frames, stars and emblem
 * frames come synchronously from the attached sprite set, while pictures come asynchronously from
 * download services. Every asynchronous load first clears its target image and takes a new serial
 * from loadSerialID, and a finished load is applied only if no later asynchronous request has been
 * made, so a reused icon does not show a sprite from an older request.
 */
using System;
using Resource;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Parts.Common.Icon
{
	public class IconContent : Controller
	{
		#region UnityEditor
		[SerializeField]
		private Image content = null;

		[SerializeField]
		private Image frame = null;

		[SerializeField]
		private Image star = null;

		[SerializeField]
		private GameObject addMark = null;

		[SerializeField]
		private ScriptableSpritesetMulti iconset = null;

		[SerializeField]
		private Image emblemContent = null;

		[SerializeField]
		private Image emblemFrame = null;

		#endregion

		/// <summary>
		/// Lets the overloads run the Awake setup themselves when they are called before it, and
		/// keeps the setup from running twice.
		/// </summary>
		private bool isInitialized = false;
		/// <summary>
		/// Incremented for every asynchronous load, whichever image it targets; see
		/// OnLoadSpriteSuccess.
		/// </summary>
		private long loadSerialID = 0;



		protected override void Awake()
		{
			if(isInitialized)
			{
				return;
			}

			Init();
			isInitialized = true;
		}

		/// <summary>
		/// 初期化
		/// </summary>
		public void Init()
		{
			// All images start hidden and each is shown again only when a sprite is assigned;
			// addMark is not touched here.
			if (content != null) { content.enabled = false; }
			if (frame != null) { frame.enabled = false; }
			if (star != null) { star.enabled = false; }
			if(emblemContent != null) { emblemContent.enabled = false; }
			if(emblemFrame != null) { emblemFrame.enabled = false; }
		}

		/// <summary>
		/// ユニット画像の設定
		/// </summary>
		public void SetIconContent(App.Model.Unit unit)
		{
			if(!isInitialized)
			{
				Awake();
			}

			// Runs even for a null unit, so the previous rider picture is cleared.
			LoadRiderIcon( unit );

			// A null unit shows the attribute-0 frame and no star.
			if( unit == null )
			{
				// 属性なし
				this.LoadFromIconset( "UnitFrameAttribute", 0, frame );
				// レアリティ非表示
				star.enabled = false;
				return;
			}

			// フレーム表示
			this.LoadFromIconset( "UnitFrameAttribute", unit.attribute, frame );

			// Enemies get an attribute frame but never a rarity star.
			if(unit.IsEnemy())
			{
				// レアリティ非表示
				star.enabled = false;
				return;
			}

			// レアリティ表示
			this.LoadFromIconset( "UnitRarity", unit.rarity, star );
		}

		/// <summary>
		/// ユニット画像の設定
		/// </summary>
		public void SetIconContent(App.Model.UserRider rider)
		{
			if(!isInitialized)
			{
				Awake();
			}

			// A null rider is forwarded as a null unit, which produces the empty icon.
			SetIconContent(rider == null ? null : rider.unit);
		}

		/// <summary>
		/// 課金するコンテンツ画像の変更
		/// </summary>
		/// <param name="item">Item.</param>
		public void SetIconContent(App.Model.Item item)
		{
			if(!isInitialized)
			{
				Awake();
			}

			// The star is hidden even when the item is null and the method returns early.
			this.DisableStar();
			if(item == null)
			{
				Debug.LogError("item is null.");
				return;
			}

			// The atlas name is derived from icon_id by the converter and the sprite name is
			// "icon_" followed by the id; the null destination means content.
			LoadSprite(
				Resource.ImageBundleType.Global,
				App.Util.AtlasNameManager.ConvertItemIconAtlasName(item.icon_id),
				string.Format( "icon_{0}", item.icon_id ),
				null
			);

			this.LoadFromIconset( "ItemFrame", 0, frame );
		}
		public void SetIconContent( App.Model.Emblem emblem )
		{
			if( !this.isInitialized )
			{
				this.Awake();
			}

			this.DisableStar();
			if( emblem == null )
			{
				Debug.LogError( "emblem is null." );
				return;
			}

			// The category frame is set first. That call also hides content, which the emblem load
			// below then fills again.
			this.SetIconContent( emblem.GetCategory() );

			if( this.emblemFrame == null )
			{
				// Without a dedicated emblem frame, the category sprite is drawn in frame at its
				// native size.
				this.frame.SetNativeSize();
			}

			// The emblem picture goes to emblemContent when it exists, otherwise to content.
			var emblemImage = this.emblemContent != null ? this.emblemContent : this.content;

			this.LoadSprite(
				Resource.ImageBundleType.Global,
				"Emblem",
				string.Format( "Emb_{0}", emblem.icon_id ),
				emblemImage
			);
		}

		public void SetIconContent( App.Model.Emblem.Category category )
		{
			if( !this.isInitialized )
			{
				this.Awake();
			}

			this.DisableStar();
			this.content.enabled = false;

			var frameImage = this.emblemFrame != null ? this.emblemFrame : this.frame;
			// The category's enum value is used directly as the index into the Emblem sprite set.
			this.LoadFromIconset( "Emblem" , (int)category , frameImage );
		}

		/// <summary>
		/// ユーザーアイコン画像の変更
		/// </summary>
		/// <param name="userIconId">User icon identifier.</param>
		public void SetIconContent(int userIconId)
		{
			if(!isInitialized)
			{
				Awake();
			}

			this.DisableStar();

			// Ids of 0 or less are only logged, and content is left as it was.
			if( content != null && userIconId > 0)
			{
				LoadSprite(
					Resource.ImageBundleType.Global,
					"UserIcon",
					string.Format( "icon_{0}", userIconId.ToString() ),
					null
				);
				// The frame is enabled with whatever sprite it already holds; no frame sprite is
				// loaded here.
				frame.enabled = true;
			}
			else
			{
				Debug.LogError( "content is null or icon id is empty." );
			}
		}


		/// <summary>
		/// ショップアイテム画像の設定
		/// </summary>
		public void SetIconContent( App.Model.UserShop userShop )
		{
			if( !isInitialized )
			{
				Awake();
			}

			DisableStar();

			if( content == null )
			{
				return;
			}

			// The content picture loads asynchronously, while the ItemFrame sprite is set
			// immediately.
			LoadUserShopIcon( userShop );
			LoadFromIconset ("ItemFrame", 0, frame);
		}

		/// <summary>
		/// 課金するコンテンツ画像の変更
		/// </summary>
		/// <param name="name">Identifier.</param>
		public void SetIconContent(string name)
		{
			if(!isInitialized)
			{
				Awake();
			}

			this.DisableStar();
			if(name == string.Empty)
			{
				Debug.LogError("name is empty.");
				return;
			}

			// Loads the sprite "icon_" followed by the given name from the Item atlas.
			LoadSprite(
				Resource.ImageBundleType.Global,
				"Item",
				string.Format ("icon_{0}", name),
				null
			);

			this.LoadFromIconset ("ItemFrame", 0, this.frame);
		}

		/// <summary>
		/// BGM画像の設定
		/// </summary>
		public void SetIconContent(App.Model.Bgm bgm)
		{
			if(!isInitialized)
			{
				Awake();
			}

			this.DisableStar();
			if(bgm == null)
			{
				Debug.LogError("bgm is null.");
				return;
			}

			if( content != null )
			{
				// Loads the sprite "bgm_" followed by icon_id from the Bgm atlas; both the picture
				// and the frame are skipped when content is missing.
				LoadSprite(
					Resource.ImageBundleType.Global,
					"Bgm",
					string.Format( "bgm_{0}", bgm.icon_id ),
					null
				);

				LoadFromIconset ("ItemFrame", 0, frame);
			}
		}

		/// <summary>
		/// 画像設定の破棄
		/// </summary>
		public void SetIconContent()
		{
			if(!isInitialized)
			{
				Awake();
			}

			this.DisableStar();

			// Clears only content; the frame and the emblem layers keep their current state.
			content.sprite = null;
			content.enabled = false;
		}

		/// <summary>
		/// アイコンコンテンツのイメージを取り出す
		/// </summary>
		/// <returns>Image</returns>
		public Image GetIconContentImage()
		{
			return this.content;
		}

		/// <summary>
		/// contentとframeのactiveを反転
		/// </summary>
		/// <param name="isAdd">If set to <c>true</c> 空のボタン状態がon</param>
		public void SetAddMark(bool isAdd)
		{
			// The add mark and the picture with its frame are shown in turn, never together.
			this.addMark.SetActive(isAdd);
			this.content.enabled = !isAdd;
			this.frame.enabled = !isAdd;
		}

		/// <summary>
		/// 色の設定
		/// </summary>
		public void SetColor(Color color)
		{
			if (this.content != null)
			{
				this.content.color = color;
			}

			if (this.frame != null)
			{
				this.frame.color = color;
			}
		}

		/// <summary>
		/// ライダーアイコン画像を読み込む
		/// </summary>
		/// <param name="unit">ライダー</param>
		private void LoadRiderIcon( App.Model.Unit unit )
		{
			// 切り替え確実のスプライト削除
			this.SetEmptyIcon( content );

			if( unit == null )
			{
				return;
			}

			// A finished download applies its sprite through OnLoadSpriteSuccess; a failure is
			// only logged and leaves content empty.
			CharacterDownloadService characterDownloadService = new CharacterDownloadService();

			App.Core.Coroutine.BeginCoroutine(
				characterDownloadService.GetIconImage (
					unit.resource_unit_id ,
					this.OnLoadSpriteSuccess( this.content ),
					(err) => {
						Debug.LogError("Sprite Loaderror\n id: " + unit.resource_unit_id + ", err: "+ err);
					},
					false
				),
				null
			);
		}

		/// <summary>
		/// 星画像非表示
		/// </summary>
		private void DisableStar()
		{
			// null check
			if(this.star != null)
			{
				this.star.enabled = false;
			}
		}

		/// <summary>
		/// 画像ロード
		/// </summary>
		/// <param name="spritesetName">Spriteset Name.</param>
		/// <param name="index">Index.</param>
		/// <param name="destImage">Destination Image.</param>
		private void LoadFromIconset( string spritesetName, int index, Image destImage )
		{
			// iconsetのnullを確認
			if( this.iconset == null )
			{
				Debug.LogError( "iconset not attached." );
				return;
			}

			// destImageのnullを確認
			if( destImage == null )
			{
				Debug.LogError( "destImage is null." );
				return;
			}

			// GetSprite can return null, and in that case the image is hidden instead of being
			// shown without a sprite.
			destImage.sprite = this.iconset.GetSprite( spritesetName, index ); ;
			destImage.enabled = destImage.sprite != null;
		}

		/// <summary>
		/// ショップで購入したアイテムのアイコン画像をロードする
		/// </summary>
		/// <param name="userShop">ユーザーショップ</param>
		private void LoadUserShopIcon( App.Model.UserShop userShop )
		{
			ImageDownloadService imageDownloadService = new ImageDownloadService();

			// 切り替え確実のスプライト削除
			this.SetEmptyIcon (this.content);

			// Sprite names are zero-padded to five digits; for example, icon_id 42 gives
			// "shop_00042".
			App.Core.Coroutine.BeginCoroutine(
				imageDownloadService.GetAtlasSprite(
					Resource.ImageBundleType.Global,
					"ShopIcon",
					string.Format( "shop_{0:00000}", userShop.icon_id ),
					this.OnLoadSpriteSuccess (this.content),
					(err) => {
						Debug.LogWarning("Sprite Loaderror\n" + "shopItemId: " + userShop.icon_id + ", err: " + err);
						// The placeholder load takes a newer serial, so it replaces the failed
						// request.
						this.LoadEmptyShopIcon();
					},
					false
				),
				null
			);
		}

		/// <summary>
		/// ショップで購入したアイテムの空のアイコン画像をロードする
		/// </summary>
		private void LoadEmptyShopIcon()
		{
			this.LoadSprite(
				Resource.ImageBundleType.Global,
				"ShopIcon",
				"shop_none",
				null
			);
		}

		/// <summary>
		/// 画像ロード
		/// </summary>
		/// <param name="bundleType">バンドルタイプ</param>
		/// <param name="atlasName">アトラス名</param>
		/// <param name="spriteName">スプライト名</param>
		/// <param name="destImage">ロードした画像の反映先</param>
		private void LoadSprite(
			Resource.ImageBundleType bundleType,
			string atlasName,
			string spriteName,
			Image destImage = null
		)
		{
			if( destImage == null )
			{
				// The default target is content, so callers pass null to load the main picture.
				destImage = this.content;
			}

			// 切り替え確実のスプライト削除
			this.SetEmptyIcon (destImage);

			// The target was cleared before this request, so the old picture disappears at once
			// even if the download later fails.
			var imageDownloadService = new ImageDownloadService();

			App.Core.Coroutine.BeginCoroutine(
				imageDownloadService.GetAtlasSprite(
					bundleType ,
					atlasName ,
					spriteName ,
					this.OnLoadSpriteSuccess( destImage ),
					(err) => {
						Debug.LogWarningFormat("Sprite Loaderror\n spriteName: {0}, err: {1}", spriteName, err);
					},
					false
				),
				Singleton<ResourceManager>.Instance
			);
		}

		private Action<Sprite> OnLoadSpriteSuccess( Image destImage )
		{
			// Each request captures its own serial. Example: request A gets 1 and request B gets
			// 2; if A finishes after B, 1 != 2 and A's sprite is dropped. Any later request
			// counts, even one aimed at a different image.
			long serial = ++this.loadSerialID;
			Action<Sprite> OnloadBody = (s) => {
				// Null sprites and a missing target image are ignored as well.
				if( serial == this.loadSerialID && s != null && destImage != null )
				{
					//ロードが別物に上書きされていなければ反映させる
					destImage.sprite = s;
					destImage.enabled = true;
				}
			};
			return OnloadBody;
		}

		private void SetEmptyIcon( Image image )
		{
			// There is no null check here, so callers must pass an assigned image.
			image.sprite = null;
			image.enabled = false;
		}
	}
}
