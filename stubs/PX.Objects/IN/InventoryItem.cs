// Stand-in for the ERP host: stock/non-stock items, their prices/costs per currency and the item field attribute.
using System;
using System.Linq;
using PX.Data;

namespace PX.Objects.IN
{
    /// <summary>
    /// This stub has no stock-item flag, item class or unit columns, although the real inventory
    /// item table has them, so stock and non-stock items cannot be told apart here.
    /// </summary>
    [Serializable]
    [PXCacheName("Inventory Item")]
    public class InventoryItem : IBqlTable
    {
        public abstract class inventoryID : PX.Data.BQL.BqlInt.Field<inventoryID> { }
        [PXDBIdentity]
        public virtual int? InventoryID { get; set; }

        public abstract class inventoryCD : PX.Data.BQL.BqlString.Field<inventoryCD> { }
        [PXDBString(30, IsKey = true, IsUnicode = true)]
        [PXDefault]
        [PXUIField(DisplayName = "Inventory ID")]
        public virtual string InventoryCD { get; set; }

        public abstract class descr : PX.Data.BQL.BqlString.Field<descr> { }
        [PXDBString(255, IsUnicode = true)]
        [PXUIField(DisplayName = "Description")]
        public virtual string Descr { get; set; }

        public abstract class itemStatus : PX.Data.BQL.BqlString.Field<itemStatus> { }
        [PXDBString(2, IsFixed = true)]
        [PXDefault(InventoryItemStatus.Active)]
        public virtual string ItemStatus { get; set; }
    }

    public static class InventoryItemStatus
    {
        public const string Active = "AC";
        public const string NoSales = "NS";
        public const string NoPurchases = "NP";
        public const string NoRequest = "NR";
        public const string Inactive = "IN";
        public const string MarkedForDeletion = "DE";
        public const string Unknown = "XX";

        public class active : PX.Data.BQL.BqlString.Constant<active> { public active() : base(Active) { } }
        public class inactive : PX.Data.BQL.BqlString.Constant<inactive> { public inactive() : base(Inactive) { } }
        public class unknown : PX.Data.BQL.BqlString.Constant<unknown> { public unknown() : base(Unknown) { } }
    }

    [Serializable]
    [PXCacheName("Item Currency Settings")]
    public class InventoryItemCurySettings : IBqlTable
    {
        public abstract class inventoryID : PX.Data.BQL.BqlInt.Field<inventoryID> { }
        [PXDBInt(IsKey = true)]
        [PXDefault]
        public virtual int? InventoryID { get; set; }

        public abstract class curyID : PX.Data.BQL.BqlString.Field<curyID> { }
        [PXDBString(5, IsKey = true, IsUnicode = true)]
        [PXDefault]
        public virtual string CuryID { get; set; }

        public abstract class basePrice : PX.Data.BQL.BqlDecimal.Field<basePrice> { }
        [PXDBDecimal(4)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? BasePrice { get; set; }

        public abstract class stdCost : PX.Data.BQL.BqlDecimal.Field<stdCost> { }
        [PXDBDecimal(4)]
        [PXDefault(TypeCode.Decimal, "0.0")]
        public virtual decimal? StdCost { get; set; }

        public class PK
        {
            public static InventoryItemCurySettings Find(PXGraph graph, int? inventoryID, string curyID)
            {
                if (inventoryID == null || curyID == null) return null;
                return PXSelect<InventoryItemCurySettings,
                        Where<InventoryItemCurySettings.inventoryID, Equal<Required<InventoryItemCurySettings.inventoryID>>,
                            And<InventoryItemCurySettings.curyID, Equal<Required<InventoryItemCurySettings.curyID>>>>>
                    .Select(graph, inventoryID, curyID).FirstTableItems.FirstOrDefault();
            }
        }
    }

    /// <summary>An inventory item field: int id shown by item code.</summary>
    public class InventoryAttribute : PX.Objects.GL.AcctSubAttribute
    {
        public InventoryAttribute()
            : this(typeof(Search<InventoryItem.inventoryID>), typeof(InventoryItem.inventoryCD), typeof(InventoryItem.descr)) { }

        public InventoryAttribute(Type searchType, Type substituteKey, Type descriptionField)
        {
            _Attributes.Add(new PXDBIntAttribute());
            _Attributes.Add(new PXUIFieldAttribute { DisplayName = "Inventory ID", Visibility = PXUIVisibility.Visible });
            _Attributes.Add(new PXDimensionSelectorAttribute("INVENTORY", searchType, substituteKey)
            {
                DescriptionField = descriptionField,
            });
            Initialize();
        }
    }
}
