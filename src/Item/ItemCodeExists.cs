using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using BRATEREX.Library;
using BRATEREX.Library.Properties;
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX.Services;
using System.Threading.Tasks;

namespace VELVITO.Library.Item
{
    /// <summary>
    /// ItemCodeExists (delegated command).
    /// Used for validating exists entered item code for other items by object type.
    /// Usable as a validation method for a single Item or for checking a batch of codes
    /// with a single database access.
    /// </summary>
    [Serializable]
    public sealed class ItemCodeExists : AvalancheX.CommandBase<ItemCodeExists>
    {
        #region Business Methods

        /// <summary>
        /// Execute on the client or server.
        /// </summary>
        private void Execute()
        {
            // The table is passed whole as "ItemCodeExistsTable", so its columns have to match
            // what pItemCode_Exists expects.
            var table = new DataTable();
            // Code
            table.Columns.Add("Code", typeof(string));
            // IDObjectTypeList
            table.Columns.Add("IDObjectTypeList", typeof(string));
            // IDItemExcept
            table.Columns.Add("IDItemExcept", typeof(int));
            // IDCatalog
            table.Columns.Add("IDCatalog", typeof(int));

            foreach (var itemData in ItemDataList)
            {
                var row = table.NewRow();

                row["Code"] = itemData.Item1;
                // int.MinValue means "not set" and leaves the cell DBNull. This is how a new item
                // is sent with no id to exclude.
                if (itemData.Item2 != int.MinValue)
                    row["IDItemExcept"] = itemData.Item2;
                // An unset catalog is sent as DBNull in the same way.
                if (itemData.Item3 != int.MinValue)
                    row["IDCatalog"] = itemData.Item3;
                // A null or empty array leaves the column DBNull. Otherwise the ids are joined
                // with commas, for example {3, 7} becomes "3,7".
                if (itemData.Item4 != null && itemData.Item4.Length > 0)
                    row["IDObjectTypeList"] = string.Join(",", itemData.Item4.Select(i => i.ToString()));

                table.Rows.Add(row);
            }

            var persister = ServiceProvider.GetService<IPersister>();
            var parameters = new DataMap { { "ItemCodeExistsTable", table }, { ("Result", typeof(int)), null } };

            // The procedure returns one "Code" and "Result" pair per row it reports on.
            var mapResults = persister.Fetch("pItemCode_Exists", new DataMapping[] { "Code", "Result" }, parameters);

            // A Result of 1 means the code already exists. Pairs are keyed by code and follow the
            // order the procedure returns them in.
            Result = mapResults.Select(i => Tuple.Create((string)i["Code"], (int)i["Result"] == 1)).ToArray();
        }

        /// <summary>
        /// When overridden in a derived class, contains the code you wish to run when the command is executed on the server.
        /// </summary>
        protected override void DataPortalExecute()
        {
            Execute();
        }

        public static bool CanExecuteCommand() { return true; }

        /// <summary>
        /// Execute the command against the server.
        /// </summary>
        /// <param name="obj">Item object.</param>
        /// <param name="e">Event arguments</param>
        /// <returns>Result of the check.</returns>
        public static RuleResult Execute(object obj, RuleArgs e)
        {
            var result = (RuleResult)true;
            if (obj == null)
                throw new ArgumentNullException("obj");
            // Only Item instances are supported. Any other rule target throws instead of passing
            // silently.
            if (obj is Item == false)
                throw new ArgumentException(string.Format("Type {0} is not supported.", obj.GetType()), "obj");

            var item = obj as Item;

            // A new item has no stored id yet, so int.MinValue is sent and no item is excluded
            // from the check.
            var idItem = item.IsNew ? int.MinValue : item.IDItem;
            var code = item.ItemCode;
            var idCatalog = item.IDCatalog;

            // An empty or missing code always passes. This rule does not enforce that a code is
            // required.
            if (string.IsNullOrEmpty(code))
                return true;

            // The single code is sent as a batch of one and the first result is read. The flag is
            // negated, so an existing code means failure.
            result = !DataPortal.Execute(new ItemCodeExists(new[] { Tuple.Create(code, idItem, idCatalog, new int[] { }) })).Result[0].Item2;

            if (!result.Result)
                return RuleResult.Failure(Resources.ItemCodeExists_ErrorText);

            return result;
        }

