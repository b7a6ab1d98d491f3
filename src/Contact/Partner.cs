/*
 * Represents one partner role of a contact, where Selected is the only publicly writable flag and
 * IDContact can be set within the assembly. A single partner is fetched by ID through pPartner_S,
 * or one is built from a DataMap row through the internal New and Get. A validation rule on
 * Selected demands at least one selected sibling when the parent PartnerCollection requires a
 * role. Update saves own changes through pPartner_IUD and writes the returned IDPartner back. For
 * a selected customer it also stores default business conditions through pPartnerBizCond_IU. Once
 * it gets past the dirty check, Update marks the object old on every path.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using System;
using System.Linq;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;
using VELVITO.Library.Common;
using VELVITO.Library.Contact;

namespace VELVITO.Library.Contact
{
    [Serializable()]
    public sealed class Partner : BusinessBase<Partner>, ILogChange
    {
        #region Properties
        private static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
        public int IDOwner
        {
            get { return ReadProperty(IDOwnerProperty); }
        }

        private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
        public int IDContact
        {
            get { return ReadProperty(IDContactProperty); }
            internal set { SetProperty(IDContactProperty, value); }
        }

        private static readonly IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
        public int IDObjectType
        {
            get { return ReadProperty(IDObjectTypeProperty); }
        }

        /// <summary>
        /// Carries Insert(false) and Update(false) metadata, as do the object type, creator and
        /// creation time fields. IDPartner itself is set inside Update from the map after
        /// pPartner_IUD runs, or reset to int.MinValue.
        /// </summary>
        private static readonly IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDPartner
        {
            get { return ReadProperty(IDPartnerProperty); }
        }

        private static readonly IPropertyInfo<string> ObjectTypeCodeProperty = RegisterProperty<string>(p => p.ObjectTypeCode, Resources.Partner_ObjectTypeCode, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string ObjectTypeCode
        {
            get { return ReadProperty(ObjectTypeCodeProperty); }
        }

        private static readonly IPropertyInfo<string> ObjectTypeNameProperty = RegisterProperty<string>(p => p.ObjectTypeName, Resources.Partner_ObjectTypeName, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string ObjectTypeName
        {
            get { return ReadProperty(ObjectTypeNameProperty); }
        }

        private static readonly IPropertyInfo<string> ObjectTypeIconProperty = RegisterProperty<string>(p => p.ObjectTypeIcon, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public string ObjectTypeIcon
        {
            get { return ReadProperty(ObjectTypeIconProperty); }
        }

        private static readonly IPropertyInfo<int> IDUserCreateProperty = RegisterProperty<int>(p => p.IDUserCreate, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDUserCreate
        {
            get { return ReadProperty(IDUserCreateProperty); }
        }

        private static readonly IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public DateTime CreateTime
        {
            get { return ReadProperty(CreateTimeProperty); }
        }

        /// <summary>
        /// Update uses this flag to decide what to send. When it is true, IDPartner goes in as
        /// int.MinValue and is read back afterwards. When it is false, the stored IDPartner is sent
        /// and then cleared to int.MinValue.
        /// </summary>
        internal static readonly IPropertyInfo<bool> SelectedProperty = RegisterProperty<bool>(p => p.Selected, Resources.Partner_Selected);
        public bool Selected
        {
            get { return ReadProperty(SelectedProperty); }
            set
            {
                var oldValue = ReadProperty(SelectedProperty);
                SetProperty(SelectedProperty, value);
            }
        }

        public LogType LogType { get { return LogType.NewAndUpdateAndDelete; } }

        /// <summary>
        /// A write must first pass the base check. For Selected on a supplier-type partner, the
        /// answer then comes from the base check on the name "SUPPLIER" instead. Supplier selection
        /// therefore needs that separate permission, while all other cases need only the base
        /// check.
        /// </summary>
        public override bool CanWriteProperty(string propertyName)
        {
            if (!base.CanWriteProperty(propertyName))
            {
                return false;
            }
            if ((propertyName == nameof(Partner.Selected))
                && IDObjectType == (int)BRATEREX.Library.Common.ObjectTypeList.TradePartner_Supplier)
            {
                return base.CanWriteProperty("SUPPLIER");
            }
            return true;
        }

        /// <summary>
        /// Ties RoleRequired to SelectedProperty.
        /// </summary>
        protected override void AddBusinessRules()
        {
            base.ValidationRules.AddRule(RoleRequired, new RuleArgs(SelectedProperty));
        }

        /// <summary>
        /// Passes when the partner has no PartnerCollection parent or the parent does not require a
        /// role. Otherwise it passes only if some partner in the parent, this one included, is
        /// selected, and it returns the Partner_RoleRequired message as the failure. Example: a
        /// role-requiring parent with three unselected partners yields the message, and selecting
        /// any one of them yields true.
        /// </summary>
        private static RuleResult RoleRequired(object target, RuleArgs e)
        {
            var result = true;
            var parentPartnerCollection = ((target as Partner).Parent as PartnerCollection);
            if (parentPartnerCollection != null && parentPartnerCollection.RoleRequired)
            {
                result = parentPartnerCollection.FirstOrDefault(p => p.Selected) != null;

                if (result == false)
                {
                    return Resources.Partner_RoleRequired;
                }
            }
            return result;
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Wraps the ID in a Criteria and uses the same client or DataPortal split as the other
        /// loaders.
        /// </summary>
        public static Partner Get(int idPartner)
        {
            return Get(new Criteria(idPartner));
        }

        private static Partner Get(Criteria criteria)
        {
            // On the client the object fetches itself in the same process; elsewhere
            // DataPortal.Fetch is used, and its fetch ends in the DataPortalFetch override below.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                var result = new Partner();
                result.Fetch(criteria);
                return result;
            }
            else
                return DataPortal.Fetch<Partner>(criteria);
        }
        #endregion

        #region Contact New, Get

        /// <summary>
        /// Create loads the row without calling MarkOld, unlike Get(DataMap), whose Fetch marks the
        /// object old after loading.
        /// </summary>
        internal static Partner New(DataMap map)
        {
            var result = new Partner();
            result.Create(map);
            return result;
        }

        internal static Partner Get(DataMap map)
        {
            return new Partner(map);
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Načte partnera ze čtečky (tabulky)
        /// </summary>
        /// <param name="map"></param>
        #region naplneni Partner
        private Partner(DataMap map)
        {
            this.Fetch(map);
        }

        private Partner()
        { /* require use of factory methods */ }

        private Partner(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
        #endregion

        private void Create(DataMap map)
        {
            this.FetchValues(map);
        }
        #endregion

        /// <summary>
        /// MarkOld after loading, so a row read from storage does not count as new or dirty.
        /// </summary>
        private void Fetch(DataMap map)
        {
            this.FetchValues(map);
            this.MarkOld();
        }


        /// <summary>
        /// Loads a single partner through pPartner_S using the criteria's IDPartner, then marks it
        /// old.
        /// </summary>
        private void Fetch(Criteria criteria)
        {
            base.Fetch("pPartner_S", criteria);
            this.MarkOld();
        }

        internal void Update()
        {
            // A clean object needs no save, and its state is left unchanged.
            if (!this.IsDirty)
                return;

            // An unselected customer or supplier role that was never stored (IDPartner still
            // int.MinValue) is only marked old, with no database call.
            if (Selected == false && IDPartner == int.MinValue) // jen u nove nebylo vyplneno
            {
                // výdejky a přijemky, ledova kontakty
                if (IDObjectType == (int)BRATEREX.Library.Common.ObjectTypeList.TradePartner_Customer
                    || IDObjectType == (int)BRATEREX.Library.Common.ObjectTypeList.TradePartner_Supplier)
                {
                    // schovame stur prazdne
                    MarkOld();
                    return;
                }
            }

            // The same skip applies to any other object type: if the object's own values changed
            // but it is unselected and has no stored ID, there is no row to write.
            if (IsSelfDirty && (Selected == false) && (IDPartner == int.MinValue))
            {
                MarkOld();
                return;
            }

            // Only the object's own changes reach the database; if only its children were dirty,
            // execution falls through to MarkOld.
            if (IsSelfDirty)
            {
                var map = new DataMap(2)
                {
                    { "IDUser", ApplicationContext.User.Identity.IDUser }
                };
                // Example: an unselected partner with IDPartner 42 sends IDUser and IDPartner 42,
                // and IDPartner becomes int.MinValue afterwards. A selected one sends a typed int
                // entry holding int.MinValue, and whatever the map holds under IDPartner after the
                // call becomes the new IDPartner.
                if (Selected)
                {
                    map.Add((nameof(IDPartner), typeof(int)), int.MinValue);
                }
                else
                {
                    map.Add(nameof(IDPartner), IDPartner);
                }
                Update("pPartner_IUD", map);
                if (Selected)
                {
                    LoadProperty(IDPartnerProperty, (int)map[nameof(IDPartner)]);
                }
                else
                {
                    LoadProperty(IDPartnerProperty, int.MinValue);
                }

                // This map uses the IDPartner just loaded from the pPartner_IUD result. The
                // default currency, payment and pay type come from OwnerSetting with int.MinValue
                // as the argument, and the map is executed through the IPersister resolved from
                // ServiceProvider.
                if (Selected && IDObjectType == (int)BRATEREX.Library.Common.ObjectTypeList.TradePartner_Customer)
                {
                    var persister = ServiceProvider.GetService<IPersister>();
                    map = new DataMap(5)
                    {
                        { nameof(IDPartner), IDPartner },
                        { nameof(IDObjectType), (int)BRATEREX.Library.Common.ObjectTypeList.TradePartner_Customer },
                        { "IDCurrency", OwnerSetting.OwnerBizCond_CurrencyDefault(int.MinValue) },
                        { "IDPaymentType", OwnerSetting.OwnerBizCond_PaymentDefault(int.MinValue) },
                        { "IDPayType", OwnerSetting.OwnerBizCond_PayDefault(int.MinValue) }
                    };
                    persister.Execute("pPartnerBizCond_IU", map);
                }
            }
            // Marks the object old even when only children were dirty.
            MarkOld();
        }


        internal void DeleteSelf()
        {
            if ((IsDirty == false) || (IsNew))
                return;

            throw new NotImplementedException();
        }
        #region Data Access

        /// <summary>
        /// Casts the criteria to the private Criteria class; any other type throws
        /// InvalidCastException.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }
        #endregion
        #region Criteria
        /// <summary>
        /// Carries only the partner ID; being private, it can be built only by Partner's own
        /// factory methods.
        /// </summary>
        [Serializable()]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDPartnerProperty = RegisterProperty<int>(p => p.IDPartner);
            public int IDPartner
            {
                get { return ReadProperty(IDPartnerProperty); }
                private set { LoadProperty(IDPartnerProperty, value); }
            }

            public Criteria(int idPartner)
            {
                IDPartner = idPartner;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

        }

        #endregion
    }
}
