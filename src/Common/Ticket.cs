/*
 * Ticket is a business object whose static factories either call Create or Fetch directly when
 * already running on the server, or send the same criteria through DataPortal, which reaches them
 * via DataPortalCreate or DataPortalFetch. Create fills properties from a Criteria object and
 * gives each unsaved ticket a distinct negative ID from a process-wide counter. Fetch loads a row
 * either by ID or by type and external ID. Each ticket holds a TaskCollection that is loaded with
 * it and saved after it. DataPortalUpdate runs Update inside a transaction scope, and Update
 * derives the base-36 Number for a new ticket after the save call.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Common
{
    [Serializable]
    [RunLocal(default(DataPortalOperation))]
    public class Ticket : BusinessBase<Ticket>
    {
        /// <summary>
        /// Marked as the key and has no setter, so the value changes only through LoadProperty in
        /// Create or through the base Fetch call.
        /// </summary>
        protected static readonly IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket, new Key());
        public int IDTicket
        {
            get { return ReadProperty(IDTicketProperty); }
        }

        protected static readonly IPropertyInfo<int> IDTicketTypeProperty = RegisterProperty<int>(p => p.IDTicketType, Resources.Ticket_IDTicketType);
        public int IDTicketType
        {
            get { return ReadProperty(IDTicketTypeProperty); }
        }

        protected static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner, Resources.Ticket_IDOwner);
        public int IDOwner
        {
            get { return ReadProperty(IDOwnerProperty); }
            // The owner can be assigned only while IsNew is true; otherwise any assignment throws
            // NotSupportedException, even with the same value.
            set
            {
                if (!IsNew)
                    throw new NotSupportedException("IDOwner cannot be modified on saved object.");
                SetProperty(IDOwnerProperty, value);
            }
        }

        protected static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject, Resources.Ticket_IDObject);
        public int IDObject
        {
            get { return ReadProperty(IDObjectProperty); }
            set { SetProperty(IDObjectProperty, value); }
        }

        private static readonly IPropertyInfo<string> NumberProperty = RegisterProperty<string>(p => p.Number, Resources.Ticket_Number);
        public string Number
        {
            get { return ReadProperty(NumberProperty); }
            set { SetProperty(NumberProperty, value); }
        }

        private static readonly IPropertyInfo<string> SourceProperty = RegisterProperty<string>(p => p.Source, Resources.Ticket_Source);
        public string Source
        {
            get { return ReadProperty(SourceProperty); }
            set { SetProperty(SourceProperty, value); }
        }

        protected static readonly IPropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, Resources.Ticket_Description);
        public string Description
        {
            get { return ReadProperty(DescriptionProperty); }
            set { SetProperty(DescriptionProperty, value); }
        }

        /// <summary>
        /// There is no setter: Create stamps the value from DateTimeSupport.CESTNow, and a fetched
        /// ticket keeps the value that was loaded.
        /// </summary>
        private static readonly IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, Resources.Operation_CreateTime, new IPropertyMetadata[] { new Insert(false), new Update(false) });
        public DateTime CreateTime
        {
            get { return ReadProperty(CreateTimeProperty); }
        }

        private static readonly IPropertyInfo<int> IDTicketExternalProperty = RegisterProperty<int>(p => p.IDTicketExternal);
        public int IDTicketExternal
        {
            get { return ReadProperty(IDTicketExternalProperty); }
            set { SetProperty(IDTicketExternalProperty, value); }
        }

        private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
        public int IDProject
        {
            get { return ReadProperty(IDProjectProperty); }
            set { SetProperty(IDProjectProperty, value); }
        }

        /// <summary>
        /// Read-only child collection: Create builds it with the temporary negative ID, Fetch loads
        /// it for the stored ID, and Update saves it after the ticket.
        /// </summary>
        protected static readonly IPropertyInfo<TaskCollection> TaskCollectionProperty = RegisterProperty<TaskCollection>(p => p.TaskCollection);
        public TaskCollection TaskCollection
        {
            get { return ReadProperty(TaskCollectionProperty); }
        }

        /// <summary>
        /// Only these two optional keys are read, and each value is cast to string, so a key
        /// holding another type throws InvalidCastException; missing keys leave Source and
        /// Description unchanged.
        /// </summary>
        public virtual void Init(Dictionary<string,object> parameters)
        {
            if(parameters.ContainsKey("TicketSource"))
                Source = ((string)parameters["TicketSource"]);

            if (parameters.ContainsKey("TicketDescription"))
               Description = ((string)parameters["TicketDescription"]);
        }

        public virtual void ReInit(Dictionary<string, object> parameters)
        {
            
        }

        /// <summary>
        /// Writes the base-36 digits least significant first and pads the result to six characters
        /// with '0'. For example, 71 gives "1Z" from FromDecimal, which is reversed to "Z1" and
        /// padded to "Z10000". IDs of zero or below give "000000". IDs of 36^6 or more give more
        /// than six characters, because PadRight never truncates.
        /// </summary>
        public static String GetTicketNumberFromID(int idTicket)
        {
            string number = new String(NumericalSystemConverter.FromDecimal(idTicket, 36).Reverse().ToArray());
            return number.PadRight(6, '0');
        }

        /// <summary>
        /// Reverses GetTicketNumberFromID: trailing padding is trimmed, the digits are put back
        /// into most-significant-first order and parsed in base 36, so "Z10000" gives 71. Trimming
        /// removes only padding, because the last character of an unpadded number is the most
        /// significant digit, which FromDecimal never makes '0'. An all-zero number trims to an
        /// empty string, and ToDecimal throws on that.
        /// </summary>
        public static int GetIDFromTicketNumber(string number)
        {
            return NumericalSystemConverter.ToDecimal(new String(number.TrimEnd(new char[] { '0' }).Reverse().ToArray()), 36);
        }

        /// <summary>
        /// These rules are evaluated by ValidationRules.CheckRules at the end of Create.
        /// </summary>
        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule<int>(CommonRules.ValueRequired, IDTicketTypeProperty);
            ValidationRules.AddRule<int>(CommonRules.ValueRequired, IDOwnerProperty);
        }

        /// <summary>
        /// Both branches end in Create with the same Criteria. On the server it is called directly;
        /// elsewhere DataPortal.Create reaches it through DataPortalCreate.
        /// </summary>
        public static Ticket New(int idTicketType, int idOwner, int idObject, string source, string description, int idTicketExternal, int idProject)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var item = new Ticket();
                item.Create(new Criteria(idTicketType, idOwner, idObject, source, description, idTicketExternal, idProject));
                return item;
            }

            return DataPortal.Create<Ticket>(new Criteria(idTicketType, idOwner, idObject, source, description, idTicketExternal, idProject));
        }

        public static Ticket Get(int idTicket)
        {
            return Get(new FetchCriteria(idTicket));
        }

        public static Ticket Get(int idTicketType, int idTicketExternal)
        {
            return Get(new FetchCriteria(idTicketType, idTicketExternal));
        }

        /// <summary>
        /// Shared by both public Get overloads. Like New, it calls Fetch directly on the server and
        /// otherwise goes through DataPortal.Fetch, which calls DataPortalFetch.
        /// </summary>
        private static Ticket Get(FetchCriteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var item = new Ticket();
                item.Fetch(criteria);
                return item;
            }

            return DataPortal.Fetch<Ticket>(criteria);
        }

        /// <summary>
        /// Protected, so instances come from New, Get or subclasses; the constructor below is used
        /// when the object is deserialized.
        /// </summary>
        protected Ticket() { }

        protected Ticket(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        protected virtual void Create(Criteria criteria)
        {
            // The static counter is decremented before use, so the first ticket created in the
            // process gets -1 and the next gets -2, which keeps unsaved tickets apart from each
            // other.
            LoadProperty(IDTicketProperty, --_lastNewIDTicket);
            LoadProperty(IDTicketTypeProperty, criteria.IDTicketType);
            LoadProperty(IDOwnerProperty, criteria.IDOwner);
            LoadProperty(IDObjectProperty, criteria.IDObject);
            LoadProperty(SourceProperty, criteria.Source);
            LoadProperty(DescriptionProperty, criteria.Description);

            LoadProperty(CreateTimeProperty, DateTimeSupport.CESTNow);

            LoadProperty(IDTicketExternalProperty, criteria.IDTicketExternal);
            LoadProperty(IDProjectProperty, criteria.IDProject);

            // The collection is built after IDTicket is loaded because it receives that temporary
            // ID; Update later assigns the ticket's ID to the collection again.
            LoadProperty(TaskCollectionProperty, TaskCollection.New(IDTicket));

            // Rules are checked last so they see every loaded value.
            ValidationRules.CheckRules();
        }

        /// <summary>
        /// Shared by all Ticket instances in the process and never reset, so temporary IDs keep
        /// decreasing for as long as the process runs.
        /// </summary>
        private static int _lastNewIDTicket = 0;
		
		protected virtual void Fetch(FetchCriteria criteria)
		{
			DataMap map = new DataMap();
            // Int32.MinValue marks "no ID" and is set by the type-and-external FetchCriteria
            // constructor; in that case the row is looked up by that pair instead.
            if (criteria.IDTicket != Int32.MinValue)
                map.Add("IDTicket", criteria.IDTicket);
            else
            {
                map.Add("IDTicketType", criteria.IDTicketType);
                map.Add("IDTicketExternal", criteria.IDTicketExternal);
            }
			
			Fetch("pTicket_S", map);
			// This runs after the row load because it uses the IDTicket that the load produced.
			LoadProperty(TaskCollectionProperty, TaskCollection.Get(IDTicket, Int32.MinValue));

			MarkOld();
		}

        public virtual void Update()
        {
            // Nothing is written when neither the ticket nor its children have changes.
            if (!IsDirty)
                return;

            // The ticket row is written only when its own properties changed; if only the task
            // collection is dirty, the row is skipped and only the collection is saved.
            if (IsSelfDirty)
            {
                Update("pTicket_IU", -1, true);
            }

            // IsNew is checked after the save call, so Number and the collection's IDTicket are
            // computed from whatever IDTicket holds at that point. This happens before
            // TaskCollection.Update so the collection's save sees that ID.
            if (IsNew)
            {
                Number = GetTicketNumberFromID(IDTicket);
                TaskCollection.IDTicket = IDTicket;
            }

			// The collection is saved whenever the ticket is dirty, whether or not the ticket row
			// was written.
			TaskCollection.Update();
            
            MarkOld();
        }

		/// <summary>
		/// Carries the creation arguments through DataPortal to Create; the setters are private, so
		/// the constructor fixes every value.
		/// </summary>
		[Serializable]
		protected class Criteria : CriteriaBase<Criteria>
		{
			private static readonly IPropertyInfo<int> IDTicketTypeProperty = RegisterProperty<int>(p => p.IDTicketType);
			public int IDTicketType
			{
				get { return ReadProperty(IDTicketTypeProperty); }
				private set { LoadProperty(IDTicketTypeProperty, value); }
			}

            private static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
            public int IDOwner
            {
                get { return ReadProperty(IDOwnerProperty); }
                private set { LoadProperty(IDOwnerProperty, value); }
            }

            private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
            public int IDObject
            {
                get { return ReadProperty(IDObjectProperty); }
                private set { LoadProperty(IDObjectProperty, value); }
            }

            private static readonly IPropertyInfo<string> SourceProperty = RegisterProperty<string>(p => p.Source);
            public string Source
            {
                get { return ReadProperty(SourceProperty); }
                private set { LoadProperty(SourceProperty, value); }
            }

            private static readonly IPropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description);
            public string Description
            {
                get { return ReadProperty(DescriptionProperty); }
                private set { LoadProperty(DescriptionProperty, value); }
            }

            private static readonly IPropertyInfo<int> IDTicketExternalProperty = RegisterProperty<int>(p => p.IDTicketExternal);
            public int IDTicketExternal
			{
				get { return ReadProperty(IDTicketExternalProperty); }
                private set { LoadProperty(IDTicketExternalProperty, value); }
            }

            private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
            public int IDProject
            {
                get { return ReadProperty(IDProjectProperty); }
                private set { LoadProperty(IDProjectProperty, value); }
            }

            public Criteria(int idTicketType, int idOwner, int idObject, string source, string description, int idTicketExternal, int idProject)
			{
				IDTicketType = idTicketType;
                IDOwner = idOwner;
                IDObject = idObject;
                Source = source;
                Description = description;
                IDTicketExternal = idTicketExternal;
                IDProject = idProject;
			}
			
			protected Criteria(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{ }
		}
		
		/// <summary>
		/// Holds either a ticket ID or a type and external ID pair. The unused fields are filled
		/// with Int32.MinValue, and Fetch tests IDTicket against that value to choose the lookup.
		/// </summary>
		[Serializable]
		protected class FetchCriteria : CriteriaBase<FetchCriteria>
		{
			private static readonly IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket);
			public int IDTicket
			{
				get { return ReadProperty(IDTicketProperty); }
				private set { LoadProperty(IDTicketProperty, value); }
			}
			
			private static readonly IPropertyInfo<int> IDTicketTypeProperty = RegisterProperty<int>(p => p.IDTicketType);
			public int IDTicketType
			{
				get { return ReadProperty(IDTicketTypeProperty); }
				private set { LoadProperty(IDTicketTypeProperty, value); }
			}
			
			private static readonly IPropertyInfo<int> IDTicketExternalProperty = RegisterProperty<int>(p => p.IDTicketExternal);
			public int IDTicketExternal
			{
				get { return ReadProperty(IDTicketExternalProperty); }
				private set { LoadProperty(IDTicketExternalProperty, value); }
			}
			
			public FetchCriteria(int idTicket)
                : this(idTicket, Int32.MinValue, Int32.MinValue)
			{ }
			
			public FetchCriteria(int idTicketType, int idTicketExternal)
                : this(Int32.MinValue, idTicketType, idTicketExternal)
			{ }
            
            private FetchCriteria(int idTicket, int idTicketType, int idTicketExternal)
			{
				IDTicket = idTicket;
                IDTicketType = idTicketType;
                IDTicketExternal = idTicketExternal;
			}
			
			private FetchCriteria(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{ }
		}

        /// <summary>
        /// DataPortal passes criteria as object, so any type other than Criteria throws
        /// InvalidCastException here.
        /// </summary>
        protected override void DataPortalCreate(object criteria)
        {
            Create((Criteria)criteria);
        }

        /// <summary>
        /// Any criteria type other than FetchCriteria throws InvalidCastException here.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((FetchCriteria)criteria);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Object is disposed on controlled exit no matter what type of exception")]
		protected override void DataPortalUpdate()
        {
            // Update writes the ticket row and then the task collection, so both writes happen
            // inside this one scope.
            using (ITransactionScope scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
                {
                    Update();
                    // mark self complete, preventing implicit rollback
                    scope.Complete();
                }
        }
    }
}
