/*
 * Represents one selectable link between an item, a contact and an attribute, with display names
 * and an icon read alongside. Only the internal Get creates instances, from a DataMap already
 * loaded elsewhere; Fetch copies the values and marks the object as existing. Selected is the only
 * field the caller can set. Update sends own changes through one named call and then marks the
 * object clean.
 */
using System;


using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Data;
using AvalancheX.Security;
using AvalancheX.Business.FieldManager;
using static AvalancheX.Business.FieldManager.PropertyMetadata;
using AvalancheX.Validation;
using AvalancheX.Transport.Client;
using AvalancheX.Business;


namespace VELVITO.Library.Item
{
	[Serializable]
	public sealed class ItemNet :
		BusinessBase<ItemNet>
	{
		#region Business properties and methods

		#region Attribute

		private static readonly IPropertyInfo<int> IDItemProperty = RegisterProperty<int>(p => p.IDItem, new Key());
		public int IDItem
		{
			get { return ReadProperty<int>(IDItemProperty); }
			internal set { SetProperty(IDItemProperty, value); }
		}

		private static readonly IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact, BRATEREX.Library.Properties.Resources.ItemNet_IDContact, new Key());
		public int IDContact
		{
			get { return ReadProperty<int>(IDContactProperty); }
		}

		/// <summary>
		/// Excluded from insert and update, so the name only comes in through fetching.
		/// </summary>
		private static readonly IPropertyInfo<string> NetNameProperty = RegisterProperty<string>(p => p.NetName, BRATEREX.Library.Properties.Resources.ItemNet_IDContact, new Insert(false), new Update(false));
		public string NetName
		{
			get { return ReadProperty<string>(NetNameProperty); }
		}

		private static readonly IPropertyInfo<int> IDAttributeProperty = RegisterProperty<int>(p => p.IDAttribute, new Key());
		public int IDAttribute
		{
			get { return ReadProperty<int>(IDAttributeProperty); }
		}

		private static readonly IPropertyInfo<string> AttributeNameProperty = RegisterProperty<string>(p => p.AttributeName, new Insert(false), new Update(false));
		public string AttributeName
		{
			get { return ReadProperty<string>(AttributeNameProperty); }
		}

		private static readonly IPropertyInfo<string> AttributeIconProperty = RegisterProperty<string>(p => p.AttributeIcon, new Insert(false), new Update(false));
		public string AttributeIcon
		{
			get { return ReadProperty<string>(AttributeIconProperty); }
		}

		private static readonly IPropertyInfo<bool> SelectedProperty = RegisterProperty<bool>(p => p.Selected);
		public bool Selected
		{
			get { return ReadProperty<bool>(SelectedProperty); }
			set { SetProperty(SelectedProperty, value); }
		}

		/// <summary>
		/// Excluded from fetch, insert and update, so Handled lives only in memory and starts at
		/// its default on every fetch.
		/// </summary>
		private static readonly IPropertyInfo<bool> HandledProperty = RegisterProperty<bool>(p => p.Handled, new Fetch(false), new Insert(false), new Update(false));
		public bool Handled
		{
			get { return ReadProperty<bool>(HandledProperty); }
			set { SetProperty(HandledProperty, value); }
		}

		#endregion

		#region BusinessRules

		protected override void AddBusinessRules()
		{

			// All three keys are required before the object counts as valid.
			ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDItemProperty));
			ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDContactProperty));
			ValidationRules.AddRule(CommonRules.ValueRequired<int>, new RuleArgs(IDAttributeProperty));
		}
		#endregion
		#region Factory Methods

		/// <summary>
		/// Internal, so only code in this library builds these objects from rows it has already
		/// read.
		/// </summary>
		internal static ItemNet Get(DataMap map)
		{
			return new ItemNet(map);
		}
		#endregion
		#region Constructors

		private ItemNet(SerializationInfo info, StreamingContext context) : base(info, context)
		{

		}

		private ItemNet(DataMap map)
		{
			Fetch(map);
		}

		private ItemNet() { /* Require use of factory methods */ }
		#endregion
		#region Methods

		private void Fetch(DataMap map)
		{
			FetchValues(map);
			MarkOld();
		}

		/// <summary>
		/// No output parameters are read back, because all keys are already known from the fetched
		/// row.
		/// </summary>
		internal void Update()
		{

			if (this.IsDirty == false) return;
			if (this.IsSelfDirty)
			{
				// update child object.
				this.Update("pItemNet_ID");
			}
			MarkOld();
		}
		#endregion

		#endregion
	}
}
