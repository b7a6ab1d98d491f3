namespace VELVITO.Library.Core
{
    using System;

    using AvalancheX;
    using AvalancheX.Data;
    using AvalancheX.Security;
    using AvalancheX.Business;
    using AvalancheX.Transport.Client;
    using AvalancheX.Business.FieldManager;


    /// <summary>
    /// Represents an <em>editable</em> business base class for <see cref="ContactBranch">objects</see>.
    /// </summary>
    /// <remarks /> 
    /// <related type="Article" href="">How to retrieve business objects for <em>ContactBranch</em></related>  
    [Serializable]
    public class ContactBranch : Contact
    {
		#region Validation & Business Rules
  
   		/// <summary>
		/// Adds the business rules and any other validation rules for this object. 
		/// </summary>
		/// <remarks />
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2245:DoNotAssignStaticFromInstanceMembers", MessageId = "AvalancheX.Validation.BusinessRules.AddRule(Microsoft.Usage.CustomMarshalers.RuleHandler,AvalancheX.Business.FieldManager.IPropertyInfo,System.ValueType[])")]
		protected override void AddBusinessRules()
		{
			base.AddBusinessRules();
		}
		
		#endregion

		#region Factory Methods
		
        /// <summary>
        /// Creates a new <see cref="ContactBranch"/> object.
        /// </summary>
        /// <returns>A reference to the created <see cref="ContactBranch"/> object.</returns>
        /// <remarks />       
        public static ContactBranch New()
        {
			// On the client the object is built in-process; otherwise the data portal runs
			// DataPortalCreate, which calls the same Create.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                ContactBranch contactBranch = new ContactBranch();
                contactBranch.Create();
                return contactBranch;
            }
            else
                return DataPortal.Create<ContactBranch>();
        }

		/// <summary>
        /// Loads an existing <see cref="ContactBranch"/> object from the database.
        /// </summary>
		/// <param name="idContact">The <em>IDContact</em> parameter of the <em>ContactBranch</em> dataobject to create a business object for</param>
        /// <returns>A reference to the fetched <see cref="ContactBranch"/> object.</returns>
        /// <remarks />
        public static ContactBranch Get (Int32 idContact)
        {
			return Get(new Criteria(idContact));
        }

		/// <summary>
        /// Loads an existing <see cref="ContactBranch"/> object from the database.
        /// </summary>
		/// <param name="completed">The data-portal result callback handler.</param>
		/// <param name="idContact">The <em>IDContact</em> parameter of the <em>ContactBranch</em> dataobject to create a business object for</param>
        /// <remarks />
        public static void Get (System.EventHandler<DataPortalResult<ContactBranch>> completed, Int32 idContact)
        {
			DataPortal.BeginFetch<ContactBranch>(new Criteria(idContact), completed);
        }

		/// <summary>
        /// Loads an existing <see cref="ContactBranch"/> object from the database.
        /// </summary>
        /// <param name="criteria">The criteria object containing the parameters of the business object to select.</param>
        /// <returns>A reference to the created <see cref="ContactBranch"/> object.</returns>
        /// <remarks />
        private static ContactBranch Get (Criteria criteria)
        {
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
				ContactBranch contactBranch = new ContactBranch();
	            contactBranch.Fetch(criteria);
	            return contactBranch;
            }
            else
                return DataPortal.Fetch<ContactBranch>(criteria);
        }
		
		/// <summary>
        /// Loads an existing <see cref="ContactBranch"/> object from the database.
        /// </summary>
		/// <param name="idContact">The <em>IDContact</em> parameter of the <em>ContactBranch</em> dataobject to load.</param>
        /// <returns>A reference to the fetched <see cref="ContactBranch"/> object.</returns>
        /// <remarks />
        public static System.Threading.Tasks.Task<ContactBranch> GetAsync(Int32 idContact)
        {
            // Always goes through the data portal, even on the client.
            return DataPortal.FetchAsync<ContactBranch>(new Criteria(idContact));
        }
		#endregion
                
		#region Constructors

        /// <summary>
        /// Initializes the static members of the <see cref="ContactBranch"/> class.
        /// </summary>
        /// <remarks />
        static ContactBranch()
        {
			/* Empty on purpose. */
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="ContactBranch"/> class from being created externally.
        /// </summary>
        /// <remarks />
        protected ContactBranch()
        {
			/* Empty on purpose. */
        }

       /// <summary>
		/// Initializes a new instance of the <see cref="ContactBranch"/> class. 
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> object which holds the serialized data for the object.</param>
		/// <param name="context">The <see cref="StreamingContext"/> object which describes the context of the serialized stream.</param>
		/// <remarks />
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2245:DoNotAssignStaticFromInstanceMembers", MessageId = "AvalancheX.Business.ManagedObjectBase`1.RegisterProperty<AvalancheX.Business.FieldManager.ISerializableFieldInfo>(System.Linq.Expressions.Expression`1<System.Func`2<!0,System.Object>>,System.String,System.String,AvalancheX.Business.FieldManager.IPropertyMetadata[])")]
		protected ContactBranch (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			:
			base(info, context)
        {
			/* Empty on purpose. */ 
        }
  		#endregion
  		
		#region Data Access
		
        /// <summary>
        /// Loads default values for the <see cref="ContactBranch"/> object properties.
        /// </summary>
        /// <remarks />
        protected virtual void Create()
        {
			// New contacts get decreasing negative temporary identifiers, so unsaved objects never
			// share one. For example, with the counter at 0 the first new contact gets -1 and the
			// next -2. Update replaces this with the database identifier.
			LoadProperty(Contact.IDContactProperty, --_lastNewIDContact);
			// Every new branch contact starts with object type 1002 and state 1.
			LoadProperty(Contact.IDObjectTypeProperty, (int)ObjectTypes.ContactBranch);
			LoadProperty(Contact.IDStateProperty, (int)ContactStates.Registered);
		
			// Runs the rules at once, so a fresh object already shows which required values are
			// missing.
			ValidationRules.CheckRules();
        }

		/// <summary>
        /// Loads a <see cref="ContactBranch"/> object from the database, based on the given criteria.
        /// </summary>
		/// <param name="criteria">The <see cref="AvalancheX.Business.ICriteria">criteria</see> object containing the parameters of the object to fetch.</param>
        /// <remarks />		
		protected virtual void Fetch(Criteria criteria)
        {
			Fetch("pContactBranch_S", criteria);
			MarkOld();
        }
        
		/// <summary>
		/// Saves the <see cref="Contact ">object</see> to the database.
		/// </summary>
		/// <remarks />
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
		public override void Update()
		{
			// Clean objects are never written, so their Version stays the same.
			if (!IsDirty)
				return;

			// Version is sent as null when it was never loaded, as with a new object; otherwise
			// the loaded value goes to pContactBranch_IU, which may write a new value back into
			// the same map.
			DataMap param = new DataMap(1)
			{
							{ "IDUser", AvalancheX.ApplicationContext.User.Identity.IDUser },
					{ new DataMapping("Version", typeof(Int32)), (FieldManager.FieldHasValue(VersionProperty)) ? Version : (Int32?)null },
			};

			Update("pContactBranch_IU", param);
			
			// Only an insert reads back the generated IDContact, which replaces the negative
			// temporary one from Create.
			if (this.IsNew)
			{
		        LoadProperty(Contact.IDContactProperty, (Int32)param["IDContact"]);
			}
						// The Version returned by the procedure is kept only when it is an Int32,
						// so the next save sends the current value.
						if (param["Version"] is Int32)
			{
				LoadProperty(Contact.VersionProperty, (Int32)param["Version"]);
			}
			
			// After a save the object counts as persisted and clean.
			MarkOld();
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2244:DoNotCallOverridableMethodsInConstructors")]
        internal void DeleteSelf()
        {
		    // Branch contacts cannot be deleted through this class.
		    throw new NotSupportedException();
        }
    
		#endregion

		#region Data Access Partial Methods

        /// <summary>
        /// Creates a new <see cref="ContactBranch"/> object.
        /// </summary>
        /// <param name="criteria">The criteria to pass through to the create method.</param>
        /// <remarks />
        protected override void DataPortalCreate(object criteria)
        {
			Create();
        }

		/// <summary>
        /// Called from the data portal to transfer information from browser to host or host to browser.
        /// </summary>
        /// <param name="criteria">The criteria to pass through to the fetch/update method.</param>
        /// <remarks />
        protected override void DataPortalFetch(object criteria)
        {
			Fetch((Criteria) criteria);
        }

		/// <summary>
        /// Called from the data portal to transfer information from browser to host or host to browser.
        /// </summary>
        /// <remarks />
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        protected override void DataPortalUpdate()
        {
			// Update runs in a transaction that is committed only when Update returns normally; an
			// exception leaves it uncompleted when it is disposed.
			using (ITransactionScope scope = AvalancheX.Services.ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
				scope.Complete();
			}
        }

  		/// <summary>
        /// Called from the data portal to delete the object.
        /// </summary>
        /// <remarks />
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        protected override void DataPortalDeleteSelf()
        {
			// DeleteSelf always throws, so this scope is never completed.
			using (ITransactionScope scope = AvalancheX.Services.ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                DeleteSelf();
				scope.Complete();
			}
        }
		#endregion
	}
}
