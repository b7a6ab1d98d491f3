/*
 * Models one number of one number type attached to a document, identified by IDDoc and
 * IDDocNumberType. Its validation rule rejects an empty number when the type is obligatory. An
 * instance is built from a data map row, or from the two ids, in which case the type's name and
 * icon come from the DocNumberTypeX dial. A single entry is saved or removed through
 * pDocNumber_IUD, while the Batch methods only reset state after the owning collection has written
 * the entry in bulk.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;
using AvalancheX.Validation;
using System;
using System.Runtime.Serialization;
using BRATEREX.Library.Properties;

namespace VELVITO.Library.Doc
{
    [Serializable]
    public sealed class DocNumber : AvalancheX.BusinessBase<DocNumber>, ILogChange
    {
        private static IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);
        public int IDDoc
        {
            get { return ReadProperty(IDDocProperty); }
            // Written by the owning collection whenever its IDDoc changes, so every child follows
            // the document id.
            internal set { LoadProperty(IDDocProperty, value); }
        }

        private static IPropertyInfo<int> IDDocNumberTypeProperty = RegisterProperty<int>(p => p.IDDocNumberType);
        public int IDDocNumberType
        {
            get { return ReadProperty(IDDocNumberTypeProperty); }
        }

        /// <summary>
        /// Changes to Number are logged under DOCNUMBER, identified by IDDoc and by IDDocNumberType
        /// resolved through the DocNumberTypeX dial.
        /// </summary>
        private static IPropertyInfo<string> NumberProperty = RegisterProperty<string>(p => p.Number,
            new LogHistory("DOCNUMBER", IDDocProperty, (IDDocNumberTypeProperty, "DocNumberTypeX")));
        public string Number
        {
            get { return ReadProperty(NumberProperty); }
            set { SetProperty(NumberProperty, value); }
        }

        private static IPropertyInfo<string> DocNumberTypeNameProperty = RegisterProperty<string>(p => p.DocNumberTypeName,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));
        public string DocNumberTypeName
        {
            get { return ReadProperty(DocNumberTypeNameProperty); }
        }

        private static IPropertyInfo<string> DocNumberTypeIconProperty = RegisterProperty<string>(p => p.DocNumberTypeIcon,
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));
        public string DocNumberTypeIcon
        {
            get { return ReadProperty(DocNumberTypeIconProperty); }
        }

        private static IPropertyInfo<bool> IsObligatoryProperty = RegisterProperty<bool>(p => p.IsObligatory,
            new PropertyMetadata.Fetch(false),
            new PropertyMetadata.Insert(false),
            new PropertyMetadata.Update(false));
        public bool IsObligatory
        {
            get { return ReadProperty(IsObligatoryProperty); }
            // Set only by the collection's fetch, for the types in its obligatory list.
            internal set { LoadProperty(IsObligatoryProperty, value); }
        }

        public ObjectLogging.LogType LogType => ObjectLogging.LogType.Document;

        internal void SetNumber(string number, bool markOld)
        {
            // With markOld true, the object is marked old right after the assignment, so the value
            // is treated like one already stored.
            Number = number;
            if (markOld) MarkOld();
        }

        protected override void AddBusinessRules()
        {
            ValidationRules.AddRule(ValidateNumberIsNotEmptyWhenObligatory, new RuleArgs(NumberProperty));
        }

        private static RuleResult ValidateNumberIsNotEmptyWhenObligatory(object target, RuleArgs e)
        {
            DocNumber docNumber = target as DocNumber;

            // Passes unless the type is obligatory and the number is null or empty; for example,
            // IsObligatory true with Number "" fails with the resource text, while IsObligatory
            // false with Number "" passes.
            bool result = !docNumber.IsObligatory || !string.IsNullOrEmpty(docNumber.Number);

            if (!result)
                return RuleResult.Failure(Resources.DocNumber_ObligatoryErrorText);

            return result;
        }

        internal static DocNumber Get(DataMap map)
        {
            return new DocNumber(map);
        }

        internal static DocNumber Get(int idDoc, int idDocNumberType)
        {
            return new DocNumber(idDoc, idDocNumberType);
        }

        private DocNumber(DataMap map)
        {
            Fetch(map);
        }

        private DocNumber() { }
        private DocNumber(int idDoc, int idDocNumberType) : this()
        {
            LoadProperty(IDDocProperty, idDoc);
            LoadProperty(IDDocNumberTypeProperty, idDocNumberType);
            // The entry is cast with as, so the type id must exist in DocNumberTypeX, or the next
            // line fails on a null entry.
            var entry = ToolSupport.GetDial("DocNumberTypeX").GetEntry("ID", idDocNumberType) as DialEntry;
            LoadProperty(DocNumberTypeNameProperty, entry.Name);
            LoadProperty(DocNumberTypeIconProperty, entry.Icon);
            LoadProperty(NumberProperty, string.Empty);
            // Marked old at once, so the blank entry is not new; DeleteSelf therefore treats it as
            // existing once it is dirty.
            MarkOld();
        }
        private DocNumber(SerializationInfo info, StreamingContext context) : base(info, context) { }

        private void Fetch(DataMap map)
        {
            FetchValues(map);
            MarkOld();
        }

        internal void Update()
        {
            if (!IsDirty)
                return;

            // The procedure is called only for this object's own changes, and the object is marked
            // old afterwards in either case.
            if (IsSelfDirty)
                base.Update("pDocNumber_IUD", timeout: -1, enableRuleProcessing: true);

            MarkOld();
        }

        internal void UpdateBatch()
        {
            // The collection's batch procedure has already written this entry, so only the state
            // reset remains.
            MarkOld();
        }

        internal void DeleteSelf()
        {
            if (!IsDirty || IsNew)
                return;

            var persister = ServiceProvider.GetService<IPersister>();
            // Only the two keys are sent, with no Number.
            var map = new DataMap
            {
                {"IDDoc", IDDoc },
                {"IDDocNumberType", IDDocNumberType }
            };
            persister.Execute("pDocNumber_IUD", map, timeout: -1, enableRuleProcessing: true);
            // Marked new afterwards, so a repeated call returns early at the IsNew check.
            MarkNew();
        }

        internal void DeleteSelfBatch()
        {
            // Counterpart of DeleteSelf once the batch procedure has handled the row.
            MarkNew();
        }
    }
}
