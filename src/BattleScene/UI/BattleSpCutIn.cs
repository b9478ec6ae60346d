/*
 * Plays a special cut-in showing one or several characters. SetDisplayCharacterNum chooses how
 * many character slots are shown and picks the matching timings. AddCharacter parents each
 * character under its slot, and Play activates the object and starts watching for the end.
 * FixedUpdate then waits until the terminate checker object is inactive and the background has
 * collapsed to zero height, then hides the object and runs the callback.
 */
using UnityEngine;
using System;
using Effect;
using System.Collections.Generic;
using App;
using BattleScene.Logic;
namespace BattleScene.UI
{
    public class BattleSpCutIn : MonoBehaviour
    {
        [SerializeField]
        List<MeshAnime> characters;
        [SerializeField]
        List<GameObject> characterRoots;
        [SerializeField]
        private MeshAnime CharaRoot;
        [SerializeField]
        private MeshAnime BgImage;
        [SerializeField]
        private GameObject terminateChecker;

        /// <summary>
        /// All three timing tables are indexed by the displayed character count minus one.
        /// </summary>
        private static readonly float[] rootStartTimes = {
            1.2f,
            1.3f,
            1.4f,
            1.5f,
            1.6f,
            1.7f,
            1.8f,
        };
        private static readonly float[] rootAnimTimes = {
            0.8f,
            1.3f,
            1.4f,
            1.5f,
            1.6f,
            1.7f,
            1.8f,
        };
        private static readonly float[] bgImageStartTimes = {
            1.6f,
            1.7f,
            1.8f,
            1.9f,
            2.0f,
            2.1f,
            2.0f,
            2.0f,
        };

        private Action callback;
        private bool bStarted = false;
        uint displayCharNum = 1;

        void OnDestroy()
        {
            characters = null;
            characterRoots = null;
            CharaRoot = null;
            BgImage = null;
            terminateChecker = null;
            callback = null;
        }

        public void SetDisplayCharacterNum(uint num)
        {
            displayCharNum = num;
            // The count is clamped to between 1 and the number of character nodes. Example: 3
            // activates characters 0 to 2 and uses index 2, giving root start 1.4, root time 1.4
            // and background start 1.8. A request for 10 with seven nodes falls back to 7 and
            // index 6.
            if (displayCharNum > characters.Count)
            {
                Debug.LogWarning("display num (" + num + ") is over than character nodes.");
                displayCharNum = (uint)characters.Count;
            }
            else if (displayCharNum == 0)
            {
                Debug.LogError("display num (" + num + ") MUST be equal or over than 1.");
                displayCharNum = 1;
            }

            uint lastIndex = displayCharNum - 1;
            // Only slots below the count are activated; slots left active by an earlier call are
            // not turned off.
            for (int i = 0; i < displayCharNum; i++)
            {
                characters[i].gameObject.SetActive(true);
            }

            CharaRoot.StartTime = rootStartTimes[lastIndex];
            CharaRoot.AnimeTime = rootAnimTimes[lastIndex];
            BgImage.StartTime = bgImageStartTimes[lastIndex];
        }

        public void AddCharacter(uint index, Transform characterTrans)
        {
            // Rejects indices at or past the displayed count, so SetDisplayCharacterNum must be
            // called first. The default count of 1 allows only index 0.
            if(index >= displayCharNum)
            {
                Debug.LogError("index (" + index + ") is out of range, num : " + displayCharNum);
                return;
            }
            characterTrans.SetParent(characterRoots[(int)index].transform, false);
        }

        public void Play(Action callback)
        {
            gameObject.SetActive(true);
            this.callback = callback;
            bStarted = true;
        }

        void FixedUpdate()
        {
            if (!bStarted)
            {
                return;
            }
            if (!terminateChecker.activeSelf)
            {
                if (BgImage.gameObject.transform.localScale.y < Mathf.Epsilon)
                {
                    // The object is hidden before the callback runs, so FixedUpdate stops until
                    // Play activates it again.
                    this.gameObject.SetActive(false);
                    if (callback != null)
                    {
                        callback();
                    }
                }
            }
        }
	}
}
