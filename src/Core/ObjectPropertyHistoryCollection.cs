/*
 * Loads the property history of an object as a list of ObjectPropertyHistory entries. The query is
 * driven by an object id, a user id and a change-time range. Callers can use the callback,
 * synchronous or task-based Get overloads. Each overload wraps its arguments in Criteria and goes
 * through the data portal. The synchronous path on the server instead fetches directly. Either
 * way, Fetch runs the stored procedure "pObjectPropertyHistory_S" with the criteria and builds one
 * child per row through ObjectPropertyHistory.Get.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
	[Serializable]
	public sealed class ObjectPropertyHistoryCollection : BusinessListBase<ObjectPropertyHistoryCollection, ObjectPropertyHistory>
	{
		#region Static methods

		public static void Get(EventHandler<DataPortalResult<ObjectPropertyHistoryCollection>> callback, int idObject, int idUserChange, DateTime changeTimeFrom, DateTime changeTimeTill)
		{
			DataPortal.BeginFetch(new Criteria(idObject, idUserChange, changeTimeFrom, changeTimeTill), callback);
		}

		public static ObjectPropertyHistoryCollection Get(int idObject, int idUserChange, DateTime changeTimeFrom, DateTime changeTimeTill)
		{
			return Get(new Criteria(idObject, idUserChange, changeTimeFrom, changeTimeTill));
		}

		public static Task<ObjectPropertyHistoryCollection> GetAsync(int idObject, int idUserChange, DateTime changeTimeFrom, DateTime changeTimeTill)
		{
			return DataPortal.FetchAsync<ObjectPropertyHistoryCollection>(new Criteria(idObject, idUserChange, changeTimeFrom, changeTimeTill));
		}

		/// <summary>
		/// When already running on the server, the list is built in place instead of going through
		/// the data portal. Both paths end in Fetch with the same criteria.
		/// </summary>
		private static ObjectPropertyHistoryCollection Get(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var tmp = new ObjectPropertyHistoryCollection();
				tmp.Fetch(criteria);
				return tmp;
			}
			return DataPortal.Fetch<ObjectPropertyHistoryCollection>(criteria);
		}
		private static Task<ObjectPropertyHistoryCollection> GetAsync(Criteria criteria)
		{
			return DataPortal.FetchAsync<ObjectPropertyHistoryCollection>(criteria);
		}

		#endregion

		#region Constructors

		private ObjectPropertyHistoryCollection() { }

		private ObjectPropertyHistoryCollection(SerializationInfo info, StreamingContext context) : base(info, context) { }
		#endregion
		#region Factory Methods

		private void Fetch(Criteria criteria)
		{
			FetchCore(criteria, ObjectPropertyHistory.Get);
		}

		/// <summary>
		/// The child factory is a parameter, so base.Fetch turns each result row into an entry
		/// through it. The stored procedure name is fixed here.
		/// </summary>
		private void FetchCore(Criteria criteria, Func<DataMap, ObjectPropertyHistory> getChild)
		{
			base.Fetch("pObjectPropertyHistory_S", criteria, getChild);
		}
		#endregion

		#region Data Access

		/// <summary>
		/// Entry point for the data portal on the server side. The criteria must be this class's
		/// Criteria, or the cast throws.
		/// </summary>
		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria)criteria);
		}
		#endregion

		#region Nested Classes

		/// <summary>
		/// Carries the four values given to the Get overloads across the data portal to base.Fetch.
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
			public int IDObject
			{
				get { return ReadProperty(IDObjectProperty); }
				private set { LoadProperty(IDObjectProperty, value); }
			}

			private static IPropertyInfo<int> IDUserChangeProperty = RegisterProperty<int>(p => p.IDUserChange);
			public int IDUserChange
			{
				get { return ReadProperty(IDUserChangeProperty); }
				private set { LoadProperty(IDUserChangeProperty, value); }
			}

			private static IPropertyInfo<DateTime> ChangeTimeFromProperty = RegisterProperty<DateTime>(p => p.ChangeTimeFrom);
			public DateTime ChangeTimeFrom
			{
				get { return ReadProperty(ChangeTimeFromProperty); }
				private set { LoadProperty(ChangeTimeFromProperty, value); }
			}

			private static IPropertyInfo<DateTime> ChangeTimeTillProperty = RegisterProperty<DateTime>(p => p.ChangeTimeTill);
			public DateTime ChangeTimeTill
			{
				get { return ReadProperty(ChangeTimeTillProperty); }
				private set { LoadProperty(ChangeTimeTillProperty, value); }
			}

			public Criteria(int idObject, int idUserChange, DateTime changeTimeFrom, DateTime changeTimeTill)
			{
				IDObject = idObject;
				IDUserChange = idUserChange;
				ChangeTimeFrom = changeTimeFrom;
				ChangeTimeTill = changeTimeTill;
			}

			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
		}
		#endregion
	}
}
