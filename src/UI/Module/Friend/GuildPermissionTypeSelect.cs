/*
 * Shows one of three permission types as a row of on/off images and changes the type on the server
 * when the user taps another one. typeList holds the server values, and its order must match
 * selectTypeList, because one index addresses both. Init reads the current type from the guild
 * info passed in. A successful request writes the new type back into that same guild info before
 * moving the highlight. The isRequest flag allows only one request at a time.
 */
namespace UI.Module.Friend
{
    using System.Collections;
    using System.Collections.Generic;
    using App.Service;
    using UnityEngine;
    using UnityEngine.UI;

    public class GuildPermissionTypeSelect : MonoBehaviour
    {
        /// <summary>
        /// 選択時の画像.
        /// </summary>
        [SerializeField]
        private Sprite selectImageOn;

        [SerializeField]
        private Sprite selectImageOff;

        /// <summary>
        /// 選択用のImageのリスト.
        /// </summary>
        [SerializeField]
        private List<Image> selectTypeList;

        /// <summary>
        /// 選択中のIndex.
        /// </summary>
        private int selectIndex;

        /// <summary>
        /// リクエスト中か.
        /// </summary>
        private bool isRequest;

        /// <summary>
        /// serverの仕様に合わせたリスト.
        /// 要素数かSelectTypeListと揃えること.
        /// </summary>
        private List<string> typeList = new List<string>()
        {
            "master",
            "submaster",
            "normal"
        };
        
        /// <summary>
        /// ギルド共通.
        /// </summary>
        private GuildCommon guildCommon;

        /// <summary>
        /// ギルドサービス.
        /// </summary>
        private GuildService guildService = new GuildService();

        /// <summary>
        /// ギルド情報を初期化.
        /// </summary>
        public void Initialize()
        {
            // Every image is turned off first, so afterwards only index 0 shows as selected.
            this.selectIndex = 0;
            foreach(var image in selectTypeList)
            {
                image.sprite = selectImageOff;
            }
            SetButtonImage(selectIndex, selectImageOn);
        }

        /// <summary>
        /// 初期化リクエスト.
        /// </summary>
        public void Init(GuildCommon guild)
        {
            this.guildCommon = guild;
            // Init must run before any tap, because the request coroutine writes to guildCommon.
            this.SetSelectType(this.guildCommon.guildInfo.use_rival_pop_type);
        }

        /// <summary>
        /// 選択するタイプ.
        /// </summary>
        /// <param name="type">種類</param>
        public void SetSelectType(string type)
        {
            // An unknown type gives IndexOf -1, which the clamp below turns into 0, the first
            // entry "master".
            this.SetSelectType(this.typeList.IndexOf(type));
        }

        /// <summary>
        /// 選択するIndex.
        /// </summary>
        /// <param name="index">types上のOnだけしか使わないIndex.</param>
        public void SetSelectType(int index)
        {
            index = Mathf.Clamp(index, 0, this.typeList.Count - 1);
            // The previous image is switched off before the new one is switched on, so when both
            // indexes are equal the image ends up on.
            SetButtonImage(selectIndex, selectImageOff);
            SetButtonImage(index, selectImageOn);
            selectIndex = index;
        }

        /// <summary>
        /// ボタンを設定.
        /// </summary>
        /// <param name="index">change対象.</param>
        /// <param name="image">Image.</param>
        private void SetButtonImage(int index, Sprite image)
        {
            // Indexes beyond the image list are ignored, so a shorter image list does not throw.
            if (this.selectTypeList != null && this.selectTypeList.Count > index)
            {
                this.selectTypeList[index].sprite = image;
            }
        }

        /// <summary>
        /// 設定ボタン押下.
        /// </summary>
        /// <param name="index">選択したタイプの添字.</param>
        public void OnClickSelectButton(int index)
        {
            // Tapping the current type or an out-of-range index, or tapping while a request is
            // running, does nothing.
            if (this.selectIndex == index)
            {
                return;
            }
            if (index < 0 || index >= typeList.Count)
            {
                return;
            }
            if (this.isRequest)
            {
                return;
            }
            this.isRequest = true;
            StartCoroutine(this.GuildUseRivalPopTypeRequest(index));
        }

        /// <summary>
        /// リクエスト.
        /// </summary>
        /// <param name="index">選択したタイプの添字.</param>
        private IEnumerator GuildUseRivalPopTypeRequest(int index)
        {
            // 引数のIndexのタイプをサーバーに送る.
            var type = this.typeList[index];
            yield return this.StartCoroutine(this.guildService.RequestGuildUseRivalPopType(type));
            // The result is read from the service after the request coroutine has finished.
            var response = this.guildService.GuildCommonResponse;
            if (response == null || response.IsError)
            {
                // On failure the selection and the guild info stay unchanged; the flag is cleared
                // so the user can tap again.
                this.isRequest = false;
                yield break;
            }
            // The local guild info is updated only after the server has accepted the change.
            this.guildCommon.guildInfo.use_rival_pop_type = type;
            this.SetSelectType(index);
            this.isRequest = false;
        }
    }
}
