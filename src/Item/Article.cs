using System;
using AvalancheX;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Item
{
	#region Article

	/// <summary>
	/// Class that represents item of type Article.
	/// </summary>
	[Serializable]
	public class Article : Item
	{
		#region Factory Methods

		/// <summary>
		/// Creates new Article instance.
		/// </summary>
		public static Article New(Int32 idCatalog)
		{
			// On the server the create runs in process; any other location goes through the
			// DataPortal.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				Article newItem = new Article();
				newItem.Create(new Item.Criteria(idCatalog, false, int.MinValue, ""));
				return newItem;
			}

			return DataPortal.Create<Article>(new Item.Criteria(idCatalog, false, int.MinValue, ""));
		}

		/// <summary>
		/// Creates new Article instance asynchronously.
		/// </summary>
		public static System.Threading.Tasks.Task<Article> NewAsync(Int32 idCatalog)
		{
			// Always goes through the DataPortal, even on the server, unlike New.
			return DataPortal.CreateAsync<Article>(new Item.Criteria(idCatalog, false, int.MinValue, ""));
		}

		#endregion Factory Methods

		#region Root Factory Methods

		/// <summary>
		/// Gets specified Article (asynchronously).
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<Article>> callback, Int32 idItem)
		{
			DataPortal.BeginFetch<Article>(new Item.Criteria(idItem, int.MinValue), callback);
		}

		/// <summary>
		/// Gets specified Article.
		/// </summary>
		public static Article Get(Int32 idItem)
		{
			// Returns a shell marked old that holds only the ID, with no fetch from the database;
			// other properties stay unloaded until loaded elsewhere.
			return new Article(idItem);
		}

		#endregion Root Factory Methods

		#region Constructors

		private Article(Int32 idItem) : this()
		{
			LoadProperty(IDItemProperty, idItem);
			// Marking it old makes a later save an update or delete rather than an insert.
			MarkOld();
		}

		/// <summary>
		/// Required by AvalancheX.Transport.Client.
		/// </summary>
		protected Article(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{ /* Required by AvalancheX.Transport.Client */ }

		/// <summary>
		/// Required by AvalancheX.Transport.Client.
		/// </summary>
		protected Article()
		{ /* Required by AvalancheX.Transport.Client */ }

		#endregion Constructors
				
		#region Command Support

		///<summary>
		/// Create transactional operation. 
		///</summary>
		///<param name="criteria">Item criteria implemented as ItemCriteria object. Holds custom parameters related to available properties.</param>
		protected override void Create(Item.Criteria criteria)
		{
			base.Create(criteria);
			// The object type is looked up by the code "ARTICLE" in the ObjectItemTypeX dial, not
			// hard-coded. The double cast unboxes Value and throws if the entry is not an Int32.
			LoadProperty(IDObjectTypeProperty, (int)ToolSupport.GetDial("ObjectItemTypeX").GetEntry("Code", "ARTICLE").Value);
			// Re-runs only the rules bound to IDObjectType, because the property was loaded
			// without triggering validation.
			ValidationRules.CheckRules(IDObjectTypeProperty);
		}

		///<summary>
		/// Create transactional operation. 
		///</summary>
		///<param name="map">DataMap instance containing field values mapping in this object.</param>
		private void Create(DataMap map)
		{
			FetchValues(map);
		}

		#endregion Command Support

		#region Update Support

		/// <summary>
		/// Updates database.
		/// </summary>
		public override void Update()
		{
			base.Update();
		}

		///<summary>
		/// Delete transactional operation. 
		///</summary>
		protected override void DeleteSelf()
		{
			base.DeleteSelf();
		}

		#endregion Update Support

		#region Data Access

		#region Data Portal

		protected override void DataPortalCreate(object criteria)
		{
			Create((Item.Criteria)(criteria));
		}

		protected override void DataPortalFetch(object criteria)
		{
			base.Fetch((Item.Criteria)criteria);
		}

		///<summary>
		/// Update operation. 
		///</summary>
		protected override void DataPortalUpdate()
		{
			using (var transaction = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				// The update and the Complete call run in one scope. If Update throws, Complete is
				// skipped and the transaction does not commit.
				Update();
				transaction.Complete();
			}
		}

		///<summary>
		/// Delete operation. 
		///</summary>
		protected override void DataPortalDeleteSelf()
		{
			using (var transaction = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				// If DeleteSelf throws, Complete is never reached and the deletion does not
				// commit.
				DeleteSelf();
				transaction.Complete();
			}
		}

		#endregion Data Portal

		#endregion Data Access
	}

	#endregion Article
}
