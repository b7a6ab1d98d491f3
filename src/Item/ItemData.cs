/*
 * Carries basic item data as a serializable holder with public settable properties and no logic.
 * The two constructors give different defaults. new ItemData() binds to the parameterless
 * constructor, which leaves ints at 0 and strings null. The other constructor defaults every
 * omitted int to int.MinValue and every omitted string to "".
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Validation;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// Интефейсный класс, для предоставления данных о товарах.
    /// </summary>
    [Serializable]
    public class ItemData
    {
        public int IDItem { get; set; }
        public int IDItemParent { get; set; }
        public int IDObjectType { get; set; }
        public int IDCatalog { get; set; }
        public int IDHierarchyRole { get; set; }
        public int IDHierarchyType { get; set; }
        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        public string FullItemCode { get; set; }
        public string FullItemName { get; set; }
        public string IDIcon { get; set; }
        public int IDUnit { get; set; }

        public ItemData() { }

        /// <summary>
        /// Calling it with at least one argument, for example new ItemData(idItem: 5), selects this
        /// overload. Every other id then becomes int.MinValue and every text becomes "".
        /// </summary>
        public ItemData(int idItem = int.MinValue, int idItemParent = int.MinValue, int idObjectType = int.MinValue, int idCatalog = int.MinValue, int idHierarchyRole = int.MinValue, int idHierarchyType = int.MinValue, string itemCode = "", string itemName = "", string fullItemCode = "", string fullItemName = "", string idIcon = "", int idUnit = int.MinValue) : base()
        {
            this.IDItem = idItem;
            this.IDItemParent = idItemParent;
            this.IDObjectType = idObjectType;
            this.IDCatalog = idCatalog;
            this.IDHierarchyRole = idHierarchyRole;
            this.IDHierarchyType = idHierarchyType;
            this.ItemCode = itemCode;
            this.ItemName = itemName;
            this.FullItemCode = fullItemCode;
            this.FullItemName = fullItemName;
            this.IDIcon = idIcon;
            this.IDUnit = idUnit;
        }
    }
}
