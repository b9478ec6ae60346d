/*
 * Choice item that holds an achievement category value for the category filter popup.
 */
using UI.Parts.Common;

namespace UI.Module.Profile
{
    public class AchievementCategoryFilterChoice : Choice<App.Model.Achievement.CategoryType>
    {
    }
}
