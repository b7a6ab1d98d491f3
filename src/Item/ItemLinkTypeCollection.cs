/*
 * Holds the list of item link types, fetched by a code either in this process on the client or
 * through the data portal, synchronously or as a Task. The base class builds each row with the
 * delegate returned by GetGetChildMethod, and GetNewEntry supplies blank entries.
 */
using System;
using System.Threading.Tasks;

namespace VELVITO.Library.Item
{
    [Serializable]
    public sealed class ItemLinkTypeCollection : AvalancheX.Tools.DialBase<ItemLinkTypeCollection, ItemLinkType>
    {
        public override AvalancheX.Tools.IDialEntry GetNewEntry()
        {
            // The new entry is added to this list before it is returned, so the caller edits an
            // entry that is already part of the collection.
            ItemLinkType item = ItemLinkType.New();
            this.Add(item);
            return item;
        }

        protected override Func<AvalancheX.Data.DataMap, ItemLinkType> GetGetChildMethod()
        {
            // The method group resolves to the internal Get(DataMap) overload, the only
            // ItemLinkType.Get that matches Func<DataMap, ItemLinkType>.
            return ItemLinkType.Get;
        }

        #region Factory Methods

        public static ItemLinkTypeCollection Get(string code)
        {
            if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Client)
            {
                var obj = new ItemLinkTypeCollection();
                obj.Fetch(new Criteria(code));
                return obj;
            }
            else
            {
                return AvalancheX.Transport.Client.DataPortal.Fetch<ItemLinkTypeCollection>(new Criteria(code));
            }
        }

        public static Task<ItemLinkTypeCollection> GetAsync(string code)
        {
            return AvalancheX.Transport.Client.DataPortal.FetchAsync<ItemLinkTypeCollection>(new Criteria(code));
        }

        #endregion

        #region Constructors
        private ItemLinkTypeCollection() { }

        private ItemLinkTypeCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context) 
        { 
        }
        #endregion
    }
}
