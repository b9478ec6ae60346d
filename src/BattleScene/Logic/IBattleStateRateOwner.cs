namespace BattleScene.Logic
{
    public partial class BattleStateRateManager
    {
        /// <summary>
        /// Something whose values are scaled by a battle state rate (characters, special skills).
        /// Providers tell by reference which owners they serve.
        /// </summary>
        public interface IBattleStateRateOwner
        {
        }
    }
}
