/*
 * Loads a collection of extended document rows for one document type code and an optional set of
 * document IDs, then fills each row's display names and icons from lookup dials. Each public
 * factory builds a Criteria; when the code already runs on the server it calls Fetch directly, and
 * otherwise the data portal carries the Criteria and reaches Fetch through DataPortalFetch. New
 * only records the type code and loads no rows. The type code lives in a field that is written to
 * and read back from serialization state.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using VELVITO.Library.Core;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public sealed partial class DocExtDataCollection : BusinessListBase<DocExtDataCollection, DocExtData>
    {
        #region Factory Methods

        public static DocExtDataCollection New(string docTypeCode)
        {
            // Passes null IDs, which is harmless because Create reads only the type code, so the
            // new collection starts empty.
            return New(new Criteria(null, docTypeCode));
        }

        private static DocExtDataCollection New(Criteria criteria)
        {
            var item = new DocExtDataCollection();
            item.Create(criteria);
            return item;
        }

        public static void Get(System.EventHandler<DataPortalResult<DocExtDataCollection>> callback, int[] selectedIDs, string docTypeCode)
        {
            // In this variant the fetched collection or the error reaches the caller through the
            // callback, not through a return value.
            DataPortal.BeginFetch<DocExtDataCollection>(new Criteria(selectedIDs, docTypeCode), callback);
        }

        public static DocExtDataCollection Get(int[] selectedIDs, string docTypeCode)
        {
            return Get(new Criteria(selectedIDs, docTypeCode));
        }

        private static DocExtDataCollection Get(Criteria criteria)
        {
            // On the server the collection is built and fetched in place; anywhere else the data
            // portal carries the Criteria and ends in DataPortalFetch.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                var item = new DocExtDataCollection();
                item.Fetch(criteria);
                return item;
            }

            return DataPortal.Fetch<DocExtDataCollection>(criteria);
        }

        public static Task<DocExtDataCollection> GetAsync(int[] selectedIDs, string docTypeCode)
        {
            return GetAsync(new Criteria(selectedIDs, docTypeCode));
        }

        private static Task<DocExtDataCollection> GetAsync(Criteria criteria)
        {
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
            {
                // Task.Run moves the synchronous Fetch off the calling thread, so the server path
                // still returns a task like the portal path.
                return Task.Run(() =>
                {
                    var item = new DocExtDataCollection();
                    item.Fetch(criteria);
                    return item;
                });
            }

            return DataPortal.FetchAsync<DocExtDataCollection>(criteria);
        }

        #endregion
    }

    public sealed partial class DocExtDataCollection
    {
        #region Fields

        /// <summary>
        /// Holds the type code from Create or Fetch, so that it stays with the collection after the
        /// fetch.
        /// </summary>
        private string _docTypeCode = string.Empty;

        #endregion

        #region Constructors

        private DocExtDataCollection() { }

        private DocExtDataCollection(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        #endregion

        #region Serializing

        protected override void OnGetState(SerializationInfo info)
        {
            base.OnGetState(info);

            // Stored under its own key so that OnSetState can find it again after the object is
            // moved or copied.
            info.AddValue("_docTypeCode", _docTypeCode);
        }

        protected override void OnSetState(SerializationInfo info)
        {
            var names = info.GetNameSet();
            base.OnSetState(info);

            // The presence check lets state that lacks this key load; the field then keeps its
            // initial value.
            if (names.Contains("_docTypeCode"))
                _docTypeCode = info.GetValue<string>("_docTypeCode");
        }

        #endregion

        #region Private Methods

        private void Create(Criteria criteria)
        {
            _docTypeCode = criteria.DocTypeCode;
        }

        private void Fetch(Criteria criteria)
        {
            _docTypeCode = criteria.DocTypeCode;

            // Runs the stored procedure with the selected IDs and type code; DocExtData.Get builds
            // one child from each result row, and each child is added to this collection.
            base.Fetch("pDocExtData_S", new DataMap
            {
                { "IDDocTable", criteria.SelectedIDs },
                { "DocTypeCode", _docTypeCode }
            }, DocExtData.Get);

            // The eight dials are loaded only when rows came back, so an empty result skips all
            // lookups.
            if (Count > 0)
            {
                // Each dial becomes a dictionary keyed by ID so each row's lookup is a hash lookup
                // and not a scan; ToDictionary throws if a dial holds the same ID twice.
                var objectTypeDial = (ToolSupport.GetDial("ObjectTypeX") as ObjectType).ToDictionary(p => p.ID, l => l);
                var userDial = (ToolSupport.GetDial("ContactUserDialX") as AvalancheX.Tools.Dial).ToDictionary(p => p.ID, l => l);
                var stateDial = (ToolSupport.GetDial("StateX") as AvalancheX.Tools.Dial).ToDictionary(p => p.ID, l => l);
                var branchDial = (ToolSupport.GetDial("ContactBranchDialX") as AvalancheX.Tools.Dial).ToDictionary(p => p.ID, l => l);
                var attributeDial = (ToolSupport.GetDial("AttributeX") as AvalancheX.Tools.Dial).ToDictionary(p => p.ID, l => l);
                var currencyDial = (ToolSupport.GetDial("CurrencyX") as CurrencyDial).ToDictionary(p => p.ID, l => l);
                var docCancelReasonTypeDial = (ToolSupport.GetDial("DocCancelReasonTypeX") as DocCancelReasonType).ToDictionary(p => p.ID, l => l);
                var docFlagDial = (ToolSupport.GetDial("DocFlagDialX") as AvalancheX.Tools.Dial).ToDictionary(p => p.ID, l => l);

                foreach (var i in this)
                {
                    // int.MinValue marks an unset ID. A row whose ID is unset or absent from the
                    // dial keeps its display values; for example, IDDocType 5 missing from the
                    // object type dial leaves TypeIcon and TypeName unchanged.
                    if (i.IDDocType != int.MinValue && objectTypeDial.ContainsKey(i.IDDocType))
                    {
                        i.TypeIcon = objectTypeDial[i.IDDocType].Icon;
                        i.TypeName = objectTypeDial[i.IDDocType].Name;
                    }

                    // The creator and the modifier are both looked up in the same user dial.
                    if (i.IDUserCreate != int.MinValue && userDial.ContainsKey(i.IDUserCreate))
                        i.UserCreateName = userDial[i.IDUserCreate].Name;

                    if (i.IDUserModify != int.MinValue && userDial.ContainsKey(i.IDUserModify))
                        i.UserModifyName = userDial[i.IDUserModify].Name;

                    if (i.IDState != int.MinValue && stateDial.ContainsKey(i.IDState))
                        i.StateIcon = stateDial[i.IDState].Icon;

                    if (i.IDOwnerBranch != int.MinValue && branchDial.ContainsKey(i.IDOwnerBranch))
                        i.BranchName = branchDial[i.IDOwnerBranch].Name;

                    if (i.IDAttribute != int.MinValue && attributeDial.ContainsKey(i.IDAttribute))
                    {
                        i.AttributeIcon = attributeDial[i.IDAttribute].Icon;
                        i.AttributeName = attributeDial[i.IDAttribute].Name;
                    }

                    if (i.IDCurrency != int.MinValue && currencyDial.ContainsKey(i.IDCurrency))
                        i.CurrencyCode = currencyDial[i.IDCurrency].Code;

                    if (i.IDDocCancelReasonType != int.MinValue && docCancelReasonTypeDial.ContainsKey(i.IDDocCancelReasonType))
                        i.DocCancelReasonTypeName = docCancelReasonTypeDial[i.IDDocCancelReasonType].Name;

                    // DocFlag is itself the key into the flag dial, with the same unset and
                    // missing checks as the ID fields.
                    if (i.DocFlag != int.MinValue && docFlagDial.ContainsKey(i.DocFlag))
                        i.DocFlagName = docFlagDial[i.DocFlag].Name;
                }
            }
        }

        #endregion

        #region Data Access

        /// <summary>
        /// The data portal enters here; criteria must be the private Criteria type or the cast
        /// throws.
        /// </summary>
        protected override void DataPortalFetch(object criteria)
        {
            Fetch((Criteria)criteria);
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// Carries the selected IDs and type code through the data portal as registered properties,
        /// so the framework serializes them with the object.
        /// </summary>
        [Serializable]
        private sealed class Criteria : CriteriaBase<Criteria>
        {
            #region Properties

            private static IPropertyInfo<int[]> SelectedIDsProperty = RegisterProperty<int[]>(p => p.SelectedIDs);
            public int[] SelectedIDs
            {
                get { return ReadProperty(SelectedIDsProperty); }
                private set { LoadProperty(SelectedIDsProperty, value); }
            }

            private static IPropertyInfo<string> DocTypeCodeProperty = RegisterProperty<string>(p => p.DocTypeCode);
            public string DocTypeCode
            {
                get { return ReadProperty(DocTypeCodeProperty); }
                private set { LoadProperty(DocTypeCodeProperty, value); }
            }
            #endregion

            #region Constructors

            /// <summary>
            /// Both values go through the private setters, which load them without change handling.
            /// </summary>
            public Criteria(int[] selectedIDs, string docTypeCode)
            {
                this.SelectedIDs = selectedIDs;
                this.DocTypeCode = docTypeCode;
            }

            #endregion

            #region Serializing

            private Criteria(SerializationInfo info, StreamingContext context)
                : base(info, context) { }

            #endregion
        }

        #endregion
    }
}
