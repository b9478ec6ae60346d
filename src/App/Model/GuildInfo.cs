/*
 * Holds guild profile data and decides who may declare a guild-wide attack. A static table ranks
 * member types as master 0, submaster 1 and normal 2. CanUseRivalPop compares a member's rank with
 * the minimum type set for the guild.
 */
using System;
using System.Collections.Generic;

namespace App.Model
{
	public class GuildInfo : ModelBase
	{
		public const int MaxNameLen = 10;	// 名前最大文字数
		public const int MaxCommentLen = 60;	// コメント最大文字数

		public int id;
		public string name;
		public int condition_style_id;
		public int condition_level;
		public int series_icon_id;
		public int member_count;	// ギルドに所属しているメンバー数

		// 全体攻撃宣言可能なメンバータイプ（マスター／サブマスター／マスター or サブマスター ※通常では全員宣言可能）
		public string use_rival_pop_type;

		public string comment;

		public DateTime last_activity_date;

		// 個人用カンパニー攻撃判定時に使用するメンバーの権限の優劣。マスター → サブマスター → 通常ユーザー となり値が小さいほど優先度が高い。
		static Dictionary<string, int> memberTypePriority;
		public static Dictionary<string, int> MemberTypePriority { get { return memberTypePriority; } }
		public static bool ContainsMemberTypePriority(string type) { return type != null && MemberTypePriority.ContainsKey(type); }

		static GuildInfo()
		{
			memberTypePriority = new Dictionary<string, int>();
			memberTypePriority.Add(GuildMemberInfo.TypeMaster, 0);
			memberTypePriority.Add(GuildMemberInfo.TypeSubmaster, 1);
			memberTypePriority.Add(GuildMemberInfo.TypeNormal, 2);
		}

		/// <summary>
		/// Copies every field from the argument into this instance. A null argument leaves this
		/// instance unchanged.
		/// </summary>
		public void Copy(GuildInfo dst)
		{
			if (dst == null) { return; }	// コピー先がなければ何もしない
			this.id					= dst.id;
			this.name				= dst.name;
			this.condition_style_id	= dst.condition_style_id;
			this.condition_level	= dst.condition_level;
			this.series_icon_id		= dst.series_icon_id;
			this.member_count		= dst.member_count;
			this.use_rival_pop_type	= dst.use_rival_pop_type;
			this.comment			= dst.comment;
			this.last_activity_date	= dst.last_activity_date;
		}

		/// <summary>
		/// Also returns true when member_count is zero.
		/// </summary>
		public bool IsLastMember() { return member_count <= 1; }

		public bool CanUseRivalPop(string type) { return CanUseRivalPop(type, this.use_rival_pop_type); }

		/// <summary>
		/// 全体攻撃を使用できる条件を満たしているか調査する
		/// <para>基本的に保存してあるユーザーデータではなく、最新のデータで行われるようにしてください。</para>
		/// </summary>
		public static bool CanUseRivalPop(string type, string baseType)
		{
			// コンテナや用途のタイプの扱いが無ければスルー
			if (!ContainsMemberTypePriority(baseType) || !ContainsMemberTypePriority(type)) { return false; }

			// Types missing from the table, including null and TypeInit, were already rejected, so
			// these lookups always find their key.
			var baseVal = MemberTypePriority[baseType];
			var val = MemberTypePriority[type];

			// ギルド全体攻撃権限よりもユーザーの権限が弱い場合は使用不可能のため
			if (baseVal < val) { return false; }

			// Allows the member when its rank value is equal to or smaller than the base value.
			// Example: baseType submaster (1) admits master (0) and submaster (1) but rejects
			// normal (2). baseType normal admits all three.
			return true;
		}
	}
}
