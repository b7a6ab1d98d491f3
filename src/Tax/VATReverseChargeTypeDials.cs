/*
 * A list of reverse-charge types in which each entry adds a read-only country ID to the base dial
 * entry fields. VATReverseChargeTypeDial.Get fetches the list in-process on the server, or through
 * the data portal elsewhere. While fetching, the dial builds each entry through
 * VATReverseChargeType.Get. GetNewEntry creates a blank entry and adds it to the list.
 */
using System;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using AvalancheX.Tools;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Tax
{
    [Serializable]
    public sealed class VATReverseChargeType : DialEntryBase<VATReverseChargeType>
    {
        static IPropertyInfo<Int32> IDCountryProperty = RegisterProperty<Int32>(p => p.IDCountry);
        /// <summary>
        /// No setter exists in this class; the value is loaded through the DataMap constructor and
        /// the base class.
        /// </summary>
        public Int32 IDCountry { get { return this.ReadProperty(IDCountryProperty); } }

        #region Factory Methods

        internal static VATReverseChargeType New()
        {
            return new VATReverseChargeType();
        }

        internal static VATReverseChargeType Empty()
        {
            // A placeholder entry with ID Int32.MinValue and empty code and name, for use where no
            // real type is chosen.
            var item = new VATReverseChargeType() { ID = Int32.MinValue };
            {
                item.Code = item.Name = string.Empty;
            }
            return item;
        }

        internal static VATReverseChargeType Get(DataMap map)
        {
            return new VATReverseChargeType(map);
        }

        #endregion

        #region Construction

        private VATReverseChargeType() { }

        private VATReverseChargeType(DataMap map) : base(map) { }

        private VATReverseChargeType(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }

    [Serializable]
    public sealed class VATReverseChargeTypeDial : DialBase<VATReverseChargeTypeDial, VATReverseChargeType>
    {
        public override IDialEntry GetNewEntry()
        {
            var entry = VATReverseChargeType.New();
            {
                // The entry joins the dial before being returned, so the caller edits an item
                // already in the list.
                this.Add(entry);
            }
            return entry;
        }


        #region Factory Methods

        public static VATReverseChargeTypeDial Get(System.String code)
        {
            // On the server the dial fetches its data in-process. Elsewhere the same criteria go
            // through the data portal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var dial = new VATReverseChargeTypeDial();
                {
                    dial.Fetch(new VATReverseChargeTypeDial.Criteria(code));
                }
                return dial;
            }
            else
            {
                // Client context...
                return DataPortal.Fetch<VATReverseChargeTypeDial>(new VATReverseChargeTypeDial.Criteria(code));
            }
        }

        private static System.Threading.Tasks.Task<VATReverseChargeTypeDial> GetAsync(System.String code)
        {
            // Client context only...
            return DataPortal.FetchAsync<VATReverseChargeTypeDial>(new VATReverseChargeTypeDial.Criteria(code));
        }

        #endregion

        #region Construction

        private VATReverseChargeTypeDial() { }

        #endregion

        protected override Func<DataMap, VATReverseChargeType> GetGetChildMethod()
        {
            // The dial calls this factory once for each fetched data row to build an entry.
            return VATReverseChargeType.Get;
        }
    }
}
