/*
 * Represents a file attached to an object, holding owner, file type, dimensions, size, name,
 * extension, description and creation data, and stores it through stored procedures. New runs
 * Create, which gives the object a temporary negative ID and takes owner, user and time from the
 * current identity. Get builds an object from a fetched DataMap and marks it old. Update writes
 * only self-dirty objects through pObjectFile_IU, and after an insert it reads back the IDFile
 * value left in the map; DeleteSelf runs pObjectFile_D. CanWriteProperty also requires the current
 * user's IDOwner to match the file's owner.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Validation;
using BRATEREX.Library.Core;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Core
{
    [Serializable]
    [RunLocal(DataPortalOperation.None)]
    public sealed class ObjectFile : BusinessBase<ObjectFile>, ILogChange
    {
        #region Data areas

        /// <summary>
        /// Shared by all instances in the process. Create pre-decrements it, so successive new
        /// objects get IDObjectFile -1, -2, -3 and so on.
        /// </summary>
        private static int _lastNewIDObjectFile;

        /// <summary>
        /// Descriptors assigned once in the static constructor. The metadata attached there (Key,
        /// Insert, Update, Fetch, TrackStatus, LogHistory) is registered together with each one.
        /// </summary>
        private static IPropertyInfo<int> IDObjectFileProperty;
        private static IPropertyInfo<int> IDFileProperty;
        private static IPropertyInfo<int> IDObjectFileTypeProperty;
        private static IPropertyInfo<int> IDOwnerProperty;
        private static IPropertyInfo<int> IDObjectProperty;
        private static IPropertyInfo<int> WidthProperty;
        private static IPropertyInfo<int> HeightProperty;
        private static IPropertyInfo<long> SizeProperty;
        private static IPropertyInfo<string> ExtensionProperty;
        private static IPropertyInfo<string> NameProperty;
        private static IPropertyInfo<string> ObjectFileNameProperty;
        private static IPropertyInfo<string> ObjectFileDescriptionProperty;
        private static IPropertyInfo<int> IDExternalProperty;
        private static IPropertyInfo<DateTime> CreateTimeProperty;
        private static IPropertyInfo<int> IDUserCreateProperty;
        private static IPropertyInfo<string> UploadFilePathProperty;

        #endregion

        #region Properties

        public int IDObjectFile
        {
            get { return ReadProperty<int>(IDObjectFileProperty); }
        }

        public int IDFile
        {
            get { return ReadProperty<int>(IDFileProperty); }
        }

        public int IDObjectFileType
        {
            get { return ReadProperty<int>(IDObjectFileTypeProperty); }
            set { SetProperty<int>(IDObjectFileTypeProperty, value); }
        }

        public int IDOwner
        {
            get { return ReadProperty<int>(IDOwnerProperty); }
        }

        public int IDObject
        {
            get { return ReadProperty<int>(IDObjectProperty); }
            internal set { SetProperty<int>(IDObjectProperty, value); }
        }

        public int Width
        {
            get { return ReadProperty<int>(WidthProperty); }
            set { SetProperty<int>(WidthProperty, value); }
        }

        public int Height
        {
            get { return ReadProperty<int>(HeightProperty); }
            set { SetProperty<int>(HeightProperty, value); }
        }

        /// <summary>
        /// True only when both dimensions are positive. For example, Width 800 with Height 0 gives
        /// false.
        /// </summary>
        public bool IsImage
        {
            get { return Height > 0 && Width > 0; }
        }

        public long Size 
        {
            get { return ReadProperty<long>(SizeProperty); }
            set { SetProperty<long>(SizeProperty, value); }
        }

        public string Extension
        {
            get { return ReadProperty<string>(ExtensionProperty); }
            private set { SetProperty<string>(ExtensionProperty, value); }
        }

        public string Name 
        {
            get { return ReadProperty<string>(NameProperty); }
            // Setting Name also updates Extension, whose own setter is private. Path.GetExtension
            // returns the last extension with its dot, and Substring(1) drops the dot, so
            // "report.final.pdf" gives "pdf". A name with no extension, a name ending in a dot, an
            // empty name and null all yield "tmp".
            set 
            { 
                SetProperty<string>(NameProperty, value);
                var ext = System.IO.Path.GetExtension(value);
                SetProperty<string>(ExtensionProperty, !string.IsNullOrEmpty(ext) ? ext.Substring(1) : "tmp");
            }
        }

        public string ObjectFileName
        {
            get { return ReadProperty<string>(ObjectFileNameProperty); }
            set { SetProperty<string>(ObjectFileNameProperty, value); }
        }

        public string ObjectFileDescription
        {
            get { return ReadProperty<string>(ObjectFileDescriptionProperty); }
            set { SetProperty<string>(ObjectFileDescriptionProperty, value); }
        }

        public int IDExternal 
        {
            get { return ReadProperty<int>(IDExternalProperty); }
        }

        public DateTime CreateTime
        {
            get { return ReadProperty<DateTime>(CreateTimeProperty); }
        }

        public int IDUserCreate
        {
            get { return ReadProperty<int>(IDUserCreateProperty); }
        }

        public string UploadFilePath
        {
            get { return ReadProperty<string>(UploadFilePathProperty); }
        }

        public string FilePath
        {
            get
            {
                // Integer division truncates the type to its multiple of 1000: 2345 gives 2000 and
                // 999 gives 0. The result is sent as IDObjectTable together with IDFile to the URL
                // read from the FileHandler configuration value.
                var t = (IDObjectFileType / 1000) * 1000;
                return string.Format("{0}?IDFile={1}&IDObjectTable={2}", ApplicationContext.ConfigurationManager.GetValue<string>("FileHandler"), IDFile, t);
            }
        }
        
        /// <summary>
        /// The backing field is excluded from serialization, so the bytes stay with this instance
        /// and a deserialized copy has null FileData.
        /// </summary>
        [field: NonSerialized]
        public byte[] FileData { get; set; }

        #endregion

        #region Instance Constructors

        /// <summary>
        /// Used by Get. Fetch loads the map's values and marks the object old, so Update treats it
        /// as an existing record.
        /// </summary>
        private ObjectFile(DataMap map)
        {
            Fetch(map);
        }

        private ObjectFile()
        {

        }

        private ObjectFile(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        #endregion

        #region Instance Creation

        /// <summary>
        /// Fills a new object. IDObject and IDExternal come from the criteria, and owner, creating
        /// user and time come from the current identity and DateTimeSupport.CESTNow. Update sets
        /// the time and user again before the first insert. Checking the rules at the end makes
        /// their results, such as the required IDObjectFileType, available before the first edit.
        /// </summary>
        private void Create(Criteria criteria)
        {
            LoadProperty<int>(IDObjectFileProperty, --_lastNewIDObjectFile);
            LoadProperty<int>(IDOwnerProperty, ApplicationContext.User.Identity.IDOwner);
            LoadProperty<int>(IDObjectProperty, criteria.IDObject);
            LoadProperty<int>(IDExternalProperty, criteria.IDExternal);
            LoadProperty<DateTime>(CreateTimeProperty, DateTimeSupport.CESTNow);
            LoadProperty<int>(IDUserCreateProperty, ApplicationContext.User.Identity.IDUser);
            ValidationRules.CheckRules();
        }

        /// <summary>
        /// FetchValues copies the registered properties from the map, and MarkOld then records the
        /// object as existing.
        /// </summary>
        private void Fetch(DataMap map)
        {
            this.FetchValues(map);
            MarkOld();
        }

        internal void Update()
        {
            // Nothing is written when the object is not dirty at all.
            if (!IsDirty)
                return;

            // A new object gets its creation time and user stamped again at save time, replacing
            // the values Create set.
            if (IsNew && IsSelfDirty)
            {
                LoadProperty<DateTime>(CreateTimeProperty, DateTimeSupport.CESTNow);
                LoadProperty<int>(IDUserCreateProperty, ApplicationContext.User.Identity.IDUser);
            }

            if (IsSelfDirty)
            {
                // An insert sends owner, object and creation data, plus an IDFile entry declared
                // as int with a null value that is read back after the call. An update sends only
                // IDFile.
                DataMap map = IsNew ? new DataMap()
                {
                    {"IDOwner", IDOwner},
                    {"IDObject", IDObject},
                    {("IDFile", typeof(int)), null},
                    {"CreateTime", CreateTime},
                    {"IDUserCreate", IDUserCreate}
                } : new DataMap() { { "IDFile", IDFile} };

                base.Update("pObjectFile_IU", map);

                // Only the insert path reads IDFile from the map, casting it to int.
                if (IsNew)
                    LoadProperty<int>(IDFileProperty, (int)map["IDFile"]);
            }

            // Reached for every dirty object, including one that is dirty but not self-dirty, so
            // after Update each such object is marked old.
            MarkOld();
        }

        /// <summary>
        /// True only when the file's IDOwner equals the current user's IDOwner.
        /// </summary>
        public bool CanBeDeleted()
        {
            return IDOwner == ApplicationContext.User.Identity.IDOwner;
        }

        internal void DeleteSelf()
        {
            // Acts only on a dirty object that is not new, because a new object has nothing stored
            // to remove.
            if (!IsDirty || IsNew)
                return;

            // The delete goes straight to the IPersister service with IDObjectFile as its only
            // parameter.
            var p = ServiceProvider.GetService<IPersister>();

            var map = new DataMap()
            {
                {"IDObjectFile", IDObjectFile}
            };

            p.Execute("pObjectFile_D", map);
            // Marking the object new means a later Update on a dirty object takes the insert path.
            MarkNew();
        }

        #endregion

        #region Business

        protected override void AddBusinessRules()
        {
            // IDObjectFileType must have a value, and Name may hold at most 255 characters.
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDObjectFileTypeProperty));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(NameProperty, 255));
        }

        public override bool CanWriteProperty(string propertyName)
        {
            // Adds an ownership check to the base rule, so files of another IDOwner are read-only
            // for the current user whatever the base allows.
            return
                base.CanWriteProperty(propertyName) &&
                IDOwner == ApplicationContext.User.Identity.IDOwner;
        }

        #endregion

        #region Object Logging

        public LogType LogType
        {
            get
            {
                // Changes to this object are logged under the Workflow log type.
                return LogType.Workflow;
            }
        }        
        #endregion

        #region Factory methods

        /// <summary>
        /// Creates a new file for the given object and external ID. The values reach Create through
        /// the nested Criteria.
        /// </summary>
        internal static ObjectFile New(int idObject, int idExternal)
        {
            var objectFile = new ObjectFile();
            objectFile.Create(new Criteria(idObject, idExternal));

            return objectFile;
        }

        internal static ObjectFile Get(DataMap map)
        {
            return new ObjectFile(map);
        }

        static ObjectFile()
        {
            // IDObjectFile is the key. IDFile, IDOwner, IDObject, CreateTime and IDUserCreate
            // carry Insert(false) and Update(false), and Update passes the ones it needs itself
            // through its own DataMap.
            IDObjectFileProperty = RegisterProperty<int>(p => p.IDObjectFile, new PropertyMetadata.Key());
            IDFileProperty = RegisterProperty<int>(p => p.IDFile, Resources.ObjectFile_IDFile, 
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));
            IDObjectFileTypeProperty = RegisterProperty<int>(p => p.IDObjectFileType, Resources.ObjectFile_IDObjectFileType);
            IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner, Resources.Object_IDOwner,
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));
            IDObjectProperty = RegisterProperty<int>(p => p.IDObject,
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));
            SizeProperty = RegisterProperty<long>(p => p.Size, Resources.File_Size);
            WidthProperty = RegisterProperty<int>(p => p.Width, Resources.File_Width);
            HeightProperty = RegisterProperty<int>(p => p.Height, Resources.File_Height);
            ExtensionProperty = RegisterProperty<string>(p => p.Extension);
            // Name changes are recorded with LogHistory, whose configuration receives
            // IDObjectProperty.
            NameProperty = RegisterProperty<string>(p => p.Name, Resources.File_Name, 
                new LogHistory("OBJECT.FILE", IDObjectProperty, false));
            ObjectFileNameProperty = RegisterProperty<string>(p => p.ObjectFileName, Resources.ObjectFile_Name);
            ObjectFileDescriptionProperty = RegisterProperty<string>(p => p.ObjectFileDescription, Resources.Object_Description);
            IDExternalProperty = RegisterProperty<int>(p => p.IDExternal);
            CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, Resources.Object_CreateTime,
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));
            IDUserCreateProperty = RegisterProperty<int>(p => p.IDUserCreate, Resources.Object_IDUserCreate,
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false));
            // UploadFilePath is excluded from fetch, insert and update and has all status tracking
            // turned off. This class only reads it.
            UploadFilePathProperty = RegisterProperty<string>(p => p.UploadFilePath,
                new PropertyMetadata.Fetch(false),
                new PropertyMetadata.Insert(false),
                new PropertyMetadata.Update(false),
                new PropertyMetadata.TrackStatus(false, false, false));
        }
        #endregion

        #region Criteria

        /// <summary>
        /// Carries IDObject and IDExternal from New into Create. Its setters are private and use
        /// LoadProperty, so the values are fixed once the constructor has set them.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Data

            private static IPropertyInfo<int> IDObjectProperty;
            private static IPropertyInfo<int> IDExternalProperty;

            #endregion

            #region Properties

            public int IDObject
            {
                get { return ReadProperty<int>(IDObjectProperty); }
                private set { LoadProperty<int>(IDObjectProperty, value); }
            }

            public int IDExternal
            {
                get { return ReadProperty<int>(IDExternalProperty); }
                private set { LoadProperty<int>(IDExternalProperty, value); }
            }
            #endregion

            #region Constructors

            static Criteria()
            {
                IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
                IDExternalProperty = RegisterProperty<int>(p => p.IDExternal);
            }

            /// <summary>
            /// The only public constructor, and New is where this class calls it.
            /// </summary>
            public Criteria(int idObject, int idExternal)
            {
                IDObject = idObject;
                IDExternal = idExternal;
            }

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
            #endregion
        }

        #endregion
    }
}
