namespace UI.Scene
{
    /// <summary>
    /// Adds no start or finish logic to SceneBase.
    /// </summary>
    public class TitleScene : SceneBase
    {
        /// <summary>
        /// 開始
        /// </summary>
        public override void OnStart()
        {
        }

        /// <summary>
        /// 終了
        /// </summary>
        public override void OnFinish()
        {
        }
    }
}
