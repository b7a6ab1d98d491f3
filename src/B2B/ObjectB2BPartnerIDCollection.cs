using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.B2B
{
	/// <summary>
	/// Partnerská ID objektu collection business object (read only).
	/// </summary>
	[Serializable]
	public sealed class ObjectB2BPartnerIDCollection : BusinessListBase<ObjectB2BPartnerIDCollection, ObjectB2BPartnerID>
	{
		/// <summary>
		/// int.MinValue marks "no object set"; the type-id overload of GetByValue rejects the same
		/// sentinel for the type.
		/// </summary>
		private int _idObject = int.MinValue;
		/// <summary>
		/// Set only by Fetch and carried through OnGetState/OnSetState, so a collection built by
		/// Empty() never checks uniqueness when indexing.
		/// </summary>
		private bool _validateUnique;

		/// <summary>
		/// Rebuilt lazily by EnsureIndex and left out of serialization, so a copy that crosses the
		/// data portal starts with a null index and builds its own.
		/// </summary>
		[NonSerialized]
		private Dictionary<int, Dictionary<string, ObjectB2BPartnerID>> _index;

		/// <summary>
		/// Nastaví/vrací hodnotu ID objektu (ID cílové aktuální hodnoty).
		/// </summary>
		public int IDObject
		{
			get => _idObject;
			set
			{
				// Items are touched only when the value really changes, so setting the same ID
				// again does not mark every child as changed.
				if (!_idObject.Equals(value))
				{
					_idObject = value;

					// Every child is kept pointing at the owner's ID, so records added earlier
					// follow a later change of IDObject.
					foreach (ObjectB2BPartnerID item in this)
					{
						item.IDObject = _idObject;
					}
				}
			}
		}

		/// <summary>
		/// Returns value by B2B partner ID type.
		/// </summary>
		/// <param name="b2bPartnerIDTypeCode">B2B partner ID type code.</param>
		/// <param name="value">B2B partner ID.</param>
		/// <returns>value by B2B partner ID type.</returns>
		public ObjectB2BPartnerID GetByValue(string b2bPartnerIDTypeCode, string value)
		{
			if (string.IsNullOrEmpty(b2bPartnerIDTypeCode))
			{
				throw new ArgumentException(nameof(b2bPartnerIDTypeCode));
			}

			// The code is turned into a type ID through the dial lookup; the result is cast
			// straight to int, so an entry whose Value is not an int fails here.
			var entry = ToolSupport.GetDial("B2BPartnerIDTypeX").GetEntry("Code", b2bPartnerIDTypeCode);
			var idB2BPartnerIDType = (int)entry.Value;

			return GetByValue(idB2BPartnerIDType, value);
		}

		/// <summary>
		/// Returns value by B2B partner ID type.
		/// </summary>
		/// <param name="idB2BPartnerIDType">B2B partner objet ID type.</param>
		/// <param name="value">B2B partner ID.</param>
		/// <returns>value by B2B partner ID type.</returns>
		public ObjectB2BPartnerID GetByValue(int idB2BPartnerIDType, string value)
		{
			if (idB2BPartnerIDType == int.MinValue)
			{
				throw new ArgumentException(nameof(idB2BPartnerIDType));
			}

			if (string.IsNullOrEmpty(value))
			{
				throw new ArgumentException(nameof(value));
			}

			ObjectB2BPartnerID result = null;

			// The index is built on first lookup and reset by AddNew, so items edited afterwards
			// are not found until _index is cleared.
			EnsureIndex();

			// A type with no rows in the collection has no inner dictionary, and the lookup
			// returns null rather than throwing.
			if (_index.ContainsKey(idB2BPartnerIDType))
			{
				_ = _index[idB2BPartnerIDType].TryGetValue(value, out result);
			}

			return result;
		}

		/// <summary>
		/// Přidá novou instanci objektu ObjectB2BPartnerID.
		/// </summary>
		/// <param name="idB2BPartnerIDType">ID typu partnerského ID</param>
		/// <param name="value">ID</param>
		/// <returns>Nový record partnerského ID.</returns>
		public ObjectB2BPartnerID AddNew(int idB2BPartnerIDType, string value)
		{
			// The new record takes the collection's current _idObject, which may still be
			// int.MinValue if IDObject was never set.
			ObjectB2BPartnerID result = ObjectB2BPartnerID.New(_idObject, idB2BPartnerIDType, value);
			Add(result);
			_index = null;
			return result;
		}

		private void EnsureIndex()
		{
			if (_index != null)
			{
				return;
			}

			// index colletion
			_index = this.Select(o => o.IDB2BPartnerIDType).Distinct().ToDictionary(k => k, v => new Dictionary<string, ObjectB2BPartnerID>());


			// The keys are copied first because the loop replaces dictionary values while walking
			// them.
			int[] indexKeys = _index.Keys.ToArray();

			// iterate index type keys and fill proper type value
			for (int i = 0; i < indexKeys.Length; i++)
			{
				int idIndexType = indexKeys[i];
				// Rows with a null or empty Value are left out, so they can never be found by
				// GetByValue and never count as duplicates.
				var partnerIDsOfType = this.Where(o => o.IDB2BPartnerIDType == idIndexType && !string.IsNullOrEmpty(o.Value));

				if (_validateUnique)
				{
					// Every row that shares a Value with another row of the same type is
					// collected, so its IDObject shows up once per copy, e.g. two rows with value
					// "A" for objects 5 and 9 give "5,9".
					var duplicateIDObjects = partnerIDsOfType
									.GroupBy(o => o.Value)
									.Where(g => g.Count() > 1)
									.SelectMany(g => g)
									.Select(o => o.IDObject);

					if (duplicateIDObjects.Count() > 0)
					{
						throw new Exception($"Objekty ID {string.Join(",", duplicateIDObjects)} nemají unikátní cizí klíč typu {idIndexType}, zkontrolujte záznamy v ObjectB2BPartnerID.");
					}

					// Values are already proven distinct here, so ToDictionary cannot hit a
					// duplicate key.
					_index[idIndexType] = 
						partnerIDsOfType
							.ToDictionary(k => k.Value, v => v);
				}
				else
				{
					// Without validation, duplicates are settled by keeping the row with the
					// highest IDObject.
					_index[idIndexType] = partnerIDsOfType
											.GroupBy(o => o.Value)
											.ToDictionary(k => k.Key, v => v.OrderByDescending(p => p.IDObject).First());
				}
			}
		}

		#region Factory Methods

		/// <summary>
		/// Factory metoda. Vrací prázdnou kolekci objektů ObjectB2BPartnerIDCollection.
		/// </summary>
		/// <returns>Prázdnou kolekci objektů ObjectB2BPartnerIDCollection.</returns>
		public static ObjectB2BPartnerIDCollection Empty()
		{
			return new ObjectB2BPartnerIDCollection();
		}

		/// <summary>
		/// Factory metoda pro synchrní získání kolekce dle ID objektu, kódu partnerovnského ID objektu a hodnoty podléha paginaci.
		/// </summary>
		/// <param name="b2bPartnerObjectIDs">XML partnerských ID objektu pro selektování ve tvaru NULL/B2BPartnerIDs/B2BPartnerID[Code,Value] nebo NULL/ObjectIDs/ObjectID[Code,Value].</param>
		/// <param name="selectMode">Režim získání výsledků ObjectB2BPartnerIDSelectMode.PARTNERID(default)/ObjectB2BPartnerIDSelectMode.OBJECTID.</param>
		/// <param name="includeDeleted">Logický parametr, zda mají být do kolekce zahrnuty i logicky smazané záznamy (jejich DeletedMask != 0). TRUE - s logicky smazanými záznamy, FALSE (default) - pouze aktivní záznamy.</param>
		/// <param name="validateUnique">Logický parametr zda je testována unikátnost objektu pro dotaz (je validována unikátnost partnerovského ID).</param>
		/// <returns>Kolekce objektů ObjectB2BPartnerIDCollection.</returns>
		public static ObjectB2BPartnerIDCollection Get(List<Tuple<string, string>> b2bPartnerObjectIDs, ObjectB2BPartnerIDSelectMode selectMode, bool includeDeleted = false, bool validateUnique = true)
		{
			if (b2bPartnerObjectIDs == null)
			{
				throw new ArgumentNullException(nameof(b2bPartnerObjectIDs));
			}

			// The list is turned into XML on the client, so the database procedure always receives
			// the XML form.
			return Get(GetB2BPartnerObjectIDsXml(b2bPartnerObjectIDs, selectMode).ToString(), selectMode, includeDeleted, validateUnique);
		}

		/// <summary>
		/// Factory metoda pro synchrní získání kolekce dle ID objektu, kódu partnerovnského ID objektu a hodnoty podléha paginaci.
		/// </summary>
		/// <param name="b2bPartnerObjectIDsXml">XML partnerských ID objektu pro selektování ve tvaru NULL/B2BPartnerIDs/B2BPartnerID[Code,Value] nebo NULL/ObjectIDs/ObjectID[Code,Value].</param>
		/// <param name="selectMode">Režim získání výsledků ObjectB2BPartnerIDSelectMode.PARTNERID(default)/ObjectB2BPartnerIDSelectMode.OBJECTID.</param>
		/// <param name="includeDeleted">Logický parametr, zda mají být do kolekce zahrnuty i logicky smazané záznamy (jejich DeletedMask != 0). TRUE - s logicky smazanými záznamy, FALSE (default) - pouze aktivní záznamy.</param>
		/// <param name="validateUnique">Logický parametr zda je testována unikátnost objektu pro dotaz (je validována unidátnost partnerovského ID)</param>
		/// <returns>Kolekce objektů ObjectB2BPartnerIDCollection.</returns>
		public static ObjectB2BPartnerIDCollection Get(string b2bPartnerObjectIDsXml, ObjectB2BPartnerIDSelectMode selectMode, bool includeDeleted = false, bool validateUnique = true)
		{
			var criteria = new Criteria(
				b2bPartnerObjectIDsXml,
				selectMode,
				includeDeleted,
				validateUnique);

			return Get(criteria);
		}

		private static ObjectB2BPartnerIDCollection Get(Criteria criteria)
		{
			// On the server the fetch runs in this process; anywhere else it goes through the data
			// portal.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var result = new ObjectB2BPartnerIDCollection();
				result.Fetch(criteria);
				return result;
			}
			else
			{
				return DataPortal.Fetch<ObjectB2BPartnerIDCollection>(criteria);
			}
		}

		/// <summary>
		/// Factory metoda pro asynchorní získání kolekce dle ID objektu, kódu partnerovnského ID objektu a hodnoty podléha paginaci.
		/// </summary>
		/// <param name="b2bPartnerObjectIDs">XML partnerských ID objektu pro selektování ve tvaru NULL/B2BPartnerIDs/B2BPartnerID[Code,Value] nebo NULL/ObjectIDs/ObjectID[Code,Value].</param>
		/// <param name="selectMode">Režim získání výsledků ObjectB2BPartnerIDSelectMode.PARTNERID(default)/ObjectB2BPartnerIDSelectMode.OBJECTID.</param>
		/// <param name="includeDeleted">Logický parametr, zda mají být do kolekce zahrnuty i logicky smazané záznamy (jejich DeletedMask != 0). TRUE - s logicky smazanými záznamy, FALSE (default) - pouze aktivní záznamy.</param>
		/// <param name="validateUnique">Logický parametr zda je testována unikátnost objektu pro dotaz (je validována unidátnost partnerovského ID)</param>
		/// <returns>Kolekce objektů ObjectB2BPartnerIDCollection.</returns>
		public static Task<ObjectB2BPartnerIDCollection> GetAsync(List<Tuple<string, string>> b2bPartnerObjectIDs, ObjectB2BPartnerIDSelectMode selectMode, bool includeDeleted = false, bool validateUnique = true)
		{
			if (b2bPartnerObjectIDs == null)
			{
				throw new ArgumentNullException(nameof(b2bPartnerObjectIDs));
			}

			return GetAsync(GetB2BPartnerObjectIDsXml(b2bPartnerObjectIDs, selectMode).ToString(), selectMode, includeDeleted, validateUnique);
		}

		/// <summary>
		/// Factory metoda pro asynchorní získání kolekce dle ID objektu, kódu partnerovnského ID objektu a hodnoty podléha paginaci.
		/// </summary>
		/// <param name="b2bPartnerObjectIDsXml">XML partnerských ID objektu pro selektování ve tvaru NULL/B2BPartnerIDs/B2BPartnerID[Code,Value] nebo NULL/ObjectIDs/ObjectID[Code,Value].</param>
		/// <param name="selectMode">Režim získání výsledků ObjectB2BPartnerIDSelectMode.PARTNERID(default)/ObjectB2BPartnerIDSelectMode.OBJECTID.</param>
		/// <param name="includeDeleted">Logický parametr, zda mají být do kolekce zahrnuty i logicky smazané záznamy (jejich DeletedMask != 0). TRUE - s logicky smazanými záznamy, FALSE (default) - pouze aktivní záznamy.</param>
		/// <param name="validateUnique">Logický parametr zda je testována unikátnost objektu pro dotaz (je validována unidátnost partnerovského ID)</param>
		/// <returns>Kolekce objektů ObjectB2BPartnerIDCollection.</returns>
		public static Task<ObjectB2BPartnerIDCollection> GetAsync(string b2bPartnerObjectIDsXml, ObjectB2BPartnerIDSelectMode selectMode, bool includeDeleted = false, bool validateUnique = true)
		{
			// Unlike the synchronous Get, this always goes through the data portal, whatever the
			// execution location.
			return DataPortal.FetchAsync<ObjectB2BPartnerIDCollection>(
				new Criteria(
					b2bPartnerObjectIDsXml,
					selectMode,
					includeDeleted,
					validateUnique));
		}

		private static XDocument GetB2BPartnerObjectIDsXml(List<Tuple<string, string>> b2bPartnerObjectIDs, ObjectB2BPartnerIDSelectMode selectMode)
		{
			// The root element is always B2BPartnerIDList. The select mode only picks the child
			// element name: B2BPartnerID or ObjectID.
			var xml = new XDocument(new XElement("B2BPartnerIDList"));

			// A select mode other than these two cases leaves the root empty, and the query gets
			// no pairs.
			switch (selectMode)
			{
				case ObjectB2BPartnerIDSelectMode.PARTNERID:
					xml.Root.Add(
							b2bPartnerObjectIDs.Select(b2bPartnerObjectID =>
												new XElement("B2BPartnerID", 
														new XElement("Code", b2bPartnerObjectID.Item1),
														new XElement("Value", b2bPartnerObjectID.Item2))));
					break;

				case ObjectB2BPartnerIDSelectMode.OBJECTID:
					xml.Root.Add(
							b2bPartnerObjectIDs.Select(b2bPartnerObjectID =>
												new XElement("ObjectID",
														new XElement("Code", b2bPartnerObjectID.Item1),
														new XElement("Value", b2bPartnerObjectID.Item2))));
					break;
			}

			return xml;
		}
		#endregion

		#region BLs	

		#region OnGetState / OnSetState

		/// <summary>
		/// Override to serialize business object state.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		protected override void OnGetState(SerializationInfo info)
		{
			base.OnGetState(info);

			info.AddValue("_idObject", _idObject);
			info.AddValue("_validateUnique", _validateUnique);
		}

		/// <summary>
		/// Override to deserialize business object state.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		protected override void OnSetState(SerializationInfo info)
		{
			base.OnSetState(info);
			// Each field is read only if it was written, so state saved without a field keeps that
			// field's default.
			var names = info.GetNameSet();

			if (names.Contains("_idObject"))
			{
				_idObject = info.GetValue<int>("_idObject");
			}

			if (names.Contains("_validateUnique"))
			{
				_validateUnique = info.GetValue<bool>("_validateUnique");
			}
		}
		#endregion

		#region DataPortal_Hooks

		private ObjectB2BPartnerIDCollection()
		{
		}

		private ObjectB2BPartnerIDCollection(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#region Fetch

		private void Fetch(Criteria criteria)
		{
			DataMap dataMap = new DataMap(3)
			{
				{ "B2BPartnerIDsXml", criteria.B2BPartnerIDsXml },
				{ "SelectMode", criteria.SelectMode.ToString() },
				{ "IncludeDeleted", criteria.IncludeDeleted }

			};

			// The select mode is sent as its enum name, so renaming a member changes the text the
			// procedure receives.
			base.Fetch("pObjectB2BPartnerID_S", dataMap, ObjectB2BPartnerID.Get);
			// Set after the load, so indexing happens with the flag the fetch was asked for.
			_validateUnique = criteria.ValidateUnique;
		}
		#endregion

		#region Update

		/// <summary>
		/// Update database.
		/// </summary>
		public void Update()
		{
			// Collection-change notifications are batched while each child saves itself.
			using (var args = CollectionChangedBatch(false))
			{
				foreach (var item in this)
				{
					item.Update();
				}
			}
		}
		#endregion

		#region DataPortal_Fetch

		/// <summary>
		/// Load collection by criteria.
		/// </summary>
		/// <param name="criteria">Selection criteria.</param>
		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria)criteria);
		}
		#endregion

		#region DataPortal_Insert / Update / DeleteSelf

		/// <summary>
		/// Update (or insert).
		/// </summary>
		protected override void DataPortalUpdate()
		{
			// All children are saved in one transaction; if any Update throws, Complete is skipped
			// and nothing is kept.
			using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Update();
				scope.Complete();
			}
		}
		#endregion
		#endregion

		#endregion

		#region Criteria

		/// <summary>
		/// Serializable so the criteria can travel to the server through DataPortal.Fetch.
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			/// <summary>
			/// Zjišťuje nebo nastavuje XML partnerských ID objektu pro selektování ve tvaru NULL/B2BPartnerIDs/B2BPartnerID[Code,Value] nebo NULL/ObjectIDs/ObjectID[Code,Value].
			/// </summary>
			public string B2BPartnerIDsXml { get => ReadProperty(B2BPartnerIDsXmlProperty); private set => LoadProperty(B2BPartnerIDsXmlProperty, value); }
			private static readonly IPropertyInfo<string> B2BPartnerIDsXmlProperty = RegisterProperty<string>(p => p.B2BPartnerIDsXml);

			/// <summary>
			/// Zjišťuje nebo nastavuje režim získání výsledků pro ObjectB2BPartnerIDSelectMode (ObjectB2BPartnerIDSelectMode.PARTNERID/ObjectB2BPartnerIDSelectMode.OBJECTID).
			/// </summary>
			public ObjectB2BPartnerIDSelectMode SelectMode { get => ReadProperty(SelectModeProperty); private set => LoadProperty(SelectModeProperty, value); }
			private static readonly IPropertyInfo<ObjectB2BPartnerIDSelectMode> SelectModeProperty = RegisterProperty<ObjectB2BPartnerIDSelectMode>(p => p.SelectMode);

			/// <summary>
			/// Logický parametr, zda mají být do kolekce zahrnuty i logicky smazané záznamy(jejich DeletedMask != 0). TRUE - s logicky smazanými záznamy, FALSE(default) - pouze aktivní záznamy.
			/// </summary>
			public bool IncludeDeleted { get => ReadProperty(IncludeDeletedProperty); private set => LoadProperty(IncludeDeletedProperty, value); }
			private static readonly IPropertyInfo<bool> IncludeDeletedProperty = RegisterProperty<bool>(p => p.IncludeDeleted);

			/// <summary>
			/// Logický parametr zda je testována unikátnost objektu pro dotaz (je validována unidátnost partnerovského ID)
			/// </summary>
			public bool ValidateUnique { get => ReadProperty(ValidateUniqueProperty); private set => LoadProperty(ValidateUniqueProperty, value); }
			private static readonly IPropertyInfo<bool> ValidateUniqueProperty = RegisterProperty<bool>(p => p.ValidateUnique);

			public Criteria(
				string b2bPartnerIDsXml, 
				ObjectB2BPartnerIDSelectMode selectMode, 
				bool includeDeleted, 
				bool validateUnique)
			{
				B2BPartnerIDsXml = b2bPartnerIDsXml;
				SelectMode = selectMode;
				IncludeDeleted = includeDeleted;
				ValidateUnique = validateUnique;
			}

			private Criteria(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}
		}
		#endregion
	}
}
