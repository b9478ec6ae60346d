/*
 * Scene class whose start and finish hooks are both empty.
 */
namespace UI.Scene
{
    public class BattleMainScene : SceneBase
    {
        /// <summary>
        /// 開始
        /// </summary>
        public override void OnStart()
        {
        }

        public override void OnFinish()
        {
        }
    }
}
