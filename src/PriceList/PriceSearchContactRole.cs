/*
 * Holds a contact id paired with a price-list contact role. The object is built in memory by Get
 * rather than read from data, and it is marked old. FillDataRow copies both values into a row of
 * the parameter table that PriceSearchContactRoleCollection builds.
 */
using System;
using System.Runtime.Serialization;

using AvalancheX.Business;
using AvalancheX.Business.FieldManager;

using System.Data;

namespace VELVITO.Library.PriceList
{
    [Serializable] public sealed partial class PriceSearchContactRole
    {
        #region Methods

        /// <summary>
        /// The row must already have the IDContact and IDPriceListContactRole columns, which
        /// PriceSearchContactRoleCollection.AddDataColumns creates.
        /// </summary>
        internal void FillDataRow(DataRow dataRow)
        {
            dataRow["IDContact"] = IDContact;
            dataRow["IDPriceListContactRole"] = IDPriceListContactRole;
        }

        #endregion
    }

    public sealed partial class PriceSearchContactRole : AvalancheX.BusinessBase<PriceSearchContactRole>
    {
        #region Properties

        private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

        public int IDContact
        {
            get { return ReadProperty(IDContactProperty); }
            set { SetProperty(IDContactProperty, value); }
        }

        private static IPropertyInfo<int> IDPriceListContactRoleProperty = RegisterProperty<int>(p => p.IDPriceListContactRole);

        public int IDPriceListContactRole
        {
            get { return ReadProperty(IDPriceListContactRoleProperty); }
            set { SetProperty(IDPriceListContactRoleProperty, value); }
        }

        #endregion

        #region Factory methods

        public static PriceSearchContactRole Get(int idContact, int idPriceListContactRole)
        {
            PriceSearchContactRole priceSearchContactRole = new PriceSearchContactRole();
            priceSearchContactRole.Fetch(idContact, idPriceListContactRole);
            return priceSearchContactRole;
        }

        private PriceSearchContactRole() { }

        private PriceSearchContactRole(SerializationInfo info, StreamingContext context)
          : base(info, context)
        { }

        #endregion

        #region Data fetch and Saving methods

        /// <summary>
        /// Loads the values straight into the properties instead of going through the public
        /// setters, then calls MarkOld so the new object is not flagged as new.
        /// </summary>
        private void Fetch(int idContact, int idPriceListContactRole)
        {
            LoadProperty(IDContactProperty, idContact);
            LoadProperty(IDPriceListContactRoleProperty, idPriceListContactRole);

            MarkOld();
        }

        #endregion
    }
}
