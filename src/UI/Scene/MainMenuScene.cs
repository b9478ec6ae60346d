
/*
 * On start, creates the header and footer and initializes the header. On finish, releases the web
 * view and destroys them. Each frame it tries automatic AP recovery.
 */
namespace UI.Scene
{
    public class MainMenuScene : SceneBase
    {
        /// <summary>
        /// 開始
        /// </summary>
        public override void OnStart()
        {
            SceneManager.Instance.CreateHeaderFooterMenu();
            SceneManager.Instance.InitializeHeaderMenu();
        }

        /// <summary>
        /// 終了
        /// </summary>
        // WebView等の不要になったオブジェクトを削除
        public override void OnFinish()
        {
            SceneManager.Instance.ReleaseWebview();
            SceneManager.Instance.DestoryHeaderFooterMenu();
        }

        /// <summary>
        /// 実行
        /// </summary>
        private void Update()
        {
            // Listeners are notified only when a recovery actually happened.
            if (UserData.OwnUser.TryRecoverApAuto())
            {
                UserData.NotifyChangeOwnUser();
            }
        }

    }
}
