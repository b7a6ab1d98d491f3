/*
 * Holds the attachments of one e-mail and handles loading, saving and XML export for them. The
 * factory methods build the list directly on the server or through the client DataPortal. Fetching
 * runs 'pEMailAttachment_S' and turns each row into an EMailAttachment. The list keeps its e-mail
 * ID in _idEMail, carries it across serialization through OnGetState and OnSetState, and stamps it
 * on items through IDEMail and AddNew. Saving deletes removed items first and then updates the
 * rest inside one transaction.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AvalancheX.Serialization;
using VECTON.Library.Properties;

namespace VELVITO.Library.Common
{
	#region Parent/Child Collection EMailAttachmentCollection

	[Serializable]
	[AvalancheX.Transport.RunLocal]
	public sealed class EMailAttachmentCollection : AvalancheX.BusinessListBase<EMailAttachmentCollection, EMailAttachment>
	{
		#region Business Methods

		/// <summary>
		/// Int32.MinValue until Create or Fetch sets it from the criteria, or OnSetState restores
		/// it.
		/// </summary>
		private Int32 _idEMail = Int32.MinValue;
		internal Int32 IDEMail
		{
			get { return _idEMail; }
			set 
			{ 
				_idEMail = value;
				// Only items already in the list get the new value; items added later take it from
				// AddNew.
				foreach (EMailAttachment emailAttachment in this) emailAttachment.IDEMail = _idEMail;
			}
		}

		internal EMail EMail
		{
			get { return Parent as EMail;}
		}

		#region Add New

		public EMailAttachment AddNew(String fileName = "", String contentType = "", 
			String attachmentKey = "", String filePath = "", Byte[] binaryData = null)
		{
			EMailAttachment item = EMailAttachment.New(_idEMail, fileName, contentType, attachmentKey, filePath, binaryData);
			Add(item);
			return item;
		}

		#endregion
		#region To XElement

		/// <summary>
		/// Each attachment becomes an Attachment element with Key, Name, Size and Type. URL items
		/// keep the URI as element text and their looked-up Size. All other items are read through
		/// GetFileData and stored as Base64, with Size set to the byte count; a 3-byte file gives
		/// Size 3 and four Base64 characters.
		/// </summary>
		internal XElement GetXElement()
		{
			XElement emailAttachment = new XElement("Attachments");

			foreach (EMailAttachment attachment in this)
			{
				// A key is assigned only to attachments that have none, so stored keys are kept.
				attachment.EnsureAttachmentKey();

				Boolean isUrl = attachment.IsUrl;
				Byte[] fileData = isUrl ? null : attachment.GetFileData();
				emailAttachment.Add(new XElement("Attachment", 
					new XAttribute("Key", attachment.AttachmentKey),
					new XAttribute("Name", attachment.FileName),
					new XAttribute("Size", isUrl ? attachment.Size : fileData.Length), 
					new XAttribute("Type", isUrl ? "Url" : "Content"),
					isUrl ? attachment.FilePath : Convert.ToBase64String(fileData)));
			}
			return emailAttachment;
		}
		internal String GetXml()
		{
			XDocument xml = new XDocument(GetXElement());
			return xml.ToString();
		}

		#endregion
		#endregion
		#region Factory Methods

		/// <summary>
		/// Factory method. Creates a new <see cref="EMailAttachmentCollection"/> collection object.
		/// </summary>
		/// <returns>A reference to the created <see cref="EMailAttachmentCollection"/> collection object.</returns>
		public static EMailAttachmentCollection New(Int32 idEMail)
		{
			return EMailAttachmentCollection.New(new Criteria(idEMail));
		}

		private static EMailAttachmentCollection New(Criteria criteria)
		{
			// On the server the list is built in place; anywhere else, the DataPortal carries the
			// criteria to where Create runs.
			if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
			{
				EMailAttachmentCollection col = new EMailAttachmentCollection();
				col.Create(criteria);
				return col;
			}
			else
			{
				return AvalancheX.Transport.Client.DataPortal.Create<EMailAttachmentCollection>(criteria);
			}
		}

		/// <summary>
		/// Factory method. Loads a <see cref="EMailAttachmentCollection"/> collection object, based on given parameters.
		/// </summary>
		/// <param name="idEMail">The id of the e-mail whose attachments to fetch.</param>
		public static void Get(EventHandler<AvalancheX.Transport.Client.DataPortalResult<EMailAttachmentCollection>> callback, Int32 idEMail)
		{
			// Asynchronous variant: the result arrives through callback instead of a return value.
			AvalancheX.Transport.Client.DataPortal.BeginFetch<EMailAttachmentCollection>(new Criteria(idEMail), callback);
		}

		public static EMailAttachmentCollection Get(Int32 idEMail)
		{
			return EMailAttachmentCollection.Get(new Criteria(idEMail));
		}

		private static EMailAttachmentCollection Get(Criteria criteria)
		{
			if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
			{
				EMailAttachmentCollection collection = new EMailAttachmentCollection();
				collection.Fetch(criteria);
				return collection;
			}
			else
			{
				return AvalancheX.Transport.Client.DataPortal.Fetch<EMailAttachmentCollection>(criteria);
			}
		}

		#endregion
		#region Criteria

		[Serializable]
		private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
		{
			private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDEMailProperty =
				RegisterProperty<int>(p => p.IDEMail);
			public Int32 IDEMail
			{
				get { return ReadProperty<int>(IDEMailProperty); }
				private set { LoadProperty<int>(IDEMailProperty, value); }
			}

			public Criteria(Int32 idEMail)
				: base()
			{ 
				IDEMail = idEMail;
			}

			// A private constructor is required for serialization, otherwise it may fail at runtime.
			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{
			}
		}

		#endregion
		#region Constructors

		private EMailAttachmentCollection()
		{ 
			// prevent direct creation
		}

		private EMailAttachmentCollection(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
		}
		#endregion
		#region Template Methods

		/// <summary>
		/// Saves _idEMail alongside the base state, since it is a plain field rather than a
		/// registered property.
		/// </summary>
		protected override void OnGetState(System.Runtime.Serialization.SerializationInfo info)
		{
			base.OnGetState(info);
			info.AddValue("_idEMail", _idEMail);
		}

		protected override void OnSetState(System.Runtime.Serialization.SerializationInfo info)
		{
			base.OnSetState(info);

			// State without this entry leaves _idEMail at its current value instead of throwing.
			if (info.GetNameSet().Contains("_idEMail"))
				_idEMail = info.GetValue<int>("_idEMail");
		}

		/// <summary>
		/// Called by the framework to create a new object.
		/// </summary>
		private void Create(Criteria criteria)
		{
			_idEMail = criteria.IDEMail;
		}

		/// <summary>
		/// Data access code to load object data.
		/// </summary>
		/// <param name="criteria">Criteria that identify the object to fetch.</param>
		private void Fetch(Criteria criteria)
		{
            _idEMail = criteria.IDEMail;
            // EMailAttachment.Get turns each returned DataMap row into a child, and Fetch inside
            // it marks each child old.
            Fetch("pEMailAttachment_S", criteria, EMailAttachment.Get);
		}


		internal void Update()
		{
            // Deletions run first and DeletedList is then cleared, so a repeated save does not
            // delete the same rows again; the remaining items update afterwards.
            using (var bm = CollectionChangedBatch())
            {
				foreach (EMailAttachment emailAttachment in DeletedList)
				{
					emailAttachment.DeleteSelf();
				}
				DeletedList.Clear();

				foreach (EMailAttachment emailAttachment in this) emailAttachment.Update();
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
			// Complete is reached only when Update finishes without throwing, so a failure
			// disposes the scope without completing it.
			using (AvalancheX.Data.ITransactionScope transactionScope =
				AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.ITransactionScopeFactory>().Create())
			{
				Update();
				transactionScope.Complete();
			}
		}
		#endregion
	}
	#endregion
}
