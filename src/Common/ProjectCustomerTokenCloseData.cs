/*
 * Carries the values returned by the token-close fetch: IDCustomer, Email, FirstName and LastName,
 * each with a private setter. ProjectCustomerTokenClose creates an empty instance and asks
 * GetMappings for the column mappings it passes to the persister. It then hands the first returned
 * row to SetMap, which loads each value into the registered property of the same name. Because
 * GetMappings and SetMap both work from the registered property list, the static constructor's
 * registrations decide both which mappings are requested and which row keys are accepted.
 */
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using System;
using System.Linq;

namespace VELVITO.Library.Common
{
    [Serializable]
    public sealed class ProjectCustomerTokenCloseData : ManagedObjectBase<ProjectCustomerTokenCloseData>
    {
        #region IDCustomer

        /// <summary>
        /// IDCustomer property metadata.
        /// </summary>
        static IPropertyInfo<int> IDCustomerProperty;

        /// <summary>
        /// Gets or sets IDCustomer value.
        /// </summary>
        public int IDCustomer
        {
            get { return ReadProperty(IDCustomerProperty); }
            private set { LoadProperty(IDCustomerProperty, value); }
        }

        #endregion
        #region Email

        /// <summary>
        /// Email property metadata.
        /// </summary>
        static IPropertyInfo<string> EmailProperty;

        /// <summary>
        /// Gets or sets Email value.
        /// </summary>
        public string Email
        {
            get { return ReadProperty(EmailProperty); }
            private set { LoadProperty(EmailProperty, value); }
        }

        #endregion
        #region FirstName

        /// <summary>
        /// FirstName property metadata.
        /// </summary>
        static IPropertyInfo<string> FirstNameProperty;

        /// <summary>
        /// Gets or sets FirstName value.
        /// </summary>
        public string FirstName
        {
            get { return ReadProperty(FirstNameProperty); }
            private set { LoadProperty(FirstNameProperty, value); }
        }

        #endregion
        #region LastName

        /// <summary>
        /// LastName property metadata.
        /// </summary>
        static IPropertyInfo<string> LastNameProperty;

        /// <summary>
        /// Gets or sets LastName value.
        /// </summary>
        public string LastName
        {
            get { return ReadProperty(LastNameProperty); }
            private set { LoadProperty(LastNameProperty, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Each lambda names a property, and those names are what SetMap matches row keys against,
        /// so renaming a property changes the key it accepts.
        /// </summary>
        static ProjectCustomerTokenCloseData()
        {
            IDCustomerProperty = RegisterProperty<int>(p => p.IDCustomer);
            EmailProperty = RegisterProperty<string>(p => p.Email);
            FirstNameProperty = RegisterProperty<string>(p => p.FirstName);
            LastNameProperty = RegisterProperty<string>(p => p.LastName);
        }

        /// <summary>
        /// Public and empty so that ProjectCustomerTokenClose can build a blank result before the
        /// fetch.
        /// </summary>
        public ProjectCustomerTokenCloseData()
        {
        }

        #endregion
        #region Serialization

        /// <summary>
        /// Constructor for serialization.
        /// </summary>
        private ProjectCustomerTokenCloseData(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
        #region Data Access

        /// <summary>
        /// Builds the mappings from every registered property, with the Fetch metadata type as the
        /// generic argument.
        /// </summary>
        internal AvalancheX.Data.DataMapping[] GetMappings()
        {
            return AvalancheX.Data.DataMapper.GetMappings<Fetch>(FieldManager.GetRegisteredProperties());
        }

        /// <summary>
        /// Only the keys present in the map are loaded; the properties of any absent keys keep
        /// their current values.
        /// </summary>
        internal void SetMap(AvalancheX.Data.DataMap map)
        {
            var properties = FieldManager.GetRegisteredProperties();
            foreach (var kvp in map)
            {
                // First throws InvalidOperationException when a row key has no registered property
                // of the same name, so every returned column must match one of the four
                // registrations.
                var prop = properties.First(i => i.Name == kvp.Key.Name);
                // A null value falls back to the property's DefaultValue; for example, a row with
                // Email null loads Email with EmailProperty.DefaultValue.
                LoadProperty(prop, kvp.Value ?? prop.DefaultValue);
            }
        }
        #endregion
    }
}
