/*
 * Holds one measurement record for an item and unit pair: gross and netto width, height, depth,
 * weight and content, where -1 marks a missing value. Instances come only from the static
 * factories. On the server these call Create or Fetch directly; elsewhere they go through
 * DataPortal, whose DataPortalCreate and DataPortalFetch overrides forward to the same private
 * methods. Fetch loads by IDItem and IDUnit, and Update writes own changes back, capturing the
 * generated IDItemMeasures on the first save. DataPortalUpdate runs Update inside a transaction
 * scope.
 */
using System;

using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Validation;
using AvalancheX.Transport.Client;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Business;
using AvalancheX.Services;


namespace VELVITO.Library.Item
{
	[Serializable]
	public sealed class ItemMeasure :
		BusinessBase<ItemMeasure>, ILogChange
	{
		#region Business properties and methods

		#region Attribute
		/// <summary>
		/// Only loaded internally, never set through a public setter. Update treats int.MinValue
		/// here as an unsaved record and then loads the value returned in the output parameter.
		/// </summary>
		private static readonly IPropertyInfo<int> IDItemMeasuresProperty = RegisterProperty<int>(p => p.IDItemMeasures, new Insert(false));
		public int IDItemMeasures
		{
			get { return ReadProperty<int>(IDItemMeasuresProperty); }
		}

		private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem, new Key());
		public int IDItem
		{
			get { return ReadProperty<int>(IDItemProperty); }
			internal set { SetProperty(IDItemProperty, value); }
		}

