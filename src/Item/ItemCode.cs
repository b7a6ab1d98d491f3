using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using BRATEREX.Library;
using BRATEREX.Library.Properties;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX.Services;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// ItemCode (editable object).
    /// CodeType names are resolved from the 'ItemCodeType' Dial.
    /// </summary>
    [Serializable]
    public sealed class ItemCode : BusinessBase<ItemCode>
    {
        #region Factory Methods

        /// <summary>
        /// Factory method creates a new ItemCode.
        /// </summary>
        /// <returns>New ItemCode.</returns>
        public static ItemCode New()
        {
            return new ItemCode();
        }

        /// <summary>
        /// Factory method creates a new ItemCode.
        /// </summary>
        /// <param name="idItemCodeType">Item CodeType ID.</param>
        /// <param name="value">Item CodeType Value</param>
        /// <returns>New ItemCode.</returns>
        public static ItemCode New(int idItemCodeType, string value)
        {
            var child = new ItemCode();
            // This Criteria carries no IDItem. The owning collection's IDItem setter assigns it
            // later.
            child.Create(new Criteria(idItemCodeType, value));
            return child;
        }

        /// <summary>
        /// Factory method creates a new ItemCode.
        /// </summary>
        /// <param name="map">Data map.</param>
        /// <returns>New ItemCode.</returns>
        internal static ItemCode New(DataMap map)
        {
            var child = new ItemCode();
            // The map is loaded the same way as in Get, but MarkOld is not called. The code stays
            // new, so Update writes it as a new row.
            child.Create(map);
            return child;
        }

        /// <summary>
        /// Factory method retrieves an ItemCode.
        /// </summary>
        /// <param name="map">Data map.</param>
        /// <returns>Retrieved ItemCode.</returns>
        internal static ItemCode Get(DataMap map)
        {
            // This path goes through Fetch, which marks the code old. Use it only for rows that
            // already exist in storage.
            return new ItemCode(map);
        }

        #endregion

        #region Fields and Properties

        #region IDItem

        /// <summary>
        /// Metadata for the IDItem property.
        /// </summary>
        private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);

        /// <summary>
        /// Gets or sets the IDItem.
        /// </summary>
        /// <value>IDItem.</value>
        public int IDItem
        {
            get { return ReadProperty<int>(IDItemProperty); }
            internal set { SetProperty(IDItemProperty, value); }
        }

        #endregion

        #region IDItemCodeType

        /// <summary>
        /// Metadata for the IDItemCodeType property.
        /// </summary>
        private static IPropertyInfo<int> IDItemCodeTypeProperty =
            RegisterProperty<int>(p => p.IDItemCodeType, Resources.ItemCode_IDItemCodeType);

        /// <summary>
        /// Gets the IDItemCodeType.
        /// </summary>
        /// <value>IDItemCodeType.</value>
        public int IDItemCodeType
        {
            get { return ReadProperty<int>(IDItemCodeTypeProperty); }
        }

        /// <summary>
        /// Gets the CodeType name.
        /// </summary>
        public string IDItemCodeTypeName
        {
            get 
            {
                // int.MinValue marks a code type that was never set. In that case the dial lookup
                // is skipped and the name is an empty string. Any other value is looked up in the
                // 'ItemCodeType' dial.
                if (IDItemCodeType != int.MinValue)
                    return ToolSupport.GetDial("ItemCodeType").GetEntry("ID", IDItemCodeType).GetPropertyValue("Name").ToString();

                return string.Empty;
            }
        }
        #endregion

        #region Value

        /// <summary>
        /// Metadata for the Value property.
        /// </summary>
        private static IPropertyInfo<string> ValueProperty =
            RegisterProperty<string>(p => p.Value, Resources.ItemBarCode_Value);

        /// <summary>
        /// Gets or sets the Value.
        /// </summary>
        /// <value>Value.</value>
        public string Value
        {
            get { return ReadProperty(ValueProperty); }
            set { SetProperty(ValueProperty, value); }
        }

        #endregion

        #endregion

        #region Business Methods

        /// <summary>
        /// Add business rules for this type.
        /// </summary>
        protected override void AddBusinessRules()
        {
            // A code built without an IDItem fails this rule until the owning collection assigns
            // one through its IDItem setter.
            ValidationRules.AddRule(CommonRules.ValueRequired<int>,
                new RuleArgs(IDItemProperty));

            // Codes created through the parameterless New() start without a code type, so they
            // stay invalid until one is loaded.
            ValidationRules.AddRule(CommonRules.ValueRequired<int>,
                new RuleArgs(IDItemCodeTypeProperty));

            // Value is limited to 255 characters. A longer value breaks this rule but is still
            // stored on the object.
            ValidationRules.AddRule(CommonRules.StringMaxLength,
                new CommonRules.MaxLengthRuleArgs(ValueProperty, 255));
        }

        /// <summary>
        /// Creates a new ItemCode.
        /// </summary>
        /// <param name="criteria">Criteria.</param>
        private void Create(Criteria criteria)
        {
            // LoadProperty does not mark the object dirty or run rules, so these starting values
            // do not count as user edits.
            LoadProperty(IDItemCodeTypeProperty, criteria.IDItemCodeType);
            LoadProperty(ValueProperty, criteria.Value);
        }

        /// <summary>
        /// Creates a new ItemCode.
        /// </summary>
        /// <param name="map">Data map.</param>
        private void Create(DataMap map)
        {
            // This shares FetchValues with Fetch, so new and fetched codes read the same map keys.
            // Only Fetch then marks the object old.
            FetchValues(map);
        }

        /// <summary>
        /// Fetches an ItemCode.
        /// </summary>
        /// <param name="map">Data map.</param>
        private void Fetch(DataMap map)
        {
            FetchValues(map);
            // MarkOld runs after loading so a fetched row counts as existing and unchanged.
            // Without it, every loaded code would be written again on save.
            MarkOld();
        }

        /// <summary>
        /// Stores the dirty ItemCode.
        /// </summary>
        internal void Update()
        {
            // Clean objects return at once, so saving a collection only touches codes that
            // changed.
            if (!IsDirty) return;
            // Only changes to this object's own fields call the procedure. IsDirty can also be
            // true from child state that needs no write here.
            if (IsSelfDirty) Update("pItemCode_IUD");

            // The code is marked old after the write so a second Update call does not send it
            // again.
            MarkOld();
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Private constructor used for serialization of the object.
        /// </summary>
        /// <param name="info">The SerializationInfo.</param>
        /// <param name="context">The StreamingContext.</param>
        private ItemCode(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Private constructor used by the factory method to retrieve an existing ItemCode.
        /// </summary>
        /// <param name="map">Data map.</param>
        private ItemCode(DataMap map)
        {
            Fetch(map);
        }

        /// <summary>
        /// Parameterless private constructor.
        /// </summary>
        private ItemCode()
        {
        }

        #endregion

        #region Inner class

        /// <summary>
        /// Criteria for creating the object.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Fields and Properties

            /// <summary>
            /// Metadata for the IDItem property.
            /// </summary>
            private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);

            /// <summary>
            /// Gets IDItem.
            /// </summary>
            public int IDItem
            {
                get { return ReadProperty<int>(IDItemProperty); }
                private set { LoadProperty(IDItemProperty, value); }
            }

            /// <summary>
            /// Metadata for the IDItemCodeType property.
            /// </summary>
            private static IPropertyInfo<int> IDItemCodeTypeProperty = RegisterProperty<int>(p => p.IDItemCodeType);

            /// <summary>
            /// Gets IDItemCodeType.
            /// </summary>
            public int IDItemCodeType
            {
                get { return ReadProperty<int>(IDItemCodeTypeProperty); }
                private set { LoadProperty(IDItemCodeTypeProperty, value); }
            }

            /// <summary>
            /// Metadata for the Value property.
            /// </summary>
            private static IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value);

            /// <summary>
            /// Gets the Value.
            /// </summary>
            public string Value
            {
                get { return ReadProperty<string>(ValueProperty); }
                private set { LoadProperty(ValueProperty, value); }
            }

            #endregion

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the <see cref="Criteria"/> class.
            /// </summary>
            /// <param name="idItem">IDItem.</param>
            /// <param name="idItemCodeType">Item CodeType ID.</param>
            /// <param name="value">Item CodeType Value</param>
            public Criteria(int idItem, int idItemCodeType, string value)
            {
                IDItem = idItem;
                IDItemCodeType = idItemCodeType;
                Value = value;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Criteria"/> class.
            /// </summary>
            /// <param name="idItemCodeType">Item CodeType ID.</param>
            /// <param name="value">Item CodeType value</param>
            public Criteria(int idItemCodeType, string value)
            {
                IDItemCodeType = idItemCodeType;
                Value = value;
            }

            /// <summary>
            /// Private constructor used for serialization of the object.
            /// </summary>
            /// <param name="info">The SerializationInfo.</param>
            /// <param name="context">The StreamingContext.</param>
            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            #endregion
        }

        #endregion
    }
}
