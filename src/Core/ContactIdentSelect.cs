/*
 * Looks up contact identifiers of one ident type in either direction: from contact IDs to
 * identifier values, or from values to contact IDs. The static Execute and ExecuteAsync overloads
 * build a command holding either an ID list or a value list. They run it in process or through the
 * data portal and return (IDContact, Value) pairs. The private Execute does the work: it calls the
 * pContactIdent_Type_S procedure and collects one pair per returned row. The single-item overloads
 * wrap their argument in a one-element list and return one field of the first pair.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Services;
using AvalancheX.Transport.Client;

namespace VELVITO.Library.Core
{
    [Serializable()]
    public sealed class ContactIdentSelect : CommandBase<ContactIdentSelect>
    {
        /// <summary>
        /// These registered properties carry the command's inputs and its result when it travels
        /// through the data portal.
        /// </summary>
        private static IPropertyInfo<int> IDIdentTypeProperty = RegisterProperty<int>(p => p.IDIdentType);
        private static IPropertyInfo<int> IDContactObjectTypeProperty = RegisterProperty<int>(p => p.IDContactObjectType);
        private static IPropertyInfo<List<int>> IDContactListProperty = RegisterProperty<List<int>>(p => p.IDContactList);
        private static IPropertyInfo<List<string>> ValueListProperty = RegisterProperty<List<string>>(p => p.ValueList);
        private static IPropertyInfo<List<(int iDContact, string value)>> ResultProperty = RegisterProperty<List<(int iDContact, string value)>>(p => p.Result);

        public int IDIdentType
        {
            get { return ReadProperty(IDIdentTypeProperty); }
            private set { LoadProperty(IDIdentTypeProperty, value); }
        }
        public int IDContactObjectType
        {
            get { return ReadProperty(IDContactObjectTypeProperty); }
            private set { LoadProperty(IDContactObjectTypeProperty, value); }
        }
        /// <summary>
        /// Only one of IDContactList and ValueList is set, by whichever constructor built the
        /// command.
        /// </summary>
        public List<int> IDContactList
        {
            get { return ReadProperty(IDContactListProperty); }
            private set { LoadProperty(IDContactListProperty, value); }
        }
        public List<string> ValueList
        {
            get { return ReadProperty(ValueListProperty); }
            private set { LoadProperty(ValueListProperty, value); }
        }
        /// <summary>
        /// Holds one pair per row returned by the procedure, in the order the rows come back. The
        /// private Execute fills it.
        /// </summary>
        public List<(int iDContact, string value)> Result
        {
            get { return ReadProperty(ResultProperty); }
            private set { LoadProperty(ResultProperty, value); }
        }

        #region Execute IDContact

        /// <summary>
        /// Returns the Value of the first result pair for the given contact ID.
        /// </summary>
        public static string Execute(int idContact, int idIdentType, int idContactObjectType = int.MinValue)
        {
            return Execute(new List<int>(1) { idContact }, idIdentType, idContactObjectType)[0].Item2;
        }
        /// <summary>
        /// Returns the IDContact of the first result pair for the given identifier value.
        /// </summary>
        public static int Execute(string value, int idIdentType, int idContactObjectType = int.MinValue)
        {
            return Execute(new List<string>(1) { value }, idIdentType, idContactObjectType)[0].Item1;
        }
        /// <summary>
        /// At the client location the command runs in process. Otherwise the command returned by
        /// DataPortal.Execute replaces the local one before its Result is read.
        /// </summary>
        public static List<(int iDContact, string value)> Execute(List<int> idContactList, int idIdentType,
            int idContactObjectType = int.MinValue)
        {
            ContactIdentSelect command = new ContactIdentSelect(idContactList, idIdentType, idContactObjectType);
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                command.Execute();
            }
            else
            {
                command = DataPortal.Execute<ContactIdentSelect>(command);
            }
            return command.Result;
        }
        public static List<(int iDContact, string value)> Execute(List<string> valueList, int idIdentType,
            int idContactObjectType = int.MinValue)
        {
            ContactIdentSelect command = new ContactIdentSelect(valueList, idIdentType, idContactObjectType);
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
            {
                command.Execute();
            }
            else
            {
                command = DataPortal.Execute<ContactIdentSelect>(command);
            }
            return command.Result;
        }

        /// <summary>
        /// Unlike the Execute overloads, the async list overloads go through
        /// DataPortal.ExecuteAsync whatever the execution location.
        /// </summary>
        public static async Task<string> ExecuteAsync(int idContact, int idIdentType, int idContactObjectType = int.MinValue)
        {
            return (await ExecuteAsync(new List<int>(1) { idContact }, idIdentType, idContactObjectType))[0].Item2;
        }
        public static async Task<int> ExecuteAsync(string value, int idIdentType, int idContactObjectType = int.MinValue)
        {
            return (await ExecuteAsync(new List<string>(1) { value }, idIdentType, idContactObjectType))[0].Item1;
        }
        public static async Task<List<(int iDContact, string value)>> ExecuteAsync(List<int> idContactList, int idIdentType, 
            int idContactObjectType = int.MinValue)
        {
            ContactIdentSelect command = new ContactIdentSelect(idContactList, idIdentType, idContactObjectType);
            command = await DataPortal.ExecuteAsync<ContactIdentSelect>(command);
            return command.Result;
        }
        public static async Task<List<(int iDContact, string value)>> ExecuteAsync(List<string> valueList, int idIdentType,
            int idContactObjectType = int.MinValue)
        {
            ContactIdentSelect command = new ContactIdentSelect(valueList, idIdentType, idContactObjectType);
            command = await DataPortal.ExecuteAsync<ContactIdentSelect>(command);
            return command.Result;
        }

        /// <summary>
        /// int.MinValue stands for an unset ident type and is rejected, as are a null or empty ID
        /// list, so the command starts with at least one ID to send.
        /// </summary>
        private ContactIdentSelect(List<int> idContactList, int idIdentType, int idContactObjectType)
        {
            if (idIdentType.Equals(int.MinValue)) throw new ArgumentException(nameof(idIdentType));

            if (idContactList == null) throw new ArgumentNullException("idList");
            if(idContactList.Count == 0) throw new ArgumentException("List must contain at least one ID", "idList");
            IDContactList = idContactList;

            IDIdentType = idIdentType;
            IDContactObjectType = idContactObjectType;
        }
        /// <summary>
        /// Applies the same checks as the ID constructor, this time to the value list.
        /// </summary>
        private ContactIdentSelect(List<string> valueList, int idIdentType, int idContactObjectType)
        {
            if (idIdentType.Equals(int.MinValue)) throw new ArgumentException(nameof(idIdentType));

            if (valueList == null) throw new ArgumentNullException(nameof(valueList));
            if (valueList.Count == 0) throw new ArgumentException("List must contain at least one Value", nameof(valueList));
            ValueList = valueList;

            IDIdentType = idIdentType;
            IDContactObjectType = idContactObjectType;
        }

        /// <summary>
        /// Basic serialization support for serializing objects over remoting etc.
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        private ContactIdentSelect(SerializationInfo info, StreamingContext context) : base(info, context) { }

        #endregion

        #region Data Access

        /// <summary>
        /// Builds the procedure parameters from whichever input list is set, runs
        /// pContactIdent_Type_S, and replaces Result with the rows it returns.
        /// </summary>
        private void Execute()
        {
            IPersister persister = ServiceProvider.GetService<IPersister>();

            // Create parameters
            var parameters = new DataMap(4);
            parameters.Add("IDIdentType", IDIdentType);
            // IDContactObjectType is sent only when set. The int.MinValue default leaves the
            // parameter out.
            if (IDContactObjectType != int.MinValue)
                parameters.Add("IDContactObjectType", IDContactObjectType);
            // The ID list is checked first, so if both lists were set the values would be ignored.
            // With neither list set, the command throws instead of querying.
            if (IDContactList != null)
            {
                parameters.Add("IDContactTable", IDContactList.ToArray());
            }
            else if (ValueList != null)
            {
                parameters.Add("ValueList", ValueList.ToArray());            
            }
            else
            {
                throw new InvalidOperationException("Missing either a IDContactList or ValueList parameter.");
            }

            // Each row is read through the IDContact and Value mappings.
            DataMap[] maps = persister.Fetch("pContactIdent_Type_S", new DataMapping[]
            {
                "IDContact",
                "Value"
            }, parameters);

            // A new list is created on every run, so earlier results are not kept. Each row
            // becomes a pair of an int ID and a string value.
            Result = new List<(int iDContact, string value)>();
            foreach (DataMap map in maps)
            {
                Result.Add(((int)map["IDContact"], (string)map["Value"]));
            }
        }

        /// <summary>
        /// The data portal calls this when the command is not run in process. It does the same work
        /// as the in-process path.
        /// </summary>
        protected override void DataPortalExecute()
        {
            Execute();
        }

        #endregion
    }
}
