/*
 * Command that saves one flow store location change. The static Execute builds the command from
 * its arguments and runs it through DataPortal. DataPortalExecute then calls the private Execute,
 * which first calls pFlow_U with the flow id and the current user, and then pFlowStoreLocation_IUD
 * with the location values. Optional values use int.MinValue, decimal.MinValue or a null or empty
 * string to mean "not supplied", and those parameters are left out of the call. Every property is
 * read-only from outside and is set only by the constructor.
 */
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Transport.Client;
using System;
using System.Runtime.Serialization;

namespace VELVITO.Library.Store
{
	[Serializable]
	public sealed class FlowStoreLocationUpdate : CommandBase<FlowStoreLocationUpdate>
	{
		#region Business Properties and Methods
		/// <summary>
		/// Runs synchronously. The command returned by DataPortal.Execute is discarded, so callers
		/// get no values back from it.
		/// </summary>
		public static void Execute(int idFlowStore, int idContactLocation, decimal amount, decimal amountDiff, int idFlow, int idUnit, int idItem,
			int idStore, int idStoreDescriptor, int idStoreIdent, string storeIdent, int idIdentType)
		{
			DataPortal.Execute(new FlowStoreLocationUpdate(idFlowStore, idContactLocation, amount, amountDiff, idFlow, idUnit, idItem, idStore, idStoreDescriptor, idStoreIdent, storeIdent, idIdentType));
		}

		/// <summary>
		/// These registered property infos back the read-only properties below. Each lambda names
		/// the property that the info belongs to.
		/// </summary>
		private static IPropertyInfo<int> IDFlowStoreProperty = RegisterProperty<int>(p => p.IDFlowStore);
		private static IPropertyInfo<int> IDContactLocationProperty = RegisterProperty<int>(p => p.IDContactLocation);
		private static IPropertyInfo<decimal> AmountProperty = RegisterProperty<decimal>(p => p.Amount);
		private static IPropertyInfo<decimal> AmountDiffProperty = RegisterProperty<decimal>(p => p.AmountDiff);
		private static IPropertyInfo<int> IDFlowProperty = RegisterProperty<int>(p => p.IDFlow);
		private static IPropertyInfo<int> IDUnitProperty = RegisterProperty<int>(p => p.IDUnit);
		private static IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem);
		private static IPropertyInfo<int> IDStoreProperty = RegisterProperty<int>(p => p.IDStore);
		private static IPropertyInfo<int> IDStoreDescriptorProperty = RegisterProperty<int>(p => p.IDStoreDescriptor);
		private static IPropertyInfo<int> IDStoreIdentProperty = RegisterProperty<int>(p => p.IDStoreIdent);
		private static IPropertyInfo<string> StoreIdentProperty = RegisterProperty<string>(p => p.StoreIdent);
		private static IPropertyInfo<int> IDIdentTypeProperty = RegisterProperty<int>(p => p.IDIdentType);

		public int IDFlowStore
		{
			get { return base.ReadProperty(IDFlowStoreProperty); }
			private set { base.LoadProperty(IDFlowStoreProperty, value); }
		}
		public int IDContactLocation
		{
			get { return base.ReadProperty(IDContactLocationProperty); }
			private set { base.LoadProperty(IDContactLocationProperty, value); }
		}
		public decimal Amount
		{
			get { return base.ReadProperty(AmountProperty); }
			private set { base.LoadProperty(AmountProperty, value); }
		}
		public decimal AmountDiff
		{
			get { return base.ReadProperty(AmountDiffProperty); }
			private set { base.LoadProperty(AmountDiffProperty, value); }
		}
		public int IDFlow
		{
			get { return base.ReadProperty(IDFlowProperty); }
			private set { base.LoadProperty(IDFlowProperty, value); }
		}
		public int IDUnit
		{
			get { return base.ReadProperty(IDUnitProperty); }
			private set { base.LoadProperty(IDUnitProperty, value); }
		}
		public int IDItem
		{
			get { return base.ReadProperty(IDItemProperty); }
			private set { base.LoadProperty(IDItemProperty, value); }
		}
		public int IDStore
		{
			get { return base.ReadProperty(IDStoreProperty); }
			private set { base.LoadProperty(IDStoreProperty, value); }
		}
		public int IDStoreDescriptor
		{
			get { return base.ReadProperty(IDStoreDescriptorProperty); }
			private set { base.LoadProperty(IDStoreDescriptorProperty, value); }
		}
		public int IDStoreIdent
		{
			get { return base.ReadProperty(IDStoreIdentProperty); }
			private set { base.LoadProperty(IDStoreIdentProperty, value); }
		}
		public string StoreIdent
		{
			get { return base.ReadProperty(StoreIdentProperty); }
			private set { base.LoadProperty(StoreIdentProperty, value); }
		}
		public int IDIdentType
		{
			get { return base.ReadProperty(IDIdentTypeProperty); }
			private set { base.LoadProperty(IDIdentTypeProperty, value); }
		}
		#endregion


