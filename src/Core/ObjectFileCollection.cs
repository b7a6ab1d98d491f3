using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Library.Common;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

using BRATEREX.Library.Properties;


namespace VELVITO.Library.Core
{
	/// <summary>Kolekce <see cref="ObjectFile"/> reprezentující dokumenty objektu</summary>
	[Serializable]
	public sealed class ObjectFileCollection : BusinessListBase<ObjectFileCollection, ObjectFile>, AvalancheX.Business.ObjectLogging.ILogChange
	{
		#region Properties

		/// <summary>ID objektu</summary>
		public int IDObject
		{
			get { return _idObject; }
			set
			{
				// Setting the same ID again is a no-op, so children are only touched when the
				// object ID really changes.
				if (!_idObject.Equals(value))
				{
					_idObject = value;
					// Every child document carries its own copy of the object ID; it is pushed
					// down here so a collection that was created before its object got an ID stays
					// consistent with its items.
					foreach (ObjectFile childItem in this)
					{
						childItem.IDObject = this._idObject;
					}
				}
			}
		}

		/// <summary>
		/// Documents are logged without a name of their own, which this log type expresses.
		/// </summary>
		public AvalancheX.Business.ObjectLogging.LogType LogType
		{
			get { return AvalancheX.Business.ObjectLogging.LogType.ObjectWithoutName; }
		}



		#endregion Properties

		#region Methods

		/// <summary>Odstraní prvek z kolekce</summary>
		/// <param name="index">Index prvku v kolekci</param>
		protected override void RemoveItem(int index)
		{
			// Remaining items are revalidated after a removal because their rules can depend on
			// the other items in the collection.
			base.RemoveItem(index);
			foreach (ObjectFile item in this)
			{
				item.CheckRules();
			}
		}

		/// <summary>Přidá nový dokument spojený s verzí objektu v druhém datovém úložišti</summary>
		/// <param name="idExternal">ID verze objektu ve druhém datovém úložišti</param>
		/// <returns>Nový dokument</returns>
		public ObjectFile Add(int idExternal)
		{
			ObjectFile result = ObjectFile.New(_idObject, idExternal);
			Add(result);
			return result;
		}

		/// <summary>Přidá nový dokument definovaný soubohovými daty bez spojení s verzí objektu v druhém datovém úložišti</summary>
		/// <param name="fileData">Data souboru</param>
		/// <returns>Nový dokument</returns>
		public ObjectFile Add(byte[] fileData)
		{
			// int.MinValue marks that the document has no linked object version in the second data
			// store.
			ObjectFile result = ObjectFile.New(_idObject, int.MinValue);
			result.FileData = fileData;
			Add(result);
			return result;
		}

		/// <summary>Vrátí seznam nově přidaných dokumentů k odeslání na úložiště souborů s odstraněním z aktuální kolekce</summary>
		/// <returns>Seznam dokumentů k odeslání</returns>
		private List<ObjectFile> GetDocumentsToUpload()
		{
			// Only IDs that still match a document in the collection are returned, so documents
			// removed since the last update are silently dropped from the upload.
			List<ObjectFile> result = (from doc in _documentsToUpload.Join(this, (o) => o, (i) => i.IDObjectFile, (o, i) => i)
			                           select doc).ToList();
			// The pending list is cleared on read, so a second call returns an empty list and each
			// document is handed over for upload at most once.
			_documentsToUpload.Clear();
			return result;
		}

		/// <summary>Vrátí název dokumentu jako kombinace ID objektu s unikátní verzí (pořadové číslo)
		/// zadané přípony na základě existujících odpovídajících souborů</summary>
		/// <param name="extension">Přípona souboru včetně tečky</param>
		/// <returns>Unikátní název dokumentu</returns>
		public string GetNewUniqueFileName(string extension)
		{
			// Invariant culture keeps the digits of the ID and version independent of the user's
			// regional settings, so names generated and parsed on different machines agree.
			var ci = System.Globalization.CultureInfo.InvariantCulture;
			var baseFileName = IDObject.ToString(ci);
			// Only names starting with "<IDObject>[" are considered; other documents never
			// influence the numbering.
			string searchPattern = baseFileName + "[";
			// Matches a trailing "[number].ext", e.g. "42[3].pdf" yields version 3.
			var fileNameRegex = new System.Text.RegularExpressions.Regex(@"\[(?<version>\d+)\]\.\w+$",
			                                                             System.Text.RegularExpressions.RegexOptions.Compiled);
			// The highest existing version plus one is used; with no matching document
			// FirstOrDefault gives 0, so the first name is "<IDObject>[1]<extension>". Existing
			// "42[1].pdf" and "42[3].docx" give "42[4]" for any extension, because the number is
			// shared across extensions.
			int version = (from doc in this
			                      where doc.Name.StartsWith(searchPattern)
			                      select fileNameRegex.Match(doc.Name)).Where(i => i.Success).Select(i => int.Parse(i.Groups["version"].Value, ci)).OrderByDescending(i => i).FirstOrDefault() + 1;
			// The extension is appended as given, so the caller must include the leading dot.
			return baseFileName + "[" + version.ToString(ci) + "]" + extension;
		}

