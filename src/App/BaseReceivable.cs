/*
 * Abstract base for rewards the user can receive. Subclasses set idata, id and count, and every
 * GetMaster call fetches the master record by id again rather than caching it.
 */
namespace App
{
	/// <summary>
	/// 受け取り可能なアイテム基底
	/// </summary>
	public abstract class BaseReceivable<TId, TModel> : IReceivable
		where TModel : Model.ModelBase
	{
		protected IData<TId, TModel> idata;
		protected TId id;
		protected int count;

		public virtual int Count
		{
			get { return this.count; }
		}

		public virtual int ConsumeCount
		{
			get { return this.Count; }
		}

		public Model.ModelBase GetModel()
		{
			return this.GetMaster();
		}
		// master名付き数量表示
		public virtual string GetTitle()
		{
			// Formats as "name x count"; for example, a name of Potion with count 3 gives "Potion
			// x 3".
			return string.Format("{0} x {1}", GetName(), count);
		}

		public virtual string GetConsumeTitle()
		{
			return this.GetTitle();
		}

		public abstract string GetName();

		public abstract string GetDescription();

		public abstract void SetIcon(UI.Parts.Common.Icon.IconBase icon);

		public virtual int GetBoxRarity()
		{
			return 0;
		}

		public virtual TModel GetMaster()
		{
			return this.idata.GetByKey(this.id);
		}

		public abstract bool CanReceive();

		public abstract bool CanConsume();

		public abstract void Consume();

		public abstract int GetUserCount();
	}
}
