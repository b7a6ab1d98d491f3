/*
 * Holds a contact's region link: country, ZIP code, region ID and the region tree from which the
 * City and Region strings are derived. The factories run Create or Fetch directly when executing
 * on the server. Otherwise they go through DataPortal, which calls back into DataPortalCreate or
 * DataPortalFetch. Changing IDCountry or ZIPCode triggers a synchronous region lookup in
 * OnPropertyChanged, and SetRegionAsync does the same lookup asynchronously while a flag
 * suppresses that synchronous path. Saving goes through DataPortalUpdate, which wraps Update in a
 * transaction scope.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
	[Serializable()]
	public sealed class ContactRegion : AvalancheX.BusinessBase<ContactRegion>
	{
		private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
		public int IDContact { get { return ReadProperty(IDContactProperty); } set { SetProperty(IDContactProperty, value); } }
		private static IPropertyInfo<int> IDRegionProperty = RegisterProperty<int>(p => p.IDRegion);
		/// <summary>
		/// Acts only when the value changes: it reloads the region tree for the new ID and raises a
		/// change for Region, because that computed string has no backing field of its own.
		/// </summary>
		public int IDRegion { get { return ReadProperty(IDRegionProperty); } set { if (!IDRegion.Equals(value)) { SetProperty(IDRegionProperty, value); SetProperty(RegionTreeCollectionProperty, RegionTreeCollection.Get(value)); OnPropertyChanged("Region"); } } }
		/// <summary>
		/// IDCountry and ZIPCode are registered with Fetch, Insert and Update set to false; in this
		/// class they are only inputs to the region lookup.
		/// </summary>
		private static IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		public int IDCountry { get { return ReadProperty(IDCountryProperty); } set { SetProperty(IDCountryProperty, value); } }
		private static IPropertyInfo<string> ZIPCodeProperty = RegisterProperty<string>(p => p.ZIPCode, new PropertyMetadata.Fetch(false), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		public string ZIPCode { get { return ReadProperty(ZIPCodeProperty); } set { SetProperty(ZIPCodeProperty, value); } }

		/// <summary>
		/// City is the name of the first tree entry that has no child nodes, and an empty string
		/// when there is no tree or it has no entries.
		/// </summary>
		public string City { get { return RegionTreeCollection == null || RegionTreeCollection.Count == 0 ? string.Empty : RegionTreeCollection.FirstOrDefault(rt => { return !rt.HasChildNodes; }).Name; } }
		/// <summary>
		/// Entries are ordered by ID and their names joined with "/": entries with ID 7 named "B"
		/// and ID 2 named "A" give "A/B".
		/// </summary>
		public string Region { get { return RegionTreeCollection == null || RegionTreeCollection.Count == 0 ? string.Empty : string.Join("/", RegionTreeCollection.OrderBy(rt => { return rt.ID; }).Select(rt => { return rt.Name; }).ToArray()); } }
		private static IPropertyInfo<RegionTreeCollection> RegionTreeCollectionProperty = RegisterProperty<RegionTreeCollection>(p => p.RegionTreeCollection);
		public RegionTreeCollection RegionTreeCollection { get { return ReadProperty(RegionTreeCollectionProperty); } }

		#region System
		/// <summary>
		/// Read-only state is passed on to the tree only if that field already holds a value, so
		/// setting it never touches an unloaded tree.
		/// </summary>
		public override bool IsReadOnly { get { return base.IsReadOnly; } set { base.IsReadOnly = value; if (FieldManager.FieldHasValue(RegionTreeCollectionProperty)) RegionTreeCollection.IsReadOnly = IsReadOnly; } }
		#endregion System

		#region Factory Methods

		/// <summary>
		/// The parent overload copies the parent contact's region into the new object; on the
		/// client it is marked clean afterwards so the copied values do not count as unsaved
		/// changes.
		/// </summary>
		public static ContactRegion New(int idContact, int idContactParent) { if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) { var contactRegion = new ContactRegion(); contactRegion.Create(new Criteria(idContact, idContactParent)); return contactRegion; } else { var contactRegion = DataPortal.Create<ContactRegion>(new Criteria(idContact, idContactParent)); contactRegion.MarkClean(); return contactRegion; } }
		public static ContactRegion New(int idContact) { if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) { var contactRegion = new ContactRegion(); contactRegion.Create(new Criteria(idContact)); return contactRegion; } else return DataPortal.Create<ContactRegion>(new Criteria(idContact)); }
		/// <summary>
		/// Asynchronous fetch whose result arrives through the callback rather than as a return
		/// value.
		/// </summary>
		public static void Get(System.EventHandler<DataPortalResult<ContactRegion>> callback, int idContact) { DataPortal.BeginFetch<ContactRegion>(new Criteria(idContact), callback); }
		public static ContactRegion Get(int idContact) { return Get(new Criteria(idContact)); }
		private static ContactRegion Get(Criteria criteria) { if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server) { var contactRegion = new ContactRegion(); contactRegion.Fetch(criteria); return contactRegion; } else return DataPortal.Fetch<ContactRegion>(criteria); }

		#endregion Factory Methods

		#region Load Knowledge

		private ContactRegion() { }
		#pragma warning disable 1062
		private ContactRegion(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		#pragma warning restore 1062

		/// <summary>
		/// Not serialized, so the flag is not carried across the data portal and starts out false
		/// after deserialization.
		/// </summary>
		[NonSerialized]
		private bool _settingRegion;

		/// <summary>
		/// Whitespace is stripped from the ZIP code, so " 12 34 " becomes "1234". The lookup is
		/// skipped when idCountry is int.MinValue or the cleaned code is empty, which leaves
		/// IDRegion at int.MinValue and the tree null. IDRegion is written with SetProperty rather
		/// than through its setter, because the setter would fetch the tree again synchronously.
		/// </summary>
		public async Task SetRegionAsync(int idCountry, string zipCode)
		{
			// The flag stays raised for the whole block, so the IDCountry and ZIPCode assignments
			// below do not start the synchronous lookup in OnPropertyChanged.
			using (new StateBlock(() => _settingRegion = true, () => _settingRegion = false))
			{
				var pureZipCode = string.IsNullOrEmpty(zipCode) ? string.Empty : new string(zipCode.Where(i => !char.IsWhiteSpace(i)).ToArray());
				var regionTreeCollection = idCountry == int.MinValue || string.IsNullOrEmpty(pureZipCode) ? null : await VELVITO.Library.Core.RegionTreeCollection.GetAsync(idCountry, pureZipCode);
				IDCountry = idCountry;
				ZIPCode = pureZipCode;
				SetProperty(IDRegionProperty, regionTreeCollection?.IDRegion ?? int.MinValue);
				SetProperty(RegionTreeCollectionProperty, regionTreeCollection);
				OnPropertyChanged("Region");
			}
		}

		/// <summary>
		/// A change to IDCountry or ZIPCode made outside SetRegionAsync looks up the region
		/// synchronously with the ZIP code as given. The IDRegion setter first loads the tree by
		/// ID, and that tree is then replaced by the lookup result. When either input is missing,
		/// IDRegion is reset to int.MinValue.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == "IDCountry" || propertyName == "ZIPCode")
			{
				if (!_settingRegion)
				{
					if (!IDCountry.Equals(int.MinValue) && !string.IsNullOrEmpty(ZIPCode))
					{
						var regionTree = VELVITO.Library.Core.RegionTreeCollection.Get(IDCountry, ZIPCode);
						IDRegion = regionTree.IDRegion;
						SetProperty(RegionTreeCollectionProperty, regionTree);
					}
					else
						IDRegion = int.MinValue;
				}
			}
		}

		protected override void AddBusinessRules() { }

		#endregion Load Knowledge

		#region Criteria

		/// <summary>
		/// IDContactParent is int.MinValue when no parent contact is given.
		/// </summary>
		[Serializable()]
		private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
		{
			#region Properties

			private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(i => i.IDContact);
			public int IDContact { get { return ReadProperty(IDContactProperty); } private set { LoadProperty(IDContactProperty, value); } }
			private static IPropertyInfo<int> IDContactParentProperty = RegisterProperty<int>(i => i.IDContactParent);
			public int IDContactParent { get { return ReadProperty(IDContactParentProperty); } private set { LoadProperty(IDContactParentProperty, value); } }

			#endregion Properties

			#region Constructor

			public Criteria(int idContact) : this(idContact, int.MinValue) { }
			public Criteria(int idContact, int idContactParent) { IDContact = idContact; IDContactParent = idContactParent; }
			#pragma warning disable 1062
			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
			#pragma warning restore 1062

			#endregion Constructor
		}

		#endregion Criteria

		#region Create

		/// <summary>
		/// IDContact is loaded without marking the object dirty. When a parent is given, the
		/// parent's stored region row is read into this object and it is marked clean.
		/// </summary>
		private void Create(Criteria criteria)
		{
			LoadProperty(IDContactProperty, criteria.IDContact);
			if (criteria.IDContactParent != int.MinValue)
			{
				Fetch(criteria.IDContactParent);
				this.MarkClean();
			}
		}
		#endregion Create

		#region Fetch

		/// <summary>
		/// Only positive contact IDs are queried; for zero or a negative ID the object stays empty
		/// but is still marked as existing.
		/// </summary>
		private void Fetch(Criteria criteria)
		{
			IDContact = criteria.IDContact;
			if (IDContact > 0)
				Fetch(IDContact);
			this.MarkOld();
		}

		/// <summary>
		/// The tree is loaded with LoadProperty, from the IDRegion that the fetch just read, so
		/// loading raises no change and leaves the object clean.
		/// </summary>
		private void Fetch(int idContact)
		{
			var oMap = new DataMap { { "IDContact", idContact } };
			if (TryFetch("pContactRegion_S", oMap))
			{
				LoadProperty(RegionTreeCollectionProperty, VELVITO.Library.Core.RegionTreeCollection.Get(IDRegion));
			}
		}

		#endregion Fetch

		#region Update

		/// <summary>
		/// IsDirty can be true only because of child changes, and then no row is written. In every
		/// dirty case the object is marked old afterwards.
		/// </summary>
		internal void Update()
		{
			if (IsDirty)
			{
				if (IsSelfDirty)
					base.Update("pContactRegion_IUD");
				this.MarkOld();
			}
		}

		#endregion Update

		#region Data Access

		#region Create

		protected override void DataPortalCreate(object criteria) { Create((Criteria)criteria); }

		#endregion Create

		#region Fetch

		protected override void DataPortalFetch(object criteria) { Fetch((Criteria)criteria); }

		#endregion Fetch

		#region Update

		/// <summary>
		/// The transaction is completed only if Update returns without throwing; otherwise
		/// disposing the scope without Complete discards the write.
		/// </summary>
		protected override void DataPortalUpdate()
		{
			using (var ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Update();
				ctx.Complete();
			}
		}

		#endregion Update

		#endregion Data Access
	}
}