		/// <summary>Předá nově přidané dokumenty k odeslání na úložiště souborů pro zpracování v aplikačním serveru</summary>
		public void PassToFileRepository()
		{
			// Uploads are queued by file path for the application server to process later; nothing
			// is sent from here.
			foreach (ObjectFile doc in GetDocumentsToUpload())
			{
				FileRepository.FileRequests.AddNew(doc.IDFile, doc.UploadFilePath, FileRequestType.UploadFileFromFile);
			}
		}

		/// <summary>Předá nově přidané dokumenty k odeslání na úložiště souborů ke zpracování příme přičemž čeká na výsledek</summary>
		public async Task PassToFileRepositoryDirectAsync()
		{
			// All uploads run concurrently and the task completes only when every one has
			// finished; a failure in any of them faults the returned task.
			await Task.WhenAll(
				GetDocumentsToUpload().Select((i) => FileRepository.DirectUploadFileAsync(i.FileData, i.IDFile)));
		}

		#endregion Methods

		#region Factory Methods

		/// <summary>Vrátí prázdnou kolekci <see cref="ObjectFile"/>.</summary>
		/// <param name="idObject">ID objektu</param>
		/// <returns>Nový objekt</returns>
		public static ObjectFileCollection New(int idObject)
		{
			return New(new Criteria(idObject, false));
		}

		/// <summary>Vrátí prázdnou kolekci <see cref="ObjectFile"/>.</summary>
		/// <returns>Nový objekt</returns>
		static ObjectFileCollection New(Criteria criteria)
		{
			// On the client the collection is built locally without a round trip; elsewhere the
			// data portal handles creation.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				var result = new ObjectFileCollection();
				result.Create(criteria);
				return result;
			}
			return DataPortal.Create <ObjectFileCollection>(criteria);
		}

		/// <summary>Vrátí existující <see cref="ObjectFileCollection"/> objekt.</summary>
		/// <param name="callback">Metoda, která bude zavolána po vytvoření nové instance</param>
		/// <param name="idObject">ID objektu</param>
		public static void Get(System.EventHandler<DataPortalResult<ObjectFileCollection>> callback, int idObject)
		{
			DataPortal.BeginFetch<ObjectFileCollection>(new Criteria(idObject, false), callback);
		}

		/// <summary>Vrátí existující <see cref="ObjectFileCollection"/> objekt.</summary>
		/// <param name="callback">Metoda, která bude zavolána po vytvoření nové instance</param>
		/// <param name="idObject">ID objektu</param>
		/// <param name="isReadOnly">Jedná se o objekt pouze pro čtení</param>
		public static void Get(System.EventHandler<DataPortalResult<ObjectFileCollection>> callback, int idObject, bool isReadOnly)
		{
			DataPortal.BeginFetch<ObjectFileCollection>(new Criteria(idObject, isReadOnly), callback);
		}

		/// <summary>Vrátí existující <see cref="ObjectFileCollection"/> objekt.</summary>
		/// <param name="idObject">ID objektu</param>
		/// <returns>Vytvořená instance</returns>
		public static ObjectFileCollection Get(int idObject)
		{
			return Get(new Criteria(idObject, false));
		}

		/// <summary>Vrátí existující <see cref="ObjectFileCollection"/> objekt.</summary>
		/// <param name="idObject">ID objektu</param>
		/// <param name="isReadOnly">Jedná se o objekt pouze pro čtení</param>
		/// <returns>Vytvořená instance</returns>
		public static ObjectFileCollection Get(int idObject, bool isReadOnly)
		{
			return Get(new Criteria(idObject, isReadOnly));
		}

