using System;
using System.Runtime.Serialization;
using AvalancheX.Tools;
using AvalancheX.Data;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Item
{
	/// <summary>
	/// Represents an entry in the <see cref="CatalogDial">catalog dial</see>.
	/// </summary>
	[Serializable()]
	public sealed class CatalogDialEntry
		: DialEntryBase<CatalogDialEntry>
	{
		#region properties
		/// <summary>
		/// Gets the id of the owner.
		/// </summary>
		public int IDOwner
		{
			get { return ReadProperty(IDOwnerProperty); }
		}
		/// <summary>
		/// Gets the id of the owner's country.
		/// </summary>
		public int IDOwnerCountry
		{
			get { return ReadProperty(IDOwnerCountryProperty); }
		}
		#region property definitions
		private static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);
		private static readonly IPropertyInfo<int> IDOwnerCountryProperty = RegisterProperty<int>(p => p.IDOwnerCountry);
		#endregion
		#endregion

		#region static
		/// <summary>
		/// Creates a new instance of <see cref="CatalogDialEntry"/>.
		/// </summary>
		public static CatalogDialEntry New()
		{
			return new CatalogDialEntry();
		}
		internal static CatalogDialEntry Empty()
		{
			// int.MinValue serves as the "no id" marker throughout this library, so an empty entry
			// never collides with a stored id.
			CatalogDialEntry entry = new CatalogDialEntry()
			{
				ID = int.MinValue
			};
			// Code and Name are set to empty strings rather than left null, so bound displays need
			// no null checks.
			entry.Code = entry.Name = string.Empty;

			return entry;
		}
		internal static CatalogDialEntry Get(DataMap map)
		{
			// Used as the child factory by CatalogDial when loading rows from a data map.
			return new CatalogDialEntry(map);
		}
		#endregion
		#region ctor
		private CatalogDialEntry() { }

		private CatalogDialEntry(DataMap map) : base(map) { }

		private CatalogDialEntry(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

		#endregion
	}
}
