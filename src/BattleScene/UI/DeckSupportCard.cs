/*
 * Shows the rider image of a deck support card: the data object reduces a rider id to a resource
 * unit id, and SetDate looks that id up in the loaded battle assets.
 */
using App;
using UnityEngine;
using UnityEngine.UI;
using Logic = BattleScene.Logic;

namespace BattleScene.UI
{
    public class DeckSupportCard : MonoBehaviour
    {
        [SerializeField]
        private Image imageRider;

        public void SetDate(DeckSupportCardData data)
        {
            LoadRiderImage(data.resource_unit_id);
        }

        private void LoadRiderImage(long id)
        {
            BattleLoadedAssets loadedAssets = Singleton<Logic.BattleResourceManager>.Instance.GetLoadedAssets();
            imageRider.sprite = loadedAssets.GetRiderDeckSprite(id);
        }

        void OnDestroy()
        {
            imageRider = null;
        }
    }

    public class DeckSupportCardData
    {
        public long resource_unit_id { get; private set; }

        public DeckSupportCardData(long riderId)
        {
            // Drops the last decimal digit, e.g. rider id 123457 gives 123450.
            resource_unit_id = riderId - riderId % 10;
        }
    }
}
