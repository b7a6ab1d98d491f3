/*
 * Describes one flow price type as a read-only dial entry: its display text, description, price
 * role and the price rounding roles for values including and excluding VAT. Every registered
 * property exposes only a getter and is marked with Insert(false) and Update(false) metadata. Get
 * fills an entry from a DataMap through the base constructor, while New gives an empty entry,
 * which FlowPriceTypeCollection.GetNewEntry adds to itself.
 */
namespace VELVITO.Library.Doc {
    using System;
    using System.Linq.Expressions;
    using AvalancheX;
    using AvalancheX.Business;
    using AvalancheX.Business.FieldManager;
    using AvalancheX.Data;
    using AvalancheX.Tools;
    using AvalancheX.Transport;
    using System.Runtime.Serialization;

    /// <summary>
    /// Inherits from DialEntryBase
    /// </summary>
    [Serializable]
    public sealed class FlowPriceType : DialEntryBase<FlowPriceType> {

        #region Constructors

        /// <summary>
        /// Prevents a default instance of the <see cref="FlowPriceType"/> class from being created.
        /// </summary>
        private FlowPriceType() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="FlowPriceType"/> class.
        /// </summary>
        /// <param name="map">The map.</param>
        private FlowPriceType(DataMap map) :
            base(map) { }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        private FlowPriceType(SerializationInfo info, StreamingContext context) :
            base(info, context) { }

        #endregion

        #region Constants, Fields, Properties

        /// <summary>
        /// Insert(false) and Update(false) mark the value as one that is loaded but not written
        /// when inserting or updating; the same holds for each property here.
        /// </summary>
        private static IPropertyInfo<int> IDPriceRoundRoleInclVATProperty =
            RegisterProperty<int>(p => p.IDPriceRoundRoleInclVAT,
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));

        public int IDPriceRoundRoleInclVAT {
            get { return ReadProperty(IDPriceRoundRoleInclVATProperty); }
        }

        private static IPropertyInfo<int> IDPriceRoundRoleExclVATProperty =
            RegisterProperty<int>(p => p.IDPriceRoundRoleExclVAT,
                new PropertyMetadata.Insert(false), 
                new PropertyMetadata.Update(false));

        public int IDPriceRoundRoleExclVAT {
            get { return ReadProperty(IDPriceRoundRoleExclVATProperty); }
        }

        /// <summary>
        /// Registered against DisplayText, so it backs the DisplayText override rather than a
        /// property of its own name.
        /// </summary>
        private static IPropertyInfo<string> DisplayNameProperty =
            RegisterProperty<string>(p => p.DisplayText,
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));

        private static IPropertyInfo<string> DescriptionProperty =
            RegisterProperty<string>(p => p.Description,
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));

        public string Description {
            get { return ReadProperty(DescriptionProperty); }
        }

        private static IPropertyInfo<int> IDPriceRoleProperty =
            RegisterProperty<int>(p => p.IDPriceRole,
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));

        public int IDPriceRole {
            get { return ReadProperty(IDPriceRoleProperty); }
        }

        /// <summary>
        /// Gets the display name of the price type.
        /// </summary>
        public override string DisplayText {
            // Returns the value stored under DisplayNameProperty, loaded from data like the other
            // fields.
            get { return ReadProperty(DisplayNameProperty); }
        }

        #endregion

        #region Factory Methods

        internal static FlowPriceType New() {
            // Empty entry with no loaded values, used when a dial asks for a new entry.
            return new FlowPriceType();
        }

        internal static FlowPriceType Get(DataMap map) {
            // Values are read from the row map by the base constructor.
            return new FlowPriceType(map);
        }

        #endregion

    }
}
