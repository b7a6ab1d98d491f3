/*
 * Holds task search criteria and turns them into a list of task IDs. A caller gets an instance
 * from Get, sets the criteria, and calls SearchAsync. SearchAsync checks CanSearch, then sends the
 * object through DataPortal.ExecuteAsync, whose executing side runs DataPortalExecute, then
 * Execute, then GetIDsCore. GetIDsCore calls the stored procedure pTaskFilter_S with a map built
 * from the object's PropertyMetadata.Fetch mappings. It stores the returned IDTask values in
 * IDList, which SearchAsync reads back from the object the portal returns.
 */
using System;
using System.ComponentModel.DataAnnotations;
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
	public sealed class TaskFilter : AvalancheX.BusinessBase<TaskFilter> {
		private static readonly IPropertyInfo<int> IDProjectProperty = RegisterProperty<int>(p => p.IDProject);
		private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
		private static readonly IPropertyInfo<int> IDTicketProperty = RegisterProperty<int>(p => p.IDTicket);
		private static readonly IPropertyInfo<int> IDTaskExceptProperty = RegisterProperty<int>(p => p.IDTaskExcept);
		/// <summary>
		/// The empty-array default lets IsAppliedCore read Length on a fresh filter without a null
		/// check.
		/// </summary>
		private static readonly IPropertyInfo<int[]> IDTaskStateTableProperty = RegisterProperty<int[]>(p => p.IDTaskStateTable, string.Empty, Array.Empty<int>());
		private static readonly IPropertyInfo<string> ContactCustomerEMailProperty = RegisterProperty<string>(p => p.ContactCustomerEMail);
		private static readonly IPropertyInfo<string> ContactCustomerMobilePhoneProperty = RegisterProperty<string>(p => p.ContactCustomerMobilePhone);
		/// <summary>
		/// Holds the search result, not a criterion: it carries Fetch(false) metadata, unlike the
		/// criteria, and only code inside the class can assign it, which Execute does.
		/// </summary>
		private static readonly IPropertyInfo<int[]> IDListProperty = RegisterProperty<int[]>(p => p.IDList, string.Empty, Array.Empty<int>(), new PropertyMetadata.Fetch(false));

		public int IDProject {
			get { return ReadProperty(IDProjectProperty); }
			set { SetProperty(IDProjectProperty, value); }
		}
		public int IDObject {
			get { return ReadProperty(IDObjectProperty); }
			set { SetProperty(IDObjectProperty, value); }
		}
		public int IDTicket {
			get { return ReadProperty(IDTicketProperty); }
			set { SetProperty(IDTicketProperty, value); }
		}
		public int IDTaskExcept {
			get { return ReadProperty(IDTaskExceptProperty); }
			set { SetProperty(IDTaskExceptProperty, value); }
		}
		public int[] IDTaskStateTable {
			get { return ReadProperty(IDTaskStateTableProperty); }
			set { SetProperty(IDTaskStateTableProperty, value); }
		}
		public string ContactCustomerEMail {
			get { return ReadProperty(ContactCustomerEMailProperty); }
			set { SetProperty(ContactCustomerEMailProperty, value); }
		}
		public string ContactCustomerMobilePhone {
			get { return ReadProperty(ContactCustomerMobilePhoneProperty); }
			set { SetProperty(ContactCustomerMobilePhoneProperty, value); }
		}
		public int[] IDList {
			get { return ReadProperty(IDListProperty); }
			private set { LoadProperty(IDListProperty, value); }
		}

		/// <summary>
		/// Restituisce TRUE se è stato impostato almeno un filtro
		/// </summary>
		private bool IsAppliedCore {
			// Integers count as unset at int.MinValue, strings when null or empty, and the state
			// table when it has no elements. For example, a filter whose only change is a
			// non-empty ContactCustomerMobilePhone returns true, while one with every int at
			// int.MinValue, an empty table and empty strings returns false.
			get { return ((IDProject != int.MinValue)
				|| (IDObject != int.MinValue)
				|| (IDTicket != int.MinValue)
				|| (IDTaskExcept != int.MinValue)
				|| (IDTaskStateTable.Length != 0)
				|| (!string.IsNullOrEmpty(ContactCustomerEMail))
				|| (!string.IsNullOrEmpty(ContactCustomerMobilePhone))); }
		}

		/// <summary>
		/// Effettua la ricerca solo se sono stati impostati almeno uno dei filtri.
		/// In caso positivo ritorna l'elenca delle lavorazioni che soddisfano i requisiti.
		/// </summary>
		public bool CanSearch() {
			// Only checks that some criterion is set; validation rules such as the required
			// IDProject are not consulted here.
			return IsAppliedCore;
		}

		/// <summary>
		/// Effettua la ricerca solo se sono stati impostati almeno uno dei filtri.
		/// In caso positivo ritorna l'elenca delle lavorazioni che soddisfano i requisiti.
		/// </summary>
		public async Task<int[]> SearchAsync() {
			// Returns null, not an empty array, when no criterion is set, so callers can tell "no
			// search" apart from "no matches".
			if (!CanSearch())
				return null;

			var result = await DataPortal.ExecuteAsync(this);

			// The IDs come from the object the portal returned, not from this instance.
			return result.IDList;
		}

		protected override void AddBusinessRules() {
			// IDProject is required by validation even though CanSearch accepts any single
			// criterion.
			ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDProjectProperty));

			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(ContactCustomerEMailProperty, 255));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(ContactCustomerMobilePhoneProperty, 255));
		}

		public static TaskFilter Get() {
			var obj = new TaskFilter();

			// Marks the instance old so it is not treated as a new object.
			obj.MarkOld();

			return obj;
		}

		private TaskFilter() {
			// You must use Get() to create an instance
		}

		private TaskFilter(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		/// <summary>
		/// The criteria argument is ignored; the filter's own properties are the criteria.
		/// </summary>
		protected override void DataPortalExecute(object criteria) {
			Execute();
		}

		private int[] GetIDsCore() {
			var persister = ServiceProvider.GetService<IPersister>();

			// Each returned row contributes its IDTask column, cast to int, in row order.
			return persister.Fetch("pTaskFilter_S", new DataMapping[] { "IDTask" }, DataMapper.GetMap(this, DataMapper.GetMappings<PropertyMetadata.Fetch>(this))).Select(i => (int)i["IDTask"]).ToArray();
		}

		private void Execute() {
			IDList = GetIDsCore();
		}
	}
}
