/*
 * Writes a single date of one document through the pDocDate_IUD procedure as a data portal
 * command. The static Execute and ExecuteAsync overloads build the command and hand it to the data
 * portal. The portal calls DataPortalExecute and so the private Execute, which maps IDDoc,
 * IDDateType and Date to procedure arguments. Unlike DocDateCollection.Update, which gathers every
 * dirty and deleted date into one table, this sends a single row on its own.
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
    public sealed class DocDateUpdate : CommandBase<DocDateUpdate> {

        private static readonly IPropertyInfo<int> IDDocProperty = RegisterProperty<int>(p => p.IDDoc);

        public int IDDoc {
            get => ReadProperty(IDDocProperty);
            private set => LoadProperty(IDDocProperty, value);
        }
        
        private static readonly IPropertyInfo<int> IDDateTypeProperty = RegisterProperty<int>(p => p.IDDateType);

        /// <summary>
        /// Gets a value of the identification code of the date type that is intended to be updated.
        /// </summary>
        public int IDDateType {
            get => ReadProperty(IDDateTypeProperty);
            private set => LoadProperty(IDDateTypeProperty, value);
        }

        private static readonly IPropertyInfo<DateTime> DateProperty = RegisterProperty<DateTime>(p => p.Date);

        public DateTime Date {
            get => ReadProperty(DateProperty);
            private set => LoadProperty(DateProperty, value);
        }

        /// <summary>
        /// The overloads without a date send DateTime.MinValue as the Date argument, and
        /// pDocDate_IUD receives that value as given.
        /// </summary>
        public static void Execute(int idDoc, int idDateType) {
            DataPortal.Execute(new DocDateUpdate(idDoc, idDateType, DateTime.MinValue));
        }

        public static void Execute(int idDoc, int idDateType, DateTime date) {
            DataPortal.Execute(new DocDateUpdate(idDoc, idDateType, date));
        }

        public static Task ExecuteAsync(int idDoc, int idDateType) {
            return DataPortal.ExecuteAsync(new DocDateUpdate(idDoc, idDateType, DateTime.MinValue));
        }

        public static Task ExecuteAsync(int idDoc, int idDateType, DateTime date) {
            return DataPortal.ExecuteAsync(new DocDateUpdate(idDoc, idDateType, date));
        }

        /// <summary>
        /// Private, so that commands are created only by the static overloads, which always set all
        /// three values.
        /// </summary>
        private DocDateUpdate(int idDoc, int idDateType, DateTime date) {
            IDDoc = idDoc;
            IDDateType = idDateType;
            Date = date;
        }

        private DocDateUpdate(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        /// <summary>
        /// Runs wherever the data portal executes the command and reads the values that the
        /// constructor loaded into the registered properties.
        /// </summary>
        private void Execute() {
            // Prepare db arguments
            var persister = ServiceProvider.GetService<IPersister>();
            var args = new DataMap {
                { "IDDoc", IDDoc },
                { "IDDateType", IDDateType },
                { "Date", Date }
            };

          persister.Execute("pDocDate_IUD", args);
        }

        protected override void DataPortalExecute() {
            Execute();
        }
    }
}
