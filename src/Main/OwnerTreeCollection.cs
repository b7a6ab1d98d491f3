/*
 * Holds a tree of owner nodes loaded by the "pContactOwnerTree_S" stored procedure for a parent
 * contact id and an optional list of contact types to exclude. On the server, Get and GetAsync
 * build and fetch the collection in-process; elsewhere they go through DataPortal, which lands in
 * DataPortalFetch and the same private Fetch. Adding a node first passes the hierarchy validator,
 * and removing one is refused while it has children. After a save, named dial caches are cleared
 * and change-log entries are written, and each saved node is handed to PassToFileRepository.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Caching;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using VELVITO.Library.Core;

namespace VELVITO.Library.Main
{
	#region OwnerTreeCollection

	[Serializable]
	public sealed class OwnerTreeCollection : TreeCollectionBase<OwnerTreeCollection, OwnerTree>
	{
		private const Int32 CompanyObjectType = ObjectType.CompanyContact;

		private static IOwnerTreeHierarchyValidator HierarchyValidator
		{
			// Resolved on every access rather than cached, so a validator registered later is
			// picked up; the built-in default is used whenever the service lookup returns null.
			get { return ServiceProvider.GetService<IOwnerTreeHierarchyValidator>() ?? OwnerTreeHierarchyValidator.Default; }
		}

		#region Factory Methods

		public OwnerTree AddNew(int idParent, int idObjectType)
		{
			// Passes int.MinValue as the country id to the full overload.
			return AddNew(idParent, idObjectType, int.MinValue);
		}

		public OwnerTree AddNew(int idParent, int idObjectType, int idCountry)
		{
			// New nodes always start with an empty name.
			String name = String.Empty;
			// Company nodes are rejected by type before the parent is even looked up.
			if (idObjectType == CompanyObjectType) throw new Exception("New company cannot be created through OwnerTree.");

			var parent = GetItem(idParent);

			// Only the type can be checked here because the node does not exist yet; the validator
			// treats a null parent as the root (key int.MinValue), so it allows only the types
			// listed for the root.
			if (!CheckHierarchyRules(parent, idObjectType)) throw new Exception("Item cannot be added under specified parent.");

			var item = OwnerTree.New(idObjectType, name, idCountry);
			Add(item, idParent);
			return item;
		}

		#endregion Factory Methods

		#region Child Support Methods

		protected override void RemoveItem(int index)
		{
			// Deleting a node with children would leave them without a parent, so removal is
			// refused; children must be removed first, deepest level first.
			if (Items[index].HasChildNodes)
				throw new Exception("OwnerTree cannot be removed if it has child items.");

			base.RemoveItem(index);
		}

		protected override Boolean CheckHierarchyRules(OwnerTree parent, OwnerTree child)
		{
			return HierarchyValidator.CheckHierarchyRules(parent, child);
		}

		public static Boolean CheckHierarchyRules(OwnerTree parent, Int32 idObjectType)
		{
			return HierarchyValidator.CheckHierarchyRules(parent, idObjectType);
		}

		protected override void OnSaved(OwnerTreeCollection newObject, Exception e, Object userState)
		{
			// The base handler runs before the caches are cleared; newObject may be null, in which
			// case only the cache removal happens.
			base.OnSaved(newObject, e, userState);
			DialCache.RemoveDial("ContactBranchInfoDialX");
			DialCache.RemoveDial("ContactBranchInfoDialGPDX");
			DialCache.RemoveDial("WorkSourceDialX");
			DialCache.RemoveDial("WorkSourceOwnerDialX");
			if (newObject != null)
				foreach (var item in newObject)
					item.PassToFileRepository();
		}

		#endregion Child Support Methods

		#region Root Factory Methods

		public static OwnerTreeCollection Get(Int32 idParent, Int32[] idContactTypeExclude = null)
		{
			var criteria = new Criteria(idParent, idContactTypeExclude);
			return Get(criteria);
		}

		private static OwnerTreeCollection Get(Criteria criteria)
		{
			// On the server the collection is fetched directly, without a DataPortal round trip.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				OwnerTreeCollection result = new OwnerTreeCollection();
				result.Fetch(criteria);
				return result;
			}

			return DataPortal.Fetch<OwnerTreeCollection>(criteria);
		}

		public static System.Threading.Tasks.Task<OwnerTreeCollection> GetAsync(Int32 idParent, Int32[] idContactTypeExclude = null)
		{
			var criteria = new Criteria(idParent, idContactTypeExclude);
			return GetAsync(criteria);
		}

		private static System.Threading.Tasks.Task<OwnerTreeCollection> GetAsync(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				// The in-process server fetch is wrapped in Task.Run so the caller still gets an
				// awaitable task.
				return System.Threading.Tasks.Task.Run(() =>
				{
					OwnerTreeCollection result = new OwnerTreeCollection();
					result.Fetch(criteria);
					return result;
				});
			}

			return DataPortal.FetchAsync<OwnerTreeCollection>(criteria);
		}

		#endregion Root Factory Methods

		#region Constructors
		
		private OwnerTreeCollection()
		{ /* Required by AvalancheX.Transport.Client */ }

		private OwnerTreeCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{ /* Required by AvalancheX.Transport.Client */ }

		#endregion Constructors

		#region Command Support

		private void Fetch(Criteria criteria)
		{
			// Rows from the stored procedure are turned into nodes by OwnerTree.Get, the same
			// factory GetGetChildMethod returns.
			base.Fetch("pContactOwnerTree_S", criteria, OwnerTree.Get);
		}

		protected override Func<DataMap, OwnerTree> GetGetChildMethod()
		{
			return OwnerTree.Get;
		}

		#endregion Command Support

		#region Update Support

		protected override void UpdateCore()
		{
			base.UpdateCore();
			// Each entry is written with a null argument after the base update; the eleven names
			// match those removed from the cache in DataPortalUpdate.
			ToolChangeLog.Execute("ContactDiscountLimitDial", null);
			ToolChangeLog.Execute("CatalogBranchDial", null);
			ToolChangeLog.Execute("ContactBranchInfoDial", null);
			ToolChangeLog.Execute("ContactBranchInfoDialGPD", null);
			ToolChangeLog.Execute("ContactBranchInfoDialGPDX", null);
			ToolChangeLog.Execute("ContactOwner2LoanCompanyProductDial", null);
			ToolChangeLog.Execute("Account", null);
			ToolChangeLog.Execute("WorkSourceDial", null);
			ToolChangeLog.Execute("WorkSourceDialX", null);
			ToolChangeLog.Execute("WorkSourceOwnerDial", null);
			ToolChangeLog.Execute("WorkSourceOwnerDialX", null);
		}

		#endregion Update Support

		#region Data Access

		#region Criteria

		/// <summary>
		/// Serializable so it can be sent through DataPortal; values are kept in registered
		/// properties instead of plain fields.
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			#region Properties

			public Int32 IDContact
			{
				get { return ReadProperty(IDContactProperty); }
				private set  { LoadProperty(IDContactProperty, value); }
			}

			public Int32[] IDContactTypeExclude
			{
				get { return ReadProperty(IDContactTypeExcludeProperty); }
				private set { LoadProperty(IDContactTypeExcludeProperty, value); }
			}

			#endregion Properties

			#region FieldManager

			private static FieldManager.IPropertyInfo<Int32> IDContactProperty = RegisterProperty<Int32>(p => p.IDContact);
			private static FieldManager.IPropertyInfo<Int32[]> IDContactTypeExcludeProperty = RegisterProperty<Int32[]>(p => p.IDContactTypeExclude);

			#endregion FieldManager

			#region Factory Methods

			public Criteria(Int32 idContact, Int32[] idContactTypeExclude)
			{
				IDContact = idContact;
				// A null exclusion list is stored as null.
				IDContactTypeExclude = idContactTypeExclude;
			}

			#endregion Factory Methods

			#region Constructors

			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{ /* Required by AvalancheX.Transport.Client */ }

			#endregion Constructors
		}

		#endregion Criteria

		#region Data Portal

		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria)criteria);
		}

		protected override void DataPortalUpdate()
		{
			// Cache entries are removed only after the base update returns, so the dials are
			// reloaded from the saved data the next time they are read.
			base.DataPortalUpdate();
			DialCache.RemoveDial("ContactDiscountLimitDial");
			DialCache.RemoveDial("CatalogBranchDial");
			DialCache.RemoveDial("ContactBranchInfoDial");
			DialCache.RemoveDial("ContactBranchInfoDialGPD");
			DialCache.RemoveDial("ContactBranchInfoDialGPDX");
			DialCache.RemoveDial("ContactOwner2LoanCompanyProductDial");
			DialCache.RemoveDial("Account");
			DialCache.RemoveDial("WorkSourceDial");
			DialCache.RemoveDial("WorkSourceDialX");
			DialCache.RemoveDial("WorkSourceOwnerDial");
			DialCache.RemoveDial("WorkSourceOwnerDialX");
		}

		#endregion Data Portal

		#endregion Data Access
	}

	#endregion OwnerTreeCollection
}