		private FlowStoreLocationUpdate()
		{
		}

		/// <summary>
		/// Stores the arguments without checking them. The sentinel values are interpreted only
		/// later, in Execute.
		/// </summary>
		private FlowStoreLocationUpdate(int idFlowStore, int idContactLocation, decimal amount, decimal amountDiff, int idFlow, int idUnit, int idItem, int idStore, int idStoreDescriptor, int idStoreIdent, string storeIdent, int idIdentType)
		{
			this.IDFlowStore = idFlowStore;
			this.IDContactLocation = idContactLocation;
			this.Amount = amount;
			this.AmountDiff = amountDiff;
			this.IDFlow = idFlow;
			this.IDUnit = idUnit;
			this.IDItem = idItem;
			this.IDStore = idStore;
			this.IDStoreDescriptor = idStoreDescriptor;
			this.IDStoreIdent = idStoreIdent;
			this.StoreIdent = storeIdent;
			this.IDIdentType = idIdentType;
		}

		/// <summary>
		/// Deserialization constructor, used when the command is rebuilt from serialized data.
		/// </summary>
		private FlowStoreLocationUpdate(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }

		/// <summary>
		/// The two procedure calls run in a fixed order: pFlow_U first, then
		/// pFlowStoreLocation_IUD, both through the same IPersister.
		/// </summary>
		private void Execute()
		{
			// FlowStoreLocation
			IPersister da = AvalancheX.Services.ServiceProvider.GetService<IPersister>();
			DataMap dm = new DataMap(2);

			dm.Add((DataMapping)"IDFlow", this.IDFlow);
			// Needs a current user whose identity exposes IDUser.
			dm.Add((DataMapping)"IDUser", AvalancheX.ApplicationContext.User.Identity.IDUser);

			da.Execute("pFlow_U", dm);

			// Setting
			dm = new DataMap(8);

			// IDFlowStore and IDContactLocation are always sent, even when they are int.MinValue.
			dm.Add((DataMapping)"IDFlowStore", this.IDFlowStore);
			dm.Add((DataMapping)"IDContactLocation", this.IDContactLocation);
			// decimal.MinValue means "not supplied". For example, with Amount at decimal.MinValue
			// and AmountDiff at 2, only AmountDiff is sent.
			if (this.Amount != decimal.MinValue)
			{
				dm.Add((DataMapping)"Amount", this.Amount);
			}
			if (this.AmountDiff != decimal.MinValue)
			{
				dm.Add((DataMapping)"AmountDiff", this.AmountDiff);
			}
			// IDFlow, IDUnit, IDItem and IDStore are always sent, with no sentinel check.
			dm.Add((DataMapping)"IDFlow", this.IDFlow);
			dm.Add((DataMapping)"IDUnit", this.IDUnit);
			dm.Add((DataMapping)"IDItem", this.IDItem);
			dm.Add((DataMapping)"IDStore", this.IDStore);
			// The optional ids use int.MinValue as "not supplied" and are then left out of the
			// map.
			if (this.IDStoreDescriptor != int.MinValue)
			{
				dm.Add((DataMapping)"IDStoreDescriptor", this.IDStoreDescriptor);
			}
			if (this.IDStoreIdent != int.MinValue)
			{
				dm.Add((DataMapping)"IDStoreIdent", this.IDStoreIdent);
			}
			// A null or empty StoreIdent is left out rather than sent as an empty value.
			if (!string.IsNullOrEmpty(this.StoreIdent))
			{
				dm.Add((DataMapping)"StoreIdent", this.StoreIdent);
			}
			if (this.IDIdentType != int.MinValue)
			{
				dm.Add((DataMapping)"IDIdentType", this.IDIdentType);
			}

			da.Execute("pFlowStoreLocation_IUD", dm);
		}

		#region Data Access
		/// <summary>
		/// Framework hook that runs the private Execute where DataPortal carries out the command.
		/// </summary>
		protected override void DataPortalExecute()
		{
			this.Execute();
		}
		#endregion
	}
}