        /// <summary>
        /// Execute the command against the server asynchronously.
        /// </summary>
        /// <param name="obj">Item object.</param>
        /// <param name="e">Event arguments</param>
        /// <returns>A task to await the result.</returns>
        public static async Task<RuleResult> ExecuteAsync(object obj, RuleArgs e)
        {
            var result = (RuleResult)true;
            if (obj == null)
                throw new ArgumentNullException("obj");
            if (obj is Item == false)
                throw new ArgumentException(string.Format("Type {0} is not supported.", obj.GetType()), "obj");

            var item = obj as Item;

            var idItem = item.IsNew ? int.MinValue : item.IDItem;
            var code = item.ItemCode;
            var idCatalog = item.IDCatalog;

            if (string.IsNullOrEmpty(code))
                return true;

            // This is the same single-item check as Execute, but through the async portal path.
            result = !(await ExecuteAsync(new[] { Tuple.Create(code, idItem, idCatalog, new int[] { }) }))[0].Item2;

            if (!result.Result)
                return RuleResult.Failure(Resources.ItemCodeExists_ErrorText);

            return result;
        }

        /// <summary>
        /// Execute the command against the server.
        /// </summary>
        /// <param name="itemDataList">Item Code ID and ID to ignore list.</param>
        public static Tuple<string, bool>[] Execute(Tuple<string, int, int, int[]>[] itemDataList)
        {
            var command = new ItemCodeExists(itemDataList);

            // On the server, the command runs directly without a portal call. Elsewhere, the
            // result comes from the returned command.
            if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
                command.Execute();
            else
                command = DataPortal.Execute(command);

            return command.Result;
        }

        /// <summary>
        /// Execute the command against the server asynchronously.
        /// </summary>
        /// <param name="itemDataList">Item Code ID and ID to ignore list.</param>
        /// <returns>A task to await the result.</returns>
        public static async Task<Tuple<string, bool>[]> ExecuteAsync(Tuple<string, int, int, int[]>[] itemDataList)
        {
            // The async path always goes through the data portal, even when running on the server.
            var command = await DataPortal.ExecuteAsync(new ItemCodeExists(itemDataList));

            return command.Result;
        }

        /// <summary>
        /// Private constructor so object can only be created through the factory methods.
        /// </summary>
        /// <param name="itemDataList">Tuple array Item Code ID and ID to ignore list.</param>
        private ItemCodeExists(Tuple<string, int, int, int[]>[] itemDataList)
        {
            ItemDataList = itemDataList;
        }

        #endregion

        #region Fields and Properties

        #region ItemDataList

        /// <summary>
        /// Metadata for the ItemDataList property.
        /// </summary>
        private static IPropertyInfo<Tuple<string, int, int, int[]>[]> ItemDataListProperty =
            RegisterProperty<Tuple<string, int, int, int[]>[]>(p => p.ItemDataList);

        /// <summary>
        /// Gets the ItemDataList (Code + ID except + IDCatalog + object types).
        /// </summary>
        public Tuple<string, int, int, int[]>[] ItemDataList
        {
            get { return ReadProperty<Tuple<string, int, int, int[]>[]>(ItemDataListProperty); }
            private set { LoadProperty(ItemDataListProperty, value); }
        }

        #endregion

        #region Result

        /// <summary>
        /// Metadata for the Result property.
        /// </summary>
        private static IPropertyInfo<Tuple<string, bool>[]> ResultProperty =
            RegisterProperty<Tuple<string, bool>[]>(p => p.Result);

        /// <summary>
        /// Gets Result list item (Code + Result).
        /// </summary>
        public Tuple<string, bool>[] Result
        {
            get { return ReadProperty<Tuple<string, bool>[]>(ResultProperty); }
            private set { LoadProperty(ResultProperty, value); }
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Private constructor used for serialization of the object.
        /// </summary>
        /// <param name="info">The SerializationInfo.</param>
        /// <param name="context">The StreamingContext.</param>
        private ItemCodeExists(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
