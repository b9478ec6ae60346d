/*
 * Support unit data. SpecialSkillLimitBreak reads and writes special_skill_evolve directly, so
 * both names always give the same value.
 */
namespace App.Model
{
	public class Support : ModelBase
	{
		public int uid;
		public long unit_id;
		public int level;
		public int special_skill_level;
		public int special_skill_evolve;
		public UserEmblem[] emblems;

		public int SpecialSkillLimitBreak
		{
			get { return special_skill_evolve; }
			set { special_skill_evolve = value; }
		}
	}
}
