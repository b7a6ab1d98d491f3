/*
 * Represents one read-only queue entry for a ticket and event type, loaded from a database row and
 * removable from the queue. Objects come only from Get, which Ticket2EventTypeQueueCollection uses
 * as its row mapper. Fetch copies the DataMap into the registered properties and marks the entry
 * old. The only write is DeleteSelf, which the collection calls for each entry in its DeletedList
 * and which removes the row through pTicket2EventTypeQueue_D, keyed by ticket and event type.
 */
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System;
using System.Resources;
using System.Runtime.Serialization;
using System.Transactions;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class Ticket2EventTypeQueue
        : AvalancheX.BusinessBase<Ticket2EventTypeQueue>
    {
        #region Business Properties

        /// <summary>
        /// Together with IDEventType, the key that DeleteSelf sends to the delete procedure;
        /// neither has a setter, so both come only from the fetched row.
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket);
        public int IDTicket
        {
            get { return ReadProperty<int>(IDTicketProperty); }
        }

        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDEventTypeProperty = RegisterProperty<int>(p => p.IDEventType);
        public int IDEventType
        {
            get { return ReadProperty<int>(IDEventTypeProperty); }
        }

        /// <summary>
        /// This and the following three properties carry Insert(false) and Update(false) metadata
        /// and have only getters; they are filled from the row and otherwise only read.
        /// </summary>
        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<string> EventTypeCodeProperty = RegisterProperty<string>(p => p.EventTypeCode, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        public string EventTypeCode
        {
            get { return ReadProperty<string>(EventTypeCodeProperty); }
        }

        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDTicketExternalProperty = RegisterProperty<int>(p => p.IDTicketExternal, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        public int IDTicketExternal
        {
            get { return ReadProperty<int>(IDTicketExternalProperty); }
        }

        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        public int IDObject
        {
            get { return ReadProperty<int>(IDObjectProperty); }
        }

        private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false) });
        public DateTime CreateTime
        {
            get { return ReadProperty<DateTime>(CreateTimeProperty); }
        }

        #endregion

        #region Data Access

        // called to convert a DataMap into a new instance of the object
        internal static Ticket2EventTypeQueue Get(AvalancheX.Data.DataMap map)
        {
            return new Ticket2EventTypeQueue(map);
        }

        #endregion

        #region Constructor
        private Ticket2EventTypeQueue(AvalancheX.Data.DataMap map)
        {
            Fetch(map);
        }

        #endregion

        #region Serialization Support

        private Ticket2EventTypeQueue(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion

        #region Aditional update logic
        /// <summary>
        /// MarkOld after loading keeps fetched entries from counting as new, which DeleteSelf
        /// relies on, since it returns early for new entries.
        /// </summary>
        private void Fetch(AvalancheX.Data.DataMap map)
        {
            FetchValues(map);

            MarkOld();
        }
        #endregion

        #region Data Access - Update
        internal void DeleteSelf()
        {
            // if we're not dirty then don't update the database
            if (!this.IsDirty || IsNew) return;

            // get a reference to the persister
            var persister = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.IPersister>();

            // tell the persister to delete the object
            persister.Execute("pTicket2EventTypeQueue_D", new AvalancheX.Data.DataMap(2)
                .Add(IDTicketProperty, this.IDTicket)
                .Add(IDEventTypeProperty, this.IDEventType), -1, true);

            // Marking the entry new after the delete makes any further DeleteSelf call return
            // early, so the row is not deleted twice through this object.
            MarkNew();
        }
        #endregion
    }
}
