/*
 * Holds one recorded change of an object as read-only values, together with a collection of that
 * object's property history. Instances come only from factories. New(map) fills the values but
 * leaves the object new, while Get(map) fills them and marks the object old. Get(idObject) and
 * GetAsync load through pObjectHistory_S, either directly on the client or through the data
 * portal. A criteria fetch loads the property history at once without filters. Otherwise the
 * ObjectPropertyHistoryCollection getter starts an async load on first access, filtered by the
 * parent ObjectHistoryCollection when there is one.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

using BRATEREX.Library.Properties;


namespace VELVITO.Library.Core
{
	/// <summary>Historie jedné změny objektu</summary>
	[Serializable()]
	public sealed class ObjectHistory : BusinessBase<ObjectHistory>
	{
		#region Registered Properties

		/// <summary>
		/// The Key metadata marks IDObjectHistory as the identifying field of the record.
		/// </summary>
		private static IPropertyInfo<int> IDObjectHistoryProperty = RegisterProperty <int> (p => p.IDObjectHistory, new AvalancheX.Business.FieldManager.PropertyMetadata.Key());
		private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
		private static IPropertyInfo<string> ObjectTypeNameProperty = RegisterProperty<string>(p => p.ObjectTypeName, Resources.ObjectHistory_ObjectTypeName);
		private static IPropertyInfo<int> VersionProperty = RegisterProperty<int>(p => p.Version);
		private static IPropertyInfo<DateTime> ChangeTimeProperty = RegisterProperty<DateTime>(p => p.ChangeTime);
		private static IPropertyInfo<int> IDUserChangeProperty = RegisterProperty<int>(p => p.IDUserChange);
		private static IPropertyInfo<string> IDObjectDescriptionProperty = RegisterProperty<string>(p => p.IDObjectDescription, Resources.ObjectHistory_IDObjectDescription);
		/// <summary>
		/// This property, the audit properties that follow and the collection property all carry
		/// Update(false) and Insert(false) metadata. They only take values that come from fetched
		/// data.
		/// </summary>
		private static IPropertyInfo<int> IDUserCreateProperty = RegisterProperty <int> (p => p.IDUserCreate, Resources.Object_IDUserCreate, new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false));
		private static IPropertyInfo<int> IDUserModifyProperty = RegisterProperty <int> (p => p.IDUserModify, Resources.Object_IDUserModify, new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false));
		private static IPropertyInfo<string> CreateUserNameProperty = RegisterProperty <string> (p => p.CreateUserName, Resources.Object_IDUserCreate, new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false));
		private static IPropertyInfo<string> ModifyUserNameProperty = RegisterProperty <string> (p => p.ModifyUserName, Resources.Object_IDUserModify, new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false));
		private static IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty <DateTime> (p => p.CreateTime, Resources.Object_CreateTime, new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false));
		private static IPropertyInfo<DateTime> ModifyTimeProperty = RegisterProperty <DateTime> (p => p.ModifyTime, Resources.Object_ModifyTime, new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false));
		private static IPropertyInfo<ObjectPropertyHistoryCollection> ObjectPropertyHistoryCollectionProperty = ManagedObjectBase<ObjectHistory> .RegisterProperty <ObjectPropertyHistoryCollection> (p => p.ObjectPropertyHistoryCollection, new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false), new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false));

		#endregion

		#region Properties

		/// <summary>ID charakteristiky</summary>
		public int IDObjectHistory { get { return base.ReadProperty <int> (IDObjectHistoryProperty); } }

		/// <summary>ID objektu</summary>
		public int IDObject { get { return base.ReadProperty<int>(IDObjectProperty); } }

		/// <summary>Název typu objektu</summary>
		public string ObjectTypeName { get { return base.ReadProperty<string>(ObjectTypeNameProperty); } }

		/// <summary>Verze objektu</summary>
		public int Version { get { return base.ReadProperty<int>(VersionProperty); } }

		/// <summary>Změna ve verzi</summary>
		public DateTime ChangeTime { get { return base.ReadProperty<DateTime>(ChangeTimeProperty); } }

		/// <summary>ID uživatele, který provedl změnu verze</summary>
		public int IDUserChange { get { return base.ReadProperty<int>(IDUserChangeProperty); } }

		/// <summary>Popis objektu podle typu objektu</summary>
		public string IDObjectDescription { get { return base.ReadProperty<string>(IDObjectDescriptionProperty); } }

		/// <summary>Inherited from <see cref="VELVITO.Library.Core.Object.IDUserCreate"/></summary>
		public int IDUserCreate { get { return base.ReadProperty <int>(IDUserCreateProperty); } }

		/// <summary>Inherited from <see cref="VELVITO.Library.Core.Object.IDUserModify"/></summary>
		public int IDUserModify { get { return base.ReadProperty <int>(IDUserModifyProperty); } }

		/// <summary>Inherited from <see cref="VELVITO.Library.Core.Object.CreateUserName"/></summary>
		public string CreateUserName { get { return base.ReadProperty <string>(CreateUserNameProperty); } }

		/// <summary>Inherited from <see cref="VELVITO.Library.Core.Object.ModifyUserName"/></summary>
		public string ModifyUserName { get { return base.ReadProperty <string>(ModifyUserNameProperty); } }

		/// <summary>Inherited from <see cref="VELVITO.Library.Core.Object.CreateTime"/></summary>
		public DateTime CreateTime { get { return base.ReadProperty <DateTime> (CreateTimeProperty); } }

		/// <summary>Inherited from <see cref="VELVITO.Library.Core.Object.ModifyTime"/></summary>
		public DateTime ModifyTime { get { return base.ReadProperty <DateTime> (ModifyTimeProperty); } }

		/// <summary>Kolekce parametrů daného objektu a jejich hodnoty<see cref="VELVITO.Library.Core.ObjectPropertyHistory"/></summary>
		public ObjectPropertyHistoryCollection ObjectPropertyHistoryCollection { get
		{
			// The async load starts only when ShouldLoadPropertyAsync allows it. The getter then
			// returns whatever ReadProperty holds at that moment, which may be before the load has
			// finished.
			if (ShouldLoadPropertyAsync<ObjectPropertyHistoryCollection>(ObjectPropertyHistoryCollectionProperty))
			{
				// These are the no-filter defaults, used when the item has no
				// ObjectHistoryCollection parent. Fetch(Criteria) passes the same values for an
				// unfiltered load.
				var idUserChange = int.MinValue;
				var changeTimeFrom = DateTime.MinValue;
				var changeTimeTill = DateTime.MinValue;
				// When the item sits in an ObjectHistoryCollection, that list's user and time
				// range filter the property history. This keeps the history consistent with the
				// list the item was loaded into.
				if (this.Parent is ObjectHistoryCollection parent)
				{
					idUserChange = parent.IDUserChange;
					changeTimeFrom = parent.ChangeTimeFrom;
					changeTimeTill = parent.ChangeTimeTill;
				}
				// The lambda captures the local copies, so the filters stay as they were read
				// here, even if the parent changes before the load runs.
				LoadPropertyAsync(ObjectPropertyHistoryCollectionProperty, () => ObjectPropertyHistoryCollection.GetAsync(this.IDObject, idUserChange, changeTimeFrom, changeTimeTill));
			}
			return base.ReadProperty(ObjectPropertyHistoryCollectionProperty);
		} }

		#endregion Properties

		#region Business rules

		/// <summary>Přidá pravidla pro ověřování hodnot jednotlivých vlastností.</summary>
		protected override void AddBusinessRules()
		{
		}

		#endregion Business rules

		#region Factory Methods

		/// <summary>Vrátí prázdnou instanci třídy <see cref="ObjectHistory"/></summary>
		public static ObjectHistory Empty()
		{
			// No values are loaded, so every property reads its default value.
			return new ObjectHistory();
		}

		/// <summary>Vrátí novou instanci třídy <see cref="ObjectHistory"/></summary>
		/// <param name="map">Podkladová data</param>
		internal static ObjectHistory New(DataMap map)
		{
			// Unlike Get(DataMap), this path never calls MarkOld, so the object stays in the new
			// state.
			var result = new ObjectHistory();
			result.Create(map);
			return result;
		}

		/// <summary>Vrátí existující instanci třídy <see cref="ObjectHistory"/></summary>
		/// <param name="map">Podkladová data</param>
		internal static ObjectHistory Get(DataMap map)
		{
			// The constructor fetches the values from the map and marks the object old.
			return new ObjectHistory(map);
		}

		/// <summary>Vrátí existující <see cref="ObjectHistory"/> objekt.</summary>
		/// <param name="callback">Metoda, která bude zavolána po vytvoření nové instance</param>
		/// <param name="idObject">ID objektu</param>
		public static void Get(EventHandler<DataPortalResult<ObjectHistory>> callback, int idObject)
		{
			// Returns at once. The callback receives the fetched object or the error through
			// DataPortalResult.
			DataPortal.BeginFetch<ObjectHistory>(new Criteria(idObject), callback);
		}

		/// <summary>Vrátí existující <see cref="ObjectHistory"/> objekt.</summary>
		/// <param name="idObject">ID objektu</param>
		/// <returns>Vytvořená instance</returns>
		public static ObjectHistory Get(int idObject)
		{
			return Get(new Criteria(idObject));
		}

		public static Task<ObjectHistory> GetAsync(int idObject)
		{
			return AvalancheX.Transport.Client.DataPortal.FetchAsync<ObjectHistory>(new Criteria(idObject));
		}
		/// <summary>Vrátí existující <see cref="ObjectHistory"/> objekt.</summary>
		/// <param name="criteria">Kritéria na základě kterých má být objekt vytvořen.</param>
		/// <returns>Nový objekt</returns>
		static ObjectHistory Get(Criteria criteria)
		{
			// On the client the fetch runs in process. Anywhere else it goes through
			// DataPortal.Fetch, which reaches DataPortalFetch.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				var result = new ObjectHistory();
				result.Fetch(criteria);
				return result;
			}
			return DataPortal.Fetch<ObjectHistory>(criteria);
		}

		/// <summary>
		/// This is the same portal fetch as the public GetAsync, but it takes a Criteria that has
		/// already been built.
		/// </summary>
		private static Task<ObjectHistory> GetAsync(Criteria criteria)
		{
			return AvalancheX.Transport.Client.DataPortal.FetchAsync<ObjectHistory>(criteria);
		}

		#endregion Factory Methods

		#region Constructors

		/// <summary>
		/// This is the serialization constructor. The base class restores the state.
		/// </summary>
		private ObjectHistory(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			/* Require use of factory methods */
		}

		/// <summary>
		/// Gives Get(DataMap) a single call that both loads the values and marks the object old.
		/// </summary>
		private ObjectHistory(DataMap map)
		{
			this.Fetch(map);
		}

		private ObjectHistory()
		{
			/* Require use of factory methods */
		}

		#endregion Constructors

		#region Data Access Portal

		private void Create(DataMap map)
		{
			// The values are loaded, but the object is not marked old.
			this.FetchValues(map);
		}

		private void Fetch(DataMap map)
		{
			this.FetchValues(map);
			// Marking the object old after loading makes it count as an existing record rather
			// than a new one.
			this.MarkOld();
		}

		private void Fetch(Criteria criteria)
		{
			// Runs pObjectHistory_S with the criteria to fill the registered properties.
			base.Fetch("pObjectHistory_S", criteria);

			// Loads the property history right away with no user or time filter, passing
			// int.MinValue and DateTime.MinValue. The getter then already has a value set.
			base.LoadProperty(ObjectPropertyHistoryCollectionProperty, ObjectPropertyHistoryCollection.Get(criteria.IDObject, int.MinValue, DateTime.MinValue, DateTime.MinValue));

			this.MarkOld();
		}

		protected override void DataPortalFetch(object criteria)
		{
			// Any criteria object that is not this class's Criteria throws InvalidCastException at
			// the cast.
			this.Fetch((Criteria)criteria);
		}

		#endregion Data Access Portal

		/// <summary>
		/// Carries only the object ID. It is serializable so it can be sent through the data portal
		/// to the fetch.
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase <Criteria>
		{
			private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);

			/// <summary>Returns <see cref="VELVITO.Library.Core.Object.IDObject"/></summary>
			/// <value>Stored in <see cref="IDObjectProperty"/>.</value>
			public int IDObject
			{
				get { return ReadProperty(IDObjectProperty); }
				private set { LoadProperty(IDObjectProperty, value); }
			}

			public Criteria(int idObject)
			{
				IDObject = idObject;
			}

			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
		}
	}
}
