using App.Model;

namespace App
{
    public class UserFeatureData : BaseUserData<UserFeature>
    {
        public UserFeature FindById(int featureId)
        {
            return list.Find(model => model.feature_id == featureId);
        }

        /// <summary>
        /// Copies src into the record of its feature, adding src itself when there is none yet,
        /// and returns the record kept in the list.
        /// </summary>
        public UserFeature Merge(UserFeature src)
        {
            var dest = FindById(src.feature_id);
            if (dest == null)
            {
                list.Add(src);
                return src;
            }
            dest.Merge(src);
            return dest;
        }
    }
}
