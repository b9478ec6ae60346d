/*
 * Level table keyed by level number, with lookups bounded by a cap. GetMaxLevel is the smaller of
 * the user_level_cap constant and the highest level loaded, and GetLevelByExp and GetNextLevel
 * skip rows above it. GetPreviousLevel applies no cap.
 */
using App.Model;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

namespace App
{
    public class LevelData : BaseData<int, Model.Level, Model.Level>
    {

        /// <summary>
        /// モデルを辞書に追加する
        /// </summary>
        /// <param name="model">追加するモデル</param>
        //モデルを辞書に追加する
        protected override void AddModel(Model.Level model)
        {
            dictionary.Add(model.level, model);
        }

        /// <summary>
        /// 最大レベルの取得
        /// </summary>
        public int GetMaxLevel()
        {
            // With a cap of 50 and levels 1 to 60 loaded, this is 50. A missing constant reads as
            // 0, which caps every level, and Max throws InvalidOperationException on an empty
            // table.
            return Mathf.Min(Data.Constant.GetIntValue("user_level_cap") ,dictionary.Max(l => l.Value.level));
        }

        /// <summary>
        /// 保持経験値から、レベルマスタを取得
        /// </summary>
        /// <param name="exp">経験値</param>
        /// <returns>レベルマスタ</returns>
        public Model.Level GetLevelByExp(int exp)
        {
            int maxLevel = GetMaxLevel();
            List<Model.Level> levelList = GetList();

            //降順にする
            levelList.Sort((a, b) =>  b.level - a.level);

            // Walking down from the highest level, the first row whose exp threshold is at most
            // exp is the answer. With thresholds 0, 100 and 250 for levels 1 to 3, exp 180 gives
            // level 2. Exp below every threshold gives null.
            foreach (Model.Level level in levelList)
            {
                //リミッター超える場合はスルー
                if (level.level > maxLevel)
                {
                    continue;
                }

                //検出
                if (level.exp <= exp)
                {
                    return level;
                }
            }
            
            return null;
        }
        
        public Model.Level GetNextLevel(Model.Level baseLevel)
        {
            int maxLevel = GetMaxLevel();

            //指定レベルがリミッター超えている
            if (baseLevel.level > maxLevel)
            {
                return null;
            }
    
            List<Model.Level> levelList = GetList();
    
            //降順にする
            levelList.Sort((a, b) =>  b.level - a.level);
            
            Model.Level nextLevel = null;
            // nextLevel trails one step behind the descending walk, so when baseLevel's number is
            // reached it holds the level just above it. For a base at the cap it is still null,
            // and a base missing from the table also ends in null.
            foreach (Model.Level level in levelList)
            {
                //リミッター超える場合はスルー
                if (level.level > maxLevel)
                {
                    continue;
                }
                //nextは一つ前回っている
                if (level.level == baseLevel.level)
                {
                    return nextLevel;
                }
                
                nextLevel = level;
            }
            
            return null;
        }

        
        public Model.Level GetPreviousLevel(Model.Level baseLevel)
        {
            List<Model.Level> levelList = GetList();
    
            //昇順
            levelList.Sort((a, b) =>  a.level - b.level);
            
            Model.Level previousLevel = null;
            // In the ascending walk, the row seen just before the match is the answer; the lowest
            // level or an unknown level gives null.
            foreach (Model.Level level in levelList)
            {
                if (level.level == baseLevel.level)
                {
                    return previousLevel;
                }

                previousLevel = level;
            }
            
            return null;
        }
	}     
}
