using App;
using BattleScene.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace BattleScene.UI
{
    public class SupportRiderAnimation : MonoBehaviour
    {
        /// <summary>
        /// 서포트 카드 UI GameObject
        /// </summary>
        [SerializeField]
        private GameObject[] supportCards;

        /// <summary>
        /// 서포트 카드 UI 초기 위치 (배열은 supportCards없 동일)
        /// </summary>
        private Vector2[] supportCardInitialPos;

        /// <summary>
        /// 서포트 카드 UI 이미지 배열
        /// </summary>
        private Image[] supportCardImages;

        /// <summary>
        /// 서포트 카드 플러시 GameObject
        /// </summary>
        private GameObject[] supportCardFlushs;

        /// <summary>
        /// 서포트 카드 플러시 이미지 배열
        /// </summary>
        private Image[] supportCardFlushImages;

        /// <summary>
        /// 초기화에 사용한 서포트 카드 개수
        /// </summary>
        private int addCardCount;

        /// <summary>
        /// 발라낸 카드 위치
        /// </summary>
        private int usedIndex;

        /// <summary>
        /// '파티클 폭파' 트랙
        /// </summary>
        private GameObject prefabTrack;

        /// <summary>
        /// 초기화한다.
        /// </summary>
        private void Awake()
        {
            // All four arrays are parallel to supportCards by index. Each card needs an Image and
            // a first child that also has an Image (the flush).
            supportCardInitialPos = new Vector2[supportCards.Length];
            supportCardImages = new Image[supportCards.Length];
            supportCardFlushs = new GameObject[supportCards.Length];
            supportCardFlushImages = new Image[supportCards.Length];

            for (int i = 0; i < supportCards.Length; ++i)
            {
                supportCardInitialPos[i] = supportCards[i].transform.localPosition;
                supportCardImages[i] = supportCards[i].GetComponent<Image>();
                // Cards and flushes start transparent and inactive; AddAnimation fades them in.
                supportCardImages[i].color = new Color(1f, 1f, 1f, 0f);
                supportCardFlushs[i] = supportCards[i].transform.GetChild(0).gameObject;
                supportCardFlushImages[i] = supportCardFlushs[i].GetComponent<Image>();
                supportCardFlushImages[i].color = new Color(1f, 1f, 1f, 0f);
                supportCards[i].SetActive(false);
            }

            //「パーティクルバースト」を読み込む.
            this.prefabTrack = Singleton<BattleResourceManager>.Instance.GetLoadedAssets().GetEffect(BattleBatchAssetLoader.PreloadEffectKey.SupportCard);
        }

        /// <summary>
        /// 서포트 카드를 출격시키는 연출.
        /// </summary>
        /// <param name="targetPos"></param>
        public float SortieAnimation(Vector2 targetPos)
        {
            //사용하는 것은 가장 우측의 서포트 카드(타겟)
            int cardIdx = this.usedIndex;
            // The target is usedIndex, so SetUsedIndex must be called first.
            GameObject ssCard = supportCards[cardIdx];

            //'파티클 폭파'를 생성해 타겟 아래에 둔다.
            BattleAssert.UnexpectedCheck<GameObject>(prefabTrack, null);
            // Parented under the target card so the effect follows its movement.
            GameObject track = (GameObject)GameObject.Instantiate(prefabTrack);
            track.transform.SetParent(ssCard.transform, false);
            BattleResourceManager.AddEffectTimeScaler(track);

            // Timeline: dim 0–0.1 s, drop 0–0.5 s, move and fade 0.3–0.6 s, remaining cards shift
            // 0.6–1.1 s.
            float delayTime = 0f;
            float moveTime = 0.1f;

            //타겟보다 우측에 있는 서포트 카드(아직 사용하지 않은 것)를 약간 어둡게 한다.
            for (int i = cardIdx + 1; i < this.addCardCount; ++i)
            {
                if (supportCards[i].activeSelf)
                {
                    iTween.ColorTo(supportCards[i], iTween.Hash(
                        "color", new Color(0.25f, 0.25f, 0.25f),
                        "includechildren", false,
                        "time", moveTime));
                }
            }

            moveTime = 0.5f;

            //타겟을 하방으로 이동시킨다.
            iTween.MoveTo(ssCard, iTween.Hash(
                "y", -60f,
                "time", moveTime,
                "easetype", iTween.EaseType.easeOutBounce,
                "isAnchors", true));
            // The next move starts 0.2 s before the bounce ends: 0.5 - 0.2 = 0.3.
            delayTime += moveTime - 0.2f;
            
            moveTime = 0.3f;

            //타겟을 목표 위치로 이동시키고 페이드아웃한다.
            iTween.MoveTo(ssCard, iTween.Hash(
                "x", targetPos.x,
                "y", targetPos.y,
                "time", moveTime,
                "delay", delayTime,
                "easetype", iTween.EaseType.linear,
                "isAnchors", true));

            iTween.FadeTo(ssCard, iTween.Hash(
                "alpha", 0,
                "delay", delayTime,
                "time", moveTime));

            delayTime += moveTime;

            //서포트 카드가 비워진 자리로 이동하도록 한다.
            for (int i = cardIdx + 1; i < this.addCardCount; ++i)
            {
                // This is the slot relative to the target. For example, with cardIdx 2, card 3 has
                // screenIdx 1 and moves to slot 0.
                int screenIdx = i - cardIdx;
                if (!supportCards[i].activeSelf)
                {
                    continue;
                }

                moveTime = 0.1f;

                //약간 어둡게 되어있던 서포트 카드를 원래대로 되돌린다.
                iTween.ColorTo(supportCards[i], iTween.Hash(
                    "color", new Color(1f, 1f, 1f),
                    "delay", delayTime,
                    "includechildren", false,
                    "time", moveTime));

                moveTime = 0.5f;

                iTween.MoveTo(supportCards[i], iTween.Hash(
                    "x", supportCardInitialPos[screenIdx - 1].x,
                    "y", supportCardInitialPos[screenIdx - 1].y,
                    "delay", delayTime,
                    "time", moveTime,
                    "easetype", iTween.EaseType.easeInQuart,
                    "isAnchors", true));
            }

            // This is the moment the shifting cards start, 0.6 s, not their end; they keep moving
            // for another 0.5 s.
            return delayTime;
        }

        /// <summary>
        /// 출격 연출이 끝났을 때의 처리
        /// </summary>
        public void FinishSortieAnimation()
        {
            //usedIndex 또는 가장멀리 있는 카드의 위치를 0으로서 조정
            int finishCardIdx = this.usedIndex + 1;

            // Cards up to and including usedIndex are hidden, and the rest snap into slots from 0.
            // For example, with usedIndex 1, card 2 goes to slot 0 and card 3 to slot 1.
            for (int i = 0; i < this.addCardCount; ++i)
            {
                if (i < finishCardIdx)
                {
                    this.supportCards[i].SetActive(false);
                    continue;
                }

                int pos = i - finishCardIdx;
                this.supportCards[i].transform.localPosition = new Vector2(
                    this.supportCardInitialPos[pos].x,
                    this.supportCardInitialPos[pos].y);

                // Only the card in slot 0 is forced back to white; the others keep their current
                // color.
                if (pos == 0)
                {
                    this.supportCardImages[i].color = Color.white;
                }
            }
        }

        /// <summary>
        /// 추가된 서포트 카드의 최대 숫자 (와보 사용 불가 카운트용)
        /// </summary>
        public void SetMaxSize(int size)
        {
            this.addCardCount = size;
        }

        /// <summary>
        /// 사용한 인덱스 설정.
        /// </summary>
        public void SetUsedIndex(int index)
        {
            this.usedIndex = index;
        }

        /// <summary>
        /// 서포트 카드가 늘어나는 것을 연출.
        /// </summary>
        /// <param name="cardIndex"></param>
        public void AddAnimation(int cardIndex)
        {
            if (cardIndex < 0 || cardIndex >= supportCards.Length)
            {
                return;
            }

            // The slot is relative to the last used card. Cards before it are hidden instead of
            // shown.
            int screenIdx = cardIndex - this.usedIndex;
            if (screenIdx < 0)
            {
                supportCards[cardIndex].SetActive(false);
                return;
            }

            supportCards[cardIndex].SetActive(true);

            GameObject card = supportCards[cardIndex];
            GameObject flush = supportCardFlushs[cardIndex];
            Image cardImage = supportCardImages[cardIndex];

            // Requires usedIndex ≥ 0, so that screenIdx stays within the array.
            var initialPos = supportCardInitialPos[screenIdx];

            // Running tweens are stopped so that a repeated call restarts cleanly from the offset
            // start.
            iTween.Stop(card);
            iTween.Stop(flush);

            card.SetActive(true);

            //처음에 왼쪽 상단에서 (-45, +30) 이동.
            card.transform.localPosition = new Vector2(initialPos.x - 45, initialPos.y + 30);
            cardImage.color = new Color(1f, 1f, 1f, 0f);

            // Timeline: slide and fade-in 0–0.35 s, flash in 0.35–0.4 s, flash out 0.4–0.6 s.
            float delayTime = 0f;
            float moveTime = 0.35f;

            iTween.MoveTo(card, iTween.Hash(
                "x", initialPos.x,
                "y", initialPos.y,
                "time", moveTime,
                "easetype", iTween.EaseType.easeInOutQuad,
                "isAnchors", true));

            iTween.FadeTo(card, iTween.Hash(
                "alpha", 1,
                "easetype", iTween.EaseType.easeInQuart,
                "includechildren", false,
                "time", moveTime));

            delayTime += moveTime;

            //중심에 빛의 폭파
            moveTime = 0.05f;
            iTween.FadeTo(flush, iTween.Hash(
                "alpha", 1,
                "delay", delayTime,
                "easetype", iTween.EaseType.easeOutQuart,
                "time", moveTime));

            delayTime += moveTime;

            //도착 후 빛의 폭파 감소
            moveTime = 0.2f;
            iTween.FadeTo(flush, iTween.Hash(
                "alpha", 0,
                "delay", delayTime,
                "time", moveTime));
        }
    }
}
