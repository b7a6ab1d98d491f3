namespace VELVITO.Library.Core
{
	using System;

	using AvalancheX;
	using AvalancheX.Tools;
	using AvalancheX.Data;
	using AvalancheX.Security;
	using AvalancheX.Business;	
	using AvalancheX.Transport.Client;
	using AvalancheX.Business.FieldManager;

	using BRATEREX.Library.Properties;

    /// <summary>
    /// Represents a dial base class for <see cref="ContactBranchNetEntry">objects</see>.
    /// </summary>
    /// <remarks /> 
    /// <related type="Article" href="">How to retrieve business objects for <em>ContactBranchNetDial</em></related>  
    [Serializable]
    public class ContactBranchNetDial : DialBase<ContactBranchNetDial, ContactBranchNetEntry>
    {
		/// <summary>
        /// Adds a new entry object to the <see cref="ContactBranchNetDial">object</see>.
        /// </summary>
        /// <returns>A reference to the newly added <see cref="ContactBranchNetEntry">object</see></returns>
        /// <remarks />
        public override IDialEntry GetNewEntry()
        {
            // The new entry is added to this list before being returned, so callers get an entry
            // that is already part of it.
            ContactBranchNetEntry entry = ContactBranchNetEntry.New();
            Add(entry);
            return entry;
        }

		/// <summary>
        /// Gets a method delegate which can be used to create <see cref="ContactBranchNetEntry">entry</see> objects.
        /// </summary>
		/// <returns>A reference to the <see cref="ContactBranchNetEntry">entry</see> objects constructor method.</returns>
        /// <remarks />
        protected override Func<AvalancheX.Data.DataMap, ContactBranchNetEntry> GetGetChildMethod()
        {
			// The base dial uses this to turn each fetched data row into an entry.
			return entry => ContactBranchNetEntry.Get(entry);
        }

        #region Factory Methods

        /// <summary>
        /// Loads a <see cref="ContactBranchNetDial"/> object.
        /// </summary>
        /// <returns>A reference to the loaded <see cref="ContactBranchNetDial"/> object.</returns>
        /// <remarks />
		public static ContactBranchNetDial Get(String code)
        {
            // On the client the list loads itself in-process; otherwise the data portal loads it.
            // The code is the only criterion.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
	            ContactBranchNetDial contactBranchNetDial = new ContactBranchNetDial();
	            contactBranchNetDial.Fetch(new Criteria(code));
	            return contactBranchNetDial;
            }
            else
                return DataPortal.Fetch<ContactBranchNetDial>(new Criteria(code));
        }

        #endregion

        #region Factory Async Methods

        /// <summary>
        /// Loads a <see cref="ContactBranchNetDial"/> object.
        /// </summary>
        /// <returns>A reference to the loaded <see cref="ContactBranchNetDial"/> object.</returns>
        /// <remarks />
        public static System.Threading.Tasks.Task<ContactBranchNetDial> GetAsync(String code)
        {
            // Always goes through the data portal, even on the client.
            return DataPortal.FetchAsync<ContactBranchNetDial>(new Criteria(code));
        }

        #endregion

        #region Constructors


        /// <summary>
        /// Initializes a new instance of the <see cref="ContactBranchNetDial"/> class. 
        /// </summary>
        /// <remarks />
        ContactBranchNetDial()
		{
			// Empty on purpose.
		}
        
		/// <summary>
		/// Initializes a new instance of the <see cref="ContactBranchNetDial"/> class. 
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> object which holds the serialized data for the object.</param>
		/// <param name="context">The <see cref="StreamingContext"/> object which describes the context of the serialized stream.</param>
		/// <remarks />
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2245:DoNotAssignStaticFromInstanceMembers", MessageId = "AvalancheX.Business.ManagedObjectBase`1.RegisterProperty<AvalancheX.Business.FieldManager.ISerializableFieldInfo>(System.Linq.Expressions.Expression`1<System.Func`2<!0,System.Object>>)")]
		ContactBranchNetDial (System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			:
			base(info, context)
        {
			// Empty on purpose.
        }

        #endregion
    }
}
