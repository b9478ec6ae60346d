/*
 * Adds experience and cash boost messages, built from App.Data.Constant values, to the shared
 * balloon rotation, then hands control to BoostBalloonsManager.Initialize, which shows the
 * balloons only if at least one message was added.
 */
#pragma warning disable 0108

using UI.Parts.Common;
using UnityEngine;

namespace UI.Module.QuestSelect
{
public class StageBoostBalloonsManager : BoostBalloonsManager
{
		[SerializeField]
		[Tooltip("経験値n倍 の表示に使用する色\n（BoostBalloon.targetText, chnageColorImageに適用）.")]
		private Color expBoostColor = Color.blue;

		[SerializeField]
		[Tooltip("正義Ptn倍 の表示に使用する色\n（BoostBalloon.targetText, chnageColorImageに適用）.")]
		private Color cashBoostColor = Color.white;

		public override void Initialize(bool enable)
		{
				// Patterns are added only while the list is empty, so repeated Initialize calls
				// don't duplicate messages; without a "boost_target_level" constant none are
				// added.
				if (enable && GetTextListCount() == 0 && App.Data.Constant.IsExist("boost_target_level"))
				{
						// A target of 0 means no level cap; with a target of 20, a level 20 user
						// sees the balloons and a level 21 user does not.
						var targetLevel = App.Data.Constant.GetIntValue("boost_target_level", 0);

						// 対象レベル以下の場合のみ表示
						if (targetLevel == 0 || UserData.OwnUser.level <= targetLevel)
						{
								if (App.Data.Constant.IsExist("boost_factor_exp"))
								{
										AddPattern(string.Format(Singleton<LocaleTextManager>.Instance.GetText("EXP_BOOST_BALLOON_TEXT_FORMAT"), App.Data.Constant.GetFloatValue("boost_factor_exp", 0f)), expBoostColor);
								}
								if (App.Data.Constant.IsExist("boost_factor_cash"))
								{
										AddPattern(string.Format(Singleton<LocaleTextManager>.Instance.GetText("CASH_BOOST_BALLOON_TEXT_FORMAT"), App.Data.Constant.GetFloatValue("boost_factor_cash", 0f)), cashBoostColor);
								}
						}
				}

				base.Initialize(enable);
		}
}
}
