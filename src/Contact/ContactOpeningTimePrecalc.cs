/*
 * Loads, calculates and saves precomputed opening time ranges, one per contact and date, each with
 * optional from and to times kept as strings. The collection's Get and Calculate methods build a
 * Criteria and fetch. On the server they fetch in process; elsewhere the request goes through
 * DataPortal, which comes back in through DataPortalFetch. Fetch picks one of two stored
 * procedures by the Calculate flag and builds each row through ContactOpeningTimePrecalc.Get.
 * Update sends every current item in one table parameter to a single procedure and then resets
 * item states, and DataPortalUpdate runs it inside a transaction scope.
 */
using System;
using System.Linq;
using AvalancheX.Components;
using AvalancheX.Business;
using AvalancheX.Data;
using BRATEREX.Library.Properties;
using AvalancheX;
using AvalancheX.Transport.Client;
using AvalancheX.Business.FieldManager;
using System.Runtime.Serialization;
using AvalancheX.Services;

namespace VELVITO.Library.Contact
{
	#region Declaration

	[Serializable]
	public sealed class ContactOpeningTimePrecalc : AvalancheX.BusinessBase<ContactOpeningTimePrecalc>
	{
		#region Field Definitions

		private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
		private static readonly IPropertyInfo<DateTime> DateProperty = RegisterProperty<DateTime>(p => p.Date, Resources.ContactOpeningTimeEx_Date);
		private static readonly IPropertyInfo<string> TimeFromProperty = RegisterProperty<string>(p => p.TimeFrom, Resources.ContactOpeningTime_TimeFrom);
		private static readonly IPropertyInfo<string> TimeToProperty = RegisterProperty<string>(p => p.TimeTo, Resources.ContactOpeningTime_TimeTo);

		#endregion

		#region Business Properties

		public string TimeTo
		{
			get { return ReadProperty(TimeToProperty); }
			set { SetProperty(TimeToProperty, value); }
		}

		public string TimeFrom
		{
			get { return ReadProperty(TimeFromProperty); }
			set { SetProperty(TimeFromProperty, value); }
		}

		public DateTime Date
		{
			get { return ReadProperty(DateProperty); }
			set { SetProperty(DateProperty, value); }
		}

		public int IDContact
		{
			get { return ReadProperty(IDContactProperty); }
			// The setter is internal so that the collection's IDContact setter can fill in the
			// contact id after items exist.
			internal set { SetProperty(IDContactProperty, value); }
		}

		#endregion

		#region Factory Methods

		/// <summary>
		/// Values go through SetProperty, unlike rows read by Fetch, so an item built here is not
		/// marked old after creation.
		/// </summary>
		internal static ContactOpeningTimePrecalc New(int idContact, DateTime date, string timeFrom, string timeTo)
		{
			return new ContactOpeningTimePrecalc
			{
				IDContact = idContact,
				Date = date,
				TimeFrom = timeFrom,
				TimeTo = timeTo
			};
		}

		internal static ContactOpeningTimePrecalc Get(DataMap map)
		{
			return new ContactOpeningTimePrecalc(map);
		}

		#endregion

		#region Constructors

		private ContactOpeningTimePrecalc(DataMap map)
		{
			Fetch(map);
		}

		private ContactOpeningTimePrecalc()
		{
			/* Require use of factory method */
		}

		private ContactOpeningTimePrecalc(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{

		}

		#endregion

		#region Data Access

		/// <summary>
		/// MarkOld runs after the values are loaded, so a row read from the database is not treated
		/// as a new item when the collection is saved.
		/// </summary>
		private void Fetch(DataMap map)
		{
			FetchValues(map);
			MarkOld();
		}

		/// <summary>
		/// Called by the collection's Update for each item still in the list, and only after the
		/// batch procedure has returned.
		/// </summary>
		internal void UpdateBatch()
		{
			MarkOld();
		}

		/// <summary>
		/// Called by the collection's Update only for removed items that were dirty and not new,
		/// after the batch procedure has returned.
		/// </summary>
		internal void DeleteSelfBatch()
		{
			MarkNew();
		}

		#endregion
	}

	#endregion

	#region Collection

	[Serializable]
	public sealed class ContactOpeningTimePrecalcCollection : AvalancheX.BusinessListBase<ContactOpeningTimePrecalcCollection, ContactOpeningTimePrecalc>
	{
		public int IDContact
		{
			// Write-only. It fills only items whose IDContact is still int.MinValue. For example,
			// items added with int.MinValue get the new id, while an item already holding 5 keeps
			// 5.
			set
			{
				foreach (var item in this.Where(p => p.IDContact == int.MinValue))
				{
					item.IDContact = value;
				}
			}
		}

		#region Criteria

