using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
    /// <summary>
    /// Data access part of the <see cref="ContactPerson"/> business object.
    /// </summary>
	public partial class ContactPerson : Contact
    {
		#region Business Methods

		#region Constructors

		/// <exclude/>
		protected ContactPerson() {}

		/// <exclude/>
		protected ContactPerson(SerializationInfo info, StreamingContext context) : base(info, context) {}

		/// <exclude/>
		protected virtual void Create()
		{
			// New contacts get decreasing negative temporary IDs, and Update replaces this value
			// with the ID the database returns.
			LoadProperty(IDContactProperty, --_lastNewIDContact);
			// These fixed type and state codes are what every new person contact starts with.
			LoadProperty(IDObjectTypeProperty, (int)ObjectTypes.ContactPerson);
			LoadProperty(IDStateProperty, (int)ContactStates.Registered);

			// Rules are checked at once so that required fields such as LastName show as broken on
			// a new object.
			ValidationRules.CheckRules();
		}

		#endregion

		#region Data Access

		/// <summary>
		/// Loads a <see cref="ContactPerson"/> object from the database, based on given criteria.
		/// </summary>
		/// <param name="criteria">The first search criteria.</param>
		protected virtual void Fetch(Criteria criteria)
		{
			base.Fetch("pContactPerson_S", criteria, -1);
			// Loading fills BornDate from the database, and this spreads it into the year, month
			// and day parts used by the editors and rules.
			GetBornDate();
			// MarkOld clears the new and dirty flags left by loading, so a fetched object is not
			// saved again unless it is edited.
			MarkOld();
		}

		/// <summary>
		/// Inserts a <see cref="ContactPerson"/> object in database.
		/// </summary>
		public override void Update()
		{
			if (!IsDirty)
				return;

		 	var args = new DataMap(2);
			args.Add("IDUser", ApplicationContext.User.Identity.IDUser);
			// Version is sent as null when it has never been loaded, as on a new object, and
			// otherwise it is sent for the procedure to check against the stored row.
			args.Add(new DataMapping("Version", typeof(int)), FieldManager.FieldHasValue(VersionProperty) ? (object)Version : null);
			
			base.Update("pContactPerson_IU", args);
			// The generated ID is read back only on insert, because it replaces the negative
			// temporary ID.
			if (IsNew) LoadProperty(IDContactProperty, (int)args["IDContact"]);
			if (args["Version"] is int) LoadProperty(VersionProperty, (int)args["Version"]);
			this.MarkOld();
		}

		#endregion

		#region DataPortal Hooks

		/// <summary>
		/// Creates a new object in the database.
		/// </summary>
		/// <exclude/>
		protected override void DataPortalCreate(object criteria)
		{
			Create();
		}

		/// <summary>
		/// Loads an object from the database.
		/// </summary>
		/// <exclude/>
		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria)criteria);
		}

		/// <summary>
		/// Updates in the database all changes made to the object.
		/// </summary>
		/// <exclude/>
		protected override void DataPortalUpdate()
		{
            using (var ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
				Update();
				ctx.Complete();
			}
			// The cached contact lists are cleared after the transaction completes, so readers
			// stop seeing stale names.
			AvalancheX.Caching.DialCache.RemoveDial("ContactUserDial");
			AvalancheX.Caching.DialCache.RemoveDial("ContactUserFullDial");
		}

		#endregion // DataPortal Hooks

		#endregion // Business Methods
    }
}
