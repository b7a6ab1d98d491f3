using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Serialization;
using AvalancheX.Transport;
using AvalancheX.Transport.Client;
using System;
using System.Runtime.Serialization;

namespace VELVITO.Library.Doc
{
	/// <summary>
	/// Collection of flow payments
	/// </summary>
	[Serializable]
	[RunLocal]
	public sealed class FlowPaymentCollection : BusinessListBase<FlowPaymentCollection, FlowPayment>
	{
		#region Business Properties Declaration

		/// <summary>
		/// int.MinValue means no document has been assigned yet.
		/// </summary>
		private int _idFlow = int.MinValue;
		/// <summary>
		/// ID_FLOW
		/// </summary>
		public int IDFlow
		{
			get { return _idFlow; }
			internal set
			{
				// Every child payment is rewritten only when the ID actually changes, so each
				// payment keeps pointing to this collection's document.
				if (!this._idFlow.Equals(value))
				{
					_idFlow = value;

					foreach (var v in this)
						v.IDFlow = _idFlow;
				}
			}
		}

		#endregion Business Properties Declaration

		#region Collection Methods

		/// <summary>
		/// Adds a payment and validates its price
		/// </summary>
		public new void Add(FlowPayment item)
		{
			// Price rules run after the item is in the list, so rules that look at the other
			// payments in the collection see it.
			base.Add(item);
			item.CheckRules("Price");
		}

		#endregion Collection Methods

		#region Factory Methods

		/// <summary>
		/// Nova kolekce pro definici Dokumentu
		/// </summary>
		public static FlowPaymentCollection New(int idFlow)
		{
			return New(new Criteria(idFlow));
		}

		private static FlowPaymentCollection New(Criteria criteria)
		{
			// On the server the object is built directly. Elsewhere the call goes through the data
			// portal, which comes back into DataPortalCreate.
			if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
			{
				FlowPaymentCollection ret = new FlowPaymentCollection();
				ret.Create(criteria);
				return ret;
			}

			//notify the data portal we are calling it
			return AvalancheX.Transport.Client.DataPortal.Create<FlowPaymentCollection>(criteria);
		}

		/// <summary>
		/// Nacte / stahne seznam
		/// </summary>
		public static void Get(EventHandler<AvalancheX.Transport.Client.DataPortalResult<FlowPaymentCollection>> callback, int idFlow)
		{
			// This is the asynchronous load. The result or error arrives through callback.
			AvalancheX.Transport.Client.DataPortal.BeginFetch<FlowPaymentCollection>(new Criteria(idFlow), callback);
		}

		public static FlowPaymentCollection Get(int idFlow)
		{
			return Get(new Criteria(idFlow));
		}

		private static FlowPaymentCollection Get(Criteria criteria)
		{
			if (AvalancheX.ApplicationContext.ExecutionLocation == AvalancheX.ApplicationContext.ExecutionLocations.Server)
			{
				FlowPaymentCollection ret = new FlowPaymentCollection();
				ret.Fetch(criteria);
				return ret;
			}

			//notify the data portal we are calling it
			return AvalancheX.Transport.Client.DataPortal.Fetch<FlowPaymentCollection>(criteria);
		}

		#endregion Factory Methods

		#region Constructors

		private FlowPaymentCollection()
		{ /* Require use of factory methods */
		}

		/// <summary>
		/// Called by the server-side DataPortal prior to deserializing an object.
		/// </summary>
		/// <param name="info">Serialization information.</param>
		/// <param name="context"> Streaming context.</param>
		private FlowPaymentCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#endregion Constructors

		#region Serialization

		///<inheritdoc cref="Serializable"/>
		protected override void OnGetState(SerializationInfo info)
		{
			base.OnGetState(info);
			// _idFlow is a plain field, not a registered property, so it has to be carried across
			// the data portal by hand. The key must match OnSetState.
			info.AddValue("_idFlow", _idFlow);
		}

		///<inheritdoc cref="Serializable"/>
		protected override void OnSetState(SerializationInfo info)
		{
			base.OnSetState(info);
			_idFlow = info.GetValue<int>("_idFlow");
		}

		#endregion Serialization

		#region Server-side Code

		private void Create(Criteria criteria)
		{
			_idFlow = criteria.IDFlow;
		}

		private void Fetch(Criteria criteria)
		{
			_idFlow = criteria.IDFlow;

			Fetch("pFlowPayment_S", criteria, FlowPayment.Get);
		}

		internal void Update()
		{
			// Change notifications are batched while items are saved and removed.
			using (CollectionChangedBatch(false))
			{
				// process deleting
				foreach (FlowPayment payment in DeletedList)
				{
					// Deletions run before inserts and edits. This stops a removed payment and a
					// new one from clashing on the same keys inside one transaction.
					payment.DeleteSelf();
				}
				// The deleted list is cleared so a repeated Update does not delete the same rows
				// again.
				DeletedList.Clear();

				// process adding / editing
				foreach (FlowPayment payment in this)
				{
					// Each payment skips itself when it has no changes, so only new and edited
					// rows are written.
					payment.Update();
				}
			} // batch
		}

		/// <summary>
		/// Create a batch of payments. This method is called by the server-side DataPortal.
		/// </summary>
		protected override void DataPortalCreate(object criteria)
		{
			Create((Criteria)criteria);
		}

		/// <summary>
		/// Fetch a batch of payments. This method is called by the server-side DataPortal.
		/// </summary>
		protected override void DataPortalFetch(object criteria)
		{
			Fetch((Criteria)criteria);
		}

		/// <summary>
		/// Update a batch of payments. This method is called by the
		/// server-side DataPortal.
		/// </summary>
		protected override void DataPortalUpdate()
		{
			// Deletes, inserts and edits are committed together. If any of them throws, Complete
			// is never reached and the whole batch rolls back.
			using (ITransactionScope tsc = AvalancheX.Services.ServiceProvider.GetService<ITransactionScopeFactory>().Create())
			{
				Update();

				tsc.Complete();
			}
		}

		#endregion Server-side Code

		#region Criteria

		/// <summary>
		/// Criteria
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			#region Business Properties declaration

			/// <summary>
			/// The document ID is the only fetch key and is passed to pFlowPayment_S.
			/// </summary>
			private static readonly AvalancheX.Business.FieldManager.IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
			/// <summary>
			/// ID_FLOW
			/// </summary>
			/// <remarks>Invoice</remarks>
			public int IDFlow
			{
				get { return ReadProperty(IDFlowProperty); }
				private set { LoadProperty(IDFlowProperty, value); }
			}

			#endregion Business Properties declaration

			/// <summary>
			/// Constructor of Criteria
			/// </summary>
			public Criteria(int idFlow)
			{
				IDFlow = idFlow;
			}

			/// <summary>
			/// Called by the server-side DataPortal prior to deserializing an object.
			/// </summary>
			/// <param name="info">Serialization information.</param>
			/// <param name="context"> Streaming context.</param>
			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}
		}// criteria

		#endregion Criteria
	}
}
