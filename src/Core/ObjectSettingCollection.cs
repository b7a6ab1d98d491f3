using System;
using System.Collections.Generic;
using System.Linq;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System.Threading.Tasks;

namespace VELVITO.Library.Core
{
	[Serializable]
	public sealed class ObjectSettingCollection : AvalancheX.BusinessListBase<ObjectSettingCollection, ObjectSetting>
	{
		#region [ Properties ]
		/// <summary>
		/// Int32.MinValue marks a collection not yet tied to an object; Fetch by list criteria
		/// leaves it at that.
		/// </summary>
		private int _idObject = Int32.MinValue;
		/// <summary>
		/// The object id associated with the setting collection.
		/// </summary>
		public int IDObject
		{
			get { return _idObject; }
			set
			{
				// Only a real change rewrites the foreign key on every setting in the collection.
				if (!_idObject.Equals(value))
				{
					_idObject = value;

					foreach (var setting in this)
					{
						setting.IDObject = _idObject;
					}
				}
			}
		}
		#endregion

		#region [ Public Methods ]
		/// <summary>
		/// Gets the value of the setting indicated by the setting code.
		/// </summary>
		/// <param name="settingCode">The setting code indicating the setting type.</param>
		/// <param name="defaultValue">Value to return if the corresponding setting has no value.</param>
		/// <typeparam name="T">Type of the value to return.</typeparam>
		/// <returns>Value of the object setting.</returns>
		public T GetValue<T>(String settingCode, T defaultValue)
		{
			if (String.IsNullOrEmpty(settingCode))
			{
				// Both a null and an empty code are rejected with ArgumentNullException.
				throw new ArgumentNullException("settingCode");
			}

			// Only the first setting with the code is used, and the match is case-sensitive; with
			// list criteria several objects may share a code.
			var setting = this.FirstOrDefault(i => i.SettingCode == settingCode);

			if (setting == null)
			{
				throw new ArgumentOutOfRangeException("Setting " + settingCode + " not found.");
			}

			if (setting.Value == null)
			{
				return defaultValue;
			}

			// The cast unboxes exactly, so T must be the stored CLR type, for example int for Int
			// and Enum settings, or an InvalidCastException is thrown.
			return (T)setting.Value;
		}
		#endregion

		#region [ Factory Methods ]
		/// <summary>
		/// Returns an empty <see cref="ObjectSettingCollection"/> collection.
		/// </summary>
		public static ObjectSettingCollection Empty()
		{
			return new ObjectSettingCollection();
		}
		#endregion

		#region [ Data Access ]
		/// <summary>
		/// Gets the object settings associated with a specified object id.
		/// </summary>
		/// <param name="callback">The async callback.</param>
		/// <param name="idObject">Object id.</param>
		/// <param name="objectTypeOnly">Indicates whether only the parent setting values should be retrieved.</param>
		public static void Get(EventHandler<DataPortalResult<ObjectSettingCollection>> callback, int idObject, bool objectTypeOnly = false)
		{
			// Int32.MinValue is passed for the object type when none is given.
			DataPortal.BeginFetch<ObjectSettingCollection>(new Criteria(idObject, Int32.MinValue, objectTypeOnly), callback);
		}

		/// <summary>
		/// Gets the object settings associated with a list of object ids.
		/// </summary>
		/// <param name="callback">The async callback.</param>
		/// <param name="idObjectList">List of object ids.</param>
		/// <param name="idSettingList">List of setting ids to retrieve.</param>
		public static void Get(EventHandler<DataPortalResult<ObjectSettingCollection>> callback, int[] idObjectList, int[] idSettingList)
		{
			DataPortal.BeginFetch<ObjectSettingCollection>(new CriteriaList(idObjectList, idSettingList), callback);
		}

		/// <summary>
		/// Gets the object settings associated with a specified object id.
		/// </summary>
		/// <param name="idObject">The object id.</param>
		/// <param name="objectTypeOnly">Indicates whether only the parent setting values should be retrieved.</param>
		public static ObjectSettingCollection Get(int idObject, bool objectTypeOnly = false)
		{
			return Get(new Criteria(idObject, Int32.MinValue, objectTypeOnly));
		}

		/// <summary>
		/// Gets the object settings associated with a specified object id and object type.
		/// </summary>
		/// <param name="idObject">The object id.</param>
		/// <param name="idObjectType">The object type id.</param>
		/// <param name="objectTypeOnly">Indicates whether only the parent setting values should be retrieved.</param>
		public static ObjectSettingCollection Get(int idObject, int idObjectType, bool objectTypeOnly)
		{
			return Get(new Criteria(idObject, idObjectType, objectTypeOnly));
		}

