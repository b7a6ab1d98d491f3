namespace VELVITO.Library.Core
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;

	using AvalancheX;
	using AvalancheX.Data;
	using AvalancheX.Security;
	using AvalancheX.Business;
	using AvalancheX.Transport.Client;
	using AvalancheX.Business.FieldManager;

    using BRATEREX.B2C.Contracts.Common;

    using VELVITO.Library.B2B;
    using VELVITO.Library.Common;

    /// <summary>
    /// Represents a business base class for <see cref="ContactB2COperationLog">objects</see>.
    /// </summary>
    /// <remarks /> 
    /// <related type="Article" href="">How to retrieve business objects for <em>ContactB2COperationLog</em></related>  
    [Serializable]
    public sealed class ContactB2COperationLog : BusinessBase<ContactB2COperationLog>
    {
        #region Business Methods

        /// <summary>
        /// The identifier of the current reference for the data mapping of the database fields/>.
        /// </summary>
        /// <remarks />
        private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

        /// <summary>
        /// id contact
        /// </summary>
        /// <remarks />
        public int IDContact
        {
            get
            {
                return ReadProperty(IDContactProperty);
            }
        }



		/// <summary>
        /// The identifier of the current reference for the data mapping of the database fields/>.
        /// </summary>
        /// <remarks />
        private static IPropertyInfo<B2COperationInfoCollection> OperationInfoCollectionProperty = RegisterProperty<B2COperationInfoCollection>(p => p.OperationInfoCollection);

        /// <summary>
        /// operation info collection
        /// </summary>
        /// <remarks />
        public B2COperationInfoCollection OperationInfoCollection
        {
            get
            {
                return ReadProperty(OperationInfoCollectionProperty);
            }
        }

        #endregion

        #region Factory Methods

        /// <summary>
        /// Gets a business object.
        /// </summary>
        /// <param name="callback">The data-portal result callback handler.</param>
        /// <param name="idContact">The <em>IDContact</em> parameter of the <em>ContactB2COperationLog</em> dataobject to create a business object for</param>
        /// <param name="idObject">The <em>IDObject</em> parameter of the <em>ContactB2COperationLog</em> dataobject to create a business objects for</param>
        /// <remarks />
        public static void Get(EventHandler<DataPortalResult<ContactB2COperationLog>> callback, int idContact, int idObject)
        {
            // The callback form always goes through the data portal, even on the client, unlike
            // the synchronous Get below.
            DataPortal.BeginFetch<ContactB2COperationLog>(new Criteria(idContact, idObject), callback);
        }

        /// <summary>
        /// Gets a business object.
        /// </summary>
        /// <param name="idContact">The <em>IDContact</em> parameter of the <em>ContactB2COperationLog</em> dataobject to create a business object for</param>
        /// <param name="idObject">The <em>IDObject</em> parameter of the <em>ContactB2COperationLog</em> dataobject to create a business object for</param>
        /// <returns>A reference to the business object that was created.</returns>
        /// <remarks />
        public static ContactB2COperationLog Get(int idContact, int idObject)
        {
            return Get(new Criteria(idContact, idObject));
        }

        /// <summary>
        /// Gets a business object.
        /// </summary>
        /// <param name="criteria">The criteria object containing the parameters of the business object to create.</param>
        /// <returns>A reference to the business object that was created.</returns>
        /// <remarks />
        private static ContactB2COperationLog Get(Criteria criteria)
        {
            // On the client the object fetches itself in-process; elsewhere the data portal
            // performs the fetch, which ends in DataPortalFetch and then the same Fetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                ContactB2COperationLog contactB2COperationLog = new ContactB2COperationLog();
                contactB2COperationLog.Fetch(criteria);
                return contactB2COperationLog;
            }

            return DataPortal.Fetch<ContactB2COperationLog>(criteria);
        }

        /// <summary>
        /// Gets a business object.
        /// </summary>
        /// <param name="idContact">The <em>IDContact</em> parameter of the <em>ContactB2COperationLog</em> dataobject to create a business object for</param>
        /// <param name="idObject">The <em>IDObject</em> parameter of the <em>ContactB2COperationLog</em> dataobject to create a business object for</param>
        /// <returns>A reference to the business object that was created.</returns>
        /// <remarks />
        public static System.Threading.Tasks.Task<ContactB2COperationLog> GetAsync(int idContact, int idObject)
        {
            return GetAsync(new Criteria(idContact, idObject));
        }

        /// <summary>
        /// Gets a business object.
        /// </summary>
        /// <param name="criteria">The criteria object containing the parameters of the business object to create.</param>
        /// <returns>A reference to the business object that was created.</returns>
        /// <remarks />
        private static Task<ContactB2COperationLog> GetAsync(Criteria criteria)
        {
            // On the client the fetch runs on a thread-pool task, because Fetch blocks on the
            // remote call and must not hold the caller's thread.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
	            return System.Threading.Tasks.Task.Run(() => 
				{
		            ContactB2COperationLog contactB2COperationLog = new ContactB2COperationLog();
		            contactB2COperationLog.Fetch(criteria);
		            return contactB2COperationLog;
				});

            // Outside the client the data portal's own asynchronous fetch is returned as is.
            return DataPortal.FetchAsync<ContactB2COperationLog>(criteria);
        }

		#endregion

		#region Constructors

		/// <summary>
		/// Prevents a default instance of <see cref="ContactB2COperationLog"/> from being created externally.
		/// </summary>
		/// <remarks />
		ContactB2COperationLog()
		{
			/* Empty on purpose. */ 
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ContactB2COperationLog"/> class. 
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> object which holds the serialized data for the object.</param>
		/// <param name="context">The <see cref="StreamingContext"/> object which describes the context of the serialized stream.</param>
		/// <remarks />
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2245:DoNotAssignStaticFromInstanceMembers", MessageId = "AvalancheX.Business.ManagedObjectBase`1.RegisterProperty<AvalancheX.Business.FieldManager.ISerializableFieldInfo>(System.Linq.Expressions.Expression`1<System.Func`2<!0,System.Object>>,System.String,System.String,AvalancheX.Business.FieldManager.IPropertyMetadata[])")]
		private ContactB2COperationLog (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			:
			base(info, context)
        {
			/* Empty on purpose. */ 
        }

        #endregion

        #region Data Access

        /// <summary>
        /// Loads a <see cref="ContactB2COperationLog"/> object from the database based on the supplied criteria.
        /// </summary>
        /// <param name="criteria">The <see cref="Criteria"/> object containing the parameters of the object to load.</param>
        /// <remarks />
        private void Fetch(Criteria criteria)
        {
			// Builds a fresh API client per fetch, with key and base address read from
			// configuration.
			BRATEREX.B2C.API.ContactClient B2CAPIContact = GetB2CAPIContactClient();

            // A single criterion: look up the partner identifier stored under the B2C.IDCONTACT
            // key for this contact.
            List<Tuple<string, string>> partnerIDFilter = new List<Tuple<string, string>>(1);
            partnerIDFilter.Add(Tuple.Create("B2C.IDCONTACT", criteria.IDContact.ToString()));

            // Pobierz Code kontrahenta B2C
            String idContactB2C = ObjectB2BPartnerIDCollection.Get(partnerIDFilter, ObjectB2BPartnerIDSelectMode.OBJECTID, false, true).FirstOrDefault(i => i.IDObject == criteria.IDContact)?.Value ?? String.Empty;
            // An absent or empty B2C code becomes int.MinValue, which later means "no remote
            // call". A non-numeric code makes int.Parse throw and the whole fetch fails.
            var idContactB2CValue = String.IsNullOrEmpty(idContactB2C) ? int.MinValue : int.Parse(idContactB2C);

			String idOwner = ApplicationContext.User.Identity.IDOwner.ToString();
			// int.MinValue for IDObject means no particular object was asked for, so the remote
			// service is told not to use ticket sources.
			bool isUseTicketSource = criteria.IDObject != int.MinValue;	
			
			// The local objects supply both the identifier list sent to the service and the names
			// used below as ticket sources.
			Tuple<Int32, String>[] objects = GetObjects(criteria.IDContact, criteria.IDObject);

			String[] idObjectArray = objects.Select(i => i.Item1.ToString()).ToArray();
      
			// Settings.GPDMode picks which menu the remote service reports operations for.
			String idMenu = Settings.GPDMode ? "GPD" : "TYRESERVICE";

			// jeżeli kontrahent ma kod b2c
			BRATEREX.B2C.Contracts.Common.TaskLink[] log = idContactB2CValue != int.MinValue ? B2CAPIContact.GetOperationListAsync(idContactB2CValue, idOwner, isUseTicketSource, idObjectArray, idMenu, String.Empty).Result : Array.Empty<BRATEREX.B2C.Contracts.Common.TaskLink>();

			// Wpisuje typ zgłoszenia, nie jest to właśnie elegancke
			foreach (BRATEREX.B2C.Contracts.Common.TaskLink infoItem in log)
			{
				// Labels each remote entry with the name of the local object whose identifier
				// matches its B2BID.
				Int32 idSource;
				// A B2BID that is not an integer is treated as int.MinValue, so that entry keeps
				// its TicketSource unchanged.
				Int32 idReference = (Int32.TryParse(infoItem.B2BID, out idSource)) ? idSource : int.MinValue;
				// If several objects share an identifier, the first one wins; with no match the
				// result is null.
				Tuple<Int32, String> objectItem = idReference != int.MinValue ? objects.FirstOrDefault(i => i.Item1 == idReference) : default(Tuple<Int32, String>);

				if(objectItem != null)
				{
					infoItem.TicketSource = objectItem.Item2;
				}
			}

			// Properties are loaded only after the log is complete, and MarkOld flags the object
			// as fetched rather than new.
			LoadProperty(IDContactProperty, criteria.IDContact);
            LoadProperty(OperationInfoCollectionProperty, B2COperationInfoCollection.Get(log));

			MarkOld();
        }

	  
        private BRATEREX.B2C.API.ContactClient GetB2CAPIContactClient()
        {
			BRATEREX.B2C.API.ContactClient B2CAPIContact = new BRATEREX.B2C.API.ContactClient();
			// Missing configuration values reach the client as given; nothing here checks them.
			B2CAPIContact.APIKey = ApplicationContext.ConfigurationManager.GetValue<String>("VECTONB2CAPIKey");
			B2CAPIContact.BaseUrl = ApplicationContext.ConfigurationManager.GetValue<String>("VECTONB2CAPIBaseUrl");

            return B2CAPIContact;
        }
		
		/// <summary>
		/// Returns identifier and name pairs from pContactB2COperationLog_S, limited to the current
		/// user's owner.
		/// </summary>
		private Tuple<Int32, String>[] GetObjects(Int32 idContact, Int32 idObject)
		{
			IPersister persister = AvalancheX.Services.ServiceProvider.GetService<IPersister>();
			
			// Name is mapped as a string of up to 255 characters.
			DataMapping[] map = {
				new DataMapping("IDObject", typeof(int)),
				new DataMapping("Name", (OutputMapping)(typeof(string), 255))
			};

			DataMap param = new DataMap(3)
			{
				{ "IDContact", idContact },
				{ "IDObject", idObject },
				{ "IDOwner", AvalancheX.ApplicationContext.User.Identity.IDOwner }
			};

			IEnumerable<DataMap> result = persister.Fetch("pContactB2COperationLog_S", map, param);
			
			// The casts assume both columns are non-null; a null IDObject throws.
			return result.Select(i => Tuple.Create( (int)i["IDObject"], (string)i["Name"])).ToArray();
		}

		#endregion

        #region Data Access Partial Methods

		/// <summary>
        /// Called from the data portal to transfer information from browser to host or host to browser.
        /// </summary>
        /// <param name="criteria">The criteria to pass through to the fetch/update method.</param>
        /// <remarks />
        protected override void DataPortalFetch(object criteria)
        {
			Fetch((Criteria) criteria);
        }

      #endregion

        #region Nested Types

		/// <summary>
        /// Represents the criteria object of the <see cref="ContactB2COperationLog"/> class.
        /// </summary>
        /// <remarks />
        [Serializable]
		sealed class Criteria : CriteriaBase<Criteria>
        {
			
			/// <summary>
			/// The identifier of the current reference for the data mapping of the database fields/>.
			/// </summary>
			/// <remarks />
			private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);

            /// <summary>
            /// Gets the data mapped to the database field.
            /// </summary>
            /// <remarks />
            public int IDContact
            {
                get 
                { 
					return ReadProperty(IDContactProperty); 
                }
				private set 
                { 
					LoadProperty(IDContactProperty, value); 
                }
            }

			/// <summary>
			/// The identifier of the current reference for the data mapping of the database fields/>.
			/// </summary>
			/// <remarks />
			private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);

            /// <summary>
            /// Gets the data mapped to the database field.
            /// </summary>
            /// <remarks />
            public int IDObject
            {
                get 
                { 
					return ReadProperty(IDObjectProperty); 
                }
				private set 
                { 
					LoadProperty(IDObjectProperty, value); 
                }
            }
            
            /// <summary>
            /// Both identifiers are fixed at construction; the setters are private.
            /// </summary>
            public Criteria(int idContact, int idObject)
            {
				IDContact = idContact;
				IDObject = idObject;
            }
            
            /// <summary>
			/// Initializes a new instance of the <see cref="Criteria"/> class. 
			/// </summary>
			/// <param name="info">The <see cref="SerializationInfo"/> object which holds the serialized data for the object.</param>
			/// <param name="context">The <see cref="StreamingContext"/> object which describes the context of the serialized stream.</param>
			/// <remarks />
			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				:
				base(info, context)
            {
				/* Empty on purpose. */
            }
        }

		#endregion
    }
}
