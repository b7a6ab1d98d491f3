/*
 * A read-only record that pairs a contact-location ID with a decimal amount, filled only from a
 * DataMap row. Get passes the map to the private constructor, which runs Fetch. Fetch copies the
 * mapped values into the registered properties and then marks the object old, so the business base
 * treats it as already stored rather than new.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Services;

namespace VELVITO.Library.Store
{
    [Serializable]
    public sealed class ContactLocationStoreAmount : BusinessBase<ContactLocationStoreAmount>
    {
        static IPropertyInfo<Int32> IDContactLocationProperty = RegisterProperty<Int32>(p => p.IDContactLocation);
        /// <summary>
        /// Both properties have getters only. Their values come solely from the DataMap through
        /// FetchValues.
        /// </summary>
        public Int32 IDContactLocation { get { return this.ReadProperty(IDContactLocationProperty); } }

        static IPropertyInfo<Decimal> AmountProperty = RegisterProperty<Decimal>(p => p.Amount);
        public Decimal Amount { get { return this.ReadProperty(AmountProperty); } }

        #region Factory Methods

        internal static ContactLocationStoreAmount Get(DataMap map)
        {
            return new ContactLocationStoreAmount(map);
        }

        private void Fetch(DataMap map)
        {
            this.FetchValues(map);
            this.MarkOld();
        }

        #endregion

        #region Construction

        private ContactLocationStoreAmount(DataMap map)
        {
            this.Fetch(map);
        }

        /// <summary>
        /// Neither this constructor nor the serialization one loads data, so the properties hold
        /// only what deserialization restores.
        /// </summary>
        private ContactLocationStoreAmount() { }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Je validováno frameworkem.")]
        private ContactLocationStoreAmount(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion
    }
}
