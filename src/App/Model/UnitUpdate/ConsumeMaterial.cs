/*
 * Describes one material consumed by a unit update, either an item or a unit. It holds the
 * required count, the owned count and links to the master and user records. Instances are built
 * either from a user record or from master data, and master-based builds look up what the user
 * owns. HasEnough and ConvertToUnitMaterials then read the type field to decide how to treat it.
 */
using System.Collections.Generic;
using System.Linq;

namespace App.Model.UnitUpdate
{
    /// <summary>
    /// 選択・非選択を合成時用の母材情報
    /// </summary>
    public class ConsumeMaterial : ModelBase
    {
        public long         idResource;     // リソースID
        public long         idMaster;       // マスターデータID
        public int          idUser;         // ローカルデータID
        public Type         type;           // 種類

        public int          useCount;       // 必要数
        public int          count;          // 所持数

        // データー構造毎にリンク
        public Item         masterItem;     // マスターデータ
        public Unit         masterUnit;     // マスターデータ

        public UserItem     userItem;       // ユーザーデータ
        public UserRider    userUnit;       // ユーザーデータ

        public enum Type
        {
            Item = 0,
            Unit = 1
        }

        /// <summary>
        /// アイテムのみが対象
        /// </summary>
        public static ConsumeMaterial Create(UserItem userItem, int needCount = 1) 
        {
            return new ConsumeMaterial() 
            { 
                idResource  = userItem.Item.icon_id,
                idMaster    = userItem.item_id,
                idUser      = userItem.item_id,
                type        = Type.Item,
                count       = userItem.count,
                useCount    = needCount,
                userItem    = userItem,
                masterItem  = userItem.Item
            };
        }

        /// <summary>
        /// ロードのみが対象
        /// </summary>
        public static ConsumeMaterial Create(UserRider userUnit, int needCount = 1) 
        {
            return new ConsumeMaterial() 
            { 
                idResource  = userUnit.resource_unit_id,
                idMaster    = userUnit.unit_id,
                idUser      = userUnit.id,
                type        = Type.Unit,
                count       = 1,
                useCount    = needCount,
                userUnit    = userUnit,
                masterUnit  = userUnit.unit
            };
        }

        /// <summary>
        /// Any type other than Item is looked up as a unit.
        /// </summary>
        public static ConsumeMaterial CreateByMaster(int idMaster,Type type, int needCount = 1)
        {
            //Item
            if (type == Type.Item)
            {
                var masterItem = Data.Item.GetByKey(idMaster);
                return CreateByMaster(masterItem, needCount);
            }

            //Unit
            var masterUnit = Data.Unit.GetByKey(idMaster);
            return CreateByMaster(masterUnit, needCount);
        }

        /// <summary>
        /// When the user doesn't own the item, count stays 0 and userItem stays null, so HasEnough
        /// returns false.
        /// </summary>
        public static ConsumeMaterial CreateByMaster(Item item, int needCount = 1)
        {
            var material = new ConsumeMaterial();
            material.idResource     = item.icon_id;
            material.idMaster       = item.id;
            material.idUser         = item.id;
            material.type           = Type.Item;
            material.useCount       = needCount;
            material.count          = 0;
            material.masterItem     = item;

            UserItem userItem;
            if (UserData.Item.TryGetById(item.id, out userItem))
            {
                material.userItem = userItem;
                material.count = userItem.count;
            }

            return material;
        }

        /// <summary>
        /// count is the number of owned units with this master ID, e.g. 3 for three copies.
        /// userUnit is left null, so HasEnough is false until one is assigned.
        /// </summary>
        public static ConsumeMaterial CreateByMaster(Unit unit, int needCount = 1)
        {
            return new ConsumeMaterial()
            {
                idResource  = unit.resource_unit_id,
                idMaster    = unit.id,
                idUser      = 0,
                type        = Type.Unit,
                useCount    = needCount,
                count       = UserData.Unit.List.Count(obj => obj.unit_id == unit.id),
                masterUnit  = unit
            };
        }

        public bool IsUnit { get { return type == Type.Unit; } }
        public bool IsItem { get { return type == Type.Item; } }

        /// <summary>
        /// 消費素材描画用データクラスに変換
        /// </summary>
        public List<UnitMaterial> ConvertToUnitMaterials()
        {
            var materialList = new List<UnitMaterial>();

            if(IsUnit)
            {
                materialList.Add(UnitMaterial.Create(userUnit));
            }
            else if(IsItem)
            {
                for (int i = 0; i < useCount; ++i)
                {
                    materialList.Add(UnitMaterial.Create(userItem));
                }
            }

            return materialList;
        }

        /// <summary>
        /// 必要な母材数を満たしているか
        /// </summary>
        public bool HasEnough()
        {
            if (IsItem)
            {
                return userItem != null && userItem.Has(useCount);
            }
            else if(IsUnit)
            {
                return userUnit != null;
            }

            return true;
        }
    }
}
