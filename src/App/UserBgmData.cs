/*
 * Looks up the user's owned BGM records held in the inherited list, either one by BGM id or all of
 * them grouped by their master BGM's series.
 */
using System.Collections.Generic;
using App.Model;

namespace App
{
    public class UserBgmData : BaseUserData<UserBgm>
    {
        public UserBgm FindById(int bgmId)
        {
            // List.Find returns the first record whose bgm_id matches, so a later duplicate is
            // never returned, and gives the default value when none matches.
            return list.Find(model => model.bgm_id == bgmId);
        }

        /// <summary>
        /// The owned BGMs grouped by series id; a BGM missing from the master is left out.
        /// </summary>
        public Dictionary<int, List<Bgm>> GetUserBgmBySeries()
        {
            var result = new Dictionary<int, List<Bgm>>();
            foreach (var userBgm in list)
            {
                Bgm bgm = userBgm.Bgm;
                if (bgm == null)
                {
                    continue;
                }
                List<Bgm> bgms;
                // Each series list is made when its first BGM is met, so lists keep owned order:
                // BGMs in series 2, 5, 2 give {2: [first, third], 5: [second]}.
                if (!result.TryGetValue(bgm.series_id, out bgms))
                {
                    bgms = new List<Bgm>();
                    result.Add(bgm.series_id, bgms);
                }
                bgms.Add(bgm);
            }
            return result;
        }
    }
}
