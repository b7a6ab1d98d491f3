/*
 * Holds one ticket record and is its only data path: creation, loading and saving all go through
 * private methods here, with nothing else to call. A new ticket starts as seven values packed into
 * Criteria and reaches Create, either directly on the server or through DataPortal.Create and the
 * DataPortalCreate override. An existing ticket is read by ID through FetchCriteria and the
 * "pTicketInfo_S" procedure, and is saved through "pTicketInfo_IU" only when it is dirty. Every
 * TicketInfo in the process shares one static counter that gives newly created tickets negative
 * placeholder IDs.
 */
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using System;
using System.Linq;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;
using static AvalancheX.Validation.CommonRules;

namespace VELVITO.Library.Common
{
    /// <summary>
    /// Business object for a ticket.
    /// </summary>
    [Serializable]
    [RunLocal(DataPortalOperation.Create)]
    public sealed class TicketInfo : BusinessBase<TicketInfo>
    {
        #region Business Methods

        /// <summary>
        /// Registered with key metadata; a ticket built by Create holds a negative value taken from
        /// _lastNewIDTicket here, not a value read from the database.
        /// </summary>
        private static readonly IPropertyInfo<int> IDTicketProperty =
            RegisterProperty<int>(p => p.IDTicket, new PropertyMetadata.Key());

        public int IDTicket
        {
            get { return ReadProperty(IDTicketProperty); }
        }

        private static readonly IPropertyInfo<int> IDTicketTypeProperty =
            RegisterProperty<int>(p => p.IDTicketType, Resources.Ticket_IDTicketType);

        public int IDTicketType
        {
            get { return ReadProperty(IDTicketTypeProperty); }
        }

        private static readonly IPropertyInfo<int> IDOwnerProperty =
            RegisterProperty<int>(p => p.IDOwner, Resources.Ticket_IDOwner);

        public int IDOwner
        {
            get { return ReadProperty(IDOwnerProperty); }
        }

        private static readonly IPropertyInfo<int> IDObjectProperty =
            RegisterProperty<int>(p => p.IDObject, Resources.Ticket_IDObject);

        public int IDObject
        {
            get { return ReadProperty(IDObjectProperty); }
        }

        /// <summary>
        /// Carries Insert(false) and Update(false) metadata and reuses the IDObject caption
        /// resource; its value comes only from Create or a fetch, as there is no setter.
        /// </summary>
        private static readonly IPropertyInfo<string> ObjectDescriptionProperty =
            RegisterProperty<string>(p => p.ObjectDescription, Resources.Ticket_IDObject, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        public string ObjectDescription
        {
            get { return ReadProperty(ObjectDescriptionProperty); }
        }

        private static readonly IPropertyInfo<string> SourceProperty =
            RegisterProperty<string>(p => p.Source, Resources.Ticket_Source);

        /// <summary>
        /// One of the two properties with a public setter; SetProperty goes through the framework,
        /// and the 255-character rule in AddBusinessRules applies to it.
        /// </summary>
        public string Source
        {
            get { return ReadProperty(SourceProperty); }
            set { SetProperty(SourceProperty, value); }
        }

        private static readonly IPropertyInfo<string> DescriptionProperty =
            RegisterProperty<string>(p => p.Description, Resources.Ticket_Description);

        public string Description
        {
            get { return ReadProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        private static readonly IPropertyInfo<string> NumberProperty =
            RegisterProperty<string>(p => p.Number, Resources.Ticket_Number);

        public string Number
        {
            get { return ReadProperty(NumberProperty); }
        }

        /// <summary>
        /// Registered without a caption resource; the internal setter means only code in this
        /// assembly can change it after loading.
        /// </summary>
        private static readonly IPropertyInfo<int> IDTicketExternalProperty =
            RegisterProperty<int>(p => p.IDTicketExternal);

        public int IDTicketExternal
        {
            get { return ReadProperty(IDTicketExternalProperty); }
            internal set { SetProperty(IDTicketExternalProperty, value); }
        }

        /// <summary>
        /// Filled by Create from DateTimeSupport.CESTNow and flagged Insert(false)/Update(false),
        /// the same as ObjectDescription.
        /// </summary>
        private static readonly IPropertyInfo<DateTime> CreateTimeProperty =
            RegisterProperty<DateTime>(p => p.CreateTime, Resources.Ticket_CreateTime, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));

        public DateTime CreateTime
        {
            get { return ReadProperty(CreateTimeProperty); }
        }

        private static readonly IPropertyInfo<int> IDProjectProperty =
            RegisterProperty<int>(p => p.IDProject, Resources.Ticket_ProjectCode);

        public int IDProject
        {
            get { return ReadProperty(IDProjectProperty); }
        }

        /// <summary>
        /// Computed on each read and not registered as a property, so the framework does not track
        /// or store it; Int32.MinValue in IDProject counts as "no project" and gives an empty
        /// string.
        /// </summary>
        public string ProjectCode
        {
            get
            {
                if (IDProject != Int32.MinValue)
                {
                    // Looks up the dial registered under "ProjectX" and takes the entry whose ID
                    // matches; First throws InvalidOperationException when no entry matches, e.g.
                    // IDProject 7 with no entry 7. A dial of another type fails the cast.
                    return ((ProjectDial)ToolSupport.GetDial("ProjectX")).First(p => p.ID == IDProject).Code;
                }
                else return String.Empty;
            }
        }

        #endregion

        #region Validation rules

        /// <summary>
        /// Type and owner must be given, and the three text fields are capped at 255, 4000 and 50
        /// characters; Create runs these rules once its values are loaded.
        /// </summary>
        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(ValueRequired<int>, IDTicketTypeProperty);
            ValidationRules.AddRule(ValueRequired<int>, IDOwnerProperty);
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(SourceProperty, 255));
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(DescriptionProperty, 4000));
            ValidationRules.AddRule(StringMaxLength, new MaxLengthRuleArgs(NumberProperty, 50));
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Static, so one counter serves every ticket in the process; it starts at 0 and only ever
        /// decreases, so placeholder IDs go -1, -2, -3 and never clash with each other.
        /// </summary>
        private static int _lastNewIDTicket;

