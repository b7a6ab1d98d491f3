/*
 * Loads the flows offered for debt payment through one stored procedure. The filter is either an
 * explicit list of flow ids, or a list of flow types combined with contact, owner, document number
 * and closed-document filters. Get wraps the arguments in a serializable Criteria. When the code
 * is already running on the server, Get fetches directly; otherwise the request goes through
 * DataPortal to DataPortal_Fetch, so both paths run the same Fetch. After loading, each item gets
 * its prices in the document currency. Items are pre-selected when the caller passed explicit flow
 * or advance ids.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public sealed class FlowForDebtPaymentDataCollection : BusinessListBase<FlowForDebtPaymentDataCollection, FlowForDebtPaymentData>
    {
        /// <summary>
        /// Defaults of null, int.MinValue, empty string and false leave the matching filter unused
        /// or at its neutral value. Only docIDCurrency is required, because every loaded item is
        /// priced in that currency.
        /// </summary>
        internal static FlowForDebtPaymentDataCollection Get(int docIDCurrency, int[] idFlowList = null, int[] idFlowTypeList = null,
            int idContact = int.MinValue, string docNumber = "", bool onlyClosedDoc = false, int[] idFlowAdvanceList = null)
        {
            return Get(new Criteria(docIDCurrency, idFlowList, idFlowTypeList, idContact, docNumber, onlyClosedDoc, idFlowAdvanceList));
        }
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static IPropertyInfo<int[]> IDFlowListProperty = RegisterProperty<int[]>(p => p.IDFlowList);
            private static IPropertyInfo<int[]> IDFlowTypeListProperty = RegisterProperty<int[]>(p => p.IDFlowTypeList);
            private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
            private static IPropertyInfo<int> DocIDCurrencyProperty = RegisterProperty<int>(p => p.DocIDCurrency);
            private static IPropertyInfo<string> DocNumberProperty = RegisterProperty<string>(p => p.DocNumber);
            private static IPropertyInfo<bool> OnlyClosedDocProperty = RegisterProperty<bool>(p => p.OnlyClosedDoc);
            private static IPropertyInfo<int[]> IDFlowAdvanceListProperty = RegisterProperty<int[]>(p => p.IDFlowAdvanceList);

            public int[] IDFlowAdvanceList { get { return ReadProperty(IDFlowAdvanceListProperty); } private set { LoadProperty(IDFlowAdvanceListProperty, value); } }

            public bool OnlyClosedDoc { get { return ReadProperty(OnlyClosedDocProperty); } private set { LoadProperty(OnlyClosedDocProperty, value); } }

            public string DocNumber { get { return ReadProperty(DocNumberProperty); } private set { LoadProperty(DocNumberProperty, value); } }

            public int DocIDCurrency { get { return ReadProperty(DocIDCurrencyProperty); } private set { LoadProperty(DocIDCurrencyProperty, value); } }

            public int IDContact { get { return ReadProperty(IDContactProperty); } private set { LoadProperty(IDContactProperty, value); } }

            public int[] IDFlowTypeList { get { return ReadProperty(IDFlowTypeListProperty); } private set { LoadProperty(IDFlowTypeListProperty, value); } }

            public int[] IDFlowList { get { return ReadProperty(IDFlowListProperty); } private set { LoadProperty(IDFlowListProperty, value); } }

            public Criteria(int docIDCurrency, int[] idFlowList = null, int[] idFlowTypeList = null,
            int idContact = int.MinValue, string docNumber = "", bool onlyClosedDoc = false, int[] idFlowAdvanceList = null)
            {
                DocIDCurrency = docIDCurrency;
                IDFlowList = idFlowList;
                IDFlowTypeList = idFlowTypeList;
                IDContact = idContact;
                DocNumber = docNumber;
                OnlyClosedDoc = onlyClosedDoc;
                IDFlowAdvanceList = idFlowAdvanceList;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        private static FlowForDebtPaymentDataCollection Get(Criteria criteria)
        {
            // On the server the collection is built and filled in place, which avoids a portal
            // round trip. Elsewhere DataPortal.Fetch carries the Criteria to the server side.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var obj = new FlowForDebtPaymentDataCollection();
                obj.Fetch(criteria);
                return obj;
            }
            return DataPortal.Fetch<FlowForDebtPaymentDataCollection>(criteria);
        }

        private FlowForDebtPaymentDataCollection() { }

        private FlowForDebtPaymentDataCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }

        private void Fetch(Criteria criteria)
        {
            DataMap dataMap = new DataMap();
            // An explicit flow list takes precedence: when it is set, the type list, contact,
            // owner, document number and closed flag are not sent at all. For example, idFlowList
            // {5,7} together with idFlowTypeList {1} sends only IDFlowTable. When both lists are
            // null, only the advance table is sent, if it is present.
            if (criteria.IDFlowList != null)
            {
                dataMap.Add("IDFlowTable", criteria.IDFlowList);
            }
            else if (criteria.IDFlowTypeList != null)
            {
                dataMap.Add("IDFlowTypeTable", criteria.IDFlowTypeList);
                dataMap.Add("IDContact", criteria.IDContact);
                // The owner filter always comes from the current user's identity, never from the
                // criteria.
                dataMap.Add("IDOwner", ApplicationContext.User.Identity.IDUser);
                // A null or empty document number sends no DocNumber parameter at all, rather than
                // an empty value.
                if (!String.IsNullOrEmpty(criteria.DocNumber))
                {
                    dataMap.Add("DocNumber", criteria.DocNumber);
                }
                dataMap.Add("OnlyClosedDoc", criteria.OnlyClosedDoc);
            }
            
            // Advance ids are added outside the branch above, so they combine with either filter
            // mode.
            if (criteria.IDFlowAdvanceList != null)
            {
                dataMap.Add("IDFlowAdvanceTable", criteria.IDFlowAdvanceList);
            }

            // Each returned row is turned into an item by FlowForDebtPaymentData.Get before the
            // loop below runs.
            Fetch("pFlowForDebtPaymentData_S", dataMap, FlowForDebtPaymentData.Get);
            foreach (FlowForDebtPaymentData item in this)
            {
                // Prices can only be loaded after the fetch, because they need each loaded item
                // together with the document currency from the criteria.
                item.LoadPrices(criteria.DocIDCurrency);
                // Items named explicitly, by flow id or by advance id, start selected. A search by
                // type alone leaves selection as loaded.
                if (criteria.IDFlowList != null || criteria.IDFlowAdvanceList != null)
                {
                    item.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// The portal-side entry point delegates to the same Fetch that the server path calls
        /// directly.
        /// </summary>
        private void DataPortal_Fetch(Criteria criteria)
        {
            Fetch(criteria);
        }
    }
}
