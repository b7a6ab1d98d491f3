using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Runtime.Serialization;

namespace VELVITO.Library.Item
{
	/// <summary>
	///  Business logic of the <see cref="ItemService"/> class.
	/// </summary>
	[Serializable]
	public sealed class ItemService : BusinessBase<ItemService>
	{
		#region Business Properties and Methods

		private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
		/// <summary>
		/// Identifiers of <see cref="Item"/> entity.
		/// </summary>
		public int IDItem
		{
			get => ReadProperty(IDItemProperty);
			set => SetProperty(IDItemProperty, value);
		}

		private static IPropertyInfo<int> IDItemServiceKindProperty = RegisterProperty<int>(p => p.IDItemServiceKind, BRATEREX.Library.Properties.Resources.ItemService_IDItemServiceKind);
		/// <summary>
		/// Identifiers of <see cref="ItemServiceKind"/> entity.
		/// </summary>
		public int IDItemServiceKind
		{
			get => ReadProperty(IDItemServiceKindProperty);
			set => SetProperty(IDItemServiceKindProperty, value);
		}

		private static IPropertyInfo<int> ValidMonthFromProperty = RegisterProperty<int>(p => p.ValidMonthFrom, BRATEREX.Library.Properties.Resources.ItemService_ValidMonthFrom);
		/// <summary>
		/// Gets or sets first Valid Month for blocking sales.
		/// </summary>
		public int ValidMonthFrom
		{
			get => ReadProperty(ValidMonthFromProperty);
			set => SetProperty(ValidMonthFromProperty, value);
		}

		private static IPropertyInfo<int> ValidMonthToProperty = RegisterProperty<int>(p => p.ValidMonthTo, BRATEREX.Library.Properties.Resources.ItemService_ValidMonthTo);
		/// <summary>
		/// Gets or sets last Valid Month for blocking sales.
		/// </summary>
		public int ValidMonthTo
		{
			get => ReadProperty(ValidMonthToProperty);
			set => SetProperty(ValidMonthToProperty, value);
		}
		#endregion

		#region Business Rules
		/// <summary>
		///  Adds business validation rules to the object.
		/// </summary>
		protected override void AddBusinessRules()
		{
			// The same check is run for both properties, so the error is shown on whichever of the
			// two is in view.
			ValidationRules.AddRule(ValidateMonthRange, new AvalancheX.Validation.RuleArgs(ValidMonthFromProperty));
			ValidationRules.AddRule(ValidateMonthRange, new AvalancheX.Validation.RuleArgs(ValidMonthToProperty));
			// Changing the first month rechecks the last month too, so both sides of the range
			// stay in agreement.
			ValidationRules.AddDependentProperty(ValidMonthFromProperty, ValidMonthToProperty, true);
		}

		/// <summary>
		///  Ověřuje rozsah Valid Month
		/// </summary>
		/// <param name="target">The target object an rule be applied to.</param>
		/// <param name="e">Information about the rule.</param>
		private static AvalancheX.Validation.RuleResult ValidateMonthRange(object target, AvalancheX.Validation.RuleArgs e)
		{
			var instance = (ItemService)target;

			bool result = true;

			// int.MinValue on either side means no bound, so the range is checked only when both
			// months are set; equal months are valid.
			if (instance.ValidMonthFrom != int.MinValue && instance.ValidMonthTo != int.MinValue)
			{
				result = (instance.ValidMonthFrom <= instance.ValidMonthTo);
				if (!result)
					return AvalancheX.Validation.RuleResult.Failure(BRATEREX.Library.Properties.Resources.ItemService_ValidateMonthRange);
			}            

			return result;
		}
		#endregion

		#region Factory Methods
		/// <summary>
		///  Initializes a new instance of the <see cref="ItemService"/> class.
		/// </summary>
		private ItemService()
		{ }

		/// <summary>
		///  Creates a new <see cref="ItemService"/> object using the specified criteria.
		/// </summary>
		/// <param name="idItem"> Item's ID.</param>
		public static ItemService New(int idItem)
		{
			var result = new ItemService();
			// Only the item id is loaded; the other properties stay at their defaults until set.
			result.Create(new Criteria(idItem));
			return result;
		}

