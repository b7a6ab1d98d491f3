/*
 * Holds one payment method as a set of read-only values: the provider and country ids, a minimum
 * and maximum amount, an image URL and a provider type. Values reach an entry only through the
 * DataMap constructor, which passes the map to the base class. PaymentMethodDial creates entries
 * through the two internal factories: Get when it turns fetched data into children, and New when
 * GetNewEntry needs a blank entry.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using System;
using System.Runtime.Serialization;
using AvalancheX.Tools;

namespace VELVITO.Library.Payment {
    [Serializable]
    public sealed class PaymentMethodEntry : DialEntryBase<PaymentMethodEntry> {
        /// <summary>
        /// Registered property descriptors; the property getters below read through them.
        /// </summary>
        private static IPropertyInfo<int> IDPaymentProviderProperty = RegisterProperty<int>(p => p.IDPaymentProvider);
        private static IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);
        private static IPropertyInfo<decimal> MinValueProperty = RegisterProperty<decimal>(p => p.MinValue);
        private static IPropertyInfo<decimal> MaxValueProperty = RegisterProperty<decimal>(p => p.MaxValue);
        private static IPropertyInfo<string> ImageUrlProperty = RegisterProperty<string>(p => p.ImageUrl);
        private static IPropertyInfo<string> ProviderTypeProperty = RegisterProperty<string>(p => p.ProviderType);

        #region Properties

        /// <summary>
        /// None of these properties has a setter, so code outside the class cannot change an entry
        /// once it is built.
        /// </summary>
        public int IDPaymentProvider {
            get { return ReadProperty(IDPaymentProviderProperty); }
        }

        public int IDCountry {
            get { return ReadProperty(IDCountryProperty); }
        }

        public decimal MinValue {
            get { return ReadProperty(MinValueProperty); }
        }

        public decimal MaxValue {
            get { return ReadProperty(MaxValueProperty); }
        }

        public string ImageUrl {
            get { return ReadProperty(ImageUrlProperty); }
        }

        public string ProviderType {
            get { return ReadProperty(ProviderTypeProperty); }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Entry built without a DataMap; PaymentMethodDial.GetNewEntry uses it.
        /// </summary>
        internal static PaymentMethodEntry New() {
            return new PaymentMethodEntry();
        }

        /// <summary>
        /// Factory that PaymentMethodDial.GetGetChildMethod hands to the base class; each call
        /// wraps one DataMap.
        /// </summary>
        internal static PaymentMethodEntry Get(DataMap map) {
            return new PaymentMethodEntry(map);
        }

        #endregion

        #region Constructors

        private PaymentMethodEntry() {
        }

        /// <summary>
        /// The map goes to the base constructor, which is the only place an entry's values come
        /// from.
        /// </summary>
        private PaymentMethodEntry(DataMap map) : base(map) {
        }

        /// <summary>
        /// Deserialization constructor required by the [Serializable] attribute.
        /// </summary>
        private PaymentMethodEntry(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        #endregion
    }
}
