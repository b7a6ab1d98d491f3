/*
 * Models one URL attached to an object: a type, the URL text, a description, and the owning object
 * and owner. New instances are made through the internal New overloads, either from an object id
 * or from a DataMap, and existing rows through Get, which also marks the instance old. Edits pass
 * through the URL setter, which adds a missing scheme, and through CanWriteProperty, which lets
 * only the owning user write. Update saves a dirty instance with one call that carries the
 * procedure name and a DataMap; DataPortalUpdate runs it inside a transaction scope.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Validation;

namespace VELVITO.Library.Core
{
    [Serializable]
    public sealed partial class ObjectURL : BusinessBase<ObjectURL>, ILogChange
    {
        /// <summary>
        /// Outside this class the key can only be read; it is filled from fetched values, or from
        /// the key returned when a new row is saved.
        /// </summary>
        private static readonly IPropertyInfo<int> IDObjectURLProperty = RegisterProperty<int>(p => p.IDObjectURL, new PropertyMetadata.Key());
        public int IDObjectURL => ReadProperty(IDObjectURLProperty);

        private static readonly IPropertyInfo<int> IDObjectURLTypeProperty = RegisterProperty<int>(p => p.IDObjectURLType, BRATEREX.Library.Properties.Resources.ObjectURL_IDObjectURLType);
        public int IDObjectURLType
        {
            get => ReadProperty(IDObjectURLTypeProperty);
            set => SetProperty(IDObjectURLTypeProperty, value);
        }

        /// <summary>
        /// The owner comes from the current user's identity at creation. It is marked Insert(false)
        /// and Update(false), and Update puts it in the map itself, only for new rows.
        /// </summary>
        private static readonly IPropertyInfo<int> IDOwnerProperty = RegisterProperty<int>(p => p.IDOwner, BRATEREX.Library.Properties.Resources.Object_IDOwner, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDOwner => ReadProperty(IDOwnerProperty);

        private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
        public int IDObject
        {
            get => ReadProperty(IDObjectProperty);
            // The internal setter lets the owning collection move every child to a new object id.
            internal set => SetProperty(IDObjectProperty, value);
        }

        public const int UrlMaxLength = 255;
        private static readonly IPropertyInfo<string> URLProperty = RegisterProperty<string>(p => p.URL, BRATEREX.Library.Properties.Resources.ObjectURL_URL, new LogHistory("OBJECT.URL", IDObjectProperty));
        public string URL
        {
            get => ReadProperty(URLProperty);
            set
            {
                // A null value becomes an empty string, so the scheme test below never sees null.
                if (value == null) value = string.Empty;

                // Validate and format URL to ensure that it contains its scheme.
                if (!new[]
                    {
                        Uri.UriSchemeHttp,
                        Uri.UriSchemeHttps,
                        Uri.UriSchemeFtp,
                        Uri.UriSchemeFile,
                        Uri.UriSchemeNetPipe,
                        Uri.UriSchemeNetTcp,
                        Uri.UriSchemeMailto,
                        Uri.UriSchemeGopher,
                        Uri.UriSchemeNews,
                        Uri.UriSchemeNntp
                    }
                    .Any(s => value.Trim().StartsWith($"{s}{Uri.SchemeDelimiter}")))
                {
                    value = $"{Uri.UriSchemeHttp}{Uri.SchemeDelimiter}{value}";
                }

                SetProperty(URLProperty, value);
            }
        }

        private static readonly IPropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, BRATEREX.Library.Properties.Resources.Object_Description);
        public string Description
        {
            get => ReadProperty(DescriptionProperty);
            set => SetProperty(DescriptionProperty, value);
        }

        public LogType LogType => LogType.Object;

        #region Business Rules

        public override bool CanWriteProperty(string propertyName)
        {
            // The base check must pass and the current user must own the row. Otherwise every
            // property is read-only for that user.
            return base.CanWriteProperty(propertyName) && IDOwner == ApplicationContext.User.Identity.IDOwner;
        }

        public bool CanBeDeleted()
        {
            // Deletion is allowed only when the current user's IDOwner matches this row's owner.
            return IDOwner == ApplicationContext.User.Identity.IDOwner;
        }

        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDObjectURLTypeProperty));

            ValidationRules.AddRule(CommonRules.ValueRequired<string>, new RuleArgs(URLProperty));
            ValidationRules.AddRule(CommonRules.UriWellFormed, new RuleArgs(URLProperty));
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(URLProperty, UrlMaxLength));
            // Description is capped at the same 255 characters as the URL.
            ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(DescriptionProperty, UrlMaxLength));
        }
        #endregion

        #region Factory Methods

        /// <summary>
        /// Creates a new, unsaved URL for the given object, owned by the current user.
        /// </summary>
        internal static ObjectURL New(int idObject)
        {
            var obj = new ObjectURL();
            obj.Create(new Criteria(idObject));
            return obj;
        }

        /// <summary>
        /// The map supplies the values, but unlike Get the instance is not marked old, so it is
        /// saved as a new row.
        /// </summary>
        internal static ObjectURL New(DataMap map)
        {
            var obj = new ObjectURL();
            obj.Create(map);
            return obj;
        }

        internal static ObjectURL Get(DataMap map)
        {
            return new ObjectURL(map);
        }
        #endregion

        #region Constructors

        private ObjectURL(SerializationInfo info, StreamingContext context) : base(info, context) { }

        private ObjectURL(DataMap map)
        {
            Fetch(map);
        }

        private ObjectURL()
        {
            // Prevent direct creation.
        }
        #endregion

        #region Data Access - Create and Fetch

        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
            public int IDObject
            {
                get => ReadProperty(IDObjectProperty);
                private set => LoadProperty(IDObjectProperty, value);
            }

            public Criteria(int idObject)
            {
                IDObject = idObject;
            }

            private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
        }

        private void Create(Criteria criteria)
        {
            // IDObject and IDOwner are loaded directly instead of set, and they are the only
            // fields filled here.
            LoadProperty(IDObjectProperty, criteria.IDObject);
            LoadProperty(IDOwnerProperty, ApplicationContext.User.Identity.IDOwner);
        }

        private void Create(DataMap map)
        {
            FetchValues(map);
        }

        private void Fetch(DataMap map)
        {
            FetchValues(map);
            // MarkOld makes a later Update treat this as an existing row and send its key, not
            // insert a new one.
            MarkOld();
        }
        #endregion

        #region Data Access - Insert, Update and Delete

        internal void Update()
        {
            // A clean instance is skipped. One that is dirty but not self-dirty writes nothing and
            // only reaches MarkOld.
            if (!IsDirty) return;

            if (IsSelfDirty)
            {
                var map = new DataMap();
                if (IsNew)
                {
                    // For a new row the key is sent as a typed null entry. Its value is read back
                    // from the map as "@IDObjectURL" after the call.
                    map.Add(("IDObjectURL", typeof(int)), null);
                    map.Add("IDOwner", ReadProperty(IDOwnerProperty));
                    map.Add("IDObject", ReadProperty(IDObjectProperty));
                }
                else map.Add("IDObjectURL", ReadProperty(IDObjectURLProperty));
                Update("pObjectURL_IU", map);
                // IsNew is still true here because MarkOld has not run yet, so the returned key is
                // loaded only for inserts.
                if (IsNew) LoadProperty(IDObjectURLProperty, (int)map["@IDObjectURL"]);
            }

            MarkOld();
        }
        #endregion

        #region Data Portal

        protected override void DataPortalUpdate()
        {
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                Update();
                // Complete is reached only when Update returns without throwing.
                scope.Complete();
            }
        }

        protected override void DataPortalDeleteSelf()
        {
            using (var scope = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
            {
                // Complete is reached only when DeleteSelf returns without throwing.
                DeleteSelf();
                scope.Complete();
            }
        }

        #endregion
    }
}
