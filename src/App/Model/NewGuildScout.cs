namespace App.Model
{
    /// <summary>
    /// ラセモン騎士団候補マスター
    /// </summary>
    public class NewGuildScout : ModelBase
    {
        /// <summary>
        /// ラセモン騎士団候補ID
        /// </summary>
        public int id;
        /// <summary>
        /// ラセモン騎士団名
        /// </summary>
        public string name;
    }
}