		/// <summary>
		/// History entries for the unit are grouped under the owning IDItem, as for every measure
		/// below.
		/// </summary>
		private static readonly IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit, new Key(), new LogHistory("ITEM.UNIT", IDItemProperty));
		public int IDUnit
		{
			get { return ReadProperty<int>(IDUnitProperty); }
			set 
			{ 
				SetProperty(IDUnitProperty, value);
				// Assigning int.MinValue clears the unit and resets all ten measures to the -1
				// marker, including Content and ContentNetto. The reset goes through SetProperty,
				// so each field becomes dirty and is logged.
				if (value == int.MinValue)
				{
					SetProperty(WidthProperty, -1m);
					SetProperty(HeightProperty, -1m);
					SetProperty(DepthProperty, -1m);
					SetProperty(WeightProperty, -1m);
					SetProperty(WidthNettoProperty, -1m);
					SetProperty(HeightNettoProperty, -1m);
					SetProperty(DepthNettoProperty, -1m);
					SetProperty(WeightNettoProperty, -1m);
					SetProperty(ContentProperty, -1m);
					SetProperty(ContentNettoProperty, -1m);
				}
			}
		}

		private static readonly IPropertyInfo<decimal> WidthProperty = RegisterProperty<decimal>(p => p.Width, BRATEREX.Library.Properties.Resources.ItemMeasure_Width, new LogHistory("ITEM.WIDTH", IDItemProperty));
		public decimal Width
		{
			get { return ReadProperty<decimal>(WidthProperty); }
			set { SetProperty(WidthProperty, value); }
		}

		/// <summary>
		/// Turns the -1 marker into null for display. For example, Width 12.5 gives 12.5 and Width
		/// -1 gives null; any other value, including 0 or other negatives, passes through
		/// unchanged. The other Print properties follow the same rule for their own field.
		/// </summary>
		public decimal? WidthPrint
		{
			get
			{
				if (ReadProperty<decimal>(WidthProperty) != -1m)
					return ReadProperty<decimal>(WidthProperty);
				else
					return null;
			}
		}

		private static readonly IPropertyInfo<decimal> HeightProperty = RegisterProperty<decimal>(p => p.Height, BRATEREX.Library.Properties.Resources.ItemMeasure_Height, new LogHistory("ITEM.HEIGHT", IDItemProperty));
		public decimal Height
		{
			get { return ReadProperty<decimal>(HeightProperty); }
			set { SetProperty(HeightProperty, value); }
		}

		public decimal? HeightPrint
		{
			get
			{
				if (ReadProperty<decimal>(HeightProperty) != -1m)
					return ReadProperty<decimal>(HeightProperty);
				else
					return null;
			}
		}

		private static readonly IPropertyInfo<decimal> DepthProperty = RegisterProperty<decimal>(p => p.Depth, BRATEREX.Library.Properties.Resources.ItemMeasure_Depth, new LogHistory("ITEM.DEPTH", IDItemProperty));
		public decimal Depth
		{
			get { return ReadProperty<decimal>(DepthProperty); }
			set { SetProperty(DepthProperty, value); }
		}

		public decimal? DepthPrint
		{
			get
			{
				if (ReadProperty<decimal>(DepthProperty) != -1m)
					return ReadProperty<decimal>(DepthProperty);
				else
					return null;
			}
		}

		private static readonly IPropertyInfo<decimal> WeightProperty = RegisterProperty<decimal>(p => p.Weight, BRATEREX.Library.Properties.Resources.ItemMeasure_Weight, new LogHistory("ITEM.WEIGHT", IDItemProperty));
		public decimal Weight
		{
			get { return ReadProperty<decimal>(WeightProperty); }
			set { SetProperty(WeightProperty, value); }
		}

		public decimal? WeightPrint
		{
			get
			{
				if (ReadProperty<decimal>(WeightProperty) != -1m)
					return ReadProperty<decimal>(WeightProperty);
				else
					return null;
			}
		}

		private static readonly IPropertyInfo<decimal> ContentProperty = RegisterProperty<decimal>(p => p.Content, BRATEREX.Library.Properties.Resources.ItemMeasure_Content, new LogHistory("ITEM.CONTENT", IDItemProperty));
		public decimal Content
		{
			get { return ReadProperty<decimal>(ContentProperty); }
			set { SetProperty(ContentProperty, value); }
		}

		/// <summary>
		/// The Netto fields mirror the gross ones with their own labels and log keys; only
		/// ContentNetto lacks a Print counterpart, as Content does.
		/// </summary>
		private static readonly IPropertyInfo<decimal> WidthNettoProperty = RegisterProperty<decimal>(p => p.WidthNetto, BRATEREX.Library.Properties.Resources.ItemMeasure_WidthNetto, new LogHistory("ITEM.WIDTHNETTO", IDItemProperty));
		public decimal WidthNetto
		{
			get { return ReadProperty<decimal>(WidthNettoProperty); }
			set { SetProperty(WidthNettoProperty, value); }
		}

		public decimal? WidthNettoPrint
		{
			get
			{
				if (ReadProperty<decimal>(WidthNettoProperty) != -1m)
					return ReadProperty<decimal>(WidthNettoProperty);
				else
					return null;
			}
		}

		private static readonly IPropertyInfo<decimal> HeightNettoProperty = RegisterProperty<decimal>(p => p.HeightNetto, BRATEREX.Library.Properties.Resources.ItemMeasure_HeightNetto, new LogHistory("ITEM.HEIGHTNETTO", IDItemProperty));
		public decimal HeightNetto
		{
			get { return ReadProperty<decimal>(HeightNettoProperty); }
			set { SetProperty(HeightNettoProperty, value); }
		}

		public decimal? HeightNettoPrint
		{
			get
			{
				if (ReadProperty<decimal>(HeightNettoProperty) != -1m)
					return ReadProperty<decimal>(HeightNettoProperty);
				else
					return null;
			}
		}

		private static readonly IPropertyInfo<decimal> DepthNettoProperty = RegisterProperty<decimal>(p => p.DepthNetto, BRATEREX.Library.Properties.Resources.ItemMeasure_DepthNetto, new LogHistory("ITEM.DEPTHNETTO", IDItemProperty));
		public decimal DepthNetto
		{
			get { return ReadProperty<decimal>(DepthNettoProperty); }
			set { SetProperty(DepthNettoProperty, value); }
		}

		public decimal? DepthNettoPrint
		{
			get
			{
				if (ReadProperty<decimal>(DepthNettoProperty) != -1m)
					return ReadProperty<decimal>(DepthNettoProperty);
				else
					return null;
			}
		}

		private static readonly IPropertyInfo<decimal> WeightNettoProperty = RegisterProperty<decimal>(p => p.WeightNetto, BRATEREX.Library.Properties.Resources.ItemMeasure_WeightNetto, new LogHistory("ITEM.WEIGHTNETTO", IDItemProperty));
		public decimal WeightNetto
		{
			get { return ReadProperty<decimal>(WeightNettoProperty); }
			set { SetProperty(WeightNettoProperty, value); }
		}

		public decimal? WeightNettoPrint
		{
			get
			{
				if (ReadProperty<decimal>(WeightNettoProperty) != -1m)
					return ReadProperty<decimal>(WeightNettoProperty);
				else
					return null;
			}
		}

		private static readonly IPropertyInfo<decimal> ContentNettoProperty = RegisterProperty<decimal>(p => p.ContentNetto, BRATEREX.Library.Properties.Resources.ItemMeasure_ContentNetto, new LogHistory("ITEM.CONTENTNETTO", IDItemProperty));
		public decimal ContentNetto
		{
			get { return ReadProperty<decimal>(ContentNettoProperty); }
			set { SetProperty(ContentNettoProperty, value); }
		}

		#endregion
		#region Change Logging
		/// <summary>
		/// Every change of this object is reported to the change log as an edit.
		/// </summary>
		public LogType LogType
		{
			get { return LogType.Edit; }
		}
		#endregion
		#region BusinessRules

		/// <summary>
		/// No rules are registered, so any decimal is accepted for each measure.
		/// </summary>
		protected override void AddBusinessRules()
		{

		}
		#endregion
		#region Factory Methodss

		/// <summary>
		/// On the server the object is built and initialized in place, avoiding a portal round
		/// trip; elsewhere DataPortal.Create ends in DataPortalCreate. New objects always use a
		/// non-read-only criteria.
		/// </summary>
		public static ItemMeasure New(int idItem, int idUnit)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var itemMeasure = new ItemMeasure();
				itemMeasure.Create(new Criteria(idItem, idUnit, false));
				return itemMeasure;
			}
			else
			{
				return DataPortal.Create<ItemMeasure>(new Criteria(idItem, idUnit, false));
			}

		}

		/// <summary>
		/// Always goes through the portal, whatever the execution location.
		/// </summary>
		public static System.Threading.Tasks.Task<ItemMeasure> NewAsync(int idItem, int idUnit)
		{

			return DataPortal.CreateAsync<ItemMeasure>(new Criteria(idItem, idUnit, false));

		}

		/// <summary>
		/// Callback form: the result or error arrives in the DataPortalResult passed to the
		/// handler.
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<ItemMeasure>> callback, int idItem, int idUnit, bool isReadOnly)
		{
			DataPortal.BeginFetch<ItemMeasure>(new Criteria(idItem, idUnit, isReadOnly), callback);
		}

		public static ItemMeasure Get(int idItem, int idUnit, bool isReadOnly)
		{
			return ItemMeasure.Get(new Criteria(idItem, idUnit, isReadOnly));
		}

		public static System.Threading.Tasks.Task<ItemMeasure> GetAsync(int idItem, int idUnit, bool isReadOnly)
		{
			return DataPortal.FetchAsync<ItemMeasure>(new Criteria(idItem, idUnit, isReadOnly));
		}

		/// <summary>
		/// Same location split as New: direct Fetch on the server, DataPortal.Fetch otherwise.
		/// </summary>
		private static ItemMeasure Get(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var itemMeasure = new ItemMeasure();
				itemMeasure.Fetch(criteria);
				return itemMeasure;
			}
			else
			{
				return DataPortal.Fetch<ItemMeasure>(criteria);
			}
		}

		private static System.Threading.Tasks.Task<ItemMeasure> GetAsync(Criteria criteria)
		{
			return DataPortal.FetchAsync<ItemMeasure>(criteria);
		}

		#endregion
		#region Constructors

		private ItemMeasure(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}

		private ItemMeasure() { /* Require use of factory methods */ }
		#endregion
		#region Methods

		/// <summary>
		/// LoadProperty writes the keys directly instead of through the IDUnit setter, so passing
		/// int.MinValue here does not trigger the -1 reset of the measures.
		/// </summary>
		private void Create(Criteria criteria)
		{
			LoadProperty(IDItemProperty, criteria.IDItem);
			LoadProperty(IDUnitProperty, criteria.IDUnit);
		}

		private void Fetch(Criteria criteria)
		{
			var paramMap = new DataMap
			{
				{ "IDItem", criteria.IDItem },
				{ "IDUnit", criteria.IDUnit }
			};

			// The keys are reapplied from the criteria after loading, so the object carries the
			// requested pair whatever the fetch filled in. MarkOld then flags it as an existing
			// record.
			TryFetch("pItemMeasure_S", paramMap);
			SetProperty(IDItemProperty, criteria.IDItem);
			SetProperty(IDUnitProperty, criteria.IDUnit);
			MarkOld();
		}

		internal void Update()
		{
			// Nothing is written for a clean object, but it still skips the final MarkOld only in
			// that case.
			if (this.IsDirty == false) return;
			// IsSelfDirty covers this object's own fields; when only IsDirty is set, no database
			// call is made before MarkOld.
			if (this.IsSelfDirty)
			{
				if (this.IDItemMeasures == int.MinValue)
				{
					// The typed entry with a null value declares IDItemMeasures as an int output
					// parameter; after the call the map holds the value the database produced.
					var paramMap = new DataMap
					{
						{ ("IDItemMeasures", typeof(int)), null }
					};

					// update child object.
					this.Update("pItemMeasure_IUD", paramMap);

					LoadProperty(IDItemMeasuresProperty, (int)paramMap["IDItemMeasures"]);

				}
				else
				{
					// update child object.
					this.Update("pItemMeasure_IUD");
				}
			}
			// Marks the object saved, so a second Update without further changes returns early.
			MarkOld();
		}

		protected override void DataPortalCreate(object criteria)
		{
			Create((Criteria)criteria);
		}

		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria)criteria);
		}

		protected override void DataPortalUpdate()
		{
			// Complete is reached only if Update returns normally; an exception leaves the scope
			// by disposal without completing it.
			using (ITransactionScope transactionScope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				this.Update();
				transactionScope.Complete();
			}
		}
		#endregion
		#region Nested Classs

		/// <summary>
		/// Carries the pair of keys and a read-only flag through the data portal. The values are
		/// set once in the public constructor, since the setters are private.
		/// </summary>
		[Serializable]
		public sealed class Criteria : CriteriaBase<Criteria>
		{
			private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
			public int IDItem
			{
				get { return ReadProperty(IDItemProperty); }
				private set { LoadProperty(IDItemProperty, value); }
			}

			private static readonly IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit);
			public int IDUnit
			{
				get { return ReadProperty(IDUnitProperty); }
				private set { LoadProperty(IDUnitProperty, value); }
			}

			private static readonly IPropertyInfo<bool> IsReadOnlyProperty = RegisterProperty<bool>(p => p.IsReadOnly);
			public bool IsReadOnly
			{
				get { return ReadProperty(IsReadOnlyProperty); }
				private set { LoadProperty(IsReadOnlyProperty, value); }
			}

			public Criteria(int idItem, int idUnit, bool isReadOnly) 
			{
				IDItem = idItem;
				IDUnit = idUnit;
				IsReadOnly = isReadOnly;
			}

			/// <summary>
			/// Serialization constructor used when the criteria crosses the portal.
			/// </summary>
			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
			{ }
		}
		#endregion

		#endregion
	}
}
