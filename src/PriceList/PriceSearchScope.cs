/*
 * A read-only pair of contact id and weight within a price search scope. It is created either from
 * explicit values (branch dial entries) or from a DataMap row (the pPriceSearchScope_S data), and
 * is marked old in both cases. The properties have getters only, so the values are fixed once the
 * factory returns.
 */
using System;
using System.Runtime.Serialization;

using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;

namespace VELVITO.Library.PriceList
{
    [Serializable] public sealed partial class PriceSearchScope
    {
        #region Fetch Methods

        /// <summary>
        /// Used when PriceSearchScopeCollection copies a matching branch dial entry.
        /// </summary>
        private void Fetch(int idContact, int contactWeight)
        {
            LoadProperty(IDContactProperty, idContact);
            LoadProperty(ContactWeightProperty, contactWeight);

            MarkOld();
        }

        /// <summary>
        /// Fills the registered properties from one data row, then marks the object old.
        /// </summary>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        #endregion
    }

    public sealed partial class PriceSearchScope
    {
        #region Properties

        private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

        public int IDContact { get { return ReadProperty(IDContactProperty); } }

        private static IPropertyInfo<int> ContactWeightProperty = RegisterProperty<int>(p => p.ContactWeight);

        public int ContactWeight { get { return ReadProperty(ContactWeightProperty); } }

        #endregion
    }

    public sealed partial class PriceSearchScope: AvalancheX.BusinessBase<PriceSearchScope> 
    {
        #region Factory methods

        internal static PriceSearchScope Get(int idContact, int contactWeight)
        {
            return new PriceSearchScope(idContact, contactWeight);
        }

        internal static PriceSearchScope Get(DataMap map)
        {
            return new PriceSearchScope(map); 
        }

        private PriceSearchScope(int idContact, int contactWeight) { Fetch(idContact, contactWeight); }

        private PriceSearchScope(DataMap map) { Fetch(map); }

        private PriceSearchScope() { }

        private PriceSearchScope(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion

        #region Business Methods

        protected override void AddBusinessRules()
        {
        }
        #endregion
    }
}
