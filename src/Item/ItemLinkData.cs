/*
 * Holds one item link's result as plain serializable data: item id, catalog id, code and name.
 * Omitted ids default to int.MinValue and omitted text defaults to an empty string.
 */
using System;

namespace VELVITO.Library.Item
{
    [Serializable]
    public class ItemLinkData { 

        public int IDItem { get; set; }
        public int IDCatalog { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public ItemLinkData(int idItem = int.MinValue, int idCatalog = int.MinValue, string code = "", string name = "")
        {
            this.IDItem = idItem;
            this.IDCatalog = idCatalog;
            this.Code = code;
            this.Name = name;
           
        }
    }
}
