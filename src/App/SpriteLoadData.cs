/*
 * Holds one sprite load request: the inherited bundle and asset paths, an optional sub-asset name
 * for picking one sprite among a sheet's sub-assets, the loaded Sprite and the success and failure
 * delegates. Two factories fill it in, one for the shared card sheet and one for a character's
 * deck image.
 */
using UnityEngine;

namespace App
{
	public class SpriteLoadData
		: AssetLoadData
	{
		#region [Function]
        #endregion

        #region [Property]
        public LoadSpriteSuccessDelegate LoadSpriteSuccessCallback { get; set; }
        public LoadSpriteFailureDelegate LoadSpriteFailureCallback { get; set; }
        /// <summary>
        /// Names one sprite within the asset's sub-assets; only the card factory sets it.
        /// </summary>
        public string SubAssetName { get; set; }

        /// <summary>
        /// Starts null, since neither factory sets it.
        /// </summary>
        public Sprite Sprite { get; set; }
        #endregion

        #region [Function]
        public override string GetInfoText()
        {
            string message = base.GetInfoText();
            return message;
        }

        /// <summary>
        /// Every card request uses the same bundle and asset paths and differs only in
        /// SubAssetName.
        /// </summary>
        public static SpriteLoadData CreateCardLoadData(string subAssetName, LoadSpriteSuccessDelegate loadSuccess, LoadSpriteFailureDelegate loadFailure)
        {
            SpriteLoadData spriteLoadData = new SpriteLoadData();
            spriteLoadData.AbRelativePath = AbPathManager.GetSpriteCard();
            spriteLoadData.AssetRelativePath = AssetPathManager.GetSpriteCard();
            spriteLoadData.SubAssetName = subAssetName;
            spriteLoadData.LoadSpriteSuccessCallback = loadSuccess;
            spriteLoadData.LoadSpriteFailureCallback = loadFailure;
            return spriteLoadData;
        }

        /// <summary>
        /// The bundle and asset paths both come from unitId, and SubAssetName stays null.
        /// </summary>
        public static SpriteLoadData CreateRiderDeckLoadData(string unitId, LoadSpriteSuccessDelegate loadSuccess, LoadSpriteFailureDelegate loadFailure)
        {
            SpriteLoadData spriteLoadData = new SpriteLoadData();
            spriteLoadData.AbRelativePath = AbPathManager.GetSpriteRiderDeck(unitId);
            spriteLoadData.AssetRelativePath = AssetPathManager.GetSpriteRiderDeck(unitId);
            spriteLoadData.LoadSpriteSuccessCallback = loadSuccess;
            spriteLoadData.LoadSpriteFailureCallback = loadFailure;
            return spriteLoadData;
        }
        #endregion
    }
}
