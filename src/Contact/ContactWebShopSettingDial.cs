/*
 * Loads the list of web shop setting entries for a given code and hands out new entries added to
 * that list. Get and GetAsync both wrap the code in a Criteria. On the client they build the list
 * and call Fetch in-process, and at other execution locations they go through DataPortal. While
 * fetching, the base class turns each data row into an entry through the delegate from
 * GetGetChildMethod, which is ContactWebShopSettingEntry.Get. GetNewEntry creates an entry through
 * the entry's internal New factory and adds it to this list before returning it.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using VELVITO.Library.Common;

namespace VELVITO.Library.Contact
{
    [Serializable()]
    public sealed class ContactWebShopSettingDial : DialBase<ContactWebShopSettingDial, ContactWebShopSettingEntry>
    {
        #region Factory Methods

        /// <summary>
        /// Vrací novou entitu
        /// </summary>
        /// <returns></returns>
        public override IDialEntry GetNewEntry()
        {
            // The entry is added before it is returned, so the caller receives an item that is
            // already part of this collection.
            var newEntry = Contact.ContactWebShopSettingEntry.New();
            Add(newEntry);
            return newEntry;
        }

        /// <summary>
        /// Vybere všechny položky pro nastavení webshopu podle kódu
        /// </summary>
        /// <param name="code"></param>
        public static ContactWebShopSettingDial Get(string code)
        {
            // On the client the list is created and fetched in the same process; at any other
            // execution location the fetch is routed through DataPortal.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var result = new ContactWebShopSettingDial();
                result.Fetch(new Criteria(code));
                return result;
            }
            else
                return DataPortal.Fetch<ContactWebShopSettingDial>(new Criteria(code));
        }
        
        public static System.Threading.Tasks.Task<ContactWebShopSettingDial> GetAsync(string code)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                // The client branch runs the synchronous Fetch on a thread-pool task so the caller
                // is not blocked; an exception from Fetch surfaces when the task is awaited.
                return System.Threading.Tasks.Task.Run(() =>
                {
                    var result = new ContactWebShopSettingDial();
                    result.Fetch(new Criteria(code));
                    return result;
                });
            }
            else
                return DataPortal.FetchAsync<ContactWebShopSettingDial>(new Criteria(code));
        }


        #endregion

        #region Constructors
        /// <summary>
        /// Private so that instances come only from the factory methods or from deserialization.
        /// </summary>
        private ContactWebShopSettingDial()
        { /* require use of factory methods */ }

        private ContactWebShopSettingDial(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion

        #region Synchronization Root

        /// <summary>
        /// Supplies the row-to-entry converter the base list uses while fetching, so each DataMap
        /// becomes one entry.
        /// </summary>
        protected override Func<DataMap, ContactWebShopSettingEntry> GetGetChildMethod()
        {
            return ContactWebShopSettingEntry.Get;
        }

        #endregion
    }
}
