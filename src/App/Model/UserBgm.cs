/*
 * Links an owned BGM id to its Bgm master record, looked up on each read.
 */
namespace App.Model
{
    public class UserBgm : ModelBase
    {
        public int bgm_id;

        public Bgm Bgm
        {
            get { return Data.Bgm.GetByKey(this.bgm_id); }
        }
    }
}