		[Serializable]
		private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
		{
			#region Field Definitions

			private static readonly IPropertyInfo<int[]> IDContactTableProperty = RegisterProperty<int[]>(p => p.IDContactTable);
			private static readonly IPropertyInfo<DateTime> DateFromProperty = RegisterProperty<DateTime>(p => p.DateFrom);
			private static readonly IPropertyInfo<bool> CalculateProperty = RegisterProperty<bool>(p => p.Calculate);

			#endregion

			#region Business Properties

			public int[] IDContactTable
			{
				get { return ReadProperty(IDContactTableProperty); }
				private set { LoadProperty(IDContactTableProperty, value); }
			}

			public DateTime DateFrom
			{
				get { return ReadProperty(DateFromProperty); }
				private set { LoadProperty(DateFromProperty, value); }
			}

			public bool Calculate
			{
				get { return ReadProperty(CalculateProperty); }
				private set { LoadProperty(CalculateProperty, value); }
			}

			#endregion

			#region Constructors

			/// <summary>
			/// Defaults to DateTime.MinValue and Calculate false, which makes Fetch use the plain
			/// read procedure and leave out the date parameter.
			/// </summary>
			public Criteria(int[] idContactTable)
				: this(idContactTable, DateTime.MinValue, false)
			{
			}

			public Criteria(int[] idContactTable, DateTime dateFrom, bool calculate)
			{
				this.IDContactTable = idContactTable;
				this.DateFrom = dateFrom;
				this.Calculate = calculate;
			}

			private Criteria(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{

			}

			#endregion
		}

		#endregion

		#region Factory Methods

		/// <summary>
		/// The new item is added to this list before it is returned, so it is included in the next
		/// Update.
		/// </summary>
		public ContactOpeningTimePrecalc AddNew(int idContact, DateTime date, string timeFrom, string timeTo)
		{
			var item = ContactOpeningTimePrecalc.New(idContact, date, timeFrom, timeTo);
			this.Add(item);
			return item;
		}

		public static ContactOpeningTimePrecalcCollection Empty()
		{
			return new ContactOpeningTimePrecalcCollection();
		}

		#endregion

		#region CRUD

		/// <summary>
		/// Asynchronous form that always goes through the DataPortal, whatever the execution
		/// location. The result arrives in the callback.
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<ContactOpeningTimePrecalcCollection>> callback, int[] idContactTable)
		{
			var criteria = new Criteria(idContactTable);
			AvalancheX.Transport.Client.DataPortal.BeginFetch(criteria, callback);
		}

		public static ContactOpeningTimePrecalcCollection Get(int[] idContactTable)
		{
			var criteria = new Criteria(idContactTable);
			return Get(criteria);
		}

		/// <summary>
		/// Runs the calculating procedure from dateFrom instead of reading stored rows. The result
		/// is an ordinary collection that Update can save.
		/// </summary>
		public static ContactOpeningTimePrecalcCollection Calculate(int[] idContactTable, DateTime dateFrom)
		{
			var criteria = new Criteria(idContactTable, dateFrom, true);
			return Get(criteria);
		}

		/// <summary>
		/// On the server the collection fetches itself in process. Elsewhere the DataPortal carries
		/// the criteria over, and the fetch arrives through DataPortalFetch.
		/// </summary>
		private static ContactOpeningTimePrecalcCollection Get(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var result = new ContactOpeningTimePrecalcCollection();
				result.Fetch(criteria);
				return result;
			}
			else
				return AvalancheX.Transport.Client.DataPortal.Fetch<ContactOpeningTimePrecalcCollection>(criteria);
		}

		#endregion

		#region Constructor

		private ContactOpeningTimePrecalcCollection()
		{ 
			/* Require use of factory method */
		}

		private ContactOpeningTimePrecalcCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{

		}

		#endregion

		#region Data Access

		private void Fetch(Criteria criteria)
		{
			// The id array is passed as a single parameter, so all contacts are read in one
			// procedure call.
			var parameters = new DataMap
			{
				{"IDContactTable", criteria.IDContactTable}
			};

			// The date parameter is added only for the calculate procedure; the read procedure
			// gets only the id list.
			if (criteria.Calculate)
			{
				parameters.Add("@DateFrom", criteria.DateFrom);
			}

			this.Fetch(criteria.Calculate ? "pContactOpeningTime_Calculate" : "pContactOpeningTimePrecalc_S", parameters, ContactOpeningTimePrecalc.Get, -1);
		}

		public void Update()
		{
			// A list with no changes makes no database call at all.
			if (!IsDirty)
				return;

			var tblParam = new System.Data.DataTable("dtContactOpeningPrecalcTable");
			tblParam.Columns.Add("IDContact", typeof(int));
			tblParam.Columns.Add("Date", typeof(DateTime));
			tblParam.Columns.Add("TimeFrom", typeof(string));
			tblParam.Columns.Add("TimeTo", typeof(string));

			// Removed items are not put in the table. Only those that were dirty and not new are
			// captured here, before DeletedList is cleared, so their state can be reset after the
			// call.
			var deletedItems = this.DeletedList.Where(p => p.IsDirty && !p.IsNew).ToArray();

			// Every current item goes into the table, changed or not.
			foreach (var item in this)
			{
				// Null or empty time strings are sent as DBNull. For example, TimeFrom "" becomes
				// a database NULL, while "08:00" is passed unchanged.
				tblParam.Rows.Add(
					item.IDContact,
					item.Date,
					string.IsNullOrEmpty(item.TimeFrom) ? (object)DBNull.Value : item.TimeFrom,
					string.IsNullOrEmpty(item.TimeTo) ? (object)DBNull.Value : item.TimeTo);
			}

			var parameters = new DataMap
			{
				{"ContactOpeningTimePrecalcTable", tblParam }
			};

			ServiceProvider.GetService<IPersister>().Execute("pContactOpeningTimePrecalc_IUD", parameters, -1, true);

			// These state resets come after Execute. If the procedure throws, deleted and current
			// items keep their states and DeletedList is not cleared.
			foreach (var item in deletedItems)
			{
				item.DeleteSelfBatch();
			}
			DeletedList.Clear();
			foreach (var item in this)
			{
				item.UpdateBatch();
			}
		}

		#endregion

		#region DataPortal partial methods

		protected override void DataPortalFetch(object criteria)
		{
			this.Fetch((Criteria)criteria);
		}

		protected override void DataPortalUpdate()
		{
			// Complete is reached only when Update returns without throwing. The database call and
			// the state resets therefore sit inside the same scope.
			using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				this.Update();

				scope.Complete();
			}
		}

		#endregion
	}
	#endregion
}