        /// <summary>
        /// Factory method. Creates a new <see cref="TicketInfo"/> object.
        /// </summary>
        /// <returns>A reference to the newly created object.</returns>
        public static TicketInfo New()
        {
            // Builds the object without calling Create, so no placeholder ID, creation time or
            // rule check is applied; properties keep their defaults.
            return new TicketInfo();
        }

        /// <summary>
        /// Factory method. Creates a new <see cref="TicketInfo"/> object.
        /// </summary>
        /// <returns>A reference to the newly created object.</returns>
        public static TicketInfo New(int idTicketType, int idOwner, int idObject, string objectDescription, string source, string description, int idProject)
        {
            // Packs the arguments into a serializable Criteria so the same values can travel
            // through DataPortal when not running on the server.
            return New(new Criteria(idTicketType, idOwner, idObject, objectDescription, source, description, idProject));
        }

        /// <summary>
        /// Factory method. Creates a new <see cref="TicketInfo"/> object.
        /// </summary>
        /// <param name="criteria">The criteria.</param>
        /// <returns>A reference to the newly created object.</returns>
        private static TicketInfo New(Criteria criteria)
        {
            // On the server the object is built and filled in-process; elsewhere DataPortal.Create
            // carries the criteria, and the DataPortalCreate override casts them back and calls
            // the same Create.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var item = new TicketInfo();
                item.Create(criteria);

                return item;
            }
            else
                return DataPortal.Create<TicketInfo>(criteria);
        }

        /// <summary>
        /// Factory method. Loads a <see cref="TicketInfo"/> object, based on given parameters.
        /// </summary>
        /// <param name="idTicket">The id item.</param>
        /// <returns>A reference to the fetched object.</returns>
        public static TicketInfo Get(int idTicket)
        {
            // Wraps the ID in FetchCriteria so it can take the same server-or-portal route as
            // creation.
            return Get(new FetchCriteria(idTicket));
        }

        /// <summary>
        /// Factory method. Loads a <see cref="TicketInfo"/> object, based on given parameters.
        /// </summary>
        /// <param name="criteria">The fetch criteria.</param>
        /// <returns>A reference to the fetched object.</returns>
        private static TicketInfo Get(FetchCriteria criteria)
        {
            // Same branch as in New: a direct Fetch on the server, otherwise DataPortal.Fetch,
            // which ends in DataPortalFetch and the private Fetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var item = new TicketInfo();
                item.Fetch(criteria);

                return item;
            }
            else
                return DataPortal.Fetch<TicketInfo>(criteria);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new <see cref="TicketInfo"/> object.
        /// </summary>
        private TicketInfo()
        {
        }

        /// <summary>
        /// Used by serialization to create a copy of the reference object.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The serialization context.</param>
        private TicketInfo(SerializationInfo info, StreamingContext context)
                : base(info, context)
        {
        }

        #endregion

        #region Criteria

