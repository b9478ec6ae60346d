namespace App
{
    /// <summary>
    /// AP回復アイテムテーブル
    /// </summary>
    public class ApData : BaseData<int, Model.Ap, Model.Ap>
    {
        /// <summary>
        /// モデルを辞書に追加する
        /// </summary>
        /// <param name="model">追加するモデル</param>
        //モデルを辞書に追加する
        protected override void AddModel(Model.Ap model)
        {
            // Rows are keyed by id, and a duplicate id throws.
            this.dictionary.Add(model.id, model);
        }
    }
}
