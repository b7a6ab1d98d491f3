namespace VELVITO.Library.Core
{
	using System;
	using System.Runtime.Serialization;
	using AvalancheX.Business;
	using AvalancheX.Data;
	using AvalancheX.Security;
	using AvalancheX.Tools;
	using System.Linq;
	using System.Xml;
	using XmlConvert = System.Xml.XmlConvert;
	using System.Xml.Linq;

	/// <summary>ContactLocation entry class.</summary>
	[Serializable()]
	public class ContactLocationEntry : DialEntryBase<ContactLocationEntry>
	{
		#region Properties

		/// <summary>Sort.</summary>
		private static readonly FieldManager.IPropertyInfo<Int32> SortProperty = RegisterProperty<Int32>(p => p.Sort);
		/// <summary>Gets the Sort value.</summary>
		public Int32 Sort { get { return this.ReadProperty<Int32>(ContactLocationEntry.SortProperty); } }

		/// <summary>Store ID's.</summary>
		private static readonly FieldManager.IPropertyInfo<Int32[]> IDStoreListProperty = RegisterProperty<Int32[]>(c => c.IDStoreList,
			new FieldManager.PropertyMetadata.Fetch { Converter = StoresXmlConverter.Instance },
			new FieldManager.PropertyMetadata.Mapping("StoresXml"));
		/// <summary>Gets the value of IDStoreList.</summary>
		public Int32[] IDStoreList { get { return this.ReadProperty<Int32[]>(ContactLocationEntry.IDStoreListProperty); } }

		/// <summary>Usage Flag.</summary>
		private static readonly FieldManager.IPropertyInfo<int> UsageFlagProperty = RegisterProperty<int>(p => p.UsageFlag);
		/// <summary>Gets the UsageFlag value.</summary>
		public int UsageFlag { get { return this.ReadProperty<Int32>(ContactLocationEntry.UsageFlagProperty); } }
		#endregion

		#region Factory Methods

		/// <summary>Creates a new object.</summary>
		/// <param name="idStore">Store ID.</param>
		/// <param name="usageFlag">Usage Flag.</param>
		internal static ContactLocationEntry New(Int32 idStore = int.MinValue, int usageFlag = 0)
		{
			// The defaults give an entry with no store, Int32.MinValue, and usage flag 0.
			var item = new ContactLocationEntry();
			item.Create(idStore, usageFlag);
			return item;
		}

		/// <summary>Fetches an object.</summary>
		/// <param name="idStore">Store ID.</param>
		/// <param name="id">Entry ID.</param>
		/// <param name="code">Enty code.</param>
		/// <param name="name">Entry name.</param>
		/// <param name="sort">Sort number.</param>
		/// <param name="usageFlag">Usage Flag.</param>
		internal static ContactLocationEntry Get(int idStore, int id, string code, string name, int sort, int usageFlag)
		{
			// An entry fetched this way belongs to exactly one store, taken from idStore.
			var item = new ContactLocationEntry();
			item.Fetch(idStore, id, code, name, sort, usageFlag);
			return item;
		}

		/// <summary>Factory method. Loads <see cref="ContactLocationEntry" /> object from the <see cref="DataMap" />.</summary>
		/// <param name="map">A <see cref="DataMap"/> containing <see cref="ContactLocationEntry" /> object data.</param>
		internal static ContactLocationEntry Get(DataMap map)
		{
			// Rows from the database get IDStoreList through StoresXmlConverter reading the
			// "StoresXml" column.
			return new ContactLocationEntry(map);
		}

		#endregion

		#region Constructors

		/// <summary>Default constructor.</summary>
		private ContactLocationEntry()
		{
		}

		/// <summary>Constructor function for DataPortal/DatabaseReader use only.</summary>
		/// <param name="map">A <see cref="DataMap" /> extracted from the server-side <see cref="IDatabaseReader" />.</param>
		private ContactLocationEntry(DataMap map) : base(map)
		{
		}

		/// <summary>Constructor function for DataPortal/SerializationInfo use only.</summary>
		/// <param name="info">The <see cref="SerializationInfo" />, holding the serialized state of this SystemBO object.</param>
		/// <param name="context">The <see cref="StreamingContext" />.</param>
		protected ContactLocationEntry(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion

		#region Data access

		/// <summary>Creates a new <see cref="ContactLocationEntry" /> object.</summary>
		/// <param name="idStore">Store ID.</param>
		/// <param name="usageFlag">Usage flag.</param>
		private void Create(Int32 idStore, int usageFlag)
		{
			// ID
			this.ID = Int32.MinValue;

			// Code
			this.Code = " ";

			// Name
			this.Name = String.Empty;

			// Sort
			this.LoadProperty(ContactLocationEntry.SortProperty, Int32.MinValue);

			// Store list
			this.LoadProperty(ContactLocationEntry.IDStoreListProperty, new[] { idStore });

			// Usage Flag
			this.LoadProperty(ContactLocationEntry.UsageFlagProperty, usageFlag);

			// Mark as old (Existing) object
			this.MarkOld();
		}

		/// <summary>Fetches ContactLocation object.</summary>
		/// <param name="idStore">Store ID the ContactLocations belong to.</param>
		/// <param name="id">Unique identifier of the object.</param>
		/// <param name="code">Code of the object.</param>
		/// <param name="name">Name of the object.</param>
		/// <param name="sort">Sort value for list sorting purposes.</param>
		/// <param name="usageFlag">Usage Flag.</param>
		private void Fetch(Int32 idStore, int id, string code, string name, int sort, int usageFlag)
		{
			// ID
			this.ID = id;

			// Code
			this.Code = code;

			// Name
			this.Name = name;

			// Sort
			this.LoadProperty(ContactLocationEntry.SortProperty, sort);

			// Store list
			this.LoadProperty(ContactLocationEntry.IDStoreListProperty, new[] { idStore });

			// Usage Flag
			this.LoadProperty(ContactLocationEntry.UsageFlagProperty, usageFlag);

			// Mark as old (Existing) object
			this.MarkOld();
		}

		#endregion
		#region Property Converter

		/// <summary>Converts StoresXml element to array of ID's.</summary>
		private sealed class StoresXmlConverter : DataConverterBase<StoresXmlConverter, string, Int32[]>
		{
			/// <summary>
			/// Reads the ID child elements of the root element in document order and converts each
			/// one to an integer.
			/// </summary>
			public override Int32[] ConvertSource(string source)
			{
				// A null or empty column gives an empty array, so IDStoreList is never null after
				// a fetch.
				if (!String.IsNullOrEmpty(source))
					return XDocument.Parse(source).Root.Elements("ID").Select(p => XmlConvert.ToInt32(p.Value)).ToArray();
				else
					return new int[] { };
			}

			/// <summary>
			/// The store list is only ever read from the data, never written back to XML.
			/// </summary>
			public override string ConvertTarget(Int32[] target)
			{
				// Any attempt to write IDStoreList back through this converter throws.
				throw new NotSupportedException();
			}
		}

		#endregion
	}
}
