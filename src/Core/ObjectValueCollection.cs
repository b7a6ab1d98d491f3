using System;
using System.Linq;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Resources;
using AvalancheX.Serialization;
using AvalancheX.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX.Transport.Client;
using VECTON.Library.Properties;
using System.ComponentModel.DataAnnotations;

namespace VELVITO.Library.Core
{

	/// <summary>Collection ObjectValueCollection</summary>
	[Serializable]
	public sealed class ObjectValueCollection : BusinessListBase<ObjectValueCollection, ObjectValue>

	{
	
		/// <summary>
		/// Setting a new id pushes it down to every item already in the list, so items added before
		/// the owner got its id still end up with the owner's id. Assigning the same value again
		/// does nothing.
		/// </summary>
		public int IDObject { get { return _idObject; } set { if (_idObject != value) {_idObject = value;foreach (var p in this) { p.IDObject = _idObject; }}} }


		
		public ObjectValue AddNew(int idValueType, decimal value)
		{
			// The item takes the collection's current id. If the collection has no id yet, that is
			// int.MinValue, and it is only corrected by a later IDObject assignment.
			var newItem = ObjectValue.New(_idObject, idValueType, value);
			this.Add(newItem);
			return newItem;
		}

		/// <summary>
		/// Keeps at most one item per value type. A value adds or overwrites the item, and null
		/// removes it. With a null value the removed item is returned, or null if there was none.
		/// </summary>
		public ObjectValue SetValue(int idValueType, decimal? value)
		{
			// Only the first match is used. If duplicates were added through AddNew, only one of
			// them is updated or removed.
			var item = this.FirstOrDefault(p => p.IDValueType == idValueType);
			if (value.HasValue)
			{
				if (item == null)
				{
					item = ObjectValue.New(_idObject, idValueType, value.Value);
					this.Add(item);
				}
				else
				{
					item.Value = value.Value;
				}
			}
			else
			{
				if (item != null)
				{
					this.Remove(item);
				}
			}

			return item;
		}


		/// <summary>
		/// int.MinValue means "no object assigned yet".
		/// </summary>
		private int _idObject = int.MinValue;
		
		#region [Factory]
		#region New
		/// <summary>
		/// Creates a new 'ObjectValueCollection' instance.
		/// </summary>
		/// <returns></returns>
		public static ObjectValueCollection New(int idObject)
		{
			var criteria = new Criteria(idObject);
			return New(criteria);
		}

		/// <summary>
		/// Creates a new 'ObjectValueCollection' instance.
		/// </summary>
		/// <returns></returns>
		public static Task<ObjectValueCollection> NewAsync(int idObject)
		{
			var criteria = new Criteria(idObject);
			return DataPortal.CreateAsync<ObjectValueCollection>(criteria);
		}

		private static ObjectValueCollection New(Criteria criteria)
		{
			// On the client the collection is built in place and no portal round trip is made.
			// Elsewhere the data portal creates it.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				var targetItem = new ObjectValueCollection();
				targetItem.Create(criteria);

				return targetItem;
			}

			return DataPortal.Create<ObjectValueCollection>(criteria);
		}

		#endregion

		#region Get

		/// <summary>
		/// Asynchronously fetches an existing <see cref="ObjectValueCollection"/> instance.
		/// </summary>
		/// <param name="idObject">Identification of object</param>
		/// <returns></returns>
		public static void Get(EventHandler<DataPortalResult<ObjectValueCollection>> callback, int idObject)
		{
			var criteria = new Criteria(idObject);
			DataPortal.BeginFetch<ObjectValueCollection>(criteria, callback);
		}

		/// <summary>
		/// Synchronously fetches an existing <see cref="ObjectValueCollection"/> instance.
		/// </summary>
		/// <param name="idObject">Identification of object</param>
		/// <returns></returns>
		public static ObjectValueCollection Get(int idObject)
		{
			var criteria = new Criteria(idObject);
			return Get(criteria);
		}

		/// <summary>
		/// Asynchronously fetches an existing <see cref="ObjectValueCollection"/> instance.
		/// </summary>
		/// <param name="idObject">Identification of object</param>
		/// <returns></returns>
		public static Task<ObjectValueCollection> GetAsync(int idObject)
		{
			var criteria = new Criteria(idObject);
			return DataPortal.FetchAsync<ObjectValueCollection>(criteria);
		}

		private static ObjectValueCollection Get(Criteria criteria)
		{
			// On the client the collection is fetched directly. Elsewhere the fetch goes through
			// the data portal.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				var targetItem = new ObjectValueCollection();
				targetItem.Fetch(criteria);

				return targetItem;
			}

			return DataPortal.Fetch<ObjectValueCollection>(criteria);
		}

		#endregion

		#endregion

		#region [Constructor]

		private ObjectValueCollection()
		{ /* Prevence proti primemu vytvareni instanci tridy 'ObjectValueCollection' */ }

		#endregion


		#region [Serialization]

		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectValueCollection"/> class, initializing it from serialized data.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> object that contains the data.</param>
		/// <param name="context">The streaming context that contains the source.</param>
		private ObjectValueCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			/* Prevence proti primemu vytvareni instanci tridy 'ObjectValueCollection' */
		}

		protected override void OnGetState(SerializationInfo info)
		{
			base.OnGetState(info);
			// The id is stored by hand because it is a plain field and not a registered property,
			// so the base state does not carry it.
			info.AddValue("_idObject", this._idObject);
		}

		protected override void OnSetState(SerializationInfo info)
		{
			base.OnSetState(info);
			// The key is checked first, so state written without "_idObject" still loads, and the
			// field keeps int.MinValue.
			if (info.GetNameSet().Contains("_idObject")) this._idObject = info.GetValue<int>("_idObject");
		}

		#endregion

		#region [DataAccess]
		#region [Criteria]
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>

		{

			#region [Properties]
			private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
			public int IDObject
			{
				get { return ReadProperty(IDObjectProperty); }
				private set { LoadProperty(IDObjectProperty, value); }
			}

			#endregion

			#region [Constructor]
			public Criteria(int idObject)
			{
				this.IDObject = idObject;
			}

			#endregion
			

			#region [Serialization]
			/// <summary>
				/// Initializes a new instance of the <see cref="Criteria"/> class, initializing it from serialized data.
				/// </summary>
				/// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> object that contains the data.</param>
				/// <param name="context">The source for this deserialization.</param>
			private Criteria(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{ /* Prevence proti primemu vytvareni instanci tridy 'Criteria' */ }

			#endregion
		}
		#endregion

		#region [On update, Insert or Remove]
		///<summary>
		/// Updates db data from changes.
		/// </summary>
		public void Update()
		{
			// Deletions are sent before the remaining items are updated. The deleted list is
			// cleared afterwards, so a second Update does not delete the same items again.
			foreach (var p in this.DeletedList) { p.DeleteSelf(); }
			this.DeletedList.Clear();

			foreach (var p in this) { p.Update(); }
		}
		#endregion
		#region [Child data portal methods]

		private void Create(Criteria criteria)
		{
			this._idObject = criteria.IDObject;
		}

		private void Fetch(Criteria criteria)
		{
			this._idObject = criteria.IDObject;
			this.Fetch("pObjectValue_S", criteria, ObjectValue.Get);
		}
		#endregion

		#region [Overrides]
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
			// Deletes and updates run in one transaction. If any step throws, Complete is never
			// reached and nothing is committed.
			using (var tx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				this.Update();
				tx.Complete();
			}
		}
		#endregion

		#endregion
	}

}
