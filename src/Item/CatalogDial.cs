using System;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using AvalancheX.Tools;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Item
{
	/// <summary>
	/// Represents a set of <see cref="CatalogDialEntry"/> items.
	/// </summary>
	[Serializable()]
	public sealed class CatalogDial : DialBase<CatalogDial, CatalogDialEntry>
	{
		#region static
		/// <summary>
		/// Synchronously retrieves a list of all items in the catalog.
		/// </summary>
		/// <param name="code"></param>
		/// <returns></returns>
		public static CatalogDial Get(string code)
		{
			// On the server the list is filled in-process; elsewhere the same criteria travel
			// through the data portal, so both paths must accept the same Criteria.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				CatalogDial result = new CatalogDial();
				result.Fetch(new Criteria(code));
				return result;
			}
			else
			{
				return DataPortal.Fetch<CatalogDial>(new Criteria(code));
			}
		}
		/// <summary>
		/// Initiates asynchronous retrieval of a list of all items in a catalog.
		/// </summary>
		/// <param name="code"></param>
		/// <returns></returns>
		public static Task<CatalogDial> GetAsync(string code)
		{
			// Always goes through the data portal, even when already running on the server, unlike
			// Get.
			return DataPortal.FetchAsync<CatalogDial>(new Criteria(code));
		}
		#endregion

		#region ctor
		private CatalogDial() { }

		private CatalogDial(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		#endregion

		#region DialBase<T,U> implementation
		/// <summary>
		/// Gets a factory method used to create child objects (items) in this dial.
		/// </summary>
		protected override Func<DataMap, CatalogDialEntry> GetGetChildMethod()
		{
			// Each row of the fetched data map is turned into an entry by this factory.
			return CatalogDialEntry.Get;
		}
		/// <summary>
		/// Returns a new instance of an item for this catalog.
		/// </summary>
		public override IDialEntry GetNewEntry()
		{
			return CatalogDialEntry.New();
		}
		#endregion

		#region public methods
		/// <summary>
		/// Get entries in the catalog that belong to the catalog owner.
		/// </summary>
		public CatalogDialEntry[] OnlyOwnCatalog()
		{
			// Filters by the current user's owner id; entries with a different IDOwner are left
			// out, and an empty array is returned when none match.
			return this.Where(x => x.IDOwner == ApplicationContext.User.Identity.IDOwner).ToArray();
		}
		#endregion
	}
}
