/*
 * Player settings record: push-notification settings per category, plus BGM and sound-effect
 * settings, all stored as ints.
 */
using UnityEngine;

namespace App.Model
{
    public class Option : ModelBase
    {
        public int push_system;
        public int push_ap;
        public int push_patrol;
        public int push_friend;
        public int push_guild_rival_pop;
        public int bgm;
        public int se;

    }

}
