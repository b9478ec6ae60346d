/*
 * Wraps player units and unit-enhancement items as uniform selectable materials, and keeps a list
 * of ConsumeMaterial entries in step with the selection. Each unit is one entry, while each item
 * is expanded to one entry per held piece, so a selection list counts items by repetition.
 * Conversion and sync collapse those repetitions into one consume entry per item id with a use
 * count. Units stay one entry each, keyed by both their user id and unit id. Add and remove update
 * a consume list step by step, while sync rebuilds it from a whole selection list.
 */
using System;
using System.Linq;

namespace App.Model.UnitUpdate
{
    /// <summary>
    /// 複数のマテリアル（素材）を上位マテリアルとして扱う
    /// アイテムとユニットの区別がしやすいのでこのクラスを介して扱う
    /// </summary>
    public class UnitMaterial
    {
		/// <summary>このマテリアルの種別</summary>
		public enum Type
        {
            Item,
            Unit,
            Dummy,
        }

        //最低限必要なデータはこれくらい
		/// <summary>アイテム系（経験値・チケット等のアイテム・ガチャ景品で入手した場合も該当）のマテリアルとして使用する場合に設定する</summary>
		public UserItem item;
		/// <summary>ユニット系のマテリアルとして使用する場合に設定する</summary>
		public UserRider unit;
		/// <summary>どのマテリアルとして使用しているか</summary>
		public Type type;
		/// <summary>ガチャを傷つけない系の素材で、ガチャの景品として出現した場合はそのガチャidがユニークキー的な役割として使う</summary>
		public int optionId;

        public bool IsUnit { get { return type == Type.Unit; } }
        public bool IsItem { get { return type == Type.Item; } }
        public bool IsDummy { get { return type == Type.Dummy; } }

        public UnitMaterial Clone()
        {
            // MemberwiseClone is shallow, so each clone shares the same UserItem or UserRider
            // reference with the original.
            return MemberwiseClone() as UnitMaterial;
        }

        public ConsumeMaterial ConvertToConsumeMaterial()
        {
            // Units become a consume entry created with 1; all other types take the item branch,
            // also with 1.
            if (IsUnit)
            {
                return ConsumeMaterial.Create(unit, 1);
            }
            else
            {
                return ConsumeMaterial.Create(item, 1);
            }
        }


		/// <summary>ユーザーのユニットからマテリアルデータの作成</summary>
		public static UnitMaterial Create(UserRider unit)
        {
            return new UnitMaterial { unit = unit, type = Type.Unit };
        }

		/// <summary>ガチャの景品用のユニットでマテリアルデータの作成 ※複数入る可能性があるのでロット管理を効かせるためガチャidはもたせるようにする</summary>
		public static UnitMaterial Create(GashaChoice.LineupData lineupData)
		{ 
			// Builds the rider from the lineup's unit and level and stores lineup_id in optionId.
			return new UnitMaterial { unit = UserRider.CreateFromUnit(lineupData.Unit, lineupData.level), type = Type.Unit, optionId = lineupData.lineup_id };
		}


        /// <summary>アイテムからマテリアルデータの作成</summary>
        public static UnitMaterial Create(UserItem item)
        {
            return new UnitMaterial { item = item, type = Type.Item };
        }

        /// <summary>なんでもないので動きだけ作るための要素が動かない時に使用する。リストの要素数が壊れるので使わないほうが良い</summary>
		public static UnitMaterial CreateDummy()
        {
            return new UnitMaterial { type = Type.Dummy };
        }

        /// <summary>ユーザーデータからマテリアルをリスト作成</summary>
		public static System.Collections.Generic.List<UnitMaterial> CreateList()
		{
			// Puts units first and then items, so the list holds all units followed by the item
			// entries.
			var unitUpdateMaterialList = CreateUnitList();
			unitUpdateMaterialList.AddRange(CreateItemList());
            return unitUpdateMaterialList;
        }

        public static System.Collections.Generic.List<UnitMaterial> CreateUnitList()
        {
			System.Collections.Generic.List<UnitMaterial> unitUpdateMaterialList = new System.Collections.Generic.List<UnitMaterial>();
            // Includes every unit the player holds, without filtering.
            foreach (var ur in UserData.Unit.List)
            {
                unitUpdateMaterialList.Add(Create(ur));
            }
            return unitUpdateMaterialList;
        }