		/// <summary>Vrátí existující <see cref="ObjectFileCollection"/> objekt.</summary>
		/// <param name="criteria">Kritéria na základě kterých má být objekt vytvořen.</param>
		/// <returns>Nový objekt</returns>
		static ObjectFileCollection Get(Criteria criteria)
		{
			// On the client the fetch runs in-process; elsewhere it goes through the data portal.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				var result = new ObjectFileCollection();
				result.Fetch(criteria);
				return result;
			}
			return DataPortal.Fetch<ObjectFileCollection>(criteria);
		}

		public static Task<ObjectFileCollection> GetAsync(int idObject)
		{
			return AvalancheX.Transport.Client.DataPortal.FetchAsync<ObjectFileCollection>(new Criteria(idObject, false));
		}

		#endregion Factory Methods

		#region Constructors

		/// <summary>Vytvoří novou instanci třídy <see cref="ObjectFileCollection"/></summary>
		private ObjectFileCollection()
		{
			/* Require use of factory methods */
		}

		/// <summary>
		/// Field values are restored in OnSetState, not here.
		/// </summary>
		private ObjectFileCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			/* deserializace je prováděna metodou OnSetState */
		}

		#endregion Constructors

		#region Data Access Portal

		/// <summary>Zpřístupňuje stav této instance pro serializátor.</summary>
		/// <param name="info">Objekt pro uložení serializovaných hodnot.</param>
		protected override void OnGetState(SerializationInfo info)
		{
			base.OnGetState(info);
			// The pending upload list must travel with the object, because Update fills it on the
			// server side and the upload methods read it after the object returns.
			info.AddValue("_documentsToUpload", _documentsToUpload);
			info.AddValue("_idObject", _idObject);
		}

		/// <summary>Nastavuje stav této instance pro dekerializátor.</summary>
		/// <param name="info">Objekt načítající uložené serializované hodnoty.</param>
		protected override void OnSetState(SerializationInfo info)
		{
			base.OnSetState(info);
			SerializationInfoExtensions.NameSet serializedElements = info.GetNameSet();

			/*  Deserializace Properties */
			_documentsToUpload = info.GetValue<List<int>>("_documentsToUpload");

			/*  Deserializace Fields */
			if (serializedElements.Contains("_idObject")) _idObject = info.GetValue<int>("_idObject");
		}

		/// <summary>Inicializuje novou instanci třídy <see cref="ObjectFileCollection"/>.</summary>
		/// <param name="criteria">Kritéria</param>
		private void Create(Criteria criteria)
		{
			_idObject = criteria.IDObject;
		}

		/// <summary>Inicializuje novou instanci třídy <see cref="ObjectFileCollection"/>.</summary>
		/// <param name="criteria">Kritéria</param>
		private void Fetch(Criteria criteria)
		{
			// Rows are filtered by the current user's owner as well as by object ID.
			var map = new DataMap
				          {
					          { $"IDObject", criteria.IDObject }, 
					          { $"IDOwner", ApplicationContext.User.Identity.IDOwner }, 
				          };
			base.Fetch("pObjectFile_S", map, (m) => ObjectFile.Get(m));
			// The ID and read-only flag are set after loading the items, so the loaded items are
			// not overwritten through the IDObject setter.
			_idObject = criteria.IDObject;
			IsReadOnly = criteria.IsReadOnly;
		}

		/// <summary>Aktualizuje neuložené změny v objektu do perzistentního úložiště.</summary>
		public void Update()
		{
			// The list is rebuilt on every save, so only documents inserted by this save are
			// queued for upload.
			_documentsToUpload.Clear();
			using (CollectionChangedBatch(false))
			{
				foreach (ObjectFile item in DeletedList)
				{
					// Deletions are persisted before inserts and updates.
					item.DeleteSelf();
				}
				DeletedList.Clear();
				foreach (ObjectFile doc in this)
				{
					// IsNew is captured before Update, which clears it; the ID read afterwards is
					// the one assigned by the insert.
					bool isNew = doc.IsNew;
					doc.Update();
					if (isNew) _documentsToUpload.Add(doc.IDObjectFile);
				}
			}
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
			// The whole save, deletes and updates together, commits in one transaction or not at
			// all.
			using (var transaction = ServiceProvider.GetService <ITransactionScopeFactory> ().Create())
			{
				Update();
				transaction.Complete();
			}
		}

		#endregion Data Access Portal

		#region Private Members

		/// <summary>Seznam ID objektů dokumentů (ObjectFile), které byly přidaný a mají nastavenu příznak k uploadu</summary>
		private List<int> _documentsToUpload = new List<int>();

		private int _idObject = int.MinValue;

		#endregion Private Members

		[Serializable]
		private sealed class Criteria : CriteriaBase <Criteria>
		{
			private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
			private static IPropertyInfo<bool> IsReadOnlyProperty = RegisterProperty<bool>(p => p.IsReadOnly);

			/// <summary>ID objektu</summary>
			/// <value>Stored in <see cref="IDObjectProperty"/>.</value>
			public int IDObject
			{
				get { return ReadProperty(IDObjectProperty); }
				private set { LoadProperty(IDObjectProperty, value); }
			}

			/// <summary>Jedná se o objekt pouze pro čtení</summary>
			/// <value>Stored in <see cref="IsReadOnlyProperty"/>.</value>
			public bool IsReadOnly
			{
				get { return ReadProperty(IsReadOnlyProperty); }
				private set { LoadProperty(IsReadOnlyProperty, value); }
			}

			public Criteria(int idObject, bool isReadOnly)
			{
				IDObject = idObject;
				IsReadOnly = isReadOnly;
			}

			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
		}
	}
}
