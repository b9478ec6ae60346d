/*
 * Extends the selectable scroll list with rules for which unit materials may be chosen: units in a
 * deck only when canSelectInDeckUnit is set, items only when canSelectItem is set, dummy entries
 * always. Four of the virtual checks return false here so derived lists can override them.
 */
using System.Collections.Generic;
using System.Linq;
using App.Model.UnitUpdate;
using UnityEngine;

public class UnitScrollSelectListController : ScrollSelectListController
{
    [SerializeField]
    public bool canSelectInDeckUnit;

    public bool isShowPatrol = false;

    [SerializeField]
    public bool canSelectItem = true;

    public List<UnitMaterial> GetSelectUnitList()
    {
        // Cast throws InvalidCastException if any selected entry is not a UnitMaterial.
        return this.GetSelectList().Cast<UnitMaterial>().ToList();
    }

    public virtual bool IsBase(UnitMaterial mat)
    {
        return false;
    }

    public virtual bool IsMaterial(UnitMaterial mat)
    {
        return false;
    }

    public virtual bool IsEffective(UnitMaterial mat)
    {
        if (mat == null)
        {
            return false;
        }

        // Checks run unit, item, dummy in that order; a null material, or one that is none of
        // these, is not effective.
        if (mat.IsUnit)
        {
            return this.IsEffectiveUnit(mat);
        }

        if (mat.IsItem)
        {
            return this.IsEffectiveItem(mat);
        }

        if (mat.IsDummy)
        {
            return true;
        }

        return false;
    }
    
    public virtual bool IsEffectiveUnit(UnitMaterial mat)
    {
        return mat.IsUnit && (this.canSelectInDeckUnit || !mat.unit.IsInDeck());
    }

    public virtual bool IsInvalidButAcceptClick(UnitMaterial mat)
    {
        return false;
    }
    
    public virtual bool IsEffectiveItem(UnitMaterial mat)
    {
        if (!canSelectItem || !mat.IsItem)
        {
            return false;
        }
        return true;
    }

    public virtual bool IsLevelShortage(UnitMaterial mat)
    {
        return false;
    }
}