		/// <summary>
		/// ユーザーデータのアイテムからマテリアルをリスト作成
		/// アイテムは1データで複数のアイテムを保持しているので、分けて管理する
		/// そのためゲームとは異なる順序でのアイテム表示になることに注意。
		/// </summary>
		public static System.Collections.Generic.List<UnitMaterial> CreateItemList()
        {
			System.Collections.Generic.List<UnitMaterial> unitUpdateMaterialList = new System.Collections.Generic.List<UnitMaterial>();
            var userItemList = UserData.Item.ActiveList;
            foreach (var ui in userItemList)
            {
                // 強化素材じゃないものはあらかじめ弾いておく
				if (!ui.Item.IsUnitEnhance())
				{
					continue;
				}
                
				if (!ui.Has(1))
				{
					continue;
				}

                var mat = Create(ui);
                unitUpdateMaterialList.Add(mat);

                // Adds one entry per held piece. Example: count 3 adds the original plus two
                // clones, three entries sharing one UserItem.
                if (ui.count == 1)
                {
                    continue;
                }
                else
                {
                    //ユーザーが持っている数分生成しておく
                    for(int i=0;i < ui.count - 1; i++)
                    {
                        unitUpdateMaterialList.Add(mat.Clone());
                    }
                }
            }
            return unitUpdateMaterialList;
        }

		/// <summary>マテリアルのリストを消費マテリアルのリストに変換する</summary>
		public static System.Collections.Generic.List<ConsumeMaterial> ConvertListToConsumeMaterial(System.Collections.Generic.List<UnitMaterial> list)
        {
			System.Collections.Generic.List<ConsumeMaterial> consumeMatList = new System.Collections.Generic.List<ConsumeMaterial>();

            // Items collapse by item_id, while units never do. Example: three entries for item 10
            // plus two units give one item entry, created with 1 and then incremented twice, plus
            // two unit entries.
            foreach (var unitMat in list)
            {
                //アイテムの場合は二重で追加されてしまうので、消費マテリアルリストに既に追加されていないかの確認を行う
                if (unitMat.IsItem && consumeMatList.Any(mat => mat.IsItem && mat.idMaster == unitMat.item.item_id))
                {
                    //すでに同じものがあるので使用数を増やして終わり
                    consumeMatList.First(mat => mat.IsItem && mat.idMaster == unitMat.item.item_id).useCount += 1;
                }
                else
                {
                    //初めて生成されたなら変換作業を行う
                    consumeMatList.Add(unitMat.ConvertToConsumeMaterial());
                }
            }
            return consumeMatList;
        }


		/// <summary>
		/// <para>マテリアルリストに存在する消費マテリアルのみを対象として消費マテリアルリストを更新する処理。</para>
		/// <para>だからもし消費マテリアルリストに手動でマテリアルリストにないユニットやアイテムを追加していた場合は消える。</para>
		/// <para>1が複数ある場合はuseCountに反映させる。</para>
		/// <para>外部から消費マテリアルリストを手動で変更しても、マテリアル選択で使用しているリストを書き換えた場合、確定押下して遷移すると置き換わってしまうので注意</para>
		/// </summary>
		public static void SyncListToConsumeMaterial(System.Collections.Generic.List<UnitMaterial> list, System.Collections.Generic.List<ConsumeMaterial> consumeMatList)
        {
            //マテリアルにある消費マテリアルのみを消費マテリアルリストに追加する
            foreach (var unitMat in list)
            {
                // The first pass only adds what the consume list lacks. Existing item entries are
                // left for the removal pass to recount.
                if (unitMat.IsUnit)
                {
					// Units match on both the user-side id and the master unit_id.
					if (!consumeMatList.Any(mat => mat.IsUnit && mat.idUser == unitMat.unit.id && mat.idMaster == unitMat.unit.unit_id))
					{
						unitMat.AddToConsumeMaterial(consumeMatList);
                    }
                }
				else if (unitMat.IsItem)
				{
					//アイテムは1が複数ある可能性があるので、それも使用個数分解決するようにしないといけない。
					//ユニットのようにIDがあるわけでも無いので紐付いているかの確認しかできないのでこのような分岐の仕方。

					//NOTE:なので先に消費マテリアルリストに存在する場合は処理しないindex番目は消費マテリアルリストでも対象にならず、使用個数のみまとめて更新処理で解決する。
					//NOTE:この処理のため一度1が二回追加されるように選択された場合、消費マテリアルリストに手動で操作して合計数を違う数として変更しても
					//NOTE:一度のマテリアル変更で戻されてしまうのでその対応も必要な点に注意。

					bool alreadyExist = consumeMatList.Any(mat => mat.IsItem && mat.idMaster == unitMat.item.item_id);
					// Item use counts are not raised here; the removal pass below sets them from
					// the number of matching entries.
					if (!alreadyExist)
					{
						unitMat.AddToConsumeMaterial(consumeMatList);
					}
				}
			}

            //マテリアルにもない場合は消費マテリアルから削除する
            consumeMatList.RemoveAll((consumeMat) =>
            {
                // The second pass drops units missing from the selection and items with no
                // matching entries. It overwrites each remaining item's useCount with its entry
                // count. Example: two entries for item 10 against a consume entry with useCount 5
                // leave useCount 2. Entries that are neither unit nor item are kept.
                if (consumeMat.IsUnit)
                {
                    return !list.Any(mat => mat.IsUnit && mat.unit.id == consumeMat.idUser && mat.unit.unit_id == consumeMat.idMaster);
                }
                else if (consumeMat.IsItem)
                {
					int count = list.Count((mat) => mat.IsItem && mat.item.item_id == consumeMat.idMaster);
                    if (count <= 0)//マテリアルリスト内に存在しない場合は削除する
                    {
                        return true;
                    }
                    else
                    {
                        //useCountを更新する
                        consumeMat.useCount = count;
                    }
                }
                return false;
            });
        }

