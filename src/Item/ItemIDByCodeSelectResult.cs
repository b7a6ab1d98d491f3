/*
 * Holds one matched pair of item ID and item code returned by the code lookup, and writes both
 * into SerializationInfo and restores them so the pair can travel through the data portal.
 */
using System;
using AvalancheX.Business;
using VELVITO.Library.Item;
using System.Runtime.Serialization;
using AvalancheX.Serialization;

namespace VELVITO.Library.Item
{
    [Serializable]
    public sealed class ItemIDByCodeSelectResult : MobileObject
    {
        #region ID Item

        /// <summary>
        /// Keeps int.MinValue when restored state has no "IDItem" entry.
        /// </summary>
        public int IDItem { get; private set; } = int.MinValue;

        #endregion
        #region Code

		public string ItemCode { get; private set; } = string.Empty;

        #endregion

        public ItemIDByCodeSelectResult(int idItem, string itemCode) 
        { 
			IDItem = idItem; 
			ItemCode = itemCode; 
		}

		#region Create from Serialization Info 
        
		private ItemIDByCodeSelectResult(SerializationInfo info, StreamingContext context) : base(info, context) { } 
        
		#endregion

		#region Get Object State

		protected override void OnGetState(SerializationInfo info)
		{
			base.OnGetState(info);
			// These names must match the ones OnSetState checks for, or the values are not
			// restored.
			info.AddValue("IDItem", IDItem);
			info.AddValue("ItemCode", ItemCode);
		}

		#endregion
		#region Set Object State

		/// <summary>
		/// Uzupełnia obiekt na podstawie informacji z serializatora
		/// </summary>
		/// <param name="info">Zawiera informacje na temat obiektu</param>
		protected override void OnSetState(SerializationInfo info)
		{
			// The name set is read first so each field below is loaded only when present; a
			// missing name leaves the default int.MinValue or empty string in place.
			SerializationInfoExtensions.NameSet names = info.GetNameSet();

			base.OnSetState(info);

			if (names.Contains("IDItem"))
			{
				IDItem = info.GetValue<int>("IDItem");
			}
			if (names.Contains("ItemCode"))
			{
				ItemCode = info.GetValue<string>("ItemCode");
			}
		}


		#endregion
	}
}