        /// <summary>
        /// Holds the creation inputs in registered properties so they survive serialization; the
        /// private setters use LoadProperty, and values are only set in the constructor.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            public Criteria(int idTicketType, int idOwner, int idObject, string objectDescription, string source, string description, int idProject)
                : base()
            {
                IDTicketType = idTicketType;
                IDOwner = idOwner;
                IDObject = idObject;
                ObjectDescription = objectDescription;
                Source = source;
                Description = description;
                IDProject = idProject;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            private static readonly IPropertyInfo<int> IDTicketTypeProperty =
                RegisterProperty<int>(p => p.IDTicketType);
            
            public int IDTicketType
            {
                get { return ReadProperty(IDTicketTypeProperty); }
                private set { LoadProperty(IDTicketTypeProperty, value); }
            }

            private static readonly IPropertyInfo<int> IDOwnerProperty =
                RegisterProperty<int>(p => p.IDOwner);

            public int IDOwner
            {
                get { return ReadProperty(IDOwnerProperty); }
                private set { LoadProperty(IDOwnerProperty, value); }
            }

            private static readonly IPropertyInfo<int> IDObjectProperty =
                RegisterProperty<int>(p => p.IDObject);

            public int IDObject
            {
                get { return ReadProperty(IDObjectProperty); }
                private set { LoadProperty(IDObjectProperty, value); }
            }

            private static readonly IPropertyInfo<string> ObjectDescriptionProperty =
                RegisterProperty<string>(p => p.ObjectDescription);

            public string ObjectDescription
            {
                get { return ReadProperty(ObjectDescriptionProperty); }
                private set { LoadProperty(ObjectDescriptionProperty, value); }
            }

            private static readonly IPropertyInfo<string> SourceProperty =
                RegisterProperty<string>(p => p.Source);

            public string Source
            {
                get { return ReadProperty(SourceProperty); }
                private set { LoadProperty(SourceProperty, value); }
            }

            private static readonly IPropertyInfo<string> DescriptionProperty =
                RegisterProperty<string>(p => p.Description);

            public string Description
            {
                get { return ReadProperty(DescriptionProperty); }
                private set { LoadProperty(DescriptionProperty, value); }
            }

            private static readonly IPropertyInfo<int> IDProjectProperty =
                RegisterProperty<int>(p => p.IDProject);

            public int IDProject
            {
                get { return ReadProperty(IDProjectProperty); }
                private set { LoadProperty(IDProjectProperty, value); }
            }
        }

        #endregion

        #region FetchCriteria

        /// <summary>
        /// Carries only the ticket ID to the fetch; like Criteria it is serializable so it can pass
        /// through the data portal.
        /// </summary>
        [Serializable]
        private class FetchCriteria : CriteriaBase<FetchCriteria>
        {
            public FetchCriteria(int idTicket)
                : base()
            {
                IDTicket = idTicket;
            }

            private FetchCriteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }

            private static readonly IPropertyInfo<int> IDTicketProperty =
                RegisterProperty<int>(p => p.IDTicket);

            public int IDTicket
            {
                get { return ReadProperty(IDTicketProperty); }
                private set { LoadProperty(IDTicketProperty, value); }
            }
        }

        #endregion

        #region Data Access

        private void Create(Criteria criteria)
        {
            // Prefix decrement changes the shared counter before the value is read, so the first
            // ticket created gets -1, not 0.
            LoadProperty(IDTicketProperty, --_lastNewIDTicket);
            LoadProperty(IDTicketTypeProperty, criteria.IDTicketType);
            LoadProperty(IDOwnerProperty, criteria.IDOwner);
            LoadProperty(IDObjectProperty, criteria.IDObject);
            LoadProperty(ObjectDescriptionProperty, criteria.ObjectDescription);
            LoadProperty(SourceProperty, criteria.Source);
            LoadProperty(DescriptionProperty, criteria.Description);
            // Creation time is stamped here from DateTimeSupport.CESTNow rather than taken from
            // the criteria, so callers cannot supply it.
            LoadProperty(CreateTimeProperty, DateTimeSupport.CESTNow);
            LoadProperty(IDProjectProperty, criteria.IDProject);

            // check all object rules and property rules
            ValidationRules.CheckRules();
        }

        private void Fetch(FetchCriteria criteria)
        {
            // Loads the record through the "pTicketInfo_S" procedure using the fetch criteria.
            base.Fetch("pTicketInfo_S", criteria);

            // Marks the object as not new, so the loaded values are not taken as pending changes
            // and an unchanged ticket skips saving.
            MarkOld();
        }

        /// <summary>
        /// Public entry to saving; a clean object returns at once without touching the database.
        /// </summary>
        public void Update()
        {
            if (!IsDirty)
                return;

            base.Update("pTicketInfo_IU");

            // After a save the object counts as existing and clean, so calling Update again
            // without changes is a no-op.
            MarkOld();
        }

        protected override void DataPortalCreate(object criteria)
        {
            // The portal hands criteria as object; anything other than Criteria fails this cast
            // with InvalidCastException.
            Create((Criteria)criteria);
        }

        protected override void DataPortalFetch(object criteria)
        {
            // Same cast rule as DataPortalCreate, here for FetchCriteria.
            Fetch((FetchCriteria)criteria);
        }

        protected override void DataPortalUpdate()
        {
            // Wraps the save in a transaction scope from the service provider; Complete is reached
            // only if Update returns normally, so when Update throws, the scope is disposed
            // without being completed.
            using (var ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();

                ctx.Complete();
            }
        }

        #endregion
    }
}
