/*
 * Plain data for one rescue list entry, including its rival.
 */
namespace App.Model
{
    public class UserFeatureRescue : ModelBase
    {
        public string nickname;
        public bool is_contribution;
        public UserFeatureRival rival;
        public bool isSelected;
    }
}
