/*
 * Holds one in-memory list of user-owned model objects per data kind. Initialize copies the given
 * entries into the list and then runs the InitInner hook, which subclasses override to build their
 * own lookup state.
 */
using System.Collections.Generic;
using App.Model;
using UnityEngine;

namespace App
{
    public class BaseUserData<T> where T: ModelBase
    {
        protected List<T> list = new List<T>();

        public List<T> List { get { return list; } }

        public int Count { get { return list.Count; } }

        public void Initialize(List<T> newList)
        {
            list.Clear();
            list.AddRange(newList);
            InitInner();
        }
        protected virtual void InitInner()
        {

        }

        public T GetByIndex(int index)
        {
            // Any index outside the list returns null instead of throwing. Negative indexes count
            // as outside.
            if (index >= 0 && index < this.list.Count)
            {
                return this.list[index];
            }

            return null;
	    }
    }
}
