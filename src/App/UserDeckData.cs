/*
 * Holds the user's decks and answers membership, leader and patrol questions across all of them by
 * delegating to each Deck. It can replace the whole list, append new empty decks, and clear BGMs
 * that decks can no longer use.
 */
using System.Collections.Generic;
using System.Linq;
using App.Model;
using UnityEngine;

namespace App
{
    /// <summary>
    /// デッキに関するデータ。
    /// </summary>
    public class UserDeckData:BaseUserData<Deck>
    {
        /// <summary>
        /// デッキ情報をIDから取得する。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public Deck FindById(int id)
        {
            return list.Find(model => model.deck_id == id);
        }

        /// <summary>
        /// 対象ロードがデッキに編成されているか
        /// </summary>
        /// <param name="unitId"></param>
        /// <returns></returns>
        public bool IsInDeck(int unitId)
        {
            return list.Any(model => model.IsMember(unitId));
        }

        /// <summary>
        /// 対象ロードが対象デッキを除いて編成されているか
        /// </summary>
        /// <param name="unitId"></param>
        /// <returns></returns>
        public bool IsInDeckExceptDeckId(int unitId,int deckId)
        {
            // Skips every deck whose deck_id equals deckId, so a unit found only in that deck
            // gives false.
            return list.Where(model => model.deck_id != deckId).Any(model => model.IsMember(unitId));
        }

        /// <summary>
        /// 対象ロードがリーダーに編成されているか
        /// </summary>
        /// <param name="unitId"></param>
        /// <returns></returns>
        public bool IsLeader(int unitId)
        {
            return list.Any(model => model.IsLeader(unitId));
        }

        /// <summary>
        /// 対象ロードが巡回に編成されているか
        /// </summary>
        /// <param name="unitId"></param>
        /// <returns></returns>
        public bool IsInPatrol(int unitId)
        {
            return list.Any(model => model.IsMember(unitId) && model.IsInPatrol());
        }

        /// <summary>
        /// デッキリストを更新する
        /// </summary>
        /// <param name="decks"></param>
        public void UpdateDecks(List<Deck> decks)
        {
            list = decks;
        }

        /// <summary>
        /// 指定のデッキ数までデッキを追加する
        /// </summary>
        /// <param name="deckNum"></param>
        public void ExpandToDeckNum(int deckNum)
        {
            Debug.LogFormat("current deck num:{0}, expand deck num:{1}", Count, deckNum);

            for (var i = Count + 1; i <= deckNum; i++)
            {
                list.Add(Deck.NewDeck(i));
                Debug.LogFormat("add new deck. deck id:{0}.", i);
            }
        }

        public void TakeConsistencyOfAllDeckBGM()
        {
            foreach (var deck in List)
            {
                // Decks without slots are skipped.
                if (deck != null && deck.RidersLen > 0)
                {
                    deck.TakeConsistencyOfDeckBGM();
                }
            }
        }
    }
}
