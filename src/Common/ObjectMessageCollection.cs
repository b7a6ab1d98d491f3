/*
 * Loads a list of ObjectMessage objects that match six criteria through the "pObjectMessage_S"
 * stored procedure, with each row built by ObjectMessage.Get. The callback Get starts an
 * asynchronous DataPortal fetch. The synchronous Get fetches in place when already running on the
 * server and otherwise goes through DataPortal.Fetch. Both routes reach the same private Fetch,
 * either directly or through DataPortalFetch. The nested Criteria class carries the six values in
 * one serializable object.
 */
using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Common
{
	[Serializable]
	public sealed class ObjectMessageCollection : BusinessListBase<ObjectMessageCollection, ObjectMessage>
	{
		#region Factory Methods

		/// <summary>
		/// Returns before the fetch completes; the outcome is passed to callback when BeginFetch
		/// finishes.
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<ObjectMessageCollection>> callback, int idObjectType, int idOwner, int idProject, bool isSystem, string code, int idLanguage)
		{
			DataPortal.BeginFetch<ObjectMessageCollection>(new Criteria(idObjectType, idOwner, idProject, isSystem, code, idLanguage), callback);
		}

		public static ObjectMessageCollection Get(int idObjectType, int idOwner, int idProject, bool isSystem, string code, int idLanguage)
		{
			return Get(new Criteria(idObjectType, idOwner, idProject, isSystem, code, idLanguage));
		}

		private static ObjectMessageCollection Get(Criteria criteria)
		{
			// On the server the list is built and filled right here, skipping the DataPortal round
			// trip.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var result = new ObjectMessageCollection();
				result.Fetch(criteria);
				return result;
			}

			// Off the server, DataPortal.Fetch does the work and its route reaches DataPortalFetch
			// below.
			return DataPortal.Fetch<ObjectMessageCollection>(criteria);
		}

		private ObjectMessageCollection() {}
		#endregion

		#region Constructors
		#endregion

		#region Serialization Constructor *** DO NOT REMOVE ***
		private ObjectMessageCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
		#endregion

		#region Fetch

		private void Fetch(Criteria criteria)
		{
			// The base Fetch gets the procedure name, the criteria and ObjectMessage.Get, which
			// turns each DataMap into an item.
			Fetch("pObjectMessage_S", criteria, ObjectMessage.Get);
		}

		/// <summary>
		/// The criteria object is always the private Criteria type, since every Get overload builds
		/// one; any other type fails this cast.
		/// </summary>
		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria)criteria);
		}

		/// <summary>
		/// Each property maps to one parameter of the procedure, and Code is stored as given, null
		/// included.
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			private static IPropertyInfo<int> IDObjectTypeProperty = RegisterProperty<int>(p => p.IDObjectType);

			/// <summary>
			/// Maps to stored procedure's @IDObjectType parameter.
			/// </summary>
			public int IDObjectType
			{
				get { return ReadProperty(IDObjectTypeProperty); }
				private set { LoadProperty(IDObjectTypeProperty, value); }
			}

			private static IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner);

			/// <summary>
			/// Maps to stored procedure's @IDOwner parameter.
			/// </summary>
			public int IDOwner
			{
				get { return ReadProperty(IDOwnerProperty); }
				private set { LoadProperty(IDOwnerProperty, value); }
			}

			private static IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);

			/// <summary>
			/// Maps to stored procedure's @IDProject parameter.
			/// </summary>
			public int IDProject
			{
				get { return ReadProperty(IDProjectProperty); }
				private set { LoadProperty(IDProjectProperty, value); }
			}

			private static IPropertyInfo<bool> IsSystemProperty = RegisterProperty<bool>(p => p.IsSystem);

			/// <summary>
			/// Maps to stored procedure's @IsSystem parameter.
			/// </summary>
			public bool IsSystem
			{
				get { return ReadProperty(IsSystemProperty); }
				private set { LoadProperty(IsSystemProperty, value); }
			}

			private static IPropertyInfo<string> CodeProperty = RegisterProperty<string>(p => p.Code);

			/// <summary>
			/// Maps to stored procedure's @Code parameter.
			/// </summary>
			public string Code
			{
				get { return ReadProperty(CodeProperty); }
				private set { LoadProperty(CodeProperty, value); }
			}

			private static IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);

			/// <summary>
			/// Maps to stored procedure's @IDLanguage parameter.
			/// </summary>
			public int IDLanguage
			{
				get { return ReadProperty(IDLanguageProperty); }
				private set { LoadProperty(IDLanguageProperty, value); }
			}

			/// <summary>
			/// The private setters use LoadProperty, so the values can be set only here and are
			/// fixed after construction.
			/// </summary>
			public Criteria(int idObjectType, int idOwner, int idProject, bool isSystem, string code, int idLanguage)
			{
				IDObjectType = idObjectType;
				IDOwner = idOwner;
				IDProject = idProject;
				IsSystem = isSystem;
				Code = code;
				IDLanguage = idLanguage;
			}

			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{
			}
		}
		#endregion

		#region Data Access
		#endregion
	}
}
