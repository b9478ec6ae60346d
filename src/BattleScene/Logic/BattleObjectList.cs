/*
 * Keeps a duplicate-free list of live BattleObject instances for lookups by tag or runtime type.
 * Each FixedUpdate purges objects that report IsRemovable, and OnDestroy removes every remaining
 * object.
 */
using System;
using System.Collections.Generic;

namespace BattleScene.Logic
{
    public class BattleObjectList : Singleton<BattleObjectList>
    {
        private List<BattleObject> objList = new List<BattleObject>();
        
        public BattleObjectList()
        {
        }

        /// <summary>
        /// Returns false and changes nothing when the object is already listed.
        /// </summary>
        public bool AddObject(BattleObject obj)
        {
            if (!objList.Contains(obj))
            {
                objList.Add(obj);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Objects are taken out of the list before Remove(false) runs on them, so lookups made
        /// from inside Remove no longer see them.
        /// </summary>
        public void RemoveDiedObjects()
        {
            List<BattleObject> removes = objList.FindAll(
                obj => obj.IsRemovable());
            objList.RemoveAll(
                obj => obj.IsRemovable());

            foreach(BattleObject obj in removes)
            {
                obj.Remove(false);
            }
            removes.Clear();
        }

        public void FixedUpdate()
        {
            RemoveDiedObjects();
        }

        public List<BattleObject> Find(int tagFilter)
        {
            return objList.FindAll(obj => obj.GetTag() == tagFilter);
        }

        public List<T> Find<T>() where T : BattleObject
        {
            return Find<T>(null);
        }

        /// <summary>
        /// A null predicate accepts every object of type T; objects of other types are skipped by
        /// the as-cast.
        /// </summary>
        public List<T> Find<T>(Predicate<T> predicate) where T : BattleObject
        {
            List<T> findResults = new List<T>();
            foreach(var obj in objList)
            {
                var objAs = obj as T;
                if (objAs != null)
                {
                    if (predicate == null || predicate(objAs))
                    {
                        findResults.Add(objAs);
                    }
                }
            }
            return findResults;
        }

        /// <summary>
        /// Runs over the live list, so the action must not add or remove list entries.
        /// </summary>
        public void ForEach<T>(Action<T> action) where T : BattleObject
        {
            foreach(var obj in objList)
            {
                var objAs = obj as T;
                if (objAs != null)
                {
                    action(objAs);
                }
            }
        }

        /// <summary>
        /// Passes true to Remove, unlike the per-frame purge, then empties the list.
        /// </summary>
        void OnDestroy()
        {
            foreach(BattleObject battleObject in this.objList)
            {
                battleObject.Remove(true);
            }
            this.objList.Clear();
        }
    }
}
