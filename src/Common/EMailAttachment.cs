/*
 * Represents one e-mail attachment whose bytes come from one of three places: an in-memory byte
 * array, a local file, or a remote URI. New passes its arguments through a private Criteria into
 * Create. Create fills in a missing name, type and size from the file or from WebFileSupport, and
 * gives the item a temporary negative ID. Get builds an item from a DataMap row instead.
 * GetFileData, SaveFile and FileOpen read the content in that same order of preference. The owning
 * EMailAttachmentCollection sets IDEMail, calls EnsureAttachmentKey before writing XML, and calls
 * Update and DeleteSelf when it saves.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using AvalancheX.Library.Common;
using VECTON.Library.Properties;
using VELVITO.Library.Common;
using VELVITO.Library.Components;

namespace VELVITO.Library.Common
{
	[Serializable]
	public sealed class EMailAttachment : AvalancheX.BusinessBase<EMailAttachment>
	{
		#region Business Methods

		#region Property Definitions

		/// <summary>
		/// New items get a negative value from Create and fetched items get theirs from
		/// FetchValues; there is no setter, so nothing else in this class changes it.
		/// </summary>
		private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDEMailAttachmentProperty =
			RegisterProperty<int>(p => p.IDEMailAttachment,
				new AvalancheX.Business.FieldManager.PropertyMetadata.Key());
		public int IDEMailAttachment
		{
			get { return ReadProperty<int>(IDEMailAttachmentProperty); }
		}


		private static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDEMailProperty =
			RegisterProperty<int>(p => p.IDEMail);
		public int IDEMail
		{
			get { return ReadProperty<int>(IDEMailProperty); }
			// Internal so that EMailAttachmentCollection.IDEMail can push the parent e-mail ID
			// down to every child already in the list.
			internal set { LoadProperty(IDEMailProperty, value); }
		}

		private static AvalancheX.Business.FieldManager.IPropertyInfo<string> AttachmentKeyProperty =
			RegisterProperty<string>(p => p.AttachmentKey);
		public string AttachmentKey
		{
			get { return ReadProperty<string>(AttachmentKeyProperty); }
			set 
			{ 
				SetProperty<string>(AttachmentKeyProperty, value); 
				// IsLocalOnly is computed from AttachmentKey and has no stored value of its own,
				// so its change notice is raised here by hand; without it, anything bound to
				// IsLocalOnly would not refresh when EnsureAttachmentKey assigns a key.
				OnPropertyChanged("IsLocalOnly"); 
			}
		}

		private static AvalancheX.Business.FieldManager.IPropertyInfo<string> AttachmentKeySourceProperty =
			RegisterProperty<string>(p => p.AttachmentKeySource,
				new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false),
				new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
				new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false),
				new AvalancheX.Business.FieldManager.PropertyMetadata.TrackStatus(false, true, true));
		public string AttachmentKeySource
		{
			get { return ReadProperty<string>(AttachmentKeySourceProperty); }
			set { SetProperty<string>(AttachmentKeySourceProperty, value); }
		}

		private static AvalancheX.Business.FieldManager.IPropertyInfo<string> FileNameProperty =
			RegisterProperty<string>(p => p.FileName, Resources.EMailAttachment_FileName);
		public string FileName
		{
			get { return ReadProperty<string>(FileNameProperty); }
			set { SetProperty<string>(FileNameProperty, value); }
		}

		private static AvalancheX.Business.FieldManager.IPropertyInfo<string> ContentTypeProperty =
			RegisterProperty<string>(p => p.ContentType, Resources.EMailAttachment_ContentType);
		public string ContentType
		{
			get { return ReadProperty<string>(ContentTypeProperty); }
			set { SetProperty<string>(ContentTypeProperty, value); }
		}

		private static AvalancheX.Business.FieldManager.IPropertyInfo<long> SizeProperty =
			RegisterProperty<long>(p => p.Size, Resources.EMailAttachment_Size);
		public long Size
		{
			get { return ReadProperty<long>(SizeProperty); }
		}

		/// <summary>
		/// Shared by all instances in the process and starting at 0; each Create call takes the
		/// next lower value, so placeholder IDs run -1, -2, -3 and so on.
		/// </summary>
		private static int _lastNewIDEMail;

		/// <summary>
		/// Not serialized, so a copy that travels through serialization holds no bytes in memory
		/// and IsBinaryData is false for it; its content must then come from LocalFilePath or
		/// FilePath.
		/// </summary>
		[NonSerialized]
		private Byte[] _binaryData;

		private static AvalancheX.Business.FieldManager.IPropertyInfo<string> LocalFilePathProperty =
			RegisterProperty<string>(p => p.LocalFilePath,
				new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false),
				new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
				new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));
		/// <summary>
		/// Set by Create when FilePath is a file URI, and by FileOpen when it writes a temporary
		/// copy; once it is set, IsUrl is false and GetFileData reads this file.
		/// </summary>
		public string LocalFilePath
		{
			get { return ReadProperty<string>(LocalFilePathProperty); }
			private set { LoadProperty<string>(LocalFilePathProperty, value); }
		}

		private static AvalancheX.Business.FieldManager.IPropertyInfo<string> FilePathProperty =
			RegisterProperty<string>(p => p.FilePath,
				new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch(false),
				new AvalancheX.Business.FieldManager.PropertyMetadata.Insert(false),
				new AvalancheX.Business.FieldManager.PropertyMetadata.Update(false));
		/// <summary>
		/// The raw path or URI string given to New; it has no setter, so only Create loads it.
		/// </summary>
		public string FilePath
		{
			get { return ReadProperty<string>(FilePathProperty); }
		}

		#endregion // Property Definitions
		#region Derived Properties

		/// <summary>
		/// True while AttachmentKey is null or empty; GetXElement ends this state for each item it
		/// writes, by calling EnsureAttachmentKey.
		/// </summary>
		public Boolean IsLocalOnly { get { return String.IsNullOrEmpty(AttachmentKey); } }

		/// <summary>
		/// Example: New with an http URI and no bytes leaves LocalFilePath empty, so this is true
		/// and GetXElement stores the URI instead of the content; a file URI sets LocalFilePath and
		/// makes this false.
		/// </summary>
		public Boolean IsUrl { get { return !IsBinaryData() && String.IsNullOrEmpty(LocalFilePath) && 
													!String.IsNullOrEmpty(FilePath); } }
		
		/// <summary>
		/// Null when the item has no parent or the parent is of another type, because the cast uses
		/// as.
		/// </summary>
		public EMailAttachmentCollection EMailAttachmentCollection
		{
			get { return Parent as EMailAttachmentCollection; }
		}

		#endregion
		#region Operations

		#region Open/Save

		/// <summary>
		/// Reuses the temporary copy from an earlier call while that file still exists. Otherwise
		/// it writes the content to a fresh random temp directory and stores that path in
		/// LocalFilePath, so later calls and GetFileData read the copy and IsUrl becomes false.
		/// </summary>
		public void FileOpen()
		{
			if (!CanFileOpen()) return;
			
			if (String.IsNullOrEmpty(LocalFilePath) || !File.Exists(LocalFilePath))
			{
				String path = FileRepository.GetRandomTempPath();
				String fileName = Path.GetFileName(FileName);
				// Path.GetFileName drops any directory part, so 'sub\report.pdf' yields
				// 'report.pdf'; an empty result, '.' or '..' falls back to 'unknown', keeping
				// Path.Combine inside the temp directory.
				if (String.IsNullOrEmpty(fileName) || fileName == "." || fileName == "..")
					fileName = "unknown";
				String filePath = Path.Combine(path, fileName);
				SaveFile(filePath);
				LocalFilePath = filePath;
			}

            // UseShellExecute lets the operating system pick the program for the file from its
            // extension.
            Process.Start(new ProcessStartInfo() { UseShellExecute = true, FileName = LocalFilePath }); 
		}

		/// <summary>
		/// Writes the content to the caller's path; unlike FileOpen, it leaves LocalFilePath
		/// unchanged.
		/// </summary>
		public void FileSaveAs(String filePath)
		{
			if (!CanFileSaveAs()) return;
			SaveFile(filePath);
		}

		private void SaveFile(String filePath)
		{
			// Bytes held in memory win over any path; otherwise GetFileData reads the local file
			// or downloads the URI. FileMode.Create truncates an existing file at filePath before
			// writing.
			Byte[] data = IsBinaryData() ? _binaryData : GetFileData();
			using (FileStream fileStream = new FileStream(filePath, FileMode.Create, 
				FileAccess.Write))
			{
				fileStream.Write(data, 0, data.Length);
				fileStream.Flush();
				fileStream.Close();
			}
		}

		public Boolean CanFileOpen()
		{
			return true;
		}

		public Boolean CanFileSaveAs()
		{
			return true;
		}

		/// <summary>
		/// An empty array counts as no data, matching Create, which keeps only non-empty arrays.
		/// </summary>
		public Boolean IsBinaryData()
		{
			return _binaryData != null && _binaryData.Length > 0;
		}

		/// <summary>
		/// Sources are tried in order: in-memory bytes, then the local file, then FilePath through
		/// WebFileSupport. Returns null when none of them is set. The local file is read with one
		/// Read call into a buffer sized from the stream length.
		/// </summary>
		internal Byte[] GetFileData()
		{
			if (IsBinaryData()) return _binaryData;

			Byte[] data = null;

			if (!String.IsNullOrEmpty(LocalFilePath))
			{
				using (FileStream stream = new FileStream(LocalFilePath, FileMode.Open, 
					FileAccess.Read))
				{
					data = new Byte[stream.Length];
					stream.Read(data, 0, data.Length);
				}
			}
			else if (!String.IsNullOrEmpty(FilePath))
			{
				data = WebFileSupport.ReadAllBytes(new Uri(FilePath));
			}
			return data;
		}

		#endregion
		#region AttachmentKey

		/// <summary>
		/// Assigns a new GUID string only when no key exists, going through the AttachmentKey
		/// setter so that IsLocalOnly is notified too.
		/// </summary>
		internal void EnsureAttachmentKey()
		{
			if (String.IsNullOrEmpty(AttachmentKey))
				AttachmentKey = Guid.NewGuid().ToString();
		}

		#endregion // AttachmentKey
		#endregion // Operations
		#region Validation Rules

		/// <summary>
		/// Example: a FileName of 256 characters fails the max-length rule. Create defaults an
		/// empty name and content type before CheckRules runs, so the required-value rules pass for
		/// new items.
		/// </summary>
		protected override void AddBusinessRules()
		{
			ValidationRules.AddRule(AvalancheX.Validation.CommonRules.ValueRequired<int>, IDEMailProperty);
			ValidationRules.AddRule(AvalancheX.Validation.CommonRules.ValueRequired<string>, FileNameProperty);
			ValidationRules.AddRule(AvalancheX.Validation.CommonRules.StringMaxLength, new AvalancheX.Validation.CommonRules.MaxLengthRuleArgs(FileNameProperty, 255));
			ValidationRules.AddRule(AvalancheX.Validation.CommonRules.ValueRequired<string>, ContentTypeProperty);
			ValidationRules.AddRule(AvalancheX.Validation.CommonRules.StringMaxLength, new AvalancheX.Validation.CommonRules.MaxLengthRuleArgs(ContentTypeProperty, 255));
		}

		#endregion

		#region Factory Methods

		/// <summary>
		/// All parameters but idEMail are optional; empty strings make Create derive or default the
		/// value.
		/// </summary>
		internal static EMailAttachment New(Int32 idEMail, String fileName = "", String contentType = "", 
			String attachmentKey = "", String filePath = "", Byte[] binaryData = null)
		{
			EMailAttachment item = new EMailAttachment();
			item.Create(new Criteria(idEMail, fileName, contentType, attachmentKey, filePath, binaryData));
			return item;
		}

		internal static EMailAttachment Get(AvalancheX.Data.DataMap map)
		{
			return new EMailAttachment(map);
		}

		#endregion
		#region Criteria

		/// <summary>
		/// Carries the arguments of New unchanged into Create, including the binary data that
		/// becomes _binaryData.
		/// </summary>
		[Serializable]
		private class Criteria : AvalancheX.CriteriaBase<Criteria>
		{
			public static AvalancheX.Business.FieldManager.IPropertyInfo<int> IDEMailProperty =
				RegisterProperty<int>(p => p.IDEMail);
			public Int32 IDEMail
			{
				get { return ReadProperty<int>(IDEMailProperty); }
				private set { LoadProperty<int>(IDEMailProperty, value); }
			}

            public static AvalancheX.Business.FieldManager.IPropertyInfo<string> FileNameProperty =
				RegisterProperty<string>(p => p.FileName);
            public String FileName
			{
                get { return ReadProperty<string>(FileNameProperty); }
                private set { LoadProperty<string>(FileNameProperty, value); }
			}

			public static AvalancheX.Business.FieldManager.IPropertyInfo<string> ContentTypeProperty =
				RegisterProperty<string>(p => p.ContentType);
			public String ContentType
			{
				get { return ReadProperty<string>(ContentTypeProperty); }
				private set { LoadProperty<string>(ContentTypeProperty, value); }
			}

			public static AvalancheX.Business.FieldManager.IPropertyInfo<string> AttachmentKeyProperty =
				RegisterProperty<string>(p => p.AttachmentKey);
			public String AttachmentKey
			{
				get { return ReadProperty<string>(AttachmentKeyProperty); }
				private set { LoadProperty<string>(AttachmentKeyProperty, value); }
			}

			public static AvalancheX.Business.FieldManager.IPropertyInfo<string> FilePathProperty =
				RegisterProperty<string>(p => p.FilePath);
			public String FilePath
			{
				get { return ReadProperty<string>(FilePathProperty); }
				private set { LoadProperty<string>(FilePathProperty, value); }
			}

			public static AvalancheX.Business.FieldManager.IPropertyInfo<byte[]> BinaryDataProperty =
				RegisterProperty<byte[]>(p => p.BinaryData);
			public Byte[] BinaryData
			{
				get { return ReadProperty<byte[]>(BinaryDataProperty); }
				private set { LoadProperty<byte[]>(BinaryDataProperty, value); }
			}

			public Criteria(Int32 idEMail, String fileName, String contentType,
				String attachmentKey, String filePath, Byte[] binaryData)
				: base()
			{
				IDEMail = idEMail; 
				FileName = fileName; 
				ContentType = contentType; 
				AttachmentKey = attachmentKey;
				FilePath = filePath;
				BinaryData = binaryData;
			}

			// A private constructor is required for serialization, otherwise it may fail at runtime.
			private Criteria(System.Runtime.Serialization.SerializationInfo info, 
				System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{
			}
		}

		#endregion
		#region Constructors

		private EMailAttachment()
		{ 
			// prevent direct creation
		}

		private EMailAttachment(AvalancheX.Data.DataMap map)
			: this()
		{
			// prevent direct creation
			Fetch(map);
		}

		private EMailAttachment(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context)
			: base(info,	context)
		{
		}

		#endregion
		#region Template Methods

		private void Create(Criteria criteria)
		{
			// Pre-decrement: the first attachment created in the process gets -1, the next one -2.
			LoadProperty(IDEMailAttachmentProperty, --_lastNewIDEMail);
			LoadProperty(IDEMailProperty, criteria.IDEMail);
			LoadProperty(AttachmentKeyProperty, criteria.AttachmentKey);

			String filePath = criteria.FilePath;
			String fileName = criteria.FileName;
			String contentType = criteria.ContentType;
			// Int64.MinValue stays as the size whenever no lookup runs: when there is no FilePath,
			// when name and type were both given, or when WebFile does not accept the URI scheme.
			// In-memory bytes do not set the size either.
			Int64 size = Int64.MinValue;

			if (!String.IsNullOrEmpty(filePath))
			{
				LoadProperty(FilePathProperty, filePath);
				
				// UriKind.Absolute makes a relative path throw UriFormatException; a rooted
				// Windows path such as 'C:\docs\a.txt' parses as a file URI.
				Uri uri = new Uri(filePath, UriKind.Absolute);
				if (uri.IsFile)
				{
					LoadProperty(LocalFilePathProperty, uri.LocalPath);
				}

				// Metadata is looked up only when the name or the content type is missing. A file
				// lookup supplies the name and size but never a content type, so for files the
				// type stays at the default set below.
				if (String.IsNullOrEmpty(fileName) || String.IsNullOrEmpty(contentType))
				{
					if (uri.IsFile)
					{
						FileInfo fileInfo = new FileInfo(uri.LocalPath);

						if (String.IsNullOrEmpty(fileName))
						{
							fileName = fileInfo.Name;
						}
						size = fileInfo.Length;
					}
					else if (WebFile.IsUriSchemeSupported(uri))
					{
						try
						{
							WebFileInfo webFileInfo = WebFileSupport.GetInfo(uri);
							if (String.IsNullOrEmpty(fileName)) fileName = webFileInfo.Name;
							if (String.IsNullOrEmpty(contentType)) contentType = webFileInfo.ContentType;
							size = webFileInfo.Length;
						}
						catch (WebException ex)
						{
							// Rewraps the failure with the URI as its message and the original as
							// its inner exception, so callers can see which attachment could not
							// be reached.
							throw new WebException(uri.ToString(), ex);
						}
					}
				}
			}

			if (criteria.BinaryData != null && criteria.BinaryData.Length > 0)
			{
				_binaryData = criteria.BinaryData;
			}

			// These defaults keep the required-value rules satisfied when nothing better was
			// found.
			LoadProperty(FileNameProperty, String.IsNullOrEmpty(fileName) ? "unknown" : fileName);
			LoadProperty(ContentTypeProperty, String.IsNullOrEmpty(contentType) ?
				"application/octet-stream" : contentType);
			LoadProperty(SizeProperty, size);

			// Runs once every property is loaded, so the rules see the final values.
			ValidationRules.CheckRules();
		}

		/// <summary>
		/// Called for each fetched row; MarkOld flags the object as already stored, and Update then
		/// skips it until a property changes.
		/// </summary>
		private void Fetch(AvalancheX.Data.DataMap map)
		{
			// load the data from the map variable using FetchValues() here
			FetchValues(map);
			MarkOld();
		}

		/// <summary>
		/// Returns early for unchanged items. Otherwise it sends the values to the
		/// 'pEMailAttachment_IU' procedure and marks the object old, so a second save does nothing.
		/// </summary>
		internal void Update()
		{
			if (!IsDirty) return;

			Update("pEMailAttachment_IU");

			MarkOld();
		}

		internal void DeleteSelf()
		{
			// New items were never stored and clean items are skipped, so only dirty, existing
			// rows reach 'pEMailAttachment_D', keyed by IDEMailAttachment. MarkNew then treats the
			// object as unsaved.
			if (!IsDirty || IsNew) return;

			AvalancheX.Data.IPersister persister = AvalancheX.Services.ServiceProvider.GetService<AvalancheX.Data.IPersister>();
			AvalancheX.Data.DataMap args = new AvalancheX.Data.DataMap();
				args.Add("IDEMailAttachment", IDEMailAttachment);
			persister.Execute("pEMailAttachment_D", args);

			MarkNew();
		}

		#endregion
	}
		#endregion
}
