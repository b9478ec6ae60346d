/*
 * Lists the material items needed to evolve the current base unit and sets the section title. For
 * a final evolution it also shows an info panel with that evolution's requirements. baseUnitId
 * caches the unit the list was last built for, with 0 meaning none, so the list is rebuilt only
 * when the base unit changes.
 */
using UI.Module.Base;
using UI.Parts.Unit.Evolve;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UI.Module.Rider.Evolution
{
    public class MaterialItemMenuModule : AbstractConsumeMaterialListModule
    {
        // Variable
        [SerializeField] protected Text title;
        [SerializeField] private FinalEvolveInfo finalEvolveInfo;

        protected int baseUnitId;

        public override void Initialize()
        {
            base.Initialize();
            finalEvolveInfo.gameObject.SetActive(false);
        }

        public override void UpdateView(App.Model.UnitUpdate.UpdateBase evolve)
        {
            // The title key is chosen from the current base on every call, even when the list
            // below is not rebuilt.
            var titleKey = evolve.HasBase() && evolve.GetBase().unit.IsFinalEvolve() ? "UNIT_FINAL_EVOLVE_RESOURCE" : "UNIT_EVOLVE_RESOURCE";

            // The list is rebuilt only when a base unit exists and its id differs from the cached
            // one; repeated calls with the same base keep the existing list.
            if (evolve.HasBase() && evolve.GetBaseUnitId() != baseUnitId)
            {
                list.RemoveAll();
                list.CreateList(evolve.GetMaterialItems());
                if (evolve.GetBase().unit.IsFinalEvolve())
                {
                    finalEvolveInfo.UpdateView(evolve.GetBase());
                    finalEvolveInfo.gameObject.SetActive(true);
                    titleKey = "UNIT_FINAL_EVOLVE_RESOURCE";
                }
                else
                {
                    finalEvolveInfo.gameObject.SetActive(false);
                }

                // The cache is updated only after a successful rebuild.
                baseUnitId = evolve.GetBaseUnitId();
            }
            else if (!evolve.HasBase() && baseUnitId > 0)
            {
                // The base was removed after a list was shown, so the list and panel are cleared
                // and the cache is reset to 0. Any later base then counts as new.
                list.RemoveAll();
                finalEvolveInfo.gameObject.SetActive(false);
                baseUnitId = 0;
            }

            // The title is refreshed every call from the current base, whether or not the list
            // was rebuilt.
            title.text = Singleton<LocaleTextManager>.Instance.GetText(titleKey);
        }
    }
}