        /// <summary>単一のマテリアルを消費マテリアルに追加する</summary>
        public void AddToConsumeMaterial(System.Collections.Generic.List<ConsumeMaterial> list)
        {
            if (IsUnit)
            {
				// Skips a unit that is already present, so adding the same unit twice has no
				// effect.
				if (list.Any(mat => mat.IsUnit && mat.idUser == unit.id && mat.idMaster == unit.unit_id))
				{
					return;
				}
			}
            else if (IsItem)
            {
                // Increases useCount on an existing item entry instead of adding a second entry.
                var findItem = list.Find((mat) => mat.IsItem && mat.idMaster == item.item_id);
                if (findItem != null)
                {
                    findItem.useCount++;
                    return;
                }
            }
            list.Add(ConvertToConsumeMaterial());
        }

        /// <summary>単一のマテリアルを消費マテリアルから削除する</summary>
        public void RemoveFromConsumeMaterial(System.Collections.Generic.List<ConsumeMaterial> list)
        {
            ConsumeMaterial hitConsumeMat = null;
            if (IsUnit)
            {
				hitConsumeMat = list.Find((mat) => mat.IsUnit && mat.idUser == unit.id && mat.idMaster == unit.unit_id);
			}
            else if (IsItem)
            {
                // Subtracts one from an item with useCount above 1; at 1, the entry is removed.
                // Example: useCount 2 drops to 1 on one call, and the entry disappears on the next
                // call.
                hitConsumeMat = list.Find((mat) => mat.IsItem && mat.idMaster == item.item_id);
                // 使用数が1以上のアイテムの場合は個数を減らす処理を行う ※複合の場合は現在使われているわけではないと思うのでURでも考慮しない
                if (hitConsumeMat != null && hitConsumeMat.useCount > 1)
                {
                    hitConsumeMat.useCount--;
                    return;
                }
            }

            //ヒットしたものを削除する
            if (hitConsumeMat != null)
			{
				// If nothing matched, the list stays untouched.
				list.Remove(hitConsumeMat);
			}
        }
		
		/// <summary>
		/// どちらも同一データのマテリアル同士か調査する。
		/// </summary>
		public bool IsMatch(UnitMaterial target)
		{
			// Dummy never matches, on either side: a Dummy target is rejected here, and a Dummy
			// this fails the type check below.
			if (target == null || target.IsDummy)
			{
				return false;
			}

			if (this.type != target.type)
			{
				return false;
			}

			if (this.IsUnit && this.unit.id == target.unit.id && this.unit.unit_id == target.unit.unit_id)
			{
				return true;
			}

			// Items compare only by item_id, so clones of the same held item match each other.
			if (this.IsItem && this.item.item_id == target.item.item_id)
			{
				return true;
			}

			return false;
		}
    }
}
