using UnityEngine;
using System.Collections.Generic;

namespace BattleScene.Logic
{
	public class BattleConsumeManager : Singleton<BattleConsumeManager>
	{

		/// <summary>
		/// 所有者リスト
		/// </summary>
		private List<IOwner> ownerList = new List<IOwner>();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public BattleConsumeManager()
		{
			
		}

		/// <summary>
		/// 管理リストに登録するメソッド
		/// </summary>
		/// <param name="owner"></param>
		public void RegisterOwner(IOwner owner)
		{
			// Registering twice is ignored, so a single unregister removes an owner fully.
			if (!this.ownerList.Contains(owner))
			{
				this.ownerList.Add(owner);
			}
		}

		/// <summary>
		/// 管理リストから削除するメソッド
		/// </summary>
		/// <param name="owner"></param>
		public void UnregisterOwner(IOwner owner)
		{
			if (this.ownerList.Contains(owner))
			{
				this.ownerList.Remove(owner);
			}
		}

		/// <summary>
		/// 消費要求の方法
		/// </summary>
		/// <param name="request"></param>
		/// <param name="response"></param>
		/// <returns></returns>
		public bool Consume(ConsumeRequest request, out ConsumeResponse response)
		{
			// The request succeeds only when exactly one owner accepts it; with none or several,
			// nothing is consumed and an empty response is returned.
			List<IOwner> targets = ownerList.FindAll(owner => owner.IsAvailable(request));

			if (targets.Count == 1)
			{
				response = targets[0].Consume(request);
				return true;
			}
			else
			{
				response = new ConsumeResponse();
				return false;
			}
		}

		/// <summary>
		/// 消費要求
		/// </summary>
		public struct ConsumeRequest
		{
			/// <summary>
			/// タイプ
			/// </summary>
			public ConsumeType Type;

			/// <summary>
			/// 消費値
			/// </summary>
			public ConsumeValue Value;
		}

		/// <summary>
		/// 消費要求に対する返答
		/// </summary>
		public struct ConsumeResponse
		{
			/// <summary>
			/// 消費タイプ
			/// </summary>
			public ConsumeType Type;

			/// <summary>
			/// 消費値
			/// </summary>
			public ConsumeValue Value;
		}

		/// <summary>
		/// 消費タイプ
		/// </summary>
		public enum ConsumeType
		{
			/// <summary>
			/// 召喚ポイント
			/// </summary>
			SummonPoint,
		}

		/// <summary>
		/// 消費値
		/// </summary>
		public struct ConsumeValue
		{
			/// <summary>
			/// 召喚ポイント
			/// </summary>
			public int SummonPoint;
		}

		/// <summary>
		/// 消費所有者
		/// </summary>
		public interface IOwner
		{
			/// <summary>
			/// 消費タイプか判定するメソッド
			/// </summary>
			/// <param name="request"></param>
			/// <returns></returns>
			bool IsAvailable(BattleConsumeManager.ConsumeRequest request);

			/// <summary>
			/// 消費タイプかをチェックした後に消費するメソッド
			/// </summary>
			/// <param name="request"></param>
			/// <returns></returns>
			BattleConsumeManager.ConsumeResponse Consume(BattleConsumeManager.ConsumeRequest request);
		}
	}
}