		/// <summary>
		///  Asynchronously retrieves a <see cref="ItemService"/> object from specified criteria.
		/// </summary>
		/// <param name="callback">The method to be called when the instance has been retrieved, or an error has occurred.</param>
		/// <param name="idItem"></param>
		public static void Get(EventHandler<DataPortalResult<ItemService>> callback, int idItem)
		{
			DataPortal.BeginFetch(new Criteria(idItem), callback);
		}
		
		/// <summary>
		///  Retrieves a new <see cref="ItemService"/> object from specified criteria.
		/// </summary>
		/// <param name="idItem"></param>
		public static ItemService Get(int idItem)
		{
			return Get(new Criteria(idItem));
		}

		/// <summary>
		///  Asynchronously retrieves a new <see cref="ItemService"/> object from specified criteria.
		/// </summary>
		/// <param name="idItem"></param>
		public static System.Threading.Tasks.Task<ItemService> GetAsync(int idItem)
		{
			return DataPortal.FetchAsync<ItemService>(new Criteria(idItem));
		}

		/// <summary>
		///  Retrieves a new <see cref="ItemService"/> object from specified criteria.
		/// </summary>
		/// <param name="criteria">The criteria.</param>
		/// <returns> Instance of <see cref="ItemService"/>.</returns>
		private static ItemService Get(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				var result = new ItemService();
				result.Fetch(criteria);
				return result;
			}
			else
			{
				return DataPortal.Fetch<ItemService>(criteria);
			}
		}

		/// <summary>
		/// Asynchronously retrieves a new <see cref="ItemService"/> object from specified criteria.
		/// </summary>
		/// <param name="criteria">The criteria.</param>
		/// <returns>An object containing the requested data.</returns>
		private static System.Threading.Tasks.Task<ItemService> GetAsync(Criteria criteria)
		{
			return DataPortal.FetchAsync<ItemService>(criteria);
		}
		#endregion

		#region Serialization

		/// <summary>
		///  Initializes a new instance of the <see cref="ItemService"/> class.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		private ItemService(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }

		#endregion

		#region Data Access

		private void Create(Criteria criteria)
		{
			LoadProperty(IDItemProperty, criteria.IDItem);
		}

		/// <summary>
		///  Fetches a <see cref="ItemService"/> instance from the database.
		/// </summary>
		/// <param name="criteria">The criteria.</param>
		private void Fetch(Criteria criteria)
		{
			base.Fetch("pItemService_S", criteria);
			// Marks the fetched object as existing and unchanged so that a later save updates it
			// instead of inserting.
			this.MarkOld();
		}

		/// <summary>
		///  Updates the database based on the current state of this instance.
		/// </summary>
		public void Update()
		{
			// Nothing is written for a clean object; only its own changes call the stored
			// procedure, and it is marked saved afterwards in either case.
			if (!IsDirty)
				return;

			if (IsSelfDirty)
				base.Update("pItemService_IUD");

			this.MarkOld();
		}


		#endregion

		#region Data Portal Hooks
		/// <summary>
		///  Called by the data portal when initializing a new object.
		/// </summary>
		/// <param name="criteria">The criteria.</param>
		protected override void DataPortalCreate(object criteria)
		{
			Create((Criteria)criteria);
		}

		/// <summary>
		///  Called by the data portal when initializing an existing object.
		/// </summary>
		/// <param name="criteria">The criteria.</param>
		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria)criteria);
		}

		/// <summary>
		///  Called by the data portal when saving the object.
		/// </summary>
		protected override void DataPortalUpdate()
		{
			using (var ts = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Update();
				ts.Complete();
			}
		}

		#endregion

		#region Nested Types
		/// <summary>
		///  Defines the criteria for fetching <see cref="ItemService"/> objects.
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			#region Business Properties and Methods
			private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
			public int IDItem
			{
				get => ReadProperty(IDItemProperty);
				private set => LoadProperty(IDItemProperty, value);
			}
			#endregion

			#region Factory Methods

			/// <summary>
			///  Initializes a new instance of the <see cref="ItemService.Criteria"/> class.
			/// </summary>
			public Criteria(int idItem)
			{
				IDItem = idItem;
			}

			#endregion

			#region Serialization

			/// <summary>
			///  Initializes a new instance of the <see cref="ItemService.Criteria"/> class.
			/// </summary>
			/// <param name="info">The serialization info.</param>
			/// <param name="context">The streaming context.</param>
			private Criteria(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{ }
			#endregion
		}
		#endregion
	}
}