		/// <summary>
		/// Gets the object settings associated with a list of object ids.
		/// </summary>
		/// <param name="idObjectList">List of object ids.</param>
		/// <param name="idSettingList">List of setting ids to retrieve.</param>
		public static ObjectSettingCollection Get(int[] idObjectList, int[] idSettingList)
		{
			return Get(new CriteriaList(idObjectList, idSettingList));
		}

		private static ObjectSettingCollection Get(Criteria criteria)
		{
			// On the server the fetch runs directly, without another data-portal round trip.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var obj = new ObjectSettingCollection();
				obj.Fetch(criteria);
				return obj;
			}

			return DataPortal.Fetch<ObjectSettingCollection>(criteria);
		}

		private static ObjectSettingCollection Get(CriteriaList criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var obj = new ObjectSettingCollection();
				obj.Fetch(criteria);
				return obj;
			}

			return DataPortal.Fetch<ObjectSettingCollection>(criteria);
		}

		/// <summary>
		/// Gets the object settings associated with a specified object id.
		/// </summary>
		/// <param name="idObject">The object id.</param>
		/// <param name="objectTypeOnly">Indicates whether only the parent setting values should be retrieved.</param>
		public static Task<ObjectSettingCollection> GetAsync(int idObject, bool objectTypeOnly = false)
		{
			return GetAsync(new Criteria(idObject, Int32.MinValue, objectTypeOnly));
		}

		/// <summary>
		/// Gets the object settings associated with a specified object id and object type.
		/// </summary>
		/// <param name="idObject">The object id.</param>
		/// <param name="idObjectType">The object type id.</param>
		/// <param name="objectTypeOnly">Indicates whether only the parent setting values should be retrieved.</param>
		public static Task<ObjectSettingCollection> GetAsync(int idObject, int idObjectType, bool objectTypeOnly)
		{
			return GetAsync(new Criteria(idObject, idObjectType, objectTypeOnly));
		}

		/// <summary>
		/// Gets the object settings associated with a list of object ids.
		/// </summary>
		/// <param name="idObjectList">List of object ids.</param>
		/// <param name="idSettingList">List of setting ids to retrieve.</param>
		public static Task<ObjectSettingCollection> GetAsync(int[] idObjectList, int[] idSettingList)
		{
			return GetAsync(new CriteriaList(idObjectList, idSettingList));
		}

		private static Task<ObjectSettingCollection> GetAsync(Criteria criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				// The server fetch is pushed onto a thread-pool thread, so the caller gets a task
				// just like the data-portal path.
				return Task.Run(()=>
				{
					var obj = new ObjectSettingCollection();
					obj.Fetch(criteria);
					return obj;
				});				
			}
			
			return DataPortal.FetchAsync<ObjectSettingCollection>(criteria);
		}

		private static Task<ObjectSettingCollection> GetAsync(CriteriaList criteria)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				return Task.Run(() =>
				{
					var obj = new ObjectSettingCollection();
					obj.Fetch(criteria);
					return obj;
				});
			}

			return DataPortal.FetchAsync<ObjectSettingCollection>(criteria);
		}		
		#endregion

		#region [ Serialization Constructor ]
		private ObjectSettingCollection()
		{
		}
		#endregion

		#region [ Serialization ]
		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectSettingCollection"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		private ObjectSettingCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

		/// <summary>
		/// Sets the object data.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		protected override void OnGetState(System.Runtime.Serialization.SerializationInfo info)
		{
			base.OnGetState(info);
			// IDObject is a plain field and not a registered property, so it has to be serialized
			// by hand.
			info.AddValue("_idObject", _idObject);
		}

		/// <summary>
		/// Loads the object data without firing any events.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		protected override void OnSetState(System.Runtime.Serialization.SerializationInfo info)
		{
			base.OnSetState(info);
			// Streams that lack the key keep the Int32.MinValue default.
			if (info.GetNameSet().Contains("_idObject"))
			{
				_idObject = info.GetValue<int>("_idObject");
			}
		}
		#endregion

		#region [ Embedded Criteria Class ]
		/// <summary>
		/// Criteria for fetching the object settings of an object.
		/// </summary>
		[Serializable]
		private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
		{
			#region [ Properties ]
			private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
			public int IDObject
			{
				get { return this.ReadProperty<int>(IDObjectProperty); }
				private set { this.LoadProperty<int>(IDObjectProperty, value); }
			}

			private static readonly IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);
			public int IDObjectType
			{
				get { return this.ReadProperty<int>(IDObjectTypeProperty); }
				private set { this.LoadProperty<int>(IDObjectTypeProperty, value); }
			}

			private static readonly IPropertyInfo<bool> ObjectTypeOnlyProperty = RegisterProperty<bool>(p => p.ObjectTypeOnly);
			public bool ObjectTypeOnly
			{
				get { return this.ReadProperty<bool>(ObjectTypeOnlyProperty); }
				private set { this.LoadProperty<bool>(ObjectTypeOnlyProperty, value); }
			}
			#endregion

			#region [ Constructors ]
			public Criteria(int idObject, int idObjectType, bool objectTypeOnly)
			{
				this.IDObject = idObject;
				this.IDObjectType = idObjectType;
				this.ObjectTypeOnly = objectTypeOnly;
			}
			#endregion

			#region [ Serialization Constructors ]
			/// <summary>
			/// Used when deserializing a <see cref="Criteria"/> instance.
			/// </summary>
			/// <param name="info">The serialization info.</param>
			/// <param name="context">The streaming context.</param>
			private Criteria(System.Runtime.Serialization.SerializationInfo info,
							 System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
			#endregion
		}

		/// <summary>
		/// Criteria for fetching the object settings of a list of objects.
		/// </summary>
		[Serializable]
		private sealed class CriteriaList : AvalancheX.CriteriaBase<CriteriaList>
		{
			#region [ Properties ]
			public static readonly IPropertyInfo<int[]> IDObjectListProperty = RegisterProperty<int[]>(p => p.IDObjectList);
			public int[] IDObjectList
			{
				get { return this.ReadProperty<int[]>(IDObjectListProperty); }
				private set { this.LoadProperty<int[]>(IDObjectListProperty, value); }
			}

			public static readonly IPropertyInfo<int[]> IDSettingListProperty = RegisterProperty<int[]>(p => p.IDSettingList);
			public int[] IDSettingList
			{
				get { return this.ReadProperty<int[]>(IDSettingListProperty); }
				private set { this.LoadProperty<int[]>(IDSettingListProperty, value); }
			}
			#endregion

			#region [ Constructors ]
			public CriteriaList(int[] idObjectList, int[] idSettingList)
			{
				this.IDObjectList = idObjectList;
				this.IDSettingList = idSettingList;
			}
			#endregion

			#region [ Serialization Constructors ]
			/// <summary>
			/// Used when deserializing a <see cref="CriteriaList"/> instance.
			/// </summary>
			/// <param name="info">The serialization info.</param>
			/// <param name="context">The streaming context.</param>
			private CriteriaList(System.Runtime.Serialization.SerializationInfo info,
							 System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
			#endregion
		}
		#endregion

		#region [ AvalancheX Implementation ]
		/// <summary>
		/// Populates the collection with the settings matching the criteria.
		/// </summary>
		/// <param name="criteriaBase">The criteria item.</param>
		private void Fetch(object criteriaBase)
		{
			// Any criteria that is not a Criteria is cast to CriteriaList, so other types throw an
			// InvalidCastException.
			if (criteriaBase is Criteria)
			{
				var criteria = (Criteria)criteriaBase;
				// Only single-object criteria set the collection's object id.
				_idObject = criteria.IDObject;

				this.Fetch("pObjectSetting_S", criteria, ObjectSetting.Get);
			}
			else
			{
				var criteria = (CriteriaList)criteriaBase;
				this.Fetch("pObjectListSettingList_S", criteria, ObjectSetting.Get);
			}
		}

		/// <summary>
		/// Updates the collection.
		/// </summary>
		public void Update()
		{
			// Each setting writes on its own; there is no transaction unless the caller opened
			// one, as DataPortalUpdate does.
			foreach (ObjectSetting setting in this)
			{
				setting.Update();
			}
		}
		#endregion

		#region [ DataPortal ]
		protected override void DataPortalFetch(object criteria)
		{
			this.Fetch(criteria);
		}

		protected override void DataPortalUpdate()
		{			
			// All the setting writes share one transaction scope; if any write throws, Complete is
			// never reached and none of them are kept.
			using (var ctx = AvalancheX.Services.ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Update();
				ctx.Complete();
			}
		}
		#endregion	
	}
}
