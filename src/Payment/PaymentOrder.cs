/*
 * Represents a payment order as a business object holding customer, amount and currency data, plus
 * child collections of items and transactions. New orders are built by Create with a negative
 * temporary ID and state 1. Existing ones are read by Fetch through pPaymentOrder_S, either by
 * order ID or by client order ID plus payment service. Factory methods run Create or Fetch
 * directly on the client and through DataPortal elsewhere, which then calls the DataPortal
 * overrides. Saving goes through DataPortalUpdate, which wraps Update in a transaction scope that
 * saves the row, passes its ID to the children, sends state changes through
 * PaymentOrderStateCommand and then saves both collections.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Resources.DataAnnotations;
using AvalancheX.Services;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using AvalancheX.Validation;
using BRATEREX.Library.Properties;
using VELVITO.Library.Payment;
using VELVITO.Payment.Contracts;

namespace VELVITO.Library.Payment
{
	/// <summary>
	/// The class is sealed and has only private constructors, so instances come only from the
	/// static New, NewAsync, Get and GetAsync factories or from deserialization.
	/// </summary>
	[Serializable]
	[RunLocal]
	public sealed class PaymentOrder : BusinessBase<PaymentOrder>
	{
		#region State

		/// <summary>
		/// Shared by every instance in the process and decremented by Create, so unsaved orders get
		/// IDs -1, -2, -3 and so on, which stay distinct from each other until Update replaces
		/// them.
		/// </summary>
		private static int _lastNewIDPaymentOrder;

		#endregion
		#region Properties

		/// <summary>
		/// Registered with key metadata and exposed read-only, so only LoadProperty in Create or
		/// the data load in Fetch and Update sets it.
		/// </summary>
		private static IPropertyInfo<int> IDPaymentOrderProperty = RegisterProperty<int>(p => p.IDPaymentOrder, new PropertyMetadata.Key());
		/// <summary>
		/// This object's unique ID.
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.ID))]
		public int IDPaymentOrder
		{
			get
			{
				return ReadProperty(IDPaymentOrderProperty);
			}
		}

		/// <summary>
		/// Registered with Insert(false) and Update(false) metadata; a change to this value is sent
		/// separately through PaymentOrderStateCommand in Update.
		/// </summary>
		private static IPropertyInfo<int> IDPaymentOrderStateProperty = RegisterProperty<int>(p => p.IDPaymentOrderState, BRATEREX.Library.Properties.Resources.PaymentOrder_IDPaymentOrderState,
            new IPropertyMetadata[] { new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false) });
        /// <summary>
        /// [VO]_IDPaymentOrderState
        /// </summary>
        [DisplayAttribute(ResourceType = typeof(BRATEREX.Library.Properties.Resources), Name = nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_IDPaymentOrderState))]
        public int IDPaymentOrderState
		{
			get
			{
				return ReadProperty(IDPaymentOrderStateProperty);
			}
			set
			{
				SetProperty(IDPaymentOrderStateProperty, value);
			}
		}

		/// <summary>
		/// Read-only here; Create fills it from the current user's IDUser.
		/// </summary>
		private static IPropertyInfo<int> IDUserCreateProperty = RegisterProperty<int>(p => p.IDUserCreate, BRATEREX.Library.Properties.Resources.PaymentOrder_IDUserCreate);
		/// <summary>
		/// [VO]_IDUserCreate
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_IDUserCreate))]
		public int IDUserCreate
		{
			get
			{
				return ReadProperty(IDUserCreateProperty);
			}
		}

		private static IPropertyInfo<DateTime> ExpirationDateTimeProperty = RegisterProperty<DateTime>(p => p.ExpirationDateTime, BRATEREX.Library.Properties.Resources.PaymentOrder_ExpirationDateTime);
		/// <summary>
		/// [VO]_ExpirationDateTime
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_ExpirationDateTime))]
		public DateTime ExpirationDateTime
		{
			get
			{
				return ReadProperty(ExpirationDateTimeProperty);
			}
			set
			{
				SetProperty(ExpirationDateTimeProperty, value);
			}
		}

		/// <summary>
		/// Read-only and registered with Insert(false) and Update(false) metadata; Create sets it
		/// to DateTimeSupport.CESTNow, and UpdatePaymentOrderStateIfExpired uses it when no
		/// expiration time is set.
		/// </summary>
		private static IPropertyInfo<DateTime> CreateTimeProperty = RegisterProperty<DateTime>(p => p.CreateTime, BRATEREX.Library.Properties.Resources.PaymentOrder_CreateTime,
            new IPropertyMetadata[] { new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false) });
        /// <summary>
        /// [VO]_CreateTime
        /// </summary>
        [DisplayAttribute(ResourceType = typeof(BRATEREX.Library.Properties.Resources), Name = nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_CreateTime))]
        public DateTime CreateTime
		{
			get
			{
				return ReadProperty(CreateTimeProperty);
			}
		}

		private static IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage, BRATEREX.Library.Properties.Resources.PaymentOrder_IDLanguage);
		/// <summary>
		/// [VO]_IDLanguage
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_IDLanguage))]
		public int IDLanguage
		{
			get
			{
				return ReadProperty(IDLanguageProperty);
			}
			set
			{
				SetProperty(IDLanguageProperty, value);
			}
		}

		private static IPropertyInfo<int> IDPaymentServiceProperty = RegisterProperty<int>(p => p.IDPaymentService, BRATEREX.Library.Properties.Resources.PaymentOrder_IDPaymentService);
		/// <summary>
		/// [VO]_IDPaymentService
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_IDPaymentService))]
		public int IDPaymentService
		{
			get
			{
				return ReadProperty(IDPaymentServiceProperty);
			}
			set
			{
				SetProperty(IDPaymentServiceProperty, value);
			}
		}

		private static IPropertyInfo<string> ClientOrderIDProperty = RegisterProperty<string>(p => p.ClientOrderID, BRATEREX.Library.Properties.Resources.PaymentOrder_ClientOrderID);
		/// <summary>
		/// [VO]_ClientOrderID
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_ClientOrderID))]
		public string ClientOrderID
		{
			get
			{
				return ReadProperty(ClientOrderIDProperty);
			}
			set
			{
				SetProperty(ClientOrderIDProperty, value);
			}
		}

		private static IPropertyInfo<string> CustomerIPProperty = RegisterProperty<string>(p => p.CustomerIP, BRATEREX.Library.Properties.Resources.PaymentOrder_CustomerIP);
		/// <summary>
		/// [VO]_CustomerIP
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_CustomerIP))]
		public string CustomerIP
		{
			get
			{
				return ReadProperty(CustomerIPProperty);
			}
			set
			{
				SetProperty(CustomerIPProperty, value);
			}
		}

		private static IPropertyInfo<string> DescriptionProperty = RegisterProperty<string>(p => p.Description, BRATEREX.Library.Properties.Resources.PaymentOrder_Description);
		/// <summary>
		/// [VO]_Description
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_Description))]
		public string Description
		{
			get
			{
				return ReadProperty(DescriptionProperty);
			}
			set
			{
				SetProperty(DescriptionProperty, value);
			}
		}

		private static IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency, BRATEREX.Library.Properties.Resources.PaymentOrder_IDCurrency);
		/// <summary>
		/// [VO]_IDCurrency
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_IDCurrency))]
		public int IDCurrency
		{
			get
			{
				return ReadProperty(IDCurrencyProperty);
			}
			set
			{
				SetProperty(IDCurrencyProperty, value);
			}
		}

		/// <summary>
		/// Held as an integer in hundredths; the business rules require it and keep it at 0 or
		/// above.
		/// </summary>
		private static IPropertyInfo<int> TotalAmountProperty = RegisterProperty<int>(p => p.TotalAmount, BRATEREX.Library.Properties.Resources.PaymentOrder_TotalAmount);
		/// <summary>
		/// [VO]_TotalAmount
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_TotalAmount))]
		public int TotalAmount
		{
			get
			{
				return ReadProperty(TotalAmountProperty);
			}
			set
			{
				SetProperty(TotalAmountProperty, value);
			}
		}

		/// <summary>
		/// Converts the hundredths to a decimal, e.g. 12345 becomes 123.45, while int.MinValue is
		/// carried over as decimal.MinValue instead of being divided.
		/// </summary>
		public decimal DecimalTotalAmount
		{
			get
			{
				return TotalAmount != int.MinValue ? (decimal)TotalAmount / 100 : decimal.MinValue;
			}
		}

		private static IPropertyInfo<string> EmailProperty = RegisterProperty<string>(p => p.Email, BRATEREX.Library.Properties.Resources.PaymentOrder_Email);
		/// <summary>
		/// [VO]_Email
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_Email))]
		public string Email
		{
			get
			{
				return ReadProperty(EmailProperty);
			}
			set
			{
				SetProperty(EmailProperty, value);
			}
		}

		private static IPropertyInfo<string> PhoneProperty = RegisterProperty<string>(p => p.Phone, BRATEREX.Library.Properties.Resources.PaymentOrder_Phone);
		/// <summary>
		/// [VO]_Phone
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_Phone))]
		public string Phone
		{
			get
			{
				return ReadProperty(PhoneProperty);
			}
			set
			{
				SetProperty(PhoneProperty, value);
			}
		}

		private static IPropertyInfo<string> FirstNameProperty = RegisterProperty<string>(p => p.FirstName, BRATEREX.Library.Properties.Resources.PaymentOrder_FirstName);
		/// <summary>
		/// [VO]_FirstName
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_FirstName))]
		public string FirstName
		{
			get
			{
				return ReadProperty(FirstNameProperty);
			}
			set
			{
				SetProperty(FirstNameProperty, value);
			}
		}

		private static IPropertyInfo<string> LastNameProperty = RegisterProperty<string>(p => p.LastName, BRATEREX.Library.Properties.Resources.PaymentOrder_LastName);
		/// <summary>
		/// [VO]_LastName
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_LastName))]
		public string LastName
		{
			get
			{
				return ReadProperty(LastNameProperty);
			}
			set
			{
				SetProperty(LastNameProperty, value);
			}
		}

		private static IPropertyInfo<string> ContinueUrlProperty = RegisterProperty<string>(p => p.ContinueUrl, BRATEREX.Library.Properties.Resources.PaymentOrder_ContinueUrl);
		/// <summary>
		/// [VO]_ContinueUrl
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_ContinueUrl))]
		public string ContinueUrl
		{
			get
			{
				return ReadProperty(ContinueUrlProperty);
			}
			set
			{
				SetProperty(ContinueUrlProperty, value);
			}
		}

		/// <summary>
		/// Filled by Create or Fetch with the collection for this order's ID, and has no setter.
		/// </summary>
		private static IPropertyInfo<PaymentOrderItemCollection> PaymentOrderItemCollectionProperty = RegisterProperty<PaymentOrderItemCollection>(p => p.PaymentOrderItemCollection);
		/// <summary>
		/// Gets the Payment order item child collection.
		/// </summary>
		public PaymentOrderItemCollection PaymentOrderItemCollection
		{
			get
			{
				return ReadProperty(PaymentOrderItemCollectionProperty);
			}
		}

		/// <summary>
		/// Filled the same way as the item collection; CreatePaymentOrderTrans adds to it.
		/// </summary>
		private static IPropertyInfo<PaymentOrderTransCollection> PaymentOrderTransCollectionProperty = RegisterProperty<PaymentOrderTransCollection>(p => p.PaymentOrderTransCollection, BRATEREX.Library.Properties.Resources.PaymentOrder_PaymentOrderTransCollection);
		/// <summary>
		/// Gets the Payment order trans child collection.
		/// </summary>
		[DisplayAttribute(ResourceType=typeof(BRATEREX.Library.Properties.Resources), Name=nameof(BRATEREX.Library.Properties.Resources.PaymentOrder_PaymentOrderTransCollection))]
		public PaymentOrderTransCollection PaymentOrderTransCollection
		{
			get
			{
				return ReadProperty(PaymentOrderTransCollectionProperty);
			}
		}

		/// <summary>
		/// True only for states 4, 6 and 7; UpdatePaymentOrderStateIfExpired checks it so that
		/// these states are never overwritten.
		/// </summary>
		public bool HasFinalPaymentOrderState
		{
			get
			{
				switch (IDPaymentOrderState)
				{
					case 4:
					case 6:
					case 7: return true;
				}

				return false;
			}
		}

		/// <summary>
		/// True if at least one transaction in the child collection reports IsProcessing; an empty
		/// collection gives false.
		/// </summary>
		public bool HasProcessingPaymentOrderTrans
		{
			get
			{
				return PaymentOrderTransCollection.Any(i => i.IsProcessing);
			}
		}

        #endregion
        #region Business rules

        /// <summary>
        /// Registers validation rules on the order's own fields; CheckRules in Create runs them
        /// once on a fresh object so a new order starts with its required-field failures.
        /// </summary>
        protected override void AddBusinessRules()
		{
			// The payment service and state are both required; Create sets the state to 1 but
			// leaves the payment service for the caller.
			ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(IDPaymentServiceProperty));

			ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(IDPaymentOrderStateProperty));

			// ClientOrderID is required and capped, and CreatePaymentOrderTrans builds each
			// transaction's own ID from it.
			ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(ClientOrderIDProperty));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(ClientOrderIDProperty, (int)VOFieldLength.ClientOrderID));

			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(CustomerIPProperty, (int)VOFieldLength.IP));

			ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(DescriptionProperty));
			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(DescriptionProperty, (int)VOFieldLength.Description));

			ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(IDCurrencyProperty));

			ValidationRules.AddRule(CommonRules.ValueRequired, new RuleArgs(TotalAmountProperty));
			// Rejects negative amounts; zero passes.
			ValidationRules.AddRule(CommonRules.MinValue, new CommonRules.MinValueRuleArgs<int>(TotalAmountProperty, 0));

			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(EmailProperty, (int)VOFieldLength.Email));
			// Email and phone are also checked against the library's regular expression patterns,
			// besides their length caps.
			ValidationRules.AddRule(CommonRules.RegExMatch, new CommonRules.RegExRuleArgs(EmailProperty, CommonRules.RegExPatterns.Email));

			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(PhoneProperty, (int)VOFieldLength.Phone));
			ValidationRules.AddRule(CommonRules.RegExMatch, new CommonRules.RegExRuleArgs(PhoneProperty, CommonRules.RegExPatterns.Phone));

			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(FirstNameProperty, (int)VOFieldLength.Name));

			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(LastNameProperty, (int)VOFieldLength.Name));

			ValidationRules.AddRule(CommonRules.StringMaxLength, new CommonRules.MaxLengthRuleArgs(ContinueUrlProperty, (int)VOFieldLength.VOUrl));
		}

		#endregion
		#region Factory methods

		/// <summary>
		/// On the client the object is built and initialised in place; elsewhere DataPortal.Create
		/// is used, which reaches the same Create through DataPortalCreate.
		/// </summary>
		public static PaymentOrder New()
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				var paymentOrder = new PaymentOrder();
                paymentOrder.Create();
                return paymentOrder;
			}
			else
			{
				return DataPortal.Create<PaymentOrder>();
			}
		}

        /// <summary>
        /// Always goes through DataPortal, unlike New, which builds the object locally on the
        /// client.
        /// </summary>
        public static System.Threading.Tasks.Task<PaymentOrder> NewAsync()
        {
            return DataPortal.CreateAsync<PaymentOrder>();
        }

        /// <summary>
        /// Starts an asynchronous fetch by order ID and reports the result or error through the
        /// callback.
        /// </summary>
        public static void Get(EventHandler<DataPortalResult<PaymentOrder>> callback, int idPaymentOrder)
		{
			DataPortal.BeginFetch<PaymentOrder>(new Criteria(idPaymentOrder), callback);
		}

		/// <summary>
		/// Same callback-based fetch, keyed by client order ID and payment service instead of the
		/// order ID.
		/// </summary>
		public static void Get(EventHandler<DataPortalResult<PaymentOrder>> callback, string clientOrderID, int idPaymentService)
		{
			DataPortal.BeginFetch<PaymentOrder>(new Criteria(clientOrderID, idPaymentService), callback);
		}

		/// <summary>
		/// The two public synchronous Get overloads only build the matching Criteria and share the
		/// private Get below.
		/// </summary>
		public static PaymentOrder Get(int idPaymentOrder)
		{
			return Get(new Criteria(idPaymentOrder));
		}

		public static PaymentOrder Get(string clientOrderID, int idPaymentService)
		{
			return Get(new Criteria(clientOrderID, idPaymentService));
		}

		/// <summary>
		/// Mirrors New: fetches in place on the client, otherwise through DataPortal.Fetch, which
		/// ends in DataPortalFetch and the same Fetch method.
		/// </summary>
		private static PaymentOrder Get(Criteria key)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Client)
			{
				var paymentOrder = new PaymentOrder();
				paymentOrder.Fetch(key);
				return paymentOrder;
			}
			else
			{
				return DataPortal.Fetch<PaymentOrder>(key);
			}
		}

		/// <summary>
		/// Both GetAsync overloads always go through DataPortal, whatever the execution location.
		/// </summary>
		public static System.Threading.Tasks.Task<PaymentOrder> GetAsync(int idPaymentOrder)
		{
            return DataPortal.FetchAsync<PaymentOrder>(new Criteria(idPaymentOrder));
        }

        public static System.Threading.Tasks.Task<PaymentOrder> GetAsync(string clientOrderID, int idPaymentService)
        {
            return DataPortal.FetchAsync<PaymentOrder>(new Criteria(clientOrderID, idPaymentService));
        }

        private PaymentOrder()
		{ }

		/// <summary>
		/// Deserialization constructor required by the Serializable pattern; it only passes the
		/// stored state to the base class.
		/// </summary>
		private PaymentOrder(SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{ }

		/// <summary>
		/// Overrides the base class setting for how a fetch that finds no row is reported, here
		/// choosing ExceptionReportMode.None.
		/// </summary>
		protected override ExceptionReportMode FetchNotFoundReportMode
		{
			get
			{
				return ExceptionReportMode.None;
			}
		}

		/// <summary>
		/// The child collections are created with the temporary ID already loaded, so this order
		/// matters; Update later replaces that ID once the row is saved.
		/// </summary>
		private void Create()
		{
			// Pre-decrement: the first new order in a process gets -1, the second -2.
			LoadProperty(IDPaymentOrderProperty, --_lastNewIDPaymentOrder);
			LoadProperty(IDPaymentOrderStateProperty, 1);
			LoadProperty(IDUserCreateProperty, ApplicationContext.User.Identity.IDUser);

			LoadProperty(CreateTimeProperty, DateTimeSupport.CESTNow);

			LoadProperty(PaymentOrderItemCollectionProperty, PaymentOrderItemCollection.New(IDPaymentOrder));
			LoadProperty(PaymentOrderTransCollectionProperty, PaymentOrderTransCollection.New(IDPaymentOrder));
			// Runs the rules once so that fields the caller has not yet filled, such as the
			// payment service, show as broken right away.
			CheckRules();
		}

		/// <summary>
		/// Adds the current user's IDOwner to the criteria parameters, so the lookup is made with
		/// the caller's owner as well as the key.
		/// </summary>
		private void Fetch(Criteria criteria)
		{
			var parameters = criteria.GetParameters(
				new DataMap
				{
					{ "IDOwner", ApplicationContext.User.Identity.IDOwner }
				});
			// Loads this object's fields from pPaymentOrder_S; it must run before the child loads,
			// which read IDPaymentOrder.
			Fetch("pPaymentOrder_S", parameters, -1);

			LoadProperty(PaymentOrderItemCollectionProperty, PaymentOrderItemCollection.Get(IDPaymentOrder));
			LoadProperty(PaymentOrderTransCollectionProperty, PaymentOrderTransCollection.Get(IDPaymentOrder));
			// Marks the object as existing and unchanged, so a later save takes the update path
			// rather than the insert path.
			MarkOld();
		}

        /// <summary>
        /// True only for states 1, 2 and 3; Create starts orders at 1, so a new order qualifies.
        /// </summary>
        public bool CanCreatePaymentOrderTrans()
        {
            switch (IDPaymentOrderState)
            {
                case 1:
                case 2:
                case 3: return true;
            }

            return false;
        }

        /// <summary>
        /// The count is read before AddNew, because AddNew raises it. With ClientOrderID "A100",
        /// the first transaction gets "A100", the second "A100.1" and the third "A100.2". Currency
        /// and amount are copied from the order at this moment, so later changes to the order do
        /// not reach transactions already created. The state is not checked here; callers can use
        /// CanCreatePaymentOrderTrans first.
        /// </summary>
        public PaymentOrderTrans CreatePaymentOrderTrans(int idPaymentMethod)
        {
            var countPaymentOrderTrans = PaymentOrderTransCollection.Count;
            var item = PaymentOrderTransCollection.AddNew();
            item.IDPaymentMethod = idPaymentMethod;
            // Invariant culture keeps the numeric suffix in plain digits whatever the current
            // culture is.
            item.ClientOrderID = ClientOrderID + (countPaymentOrderTrans == 0 ? string.Empty : "." + countPaymentOrderTrans.ToString(System.Globalization.CultureInfo.InvariantCulture));
            item.IDCurrency = IDCurrency;
            item.TotalAmount = TotalAmount;
            return item;
        }

		/// <summary>
		/// Writes the state with LoadProperty instead of the SetProperty call that the
		/// IDPaymentOrderState setter uses.
		/// </summary>
		public void LoadPaymentOrderState(int idPaymentOrderState)
		{
			LoadProperty(IDPaymentOrderStateProperty, idPaymentOrderState);
		}

        /// <summary>
        /// If no expiration time is set (DateTime.MinValue), the deadline is CreateTime plus two
        /// hours. For example, an order created at 10:00 with no expiration set reaches its
        /// deadline at 12:00. From then on, any state other than 4, 6 or 7 is changed to 7.
        /// </summary>
        public void UpdatePaymentOrderStateIfExpired()
        {
            var timeToExpiration = TimeSpan.FromHours(2.0);
            if ((ExpirationDateTime == DateTime.MinValue ? CreateTime.Add(timeToExpiration) : ExpirationDateTime) <= DateTimeSupport.CESTNow
             && !HasFinalPaymentOrderState)
            {
                // Goes through the property setter, so the state field becomes dirty and the next
                // Update sends it through PaymentOrderStateCommand.
                IDPaymentOrderState = 7;
            }
        }

        /// <summary>
        /// Does nothing when neither the order nor its children changed. When only children
        /// changed, the row save and state command are skipped and only the collections are saved.
        /// </summary>
        internal void Update()
		{
			if (!IsDirty)
				return;

			if (IsSelfDirty)
			{
                // Saves the order row through pPaymentOrder_IU; for a new order this is where the
                // temporary negative ID is replaced.
                Update("pPaymentOrder_IU", -1, true);
                // IsNew is still true here because MarkOld runs only at the end, so this branch
                // sees a first save.
                if (IsNew)
				{
					// Both collections must receive the saved ID before their own Update calls
					// below, or their rows would still carry the temporary negative ID.
					PaymentOrderItemCollection.IDPaymentOrder = IDPaymentOrder;
					PaymentOrderTransCollection.IDPaymentOrder = IDPaymentOrder;
				}

                // Execution of the PaymentOrder state update continuation
                if (FieldManager.IsFieldDirty(IDPaymentOrderStateProperty))
                {
                    // Runs only when the state field itself changed, after the row save so that
                    // IDPaymentOrder is the stored value.
                    PaymentOrderStateCommand.Execute(IDPaymentOrder, IDPaymentOrderState);
                }
            }

            // Items are saved before transactions, and both after the order row they depend on.
            PaymentOrderItemCollection.Update();
			PaymentOrderTransCollection.Update();

			// Clears the new and dirty flags so a repeated save with no further changes returns at
			// the IsDirty check.
			MarkOld();
		}

		/// <summary>
		/// DataPortal entry point for New and NewAsync; the criteria argument is ignored.
		/// </summary>
		protected override void DataPortalCreate(object criteria)
		{
			Create();
		}

		/// <summary>
		/// The cast requires callers to pass this class's nested Criteria, as every Get overload
		/// does.
		/// </summary>
		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria)criteria);
		}

		protected override void DataPortalUpdate()
		{
			// Complete is reached only if Update returns without throwing, so a failure in the row
			// save, state command or either collection leaves the scope uncompleted.
			using (var ctx = ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Update();
                ctx.Complete();
            }
		}

        #endregion

        #region Criteria

        /// <summary>
        /// Carries the lookup key for the fetch factories: either the order ID alone, or the client
        /// order ID together with the payment service.
        /// </summary>
        [Serializable]
		public sealed class Criteria : CriteriaBase<Criteria>
		{
			#region Properties

			/// <summary>
			/// The setters are private and use LoadProperty, so the key values can be set only
			/// through the constructors.
			/// </summary>
			private static IPropertyInfo<int> IDPaymentOrderProperty = RegisterProperty<int>(p => p.IDPaymentOrder);
			public int IDPaymentOrder
			{
				get
				{
					return ReadProperty(IDPaymentOrderProperty);
				}
				private set
				{
					LoadProperty(IDPaymentOrderProperty, value);
				}
			}

			private static IPropertyInfo<string> ClientOrderIDProperty = RegisterProperty<string>(p => p.ClientOrderID);
			public string ClientOrderID
			{
				get
				{
					return ReadProperty(ClientOrderIDProperty);
				}
				private set
				{
					LoadProperty(ClientOrderIDProperty, value);
				}
			}

			private static IPropertyInfo<int> IDPaymentServiceProperty = RegisterProperty<int>(p => p.IDPaymentService);
			public int IDPaymentService
			{
				get
				{
					return ReadProperty(IDPaymentServiceProperty);
				}
				private set
				{
					LoadProperty(IDPaymentServiceProperty, value);
				}
			}

			#endregion
			#region Constructor

			/// <summary>
			/// Sets only the order ID; the other two key properties are not assigned.
			/// </summary>
			public Criteria(int idPaymentOrder)
			{
				IDPaymentOrder = idPaymentOrder;
			}

			/// <summary>
			/// Sets the client order ID and payment service pair and leaves IDPaymentOrder
			/// unassigned.
			/// </summary>
			public Criteria(string clientOrderID, int idPaymentService)
			{
				ClientOrderID = clientOrderID;
				IDPaymentService = idPaymentService;
			}

			#endregion
			#region Serialization

			/// <summary>
			/// Deserialization constructor needed because the criteria is Serializable and sent
			/// through the DataPortal.
			/// </summary>
			private Criteria(SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context)
			{ }

			#endregion
		}

		#endregion
	}
}
