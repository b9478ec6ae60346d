/*
 * Carries the guild state that the guild screens pass between each other: the player's member
 * record, the guild being shown, a master-change flag, the ability list and a callback that
 * announces updates. Set never leaves the member record null, but the guild info and ability list
 * may be null. Copy pulls another instance's values into this one, and LeaveGuild clears the
 * player's guild, resets this instance and fires the callback.
 */
using System;
using App.Model;
using System.Collections.Generic;
using App.Service;

namespace UI.Module.Friend
{
    public class GuildCommon
    {
        public GuildMemberInfo guildState { get; private set; }
        public GuildInfo guildInfo { get; private set; }
        public bool changeMaster { get; private set; }
        public List<GuildAbility> guildAbilitys { get; private set; }
        /// <summary>
        /// UpdateGuild invokes this with the instance itself. When it is null, updates are dropped
        /// silently.
        /// </summary>
        public Action<GuildCommon> updateAction;
        /// <summary>
        /// Set by the scout list when it opens a guild. The scout screen reads it on return to
        /// choose between removing that guild and refreshing.
        /// </summary>
        public bool isScout = false;

        public GuildCommon()
        {
            Set(null, null, false, null);
        }

        public static GuildCommon Create(GuildMemberInfo state, GuildInfo info, bool change, List<GuildAbility> abilitys, Action<GuildCommon> action = null, bool scout = false)
        {
            var common = new GuildCommon();
            common.Set(state, info, change, abilitys);
            common.updateAction = action;
            common.isScout = scout;
            return common;
        }

        /// <summary>
        /// Substitutes an empty member record for null so that Copy and callers can use guildState
        /// without a null check. updateAction and isScout are not touched here.
        /// </summary>
        void Set(GuildMemberInfo state, GuildInfo info, bool change, List<GuildAbility> abilitys)
        {
            guildState = state;
            guildInfo = info;
            changeMaster = change;
            guildAbilitys = abilitys;

            if (guildState == null) {
                guildState = new GuildMemberInfo();
            }
        }

        // 情報コピー
        public void Copy(GuildCommon dst)
        {
            if (dst == null) {
                return;
            }

            // A null source record leaves the current one in place, unlike guildInfo and
            // guildAbilitys below, which become null.
            if (dst.guildState != null) {
                guildState.Copy(dst.guildState);
            }

            if (dst.guildInfo == null) {
                guildInfo = null;
            } 
            else {
                if (guildInfo == null) {
                    guildInfo = new GuildInfo();
                }

                guildInfo.Copy(dst.guildInfo);
            }

            changeMaster = dst.changeMaster;

            if (dst.guildAbilitys == null) {
                guildAbilitys = null;
            } 
            else {
                // A new list means later adds or removes on one instance do not affect the other,
                // though both still share the GuildAbility items.
                guildAbilitys = new List<GuildAbility>(dst.guildAbilitys);
            }

            updateAction = dst.updateAction;
        }

        // マスター変更フラグアクセス
        public bool IsChangeMaster()
        {
            return changeMaster;
        }

        public void ChangeMasterOff()
        {
            changeMaster = false;
        }

        // 加入成功
        public void JoinSuccess()
        {
            if(guildInfo != null) {
                // Counts the new member locally. With no guild info, nothing changes.
                guildInfo.member_count++;
            }
        }

        // ギルド脱退
        public void LeaveGuild()
        {
            // Clears the user's joined guild first. Then the listener, which Set keeps, receives
            // this instance with an empty member record and a null guild.
            UserData.OwnUser.SetJoinGuild(null);
            Set(null, null, false, null);
            UpdateGuild();
        }

        public void UpdateGuild()
        {
            if(updateAction != null) {
                updateAction(this);
            }
        }
    }
}
