// Stand-in for the project's SQL Server database and its ~350 stored procedures (not available here): a plain
// in-memory database behind AvalancheX's IPersister, written from the callers in src/ (DESIGN.md, "The stand-ins", 2).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace AvalancheX.Data
{
    /// <summary>
    /// Tables by name; a row maps column names (case-insensitive) to values. A procedure is read by its name,
    /// p&lt;Table&gt;[_&lt;Word&gt;...]_&lt;Suffix&gt;: _S selects, _IU/_I/_U/_UI/_IUD/_DIU insert or update one row,
    /// _D deletes, pDial_S reads the table named by its Code; any other procedure only hands back its typed
    /// entries. Procedures whose inputs these conventions cannot read have bodies of their own
    /// (MemoryDatabase.Procedures.cs). Every call is recorded in <see cref="Calls"/>.
    /// </summary>
    public sealed partial class MemoryDatabase : IPersister, ITransactionScopeFactory
    {
        /// <summary>The instance the framework registers by default for IPersister and ITransactionScopeFactory.</summary>
        public static MemoryDatabase Default { get; } = new MemoryDatabase();

        private static readonly StringComparer Names = StringComparer.OrdinalIgnoreCase;
        private static readonly Regex WordPattern = new Regex("[A-Z][a-z]+|[0-9]+|[A-Z0-9]+(?![a-z])");
        // Read-only views named after the table they read (pTaskSelect_S, pContactCompanyInfo_S, pTicketIDBySource_S).
        private static readonly Regex ViewPattern = new Regex("^(?<table>.+?)(?:Info|View|Select|Data|Filter|FilterExt|Helper|(?:ID)?By[A-Z][A-Za-z0-9]*)$");
        // Read-only views whose name does not follow that pattern, and the table each reads.
        private static readonly Dictionary<string, string> Views = new Dictionary<string, string>(Names)
        {
            { "PaymentServiceItem", "PaymentService" },
            { "TaskLink", "Task" },
            { "ProjectCustomerAuthenticationCheckSalt", "ProjectCustomerAuthentication" },
            { "ProjectCustomerByLogin", "ProjectCustomerAuthentication" }
        };
        // Tables that extend another one: a row written to one is written, under the same key, to the table it extends.
        private static readonly Dictionary<string, string> Extends = new Dictionary<string, string>(Names)
        {
            { "OperationEMail", "Operation" },
            { "OperationSMS", "Operation" }
        };
        // Keys the names of a table's parameters do not tell: a customer's login row is one per project, customer and login.
        private static readonly Dictionary<string, string[]> Keys = new Dictionary<string, string[]>(Names)
        {
            { "ProjectCustomerAuthentication", new[] { "IDProject", "IDCustomer", "Login" } },
            // A partner text is one per contact, type and owner; a link one per both ends and its type.
            { "PartnerText", new[] { "IDContact", "IDTextType", "IDOwner" } },
            { "PartnerLink", new[] { "IDPartnerFrom", "IDPartnerLinkType", "IDPartnerTo" } },
            { "B2BTaskLink", new[] { "IDB2BTaskFrom", "IDB2BTaskLinkType", "IDB2BTaskTo" } },
            // An attribute tick is one per object and attribute (MemoryDatabase.Attributes.cs).
            { "ObjectAttributeTree", new[] { "IDObject", "IDAttribute" } },
            // A contact has one region; a tool's change is logged once per object (or once without one).
            { "ContactRegion", new[] { "IDContact" } },
            { "ToolChangeLog", new[] { "ToolCode", "IDObject" } }
        };
        // Selects that leave their outputs as sent (null) when they find no row, as their callers read it (TaxRuleIDSelect,
        // DocBiz, CurrencyRateCalc); any other select then gives each output its type's empty value (int.MinValue...).
        private static readonly HashSet<string> LeftAsSent = new HashSet<string>(Names) { "pTaxRule_ID_S", "pCurrencyRateCalc_S" };
        private static readonly Regex SelectPattern = new Regex(@"^\s*SELECT\s+(?<columns>.+?)\s+FROM\s+(?:\[?\w+\]?\.)?\[?(?<table>\w+)\]?(?:\s+WHERE\s+(?<where>.+?))?\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ConditionPattern = new Regex(@"^\[?(?<column>\w+)\]?\s*(?<op><>|!=|<=|>=|=|<|>)\s*(?<value>@\w+|-?\d+(?:\.\d+)?|'(?:[^']|'')*'|NULL)$", RegexOptions.IgnoreCase);

        private readonly object _lock = new object();
        private readonly Dictionary<string, List<Dictionary<string, object>>> _tables = new Dictionary<string, List<Dictionary<string, object>>>(Names);
        private readonly List<ProcedureCall> _calls = new List<ProcedureCall>();
        private readonly AsyncLocal<Scope> _ambient = new AsyncLocal<Scope>();
        private readonly Dictionary<string, int> _lastNumbers = new Dictionary<string, int>(Names);

        /// <summary>One call: the procedure (or SQL text) and a copy of the parameters as they were sent.</summary>
        public sealed class ProcedureCall
        {
            internal ProcedureCall(string procedure, DataMap parameters)
            {
                Procedure = procedure;
                Parameters = parameters;
            }

            public string Procedure { get; }
            public DataMap Parameters { get; }
        }

        #region Host and test access

        /// <summary>Adds a row: a dictionary, a DataMap or an object whose public properties are the columns.</summary>
        public void Insert(string table, object row)
        {
            var values = new Dictionary<string, object>(Names);
            if (row is IDictionary<string, object> dictionary)
            {
                foreach (KeyValuePair<string, object> pair in dictionary) values[pair.Key] = Stored(pair.Value);
            }
            else if (row is DataMap map)
            {
                foreach (KeyValuePair<DataMapping, object> pair in map) values[pair.Key.Name] = Stored(pair.Value);
            }
            else
            {
                foreach (PropertyInfo property in row.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.CanRead && property.GetIndexParameters().Length == 0) values[property.Name] = Stored(property.GetValue(row));
                }
            }
            lock (_lock)
            {
                Table(table).Add(values);
            }
        }

        /// <summary>Copies of the rows of a table (empty when there is no such table).</summary>
        public IReadOnlyList<IReadOnlyDictionary<string, object>> Rows(string table)
        {
            lock (_lock)
            {
                return _tables.TryGetValue(table, out List<Dictionary<string, object>> rows)
                    ? rows.Select(r => (IReadOnlyDictionary<string, object>)new Dictionary<string, object>(r, Names)).ToList()
                    : new List<IReadOnlyDictionary<string, object>>();
            }
        }

        /// <summary>Every Execute and Fetch so far, in call order.</summary>
        public IReadOnlyList<ProcedureCall> Calls
        {
            get { lock (_lock) return _calls.ToList(); }
        }

        /// <summary>Drops all tables and the recorded calls.</summary>
        public void Clear()
        {
            lock (_lock)
            {
                _tables.Clear();
                _calls.Clear();
                _lastNumbers.Clear();
            }
        }

        #endregion

        #region IPersister

        public void Execute(string procedureName, DataMap map, int timeout = -1, bool enableRuleProcessing = false, bool raiseError = false, bool executeReader = false, bool doNotWaitForResult = false)
        {
            map = map ?? new DataMap();
            lock (_lock)
            {
                if (TryComputed(procedureName, map)) return;
                Record(procedureName, map);
                if (TryExecuteBody(procedureName, map)) return;
                ParseName(procedureName, out string table, out string[] words, out string suffix);
                switch (suffix)
                {
                    case "S":
                        Dictionary<string, object> found = Select(ReadTable(table), map, null).FirstOrDefault();
                        if (found != null || !LeftAsSent.Contains(procedureName)) WriteBack(map, found, true);
                        break;
                    case "IU":
                    case "I":
                    case "U":
                    case "UI":
                    case "IUD":
                    case "DIU":
                        // Batch procedures take table-valued parameters whose columns name no table: recorded only, unless
                        // known (MemoryDatabase.Documents.cs).
                        if (words.Contains("Batch", Names)) WriteBatch(procedureName, table, map);
                        else if (Value(map, table + "Table") is System.Data.DataTable rows) WriteRows(table, rows);
                        else
                        {
                            string target = suffix == "U" ? UpdateTable(table, map) : WriteTable(table);
                            Write(target, suffix, map);
                            if (Extends.TryGetValue(target, out string extended)) Write(extended, suffix, map);
                        }
                        break;
                    case "D":
                        WriteBack(map, Delete(table, map), false);
                        break;
                    case "EXISTS":
                        WriteBack(map, Exists(table, map), true);
                        break;
                    case "CLOSE":
                        WriteBack(map, Close(table, map), false);
                        break;
                    default:
                        WriteBack(map, FindByKey(table, map), false);
                        break;
                }
            }
        }

        public DataMap[] Fetch(string commandText, DataMapping[] selectColumns, DataMap primaryKeyDataMap, int timeout = -1)
        {
            lock (_lock)
            {
                if (TryComputed(commandText, primaryKeyDataMap, selectColumns, out DataMap[] computed)) return computed;
                Record(commandText, primaryKeyDataMap);
                List<Dictionary<string, object>> rows;
                if (TrySelectBody(commandText, primaryKeyDataMap, out rows)) return rows.Select(r => Project(r, selectColumns)).ToArray();
                if (Names.Equals(commandText, "pDial_S"))
                {
                    rows = DialRows(primaryKeyDataMap?["Code"] as string ?? string.Empty, primaryKeyDataMap);
                }
                else
                {
                    ParseName(commandText, out string table, out string[] words, out string suffix);
                    string read = ReadTable(table);
                    // A search filter (pTaskFilter_S) leaves out the lists it was given empty: no criterion, not "none".
                    if (table.EndsWith("Filter", StringComparison.Ordinal) || table.EndsWith("FilterExt", StringComparison.Ordinal))
                    {
                        primaryKeyDataMap = WithoutEmptyLists(primaryKeyDataMap);
                    }
                    // A non-select procedure read for rows answers only when some parameter names a column.
                    rows = suffix == "S" || Filters(read, primaryKeyDataMap, null).Count > 0
                        ? Select(read, primaryKeyDataMap, null)
                        : new List<Dictionary<string, object>>();
                }
                return rows.Select(r => Project(r, selectColumns)).ToArray();
            }
        }

        public DataMap[] Fetch(string commandText, string commandType, DataMapping[] selectColumns, DataMap primaryKeyDataMap, int timeout = -1)
        {
            if (!Names.Equals(commandType, "Text")) return Fetch(commandText, selectColumns, primaryKeyDataMap, timeout);
            lock (_lock)
            {
                Record(commandText, primaryKeyDataMap);
                return RunSql(commandText, selectColumns, primaryKeyDataMap);
            }
        }

        #endregion

        #region Procedures

        private void Record(string procedure, DataMap map)
        {
            var copy = new DataMap();
            if (map != null)
            {
                foreach (KeyValuePair<DataMapping, object> entry in map) copy.Add(entry.Key, entry.Value);
            }
            _calls.Add(new ProcedureCall(procedure, copy));
        }

        /// <summary>Procedures named after what they read, not after the table holding it: an object's type is read from its
        /// Object row.</summary>
        private static readonly Dictionary<string, string> TableOf = new Dictionary<string, string>(Names)
        {
            ["ObjectType"] = "Object"
        };

        /// <summary>pContactCompany_Info_S: table ContactCompany, words [Info], suffix S. No "_": no suffix.</summary>
        private static void ParseName(string procedure, out string table, out string[] words, out string suffix)
        {
            string name = procedure.StartsWith("p", StringComparison.Ordinal) ? procedure.Substring(1) : procedure;
            string[] parts = name.Split('_');
            table = TableOf.TryGetValue(parts[0], out string kept) ? kept : parts[0];
            suffix = parts.Length > 1 ? parts[parts.Length - 1].ToUpperInvariant() : string.Empty;
            words = parts.Skip(1).Take(Math.Max(0, parts.Length - 2)).ToArray();
        }

        /// <summary>The table itself, or when it does not exist the table a view is named after (TaskSelect -> Task), or the
        /// table a select of lists reads (ObjectListSettingList -> ObjectSetting).</summary>
        private string ReadTable(string table)
        {
            if (_tables.ContainsKey(table)) return table;
            if (Views.TryGetValue(table, out string view)) return view;
            Match match = ViewPattern.Match(table);
            if (match.Success && (_tables.ContainsKey(match.Groups["table"].Value) || NamedRows(match.Groups["table"].Value).Count > 0)) return match.Groups["table"].Value;
            string lists = Regex.Replace(table, "(?<=[a-z0-9])List(?=[A-Z]|$)", string.Empty);
            return _tables.ContainsKey(lists) ? lists : table;
        }

        /// <summary>The table's rows; for a base table not kept, the named rows of the tables named after it that hold
        /// its key (Contact: the ContactCompany, ContactPerson... rows with an IDContact and a Name).</summary>
        private List<Dictionary<string, object>> NamedRows(string table)
        {
            if (_tables.TryGetValue(table, out List<Dictionary<string, object>> rows)) return rows;
            return _tables.Where(t => t.Key.StartsWith(table, StringComparison.OrdinalIgnoreCase))
                .SelectMany(t => t.Value.Where(r => r.ContainsKey("ID" + table) && r.ContainsKey("Name"))).ToList();
        }

        /// <summary>A write through a view's name (pTicketInfo_IU) goes to the table the view is named after.</summary>
        private string WriteTable(string table)
        {
            if (_tables.ContainsKey(table)) return table;
            Match match = ViewPattern.Match(table);
            return match.Success ? match.Groups["table"].Value : table;
        }

        /// <summary>An update of a missing table updates the longest existing table it starts with whose key is given
        /// (pB2BTaskState_U with IDB2BTask -> B2BTask).</summary>
        private string UpdateTable(string table, DataMap map)
        {
            if (_tables.ContainsKey(table)) return table;
            string best = _tables.Keys
                .Where(t => t.Length < table.Length && table.StartsWith(t, StringComparison.OrdinalIgnoreCase) && !IsEmpty(Value(map, "ID" + t)))
                .OrderByDescending(t => t.Length)
                .FirstOrDefault();
            return best ?? table;
        }

        private List<Dictionary<string, object>> Table(string table)
        {
            if (!_tables.TryGetValue(table, out List<Dictionary<string, object>> rows))
            {
                rows = new List<Dictionary<string, object>>();
                _tables[table] = rows;
            }
            return rows;
        }

        /// <summary>Rows whose columns equal every usable parameter that is a column of the table.</summary>
        private List<Dictionary<string, object>> Select(string table, DataMap map, string skip)
        {
            return SelectView(table, map, skip) ?? SelectRows(table, map, skip);
        }

        private List<Dictionary<string, object>> SelectRows(string table, DataMap map, string skip)
        {
            List<Dictionary<string, object>> rows = NamedRows(table);
            List<KeyValuePair<string, object>> filters = Filters(table, map, skip);
            return rows.Where(r => Matches(r, filters)).Select(r => WithID(r, table)).ToList();
        }

        /// <summary>
        /// (column, value) pairs to filter on: inputs other than IDUser that are not empty and name a column; an int or text
        /// list named &lt;Column&gt;Table or &lt;Column&gt;List keeps the rows whose column is in the list; a table-valued
        /// parameter keeps the rows that match one of its rows on the columns both have; &lt;Column&gt;Except drops the rows
        /// whose column equals it; &lt;Column&gt;From and &lt;Column&gt;Till keep the rows whose column lies within them.
        /// </summary>
        private List<KeyValuePair<string, object>> Filters(string table, DataMap map, string skip)
        {
            var filters = new List<KeyValuePair<string, object>>();
            List<Dictionary<string, object>> rows = NamedRows(table);
            if (map == null || rows.Count == 0) return filters;
            var columns = new HashSet<string>(rows.SelectMany(r => r.Keys), Names);
            foreach (KeyValuePair<DataMapping, object> entry in map)
            {
                string name = Column(entry.Key.Name);
                if (entry.Key.IsOutput || Names.Equals(name, "IDUser") || Names.Equals(name, skip) || IsEmpty(entry.Value)) continue;
                if (entry.Value is DataTable tvp)
                {
                    string[] shared = tvp.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(columns.Contains).ToArray();
                    if (shared.Length > 0) filters.Add(new KeyValuePair<string, object>(name, Tuple.Create(tvp, shared)));
                }
                else if (entry.Value is IEnumerable<int> || entry.Value is IEnumerable<string>)
                {
                    Match list = Regex.Match(name, "^(?<column>.+)(?:Table|List)$");
                    if (list.Success && columns.Contains(list.Groups["column"].Value)) filters.Add(new KeyValuePair<string, object>(list.Groups["column"].Value, entry.Value));
                }
                else if (columns.Contains(name))
                {
                    filters.Add(new KeyValuePair<string, object>(name, entry.Value));
                }
                else if (name.EndsWith("Except", StringComparison.OrdinalIgnoreCase) && columns.Contains(name.Substring(0, name.Length - 6)))
                {
                    filters.Add(new KeyValuePair<string, object>(name.Substring(0, name.Length - 6), new Except(entry.Value)));
                }
                else if (Regex.Match(name, "^(?<column>.+)(?<bound>From|Till)$") is Match range && range.Success && columns.Contains(range.Groups["column"].Value))
                {
                    filters.Add(new KeyValuePair<string, object>(range.Groups["column"].Value, new Bound(range.Groups["bound"].Value == "From" ? ">=" : "<=", entry.Value)));
                }
            }
            // The table's own key names one row: the other parameters then do not narrow it (pTask_S with IDTask and IDTicket).
            List<KeyValuePair<string, object>> key = filters.Where(f => Names.Equals(f.Key, "ID" + table) && !(f.Value is IEnumerable<int>) && !(f.Value is Except)).ToList();
            return key.Count > 0 ? key : filters;
        }

        private static DataMap WithoutEmptyLists(DataMap map)
        {
            var result = new DataMap();
            foreach (KeyValuePair<DataMapping, object> entry in map ?? new DataMap())
            {
                if (!(entry.Value is IEnumerable<int> ids) || ids.Any()) result.Add(entry.Key, entry.Value);
            }
            return result;
        }

        /// <summary>A bound (from or till, inclusive) that a row's column must hold.</summary>
        private sealed class Bound
        {
            public Bound(string op, object value)
            {
                Op = op;
                Value = value;
            }

            public string Op { get; }
            public object Value { get; }
        }

        /// <summary>A filter value that a row's column must not equal.</summary>
        private sealed class Except
        {
            public Except(object value) => Value = value;

            public object Value { get; }
        }

        private static bool Matches(Dictionary<string, object> row, List<KeyValuePair<string, object>> filters)
        {
            foreach (KeyValuePair<string, object> filter in filters)
            {
                row.TryGetValue(filter.Key, out object stored);
                bool match = filter.Value is Tuple<DataTable, string[]> tvp
                    ? tvp.Item1.Rows.Cast<DataRow>().Any(r => tvp.Item2.All(c => Same(row.TryGetValue(c, out object v) ? v : null, r[c])))
                    : filter.Value is IEnumerable<object> || filter.Value is IEnumerable<int>
                    ? stored != null && ((System.Collections.IEnumerable)filter.Value).Cast<object>().Any(id => Same(stored, id))
                    : filter.Value is Except except ? !Same(stored, except.Value)
                    : filter.Value is Bound bound ? Holds(stored, bound.Op, bound.Value) : Same(stored, filter.Value);
                if (!match) return false;
            }
            return true;
        }

        /// <summary>Inserts or updates the row named by the key columns; an _IUD/_DIU call with nothing but the key deletes it.</summary>
        private void Write(string table, string suffix, DataMap map)
        {
            List<Dictionary<string, object>> rows = Table(table);
            List<string> keys = KeyColumns(table, map);
            var keyValues = keys.ToDictionary(k => k, k => Stored(Value(map, k)), Names);
            // Declared keys (Keys) are values the row is found by, never numbered.
            bool declared = Keys.ContainsKey(table);
            bool isNew = !declared && keyValues.Values.Any(IsNewKey);
            List<Dictionary<string, object>> keyed = isNew ? new List<Dictionary<string, object>>() : rows.Where(r => keys.All(k => Same(r.TryGetValue(k, out object v) ? v : null, keyValues[k]))).ToList();
            // A key shared by several rows is narrowed by the other ID parameters naming columns.
            if (keyed.Count > 1) keyed = keyed.Where(r => map.All(e => e.Key.IsOutput || IsEmpty(e.Value) || Names.Equals(Column(e.Key.Name), "IDUser")
                || !Column(e.Key.Name).StartsWith("ID", StringComparison.OrdinalIgnoreCase) || !r.TryGetValue(Column(e.Key.Name), out object v) || Same(v, e.Value))).ToList();
            Dictionary<string, object> row = keyed.FirstOrDefault();

            bool delete = (suffix == "IUD" || suffix == "DIU") && !map.Any(e =>
                !e.Key.IsOutput && !keys.Contains(Column(e.Key.Name), Names) && !IsEmpty(e.Value)
                && !new[] { "IDUser", "IDOwner", "Version" }.Contains(Column(e.Key.Name), Names));
            if (delete)
            {
                if (row != null) rows.Remove(row);
                WriteBack(map, row, false);
                return;
            }

            if (row == null)
            {
                foreach (string key in keys.Where(k => !declared && IsNewKey(keyValues[k])).ToList()) keyValues[key] = NextNumber(key);
                // A new row's other typed ID entries sent without a value are made too (pContactCompany_IU: IDContact).
                foreach (KeyValuePair<DataMapping, object> entry in map.ToList())
                {
                    string name = Column(entry.Key.Name);
                    if (entry.Key.IsOutput && name.StartsWith("ID", StringComparison.OrdinalIgnoreCase) && !keys.Contains(name, Names)
                        && IsNewKey(Stored(entry.Value))) map[entry.Key.Name] = NextNumber(name);
                }
                row = new Dictionary<string, object>(Names);
                rows.Add(row);
            }
            int version = row.TryGetValue("Version", out object oldVersion) && oldVersion != null ? Convert.ToInt32(oldVersion, CultureInfo.InvariantCulture) + 1 : 1;
            foreach (KeyValuePair<DataMapping, object> entry in map)
            {
                string name = Column(entry.Key.Name);
                object value = Stored(entry.Value);
                if (keys.Contains(name, Names) || Names.Equals(name, "Version") || (entry.Key.IsOutput && value == null)) continue;
                row[name] = value;
            }
            foreach (KeyValuePair<string, object> key in keyValues) row[key.Key] = key.Value;
            Stamp(row, map);
            if (map.ContainsKey("Version") || map.ContainsKey("@Version")) row["Version"] = version;

            WriteBack(map, row, false);
            // A generated key also goes back into a key entry that was sent as a plain input.
            foreach (KeyValuePair<DataMapping, object> entry in map.ToList())
            {
                if (!entry.Key.IsOutput && keys.Contains(Column(entry.Key.Name), Names)) map[entry.Key.Name] = row[Column(entry.Key.Name)];
            }
        }

        /// <summary>
        /// The columns naming the row: those declared in Keys; ID&lt;Table&gt; when given; else the ID parameters named after
        /// the table's leading or trailing words, or after its first and last words, or after any of its words plus "Type"
        /// (ContactText: IDContact, IDTextType); else every other ID parameter with a value; else ID&lt;Table&gt;, which then
        /// gets a new number.
        /// </summary>
        private static List<string> KeyColumns(string table, DataMap map)
        {
            if (Keys.TryGetValue(table, out string[] declared)) return declared.ToList();
            List<string> names = map.Select(e => Column(e.Key.Name)).Where(n => !Names.Equals(n, "IDUser")).ToList();
            string own = OwnKey(table, names);
            if (names.Contains(own, Names)) return new List<string> { own };

            string[] words = WordPattern.Matches(table).Select(m => m.Value).ToArray();
            var runs = new List<string>();
            var typed = new List<string>();
            for (int i = 0; i < words.Length; i++)
            {
                for (int j = i; j < words.Length; j++)
                {
                    string run = string.Concat(words.Skip(i).Take(j - i + 1));
                    typed.Add(run + "Type");
                    if ((i == 0 || j == words.Length - 1) && !(i == 0 && j == words.Length - 1)) runs.Add(run);
                }
            }
            // A link table of two parents: its first and last words (PaymentServiceMethod: IDPaymentService, IDPaymentMethod).
            if (words.Length > 2) runs.Add(words[0] + words[words.Length - 1]);
            List<string> keys = names.Where(n => n.Length > 2 && n.StartsWith("ID", StringComparison.OrdinalIgnoreCase)
                && (runs.Contains(n.Substring(2), Names) || typed.Contains(n.Substring(2), Names))).ToList();
            if (keys.Count == 0)
            {
                keys = map.Where(e => Column(e.Key.Name).StartsWith("ID", StringComparison.OrdinalIgnoreCase) && !Names.Equals(Column(e.Key.Name), "IDUser") && !IsEmpty(e.Value))
                    .Select(e => Column(e.Key.Name)).ToList();
            }
            return keys.Count > 0 ? keys : new List<string> { own };
        }

        /// <summary>
        /// A table-valued parameter &lt;Table&gt;Table: its rows replace the rows of the table that have the same values in its
        /// ID columns (pContactOpeningTimePrecalc_IUD: the precalculated times of the contacts sent).
        /// </summary>
        private void WriteRows(string table, System.Data.DataTable data)
        {
            List<Dictionary<string, object>> rows = Table(table);
            string[] keys = data.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName).Where(c => c.StartsWith("ID", StringComparison.OrdinalIgnoreCase)).ToArray();
            List<Dictionary<string, object>> sent = data.Rows.Cast<System.Data.DataRow>()
                .Select(r => data.Columns.Cast<System.Data.DataColumn>().ToDictionary(c => c.ColumnName, c => Stored(r[c]), Names)).ToList();
            rows.RemoveAll(r => sent.Any(n => keys.All(k => Same(r.TryGetValue(k, out object v) ? v : null, n[k]))));
            rows.AddRange(sent);
        }

        /// <summary>p&lt;Table&gt;_Exists: the outputs of the first row matching the inputs that name columns; none when an
        /// input value names no column (an identity the table does not hold).</summary>
        private Dictionary<string, object> Exists(string table, DataMap map)
        {
            List<Dictionary<string, object>> rows = NamedRows(table);
            var columns = new HashSet<string>(rows.SelectMany(r => r.Keys), Names);
            bool unknown = map.Any(e => !e.Key.IsOutput && !IsEmpty(e.Value) && !(e.Value is System.Collections.IEnumerable && !(e.Value is string))
                && !Names.Equals(Column(e.Key.Name), "IDUser") && !columns.Contains(Column(e.Key.Name)));
            return unknown ? null : Select(table, map, null).FirstOrDefault();
        }

        /// <summary>Deletes the rows with the given ID&lt;Table&gt;, or else those matching every parameter that names a column.</summary>
        private Dictionary<string, object> Delete(string table, DataMap map)
        {
            object key = Value(map, "ID" + table);
            if (!_tables.ContainsKey(table))
            {
                // A base table kept in the tables named after it (pContact_D: ContactPerson, ContactPhone... rows of that IDContact).
                if (IsEmpty(key)) return null;
                Dictionary<string, object> last = null;
                foreach (string named in _tables.Keys.Where(t => t.StartsWith(table, StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    last = _tables[named].LastOrDefault(r => Same(r.TryGetValue("ID" + table, out object v) ? v : null, key)) ?? last;
                    _tables[named].RemoveAll(r => Same(r.TryGetValue("ID" + table, out object v) ? v : null, key));
                }
                return last;
            }
            List<Dictionary<string, object>> rows = _tables[table];
            List<Dictionary<string, object>> doomed;
            if (!IsEmpty(key))
            {
                doomed = rows.Where(r => Same(r.TryGetValue("ID" + table, out object v) ? v : null, key)).ToList();
            }
            else
            {
                List<KeyValuePair<string, object>> filters = Filters(table, map, null);
                doomed = filters.Count == 0 ? new List<Dictionary<string, object>>() : rows.Where(r => Matches(r, filters)).ToList();
            }
            foreach (Dictionary<string, object> row in doomed) rows.Remove(row);
            return doomed.LastOrDefault();
        }

        /// <summary>The row of the named table with the given ID&lt;Table&gt;, if any.</summary>
        private Dictionary<string, object> FindByKey(string table, DataMap map)
        {
            object key = Value(map, "ID" + table);
            if (IsEmpty(key) || !_tables.TryGetValue(table, out List<Dictionary<string, object>> rows)) return null;
            return rows.FirstOrDefault(r => Same(r.TryGetValue("ID" + table, out object v) ? v : null, key));
        }

        /// <summary>
        /// Sets every typed (output) entry from the row, converted to its type, or to the type's default when the row
        /// has no value; with <paramref name="emptyWhenNoRow"/> (a select) no row gives each type's empty value
        /// (int.MinValue...): "not found".
        /// </summary>
        private static void WriteBack(DataMap map, Dictionary<string, object> row, bool emptyWhenNoRow)
        {
            foreach (KeyValuePair<DataMapping, object> entry in map.ToList())
            {
                // An entry whose value is a SQL type (pItemLink_Create: { "CodeItemTo", SqlDbType.VarChar }) is an output too.
                if (!entry.Key.IsOutput && !(entry.Value is System.Data.SqlDbType)) continue;
                object value = null;
                if (row != null) row.TryGetValue(Column(entry.Key.Name), out value);
                Type type = entry.Key.Output?.Type;
                map[entry.Key.Name] = row == null && emptyWhenNoRow ? EmptyValues.Get(type) : (To(value, type) ?? Empty(type));
            }
        }

        private static DataMap Project(Dictionary<string, object> row, DataMapping[] columns)
        {
            var result = new DataMap();
            if (columns == null || columns.Length == 0)
            {
                foreach (KeyValuePair<string, object> pair in row) result.Add(pair.Key, Read(pair.Value));
                return result;
            }
            foreach (DataMapping column in columns)
            {
                row.TryGetValue(Column(column.Name), out object value);
                result.Add(column, column.IsOutput ? To(value, column.Output.Type) : Read(value));
            }
            return result;
        }

        /// <summary>A column's value as a row gives it: an int list (written from a table-valued parameter) as the XML
        /// the database's FOR XML gives it (&lt;IDList&gt;&lt;ID&gt;1&lt;/ID&gt;&lt;/IDList&gt;, read by ItemUnit).</summary>
        private static object Read(object value)
        {
            return value is IEnumerable<int> ids ? new XElement("IDList", ids.Select(id => new XElement("ID", id))).ToString() : value;
        }

        /// <summary>One more than the largest value of that column in any table or given before: as an identity, a number
        /// of a deleted row is not given again.</summary>
        private int NextNumber(string column)
        {
            long max = _lastNumbers.TryGetValue(column, out int last) ? last : 0;
            foreach (Dictionary<string, object> row in _tables.Values.SelectMany(rows => rows))
            {
                if (row.TryGetValue(column, out object value) && IsNumber(value)) max = Math.Max(max, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            _lastNumbers[column] = (int)(max + 1);
            return (int)(max + 1);
        }

        #endregion

        #region SQL text

        /// <summary>SELECT cols FROM Table [WHERE col op @param|literal [AND ...]]; a NULL on either side fails a condition.</summary>
        private DataMap[] RunSql(string text, DataMapping[] selectColumns, DataMap map)
        {
            Match select = SelectPattern.Match(text);
            if (!select.Success) throw new NotSupportedException("The in-memory database runs only a simple SELECT: " + text);
            var conditions = new List<Func<Dictionary<string, object>, bool>>();
            if (select.Groups["where"].Success)
            {
                foreach (string part in Regex.Split(select.Groups["where"].Value.Trim(), @"\s+AND\s+", RegexOptions.IgnoreCase))
                {
                    Match condition = ConditionPattern.Match(part.Trim());
                    if (!condition.Success) throw new NotSupportedException("The in-memory database cannot read the condition: " + part);
                    string column = condition.Groups["column"].Value;
                    string op = condition.Groups["op"].Value;
                    object value = Literal(condition.Groups["value"].Value, map);
                    conditions.Add(r => r.TryGetValue(column, out object stored) && Holds(stored, op, value));
                }
            }
            if (selectColumns == null || selectColumns.Length == 0)
            {
                string columns = select.Groups["columns"].Value.Trim();
                selectColumns = columns == "*" ? null : columns.Split(',').Select(c => (DataMapping)c.Trim().Trim('[', ']')).ToArray();
            }
            if (!_tables.TryGetValue(select.Groups["table"].Value, out List<Dictionary<string, object>> rows)) return new DataMap[0];
            return rows.Where(r => conditions.All(c => c(r))).Select(r => Project(r, selectColumns)).ToArray();
        }

        private static object Literal(string text, DataMap map)
        {
            if (text.StartsWith("@", StringComparison.Ordinal)) return Stored(Value(map, text.Substring(1)));
            if (text.StartsWith("'", StringComparison.Ordinal)) return text.Substring(1, text.Length - 2).Replace("''", "'");
            if (Names.Equals(text, "NULL")) return null;
            return decimal.Parse(text, CultureInfo.InvariantCulture);
        }

        private static bool Holds(object stored, string op, object value)
        {
            if (stored == null || value == null) return false;
            if (op == "=") return Same(stored, value);
            if (op == "<>" || op == "!=") return !Same(stored, value);
            int? order = Order(stored, value);
            if (order == null) return false;
            switch (op)
            {
                case "<": return order < 0;
                case ">": return order > 0;
                case "<=": return order <= 0;
                default: return order >= 0;
            }
        }

        #endregion

        #region Values

        /// <summary>A parameter name as a column name ("@IDContactPartner" -> "IDContactPartner").</summary>
        private static string Column(string name) => name?.TrimStart('@');

        private static object Value(DataMap map, string column)
        {
            if (map == null) return null;
            return map.TryGetValue(column, out object value) || map.TryGetValue("@" + column, out value) ? value : null;
        }

        private static object Stored(object value) => value is DBNull ? null : value;

        /// <summary>No value: null, DBNull or the project's "empty" sentinels.</summary>
        private static bool IsEmpty(object value)
        {
            return value == null || value is DBNull
                || (value is int i && i == int.MinValue)
                || (value is decimal d && d == decimal.MinValue)
                || (value is DateTime t && t == DateTime.MinValue);
        }

        /// <summary>A key value that asks for a new row: none, or a number of 0 or less (temporary negative IDs).</summary>
        private static bool IsNewKey(object value) => value == null || (IsNumber(value) && Convert.ToDecimal(value, CultureInfo.InvariantCulture) <= 0);

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is short || value is byte || value is sbyte || value is ushort
                || value is uint || value is ulong || value is decimal || value is double || value is float || value is Enum;
        }

        /// <summary>Equality as SQL Server compares: numbers by value across types, strings ignoring case.</summary>
        private static bool Same(object a, object b)
        {
            a = Stored(a);
            b = Stored(b);
            if (a == null || b == null) return a == null && b == null;
            if (IsNumber(a) && IsNumber(b)) return Convert.ToDecimal(a, CultureInfo.InvariantCulture) == Convert.ToDecimal(b, CultureInfo.InvariantCulture);
            if (a is string sa && b is string sb) return string.Equals(sa, sb, StringComparison.OrdinalIgnoreCase);
            return a.Equals(b);
        }

        private static int? Order(object a, object b)
        {
            if (IsNumber(a) && IsNumber(b)) return Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
            if (a is string sa && b is string sb) return string.Compare(sa, sb, StringComparison.OrdinalIgnoreCase);
            if (a is IComparable ca && a.GetType() == b.GetType()) return ca.CompareTo(b);
            return null;
        }

        /// <summary>A code list's rows: those of the table named by its code, then those of the table that the DialTable row
        /// of that code names, for a list edited as a table of its own (MessageTemplateDialX also reads MessageTemplate).</summary>
        private List<Dictionary<string, object>> DialRows(string code, DataMap map)
        {
            List<Dictionary<string, object>> rows = Select(code, map, "Code");
            Dictionary<string, object> edited = _tables.TryGetValue("DialTable", out List<Dictionary<string, object>> links)
                ? links.FirstOrDefault(r => Same(r.TryGetValue("Code", out object c) ? c : null, code)) : null;
            if (edited != null && edited.TryGetValue("Table", out object table) && table is string name) rows.AddRange(Select(name, map, "Code"));
            return rows;
        }

        /// <summary>A row without an ID column answers ID with its key ID&lt;Table&gt;, as a code list's procedure does.</summary>
        private static Dictionary<string, object> WithID(Dictionary<string, object> row, string table)
        {
            if (row.ContainsKey("ID") || !row.TryGetValue("ID" + table, out object key)) return row;
            return new Dictionary<string, object>(row, Names) { ["ID"] = key };
        }

        /// <summary>The value as the given type (numbers converted, XML text parsed); null stays null.</summary>
        private static object To(object value, Type type)
        {
            value = Stored(value);
            if (value == null || type == null) return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value)) return value;
            if (target == typeof(XDocument) && value is string xml) return XDocument.Parse(xml);
            if (target == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (target.IsEnum) return Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target)) return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
            return value;
        }

        /// <summary>The type's default: 0, false, DateTime.MinValue; null for reference and nullable types.</summary>
        private static object Empty(Type type)
        {
            return type != null && type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        }

        #endregion

        #region Transactions

        /// <summary>
        /// A scope joins the scope already open in this flow. The outermost one copies all tables when it starts and puts
        /// the copy back at its end unless it and every inner scope were completed.
        /// </summary>
        public ITransactionScope Create()
        {
            lock (_lock)
            {
                Scope outer = _ambient.Value;
                var scope = new Scope(this, outer, outer == null ? CopyTables() : null);
                _ambient.Value = scope;
                return scope;
            }
        }

        private Dictionary<string, List<Dictionary<string, object>>> CopyTables()
        {
            return _tables.ToDictionary(t => t.Key, t => t.Value.Select(r => new Dictionary<string, object>(r, Names)).ToList(), Names);
        }

        private void End(Scope scope)
        {
            lock (_lock)
            {
                if (_ambient.Value == scope) _ambient.Value = scope.Outer;
                Scope root = scope;
                while (root.Outer != null) root = root.Outer;
                if (!scope.Completed) root.Doomed = true;
                if (scope.Outer == null && root.Doomed)
                {
                    _tables.Clear();
                    foreach (KeyValuePair<string, List<Dictionary<string, object>>> table in scope.Snapshot) _tables[table.Key] = table.Value;
                }
            }
        }

        private sealed class Scope : ITransactionScope
        {
            private readonly MemoryDatabase _database;
            private bool _disposed;

            public Scope(MemoryDatabase database, Scope outer, Dictionary<string, List<Dictionary<string, object>>> snapshot)
            {
                _database = database;
                Outer = outer;
                Snapshot = snapshot;
            }

            public Scope Outer { get; }
            public Dictionary<string, List<Dictionary<string, object>>> Snapshot { get; }
            public bool Completed { get; private set; }
            public bool Doomed { get; set; }

            public void Complete()
            {
                Completed = true;
            }

            public void Dispose()
            {
                if (_disposed) return;
                _disposed = true;
                _database.End(this);
            }
        }

        #endregion
    }
}
