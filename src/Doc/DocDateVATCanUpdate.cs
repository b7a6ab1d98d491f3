/*
 * Asks the database, through pDocDateVATCanUpdate_S, whether the VAT date of a document may be set
 * to a given value, and returns the answer as a bool. Execute and ExecuteAsync build the command,
 * run it through the data portal, and read Result from the command the portal returns. Result is
 * therefore meaningful only after DataPortalExecute has run Execute.
 */
using System;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Doc {
    [Serializable]
    public sealed class DocDateVATCanUpdate : CommandBase<DocDateVATCanUpdate> {

        private static readonly IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);

        public int IDDoc {
            get => ReadProperty(IDDocProperty);
            private set => LoadProperty(IDDocProperty, value);
        }

        private static readonly IPropertyInfo<DateTime> DocDateVATProperty = RegisterProperty<DateTime>(p => p.DocDateVAT);

        public DateTime DocDateVAT {
            get => ReadProperty(DocDateVATProperty);
            private set => LoadProperty(DocDateVATProperty, value);
        }

        private static readonly IPropertyInfo<bool> ResultProperty = RegisterProperty<bool>(p => p.Result);

        public bool Result {
            get => ReadProperty(ResultProperty);
            private set => LoadProperty(ResultProperty, value);
        }

        public static bool Execute(int idDoc, DateTime docDateVAT) {
            return (DataPortal.Execute(new DocDateVATCanUpdate(idDoc, docDateVAT)).Result);
        }

        public static async Task<bool> ExecuteAsync(int idDoc, DateTime docDateVAT) {
            return (await DataPortal.ExecuteAsync(new DocDateVATCanUpdate(idDoc, docDateVAT))).Result;
        }
        private DocDateVATCanUpdate(int idDoc, DateTime docDateVAT) {
            IDDoc = idDoc;
            DocDateVAT = docDateVAT;
        }

        private DocDateVATCanUpdate(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        private void Execute() {
            // Prepare db arguments
            var persister = ServiceProvider.GetService<IPersister>();
            var args = new DataMap {
                { "IDDoc", IDDoc },
                { "DocDateVAT", DocDateVAT },
                { ("Result", typeof(int)), null}
            };

            persister.Execute("pDocDateVATCanUpdate_S", args, executeReader: false);

            var result = args["Result"];
            // Any value that is not an int, such as null, yields false, and so do 0 and negative
            // numbers, while 1 yields true.
            Result = result is int && ((int) result) > 0;
        }

        protected override void DataPortalExecute() {
            Execute();
        }
    }
}
