/*
 * Sets up the GrowthPush SDK when the singleton wakes and forwards tags and events to it. Awake
 * picks the development or production application id, gcm sender id and environment from the SDK
 * config's bridge mode. It then initializes the SDK, requests a device token and clears the badge.
 * SetTag and SetEvent send only while LocalNotificationManager.IsUserAccept returns true, so that
 * manager must be usable first.
 */
using System;
using UnityEngine;

namespace App.Util
{
    public class GrowthbeatManager : Singleton<GrowthbeatManager>
    {
        /// <summary>
        /// Tag names for SetTag; values use TagValueOn "1" and TagValueOff "0".
        /// </summary>
        public const string TagUid = "uid";
        public const string TagPermit = "Permit";
        public const string TagLogin = "Login";
        public const string TagLevel = "Level";
        public const string TagCharge = "Charge";
        public const string TagCoin = "Coin";
        public const string TagShop = "Shop";

        // Event
        // チュートリアル終了
        public const string EventTutorial = "tutorial";
        // チュートリアル終了の値
        public const string EventTutorialValueFinish = "1";
        // ゲーム起動
        public const string EventLaunch = "Launch";

        // Tag値
        public const string TagValueOn = "1";
        public const string TagValueOff = "0";

        protected SdkConfig sdkConfig;
        GrowthPush.Environment environment;

        /// <summary>
        /// Serialized so each id can be set per environment on the component; Awake copies one of
        /// each pair into applicationId and gcmSenderId.
        /// </summary>
        [SerializeField]
        protected string applicationIdDevelopment = string.Empty;
        [SerializeField]
        protected string applicationIdProduction = string.Empty;
        [SerializeField]
        protected string gcmSenderIdDevelopment = string.Empty;
        [SerializeField]
        protected string gcmSenderIdProduction = string.Empty;
        [SerializeField]
        protected string credentialId = string.Empty;

        string applicationId = string.Empty;
        string gcmSenderId = string.Empty;

        private void Awake()
        {
            sdkConfig = Sollevik.ConfigUtility.GetSdk();
            // Only the exact value "sandbox" selects development; any other value, including a
            // different letter case, selects production.
            if (sdkConfig.BridgeMode == "sandbox")
            {
                environment = GrowthPush.Environment.Development;
                applicationId = applicationIdDevelopment;
                gcmSenderId = gcmSenderIdDevelopment;
            } 
            else
            {
                environment = GrowthPush.Environment.Production;
                applicationId = applicationIdProduction;
                gcmSenderId = gcmSenderIdProduction;
            }

            GrowthPush.GetInstance ().Initialize (applicationId, credentialId, environment);
            GrowthPush.GetInstance ().RequestDeviceToken (gcmSenderId);
            GrowthPush.GetInstance().ClearBadge();
        }

        public void SetDeviceToken()
        {
        }

        // Tagセット
        //   任意の名前と値を送信してクライアントに追加します。
        //   ・TagName: 設定するTag名
        //   ・value: Tagの値(100文字以下の文字列のみ設定できます)
        public void SetTag(string name, string value)
        {
            // When acceptance is off, the tag is dropped rather than queued.
            if (LocalNotificationManager.Instance.IsUserAccept ())
            {
                GrowthPush.GetInstance ().SetTag(name, value);
            }
        }

        // Event送信
        // ・eventName: イベント名前
        // ・eventValue: パラメーター 決まっていない場合はnull可
        public void SetEvent(string name, string value)
        {
            // Uses the same gate as SetTag; SetEventLaunch passes a null value here.
            if (LocalNotificationManager.Instance.IsUserAccept ())
            {
                GrowthPush.GetInstance ().TrackEvent (name, value);
            }
        }

        // チュートリアル完了
        // ゲーム起動
        public void SetEventTutorialFinish()
        {
            SetEvent(EventTutorial, EventTutorialValueFinish);
        }
        public void SetEventLaunch()
        {
            SetEvent(EventLaunch, null);
        }
    }
}
