/*
 * Supplies a list of ItemHierarchyDialEntry choices read from pItemHierarchyDial_S. The overloads
 * taking a catalog and hierarchy role build a CriteriaGet, optionally narrowed by search text or
 * an item hierarchy id. Their synchronous forms fetch in place on the client and through
 * DataPortal elsewhere. DataPortalFetch hands the CriteriaGet to the same private Fetch, which
 * appends one blank entry after the loaded rows.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Item
{
	[Serializable]
	public class ItemHierarchyDial
		: DialBase<ItemHierarchyDial, ItemHierarchyDialEntry>
	{
		/// <summary>
		/// Gives the base class its per-row factory, so each DataMap becomes one
		/// ItemHierarchyDialEntry.
		/// </summary>
		protected override Func<DataMap, ItemHierarchyDialEntry> GetGetChildMethod()
		{
			return ItemHierarchyDialEntry.Get;
		}

		public static ItemHierarchyDial New()
		{
			return new ItemHierarchyDial();
		}

		public static ItemHierarchyDial Get(string code)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				var item = new ItemHierarchyDial();

				item.Fetch(new Criteria(code));

				return item;
			}

			return DataPortal.Fetch<ItemHierarchyDial>(new Criteria(code));
		}

		public static Task<ItemHierarchyDial> GetAsync(string code)
		{
			return DataPortal.FetchAsync<ItemHierarchyDial>(new Criteria(code));
		}

		/// <summary>
		/// With only catalog and role, SearchedText and IDItemHierarchy stay unloaded in the
		/// criteria.
		/// </summary>
		public static ItemHierarchyDial Get(int idCatalog, int idHierarchyRole)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				var item = new ItemHierarchyDial();

				item.Fetch(new CriteriaGet(idCatalog, idHierarchyRole));

				return item;
			}

			return DataPortal.Fetch<ItemHierarchyDial>(new CriteriaGet(idCatalog, idHierarchyRole));
		}

		public static Task<ItemHierarchyDial> GetAsync(int idCatalog, int idHierarchyRole)
		{
			return DataPortal.FetchAsync<ItemHierarchyDial>(new CriteriaGet(idCatalog, idHierarchyRole));
		}

		public static Task<ItemHierarchyDial> GetAsync(int idCatalog, int idHierarchyRole, string searchedText)
		{
			return DataPortal.FetchAsync<ItemHierarchyDial>(new CriteriaGet(idCatalog, idHierarchyRole, searchedText));
		}

		public static Task<ItemHierarchyDial> GetAsync(int idCatalog, int idHierarchyRole, int idItemHierarchy)
		{
			return DataPortal.FetchAsync<ItemHierarchyDial>(new CriteriaGet(idCatalog, idHierarchyRole, idItemHierarchy));
		}

		public static ItemHierarchyDial Get(int idCatalog, int idHierarchyRole, int idItemHierarchy)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				var item = new ItemHierarchyDial();

				item.Fetch(new CriteriaGet(idCatalog, idHierarchyRole, idItemHierarchy));

				return item;
			}

			return DataPortal.Fetch<ItemHierarchyDial>(new CriteriaGet(idCatalog, idHierarchyRole, idItemHierarchy));
		}

		public static ItemHierarchyDial Get(int idCatalog, int idHierarchyRole, string searchedText)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				var item = new ItemHierarchyDial();

				item.Fetch(new CriteriaGet(idCatalog, idHierarchyRole, searchedText));

				return item;
			}

			return DataPortal.Fetch<ItemHierarchyDial>(new CriteriaGet(idCatalog, idHierarchyRole, searchedText));
		}

		private ItemHierarchyDial()
		{
		}

		private ItemHierarchyDial(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		/// <summary>
		/// The blank entry is added after the fetched rows, so it is last, with ID int.MinValue and
		/// empty code and name. A query returning no rows still leaves a list of one entry.
		/// </summary>
		private void Fetch(CriteriaGet criteria)
		{
			Fetch("pItemHierarchyDial_S",
				  criteria,
				  ItemHierarchyDialEntry.Get,
				  -1);

			this.Add(ItemHierarchyDialEntry.Empty());
		}

		protected override void DataPortalFetch(object criteria)
		{
			// The direct cast requires a CriteriaGet; any other criteria type throws
			// InvalidCastException here.
			Fetch((CriteriaGet)criteria);
		}

		#region Privates

		/// <summary>
		/// Carries the filter values to pItemHierarchyDial_S; each constructor loads only the
		/// values it takes and leaves the others unloaded.
		/// </summary>
		[Serializable]
		private sealed class CriteriaGet
			: CriteriaBase<CriteriaGet>
		{
			#region Properties

			private static IPropertyInfo<int> IDCatalogProperty
				= RegisterProperty<int>(p => p.IDCatalog);

			public int IDCatalog
			{
				get { return ReadProperty(IDCatalogProperty); }
				private set { LoadProperty(IDCatalogProperty, value); }
			}

			private static IPropertyInfo<int> IDHierarchyRoleProperty
				= RegisterProperty<int>(p => p.IDHierarchyRole);

			public int IDHierarchyRole
			{
				get { return ReadProperty(IDHierarchyRoleProperty); }
				private set { LoadProperty(IDHierarchyRoleProperty, value); }
			}

			private static IPropertyInfo<string> SearchedTextProperty
				= RegisterProperty<string>(p => p.SearchedText);

			public string SearchedText
			{
				get { return ReadProperty(SearchedTextProperty); }
				private set { LoadProperty(SearchedTextProperty, value); }
			}

			private static IPropertyInfo<int> IDItemHierarchyProperty
				= RegisterProperty<int>(p => p.IDItemHierarchy);

			public int IDItemHierarchy
			{
				get { return ReadProperty(IDItemHierarchyProperty); }
				private set { LoadProperty(IDItemHierarchyProperty, value); }
			}

			#endregion

			public CriteriaGet(int idCatalog, int idHierarchyRole)
			{
				IDCatalog = idCatalog;
				IDHierarchyRole = idHierarchyRole;
			}

			/// <summary>
			/// Null or empty text is not loaded at all, so passing "" gives the same criteria as
			/// the two-argument constructor; any other text is stored in the form AsSqlLike
			/// returns.
			/// </summary>
			public CriteriaGet(int idCatalog, int idHierarchyRole, string searchedText)
			{
				IDCatalog = idCatalog;
				IDHierarchyRole = idHierarchyRole;

				if (!string.IsNullOrEmpty(searchedText))
				{
					SearchedText = searchedText.AsSqlLike();
				}
			}

			/// <summary>
			/// Only this constructor sets IDItemHierarchy.
			/// </summary>
			public CriteriaGet(int idCatalog, int idHierarchyRole, int idItemHierarchy)
			{
				IDCatalog = idCatalog;
				IDHierarchyRole = idHierarchyRole;
				IDItemHierarchy = idItemHierarchy;
			}

			private CriteriaGet(SerializationInfo info, StreamingContext context) : base(info, context) { }
		}

		#endregion
	}
}
