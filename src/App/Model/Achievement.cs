/*
 * Holds one achievement record: a type string, three tiers (bronze, silver, gold) that each pair
 * an int value with a Reward, a date window, a current value and a category. The category arrives
 * as text through the category setter, is turned into CategoryType, and code reads categoryType
 * afterwards.
 */
using System;

namespace App.Model
{
    public class Achievement : ModelBase
    {
        public enum CategoryType
        {
            user = 0,
            community = 1,
            battle = 2,
            unit = 3,
            item = 4,
            story = 5,
            none = 99,
        }

        public int id;
        public string type;
        public string title;
        public string description;
        public int bronze_value;
        public Reward bronze_reward;
        public int silver_value;
        public Reward silver_reward;
        public int gold_value;
        public Reward gold_reward;
        public DateTime start_date;
        public DateTime end_date;
        public int value;
        public int is_event;
        /// <summary>
        /// Stays none until category is assigned, so records without a category read as none.
        /// </summary>
        public CategoryType categoryType = CategoryType.none;

        public string category
        {
            private get
            {
                return categoryType.ToString();
            }
            set
            {
                // Enum.IsDefined with a string only matches declared names, case-sensitively, so
                // "battle" maps to battle while "Battle", "2" or an unknown name fall to none;
                // this check also keeps Enum.Parse from throwing.
                if (!string.IsNullOrEmpty(value) && Enum.IsDefined(typeof(CategoryType), value))
                {
                    categoryType = (CategoryType)Enum.Parse(typeof(CategoryType), value);
                }
                else
                {
                    categoryType = CategoryType.none;
                }
            }
        }

        public bool IsDaily()
        {
            // Exact, case-sensitive match against the lowercase word.
            return type == "daily";
        }
    }
}
