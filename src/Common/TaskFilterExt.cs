/*
 * Holds an extended set of task search criteria, including ID lists, a creation date range, hours
 * and a ticket source, and resolves them into task IDs. As with the simpler filter, SearchAsync
 * checks CanSearch and sends the object through DataPortal.ExecuteAsync. DataPortalExecute then
 * runs Execute and GetIDsCore, which calls pTaskFilterExt_S and stores the IDTask values in
 * IDList. SearchSource is derived from SearchSourceExplicit and IDTaskStateTable, and
 * OnPropertyChanged re-announces it whenever either of them changes. The private constructor seeds
 * all five list properties with empty lists, which IsAppliedCore and SearchSource rely on when
 * reading them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using VECTON.Library.Properties;

namespace VELVITO.Library.Common {
	/// <summary>
	/// Imposta il filtro di ricerca ed effettua la ricerca delle lavorazioni
	/// </summary>
	[Serializable]
	public class TaskFilterExt : AvalancheX.BusinessBase<TaskFilterExt> {
		/// <summary>
		/// Codes for the two search sources; SearchSource falls back to them and
		/// GetSearchSourceDataSource lists them.
		/// </summary>
		private const string SearchSourceQueue = "QUEUE";
		private const string SearchSourceHistory = "HISTORY";

		public const string TaskSubset = "Task";

		private static IPropertyInfo<List<int>> IDContactScopeTableProperty = RegisterProperty<List<int>>(p => p.IDContactScopeTable, Resources.Task_IDContactScope);
		private static IPropertyInfo<List<int>> IDProjectTableProperty = RegisterProperty<List<int>>(p => p.IDProjectTable, Resources.Ticket_ProjectCode);
		private static IPropertyInfo<List<int>> IDUserTableProperty = RegisterProperty<List<int>>(p => p.IDUserTable, Resources.TaskFilterExt_IDUser);
		private static IPropertyInfo<List<int>> IDTaskStateTableProperty = RegisterProperty<List<int>>(p => p.IDTaskStateTable, Resources.Task_IDTaskState);
		private static IPropertyInfo<List<int>> IDTaskTypeTableProperty = RegisterProperty<List<int>>(p => p.IDTaskTypeTable, Resources.Task_IDTaskType);
		private static IPropertyInfo<DateTime> DateFromProperty = RegisterProperty<DateTime>(p => p.DateFrom, Resources.TaskFilterExt_DateFrom);
		private static IPropertyInfo<DateTime> DateToProperty = RegisterProperty<DateTime>(p => p.DateTo, Resources.TaskFilterExt_DateTo);
		private static readonly IPropertyInfo<int> HourFromProperty = RegisterProperty<int>(p => p.HourFrom, Resources.TaskFilterExt_HourFrom);
		private static readonly IPropertyInfo<int> HourToProperty = RegisterProperty<int>(p => p.HourTo, Resources.TaskFilterExt_HourTo);
		/// <summary>
		/// Unlike the other criteria, its Fetch metadata names SearchStringConverter.Instance as a
		/// converter for the value.
		/// </summary>
		private static IPropertyInfo<string> TicketSourceProperty = RegisterProperty<string>(p => p.TicketSource, Resources.Ticket_Source, new PropertyMetadata.Fetch() { Converter = SearchStringConverter.Instance });
		private static readonly IPropertyInfo<string> SearchSourceProperty = RegisterProperty<string>(p => p.SearchSource, Resources.TaskFilterExt_SearchSource);
		/// <summary>
		/// An explicit choice of source; when null or empty, SearchSource derives one from the task
		/// states instead.
		/// </summary>
		private static readonly IPropertyInfo<string> SearchSourceExplicitProperty = RegisterProperty<string>(p => p.SearchSourceExplicit, Resources.TaskFilterExt_SearchSourceExplicit, new PropertyMetadata.Fetch(false));
		private static IPropertyInfo<int[]> IDListProperty = RegisterProperty<int[]>(p => p.IDList, new PropertyMetadata.Fetch(false));

		/// <summary>
		/// Ambite di contatto
		/// </summary>
		public List<int> IDContactScopeTable {
			get { return ReadProperty(IDContactScopeTableProperty); }
			set { SetProperty(IDContactScopeTableProperty, value); }
		}

		/// <summary>
		/// Legami
		/// </summary>
		public List<int> IDProjectTable {
			get { return ReadProperty(IDProjectTableProperty); }
			set { SetProperty(IDProjectTableProperty, value); }
		}	   

		/// <summary>
		/// Responsabili
		/// </summary>
		public List<int> IDUserTable {
			get { return ReadProperty(IDUserTableProperty); }
			set { SetProperty(IDUserTableProperty, value); }
		}

		/// <summary>
		/// Stati nella lavorazione
		/// </summary>
		public List<int> IDTaskStateTable {
			get { return ReadProperty(IDTaskStateTableProperty); }
			set { SetProperty(IDTaskStateTableProperty, value); }
		}

		/// <summary>
		/// Tipi di lavorazione
		/// </summary>
		public List<int> IDTaskTypeTable {
			get { return ReadProperty(IDTaskTypeTableProperty); }
			set { SetProperty(IDTaskTypeTableProperty, value); }
		}

		/// <summary>
		/// Da data di creazione
		/// </summary>
		public DateTime DateFrom {
			get { return ReadProperty(DateFromProperty); }
			set { SetProperty(DateFromProperty, value); }
		}

		/// <summary>
		/// A data di creazione
		/// </summary>
		public DateTime DateTo {
			get { return ReadProperty(DateToProperty); }
			set { SetProperty(DateToProperty, value); }
		}

		/// <summary>
		/// Filtro ricerca da ora (K)
		/// </summary>
		public int HourFrom {
			get { return ReadProperty(HourFromProperty); }
			set { SetProperty(HourFromProperty, value); }
		}

		/// <summary>
		/// Filtro ricerca a ora (L)
		/// </summary>
		public int HourTo {
			get { return ReadProperty(HourToProperty); }
			set { SetProperty(HourToProperty, value); }
		}

		public string TicketSource {
			get { return ReadProperty(TicketSourceProperty); }
			set { SetProperty(TicketSourceProperty, value); }
		}
		public string SearchSource {
			get {
				// Examples: SearchSourceExplicit "QUEUE" gives QUEUE whatever the states are. An
				// empty explicit value with states [1, 3] gives HISTORY, and with states [1, 2] it
				// gives QUEUE.
				var result = SearchSourceExplicit;

				if (string.IsNullOrEmpty(result)) {
					// Only state 3 switches the default to the history source; the list must be
					// non-null, which the constructor ensures for a fresh object.
					if (IDTaskStateTable.Contains(3))
						result = SearchSourceHistory;
					else
						result = SearchSourceQueue;
				}
				return result;
			}
		}
		public string SearchSourceExplicit {
			get { return ReadProperty(SearchSourceExplicitProperty); }
			set { SetProperty(SearchSourceExplicitProperty, value); }
		}

		public static Dictionary<string, string> GetSearchSourceDataSource() {
			// The empty entry stands for no explicit choice: an empty SearchSourceExplicit makes
			// SearchSource fall back to its derived value.
			return new() { { string.Empty, string.Empty }, { SearchSourceQueue, Resources.TaskFilterExt_SearchSource_Queue }, { SearchSourceHistory, Resources.TaskFilterExt_SearchSource_History } };
		}
		public int[] IDList {
			get { return ReadProperty(IDListProperty); }
			private set { LoadProperty(IDListProperty, value); }
		}

		protected override void OnPropertyChanged(string propertyName) {
			base.OnPropertyChanged(propertyName);
			// SearchSource has no setter, so nothing else raises its change; the nested call stops
			// there because its name matches neither condition.
			if ((propertyName == nameof(IDTaskStateTable)) || (propertyName == nameof(SearchSourceExplicit))) OnPropertyChanged(nameof(SearchSource));
		}

		/// <summary>
		/// Restituisce TRUE se è stato impostato almeno un filtro
		/// </summary>
		private bool IsAppliedCore {
			get {
				// DateTime.MinValue means an unset date. IDProjectTable, IDUserTable, HourFrom,
				// HourTo and SearchSourceExplicit are not checked, so a filter with only
				// IDUserTable filled returns false and SearchAsync returns null without querying.
				return ((DateFrom != DateTime.MinValue)
					|| (DateTo != DateTime.MinValue)
					|| (!string.IsNullOrEmpty(TicketSource))
					|| (IDTaskStateTable.Count > 0)
					|| (IDTaskTypeTable.Count > 0)
					|| (IDContactScopeTable.Count > 0)
				); 
			}
		}

		/// <summary>
		/// Effettua la ricerca solo se sono stati impostati almeno uno dei filtri.
		/// In caso positivo ritorna l'elenca dei legame entry che soddisfano i requisiti.
		/// </summary>
		public bool CanSearch() {
			return IsAppliedCore;
		}

		/// <summary>
		/// Effettua la ricerca solo se sono stati impostati almeno uno dei filtri.
		/// In caso positivo ritorna l'elenca dei legame entry che soddisfano i requisiti.
		/// </summary>
		public async Task<int[]> SearchAsync() {
			// Returns null, not an empty array, when no criterion is set; IDList is taken from the
			// object the portal returns.
			if (!CanSearch())
				return null;

			var result = await DataPortal.ExecuteAsync(this);

			return result.IDList;
		}

		protected override void AddBusinessRules() {
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(TicketSourceProperty, 50));
			// The date order is checked from each date's side, and the dependency added below
			// re-checks one date when the other changes.
			ValidationRules.AddRule(CommonRules.Compare<DateTime>, new CommonRules.CompareRuleArgs(DateFromProperty, DateToProperty, CommonRules.Operator.LessThanOrEqualTo));
			ValidationRules.AddRule(CommonRules.Compare<DateTime>, new CommonRules.CompareRuleArgs(DateToProperty, DateFromProperty, CommonRules.Operator.GreaterThanOrEqualTo));
			ValidationRules.AddDependentProperty(DateFromProperty, DateToProperty, true);
		}

		/// <summary>
		/// Callback overload: the data portal fetches the instance asynchronously and hands the
		/// result to callback, instead of constructing it and calling MarkOld as the parameterless
		/// Get does.
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<TaskFilterExt>> callback) {
			DataPortal.BeginFetch(callback);
		}

		public static TaskFilterExt Get() {
			var obj = new TaskFilterExt();

			// Marks the instance old so it is not treated as a new object.
			obj.MarkOld();

			return obj;
		}

		/// <summary>
		/// Every list starts empty, so IsAppliedCore can read Count and SearchSource can call
		/// Contains on a fresh filter.
		/// </summary>
		private TaskFilterExt() {
			// You must use Get() to create an instance

			LoadProperty(IDContactScopeTableProperty, new List<int>());
			LoadProperty(IDProjectTableProperty, new List<int>());
			LoadProperty(IDUserTableProperty, new List<int>());
			LoadProperty(IDTaskStateTableProperty, new List<int>());
			LoadProperty(IDTaskTypeTableProperty, new List<int>());
			LoadProperty(SearchSourceProperty, SearchSourceHistory);
		}

		/// <summary>
		/// Used when the serialized object is rebuilt.
		/// </summary>
		private TaskFilterExt(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		private int[] GetIDsCore() {
			var persister = ServiceProvider.GetService<IPersister>();

			// Same shape as the simpler filter, against pTaskFilterExt_S: each row's IDTask, cast
			// to int, in row order.
			return persister.Fetch("pTaskFilterExt_S", new DataMapping[] { "IDTask" }, DataMapper.GetMap(this, DataMapper.GetMappings<PropertyMetadata.Fetch>(this))).Select(i => (int)i["IDTask"]).ToArray();
		}

		private void Execute() {
			IDList = GetIDsCore();
		}

		protected override void DataPortalExecute(object criteria) {
			// The criteria argument is ignored; the filter's own properties drive the query.
			Execute();
		}
	}
}
