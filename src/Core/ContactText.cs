/*
 * Represents one text of a contact for a given text type, and changes to Text are recorded in
 * history. Instances come only from internal factories. They are built either from a DataMap row
 * or as a blank entry for a contact and type, whose type name and icon come from the
 * "ContactTextTypeX" dial or from the caller. Update writes the entry through a stored procedure
 * when it is dirty and then marks it old.
 */
using System;

using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business.ObjectLogging;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Services;
using AvalancheX.Tools;


namespace VELVITO.Library.Core
{
	[Serializable()]
	public sealed class ContactText : AvalancheX.BusinessBase<ContactText>, ILogChange
	{
		private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
		/// <summary>
		/// The internal setter uses LoadProperty, so assigning the owning contact does not mark the
		/// entry dirty.
		/// </summary>
		public int IDContact { get { return ReadProperty(IDContactProperty); } internal set { LoadProperty(IDContactProperty, value); } }
		private static IPropertyInfo<int> IDTextTypeProperty = RegisterProperty<int>(p => p.IDTextType);
		public int IDTextType { get { return ReadProperty(IDTextTypeProperty); } set { SetProperty(IDTextTypeProperty, value); } }
		/// <summary>
		/// Text carries LogHistory metadata under "CONTACTTEXT", keyed by IDContact and with
		/// IDTextType attached against the "ContactTextTypeX" dial.
		/// </summary>
		private static IPropertyInfo<string> TextProperty = RegisterProperty<string>(p => p.Text, new LogHistory("CONTACTTEXT", IDContactProperty, new[] { ((IPropertyInfo)IDTextTypeProperty, "ContactTextTypeX") }));
		public string Text { get { return ReadProperty(TextProperty); } set { SetProperty(TextProperty, value); } }
		/// <summary>
		/// Name and icon are excluded from Insert and Update; they describe the text type only for
		/// display.
		/// </summary>
		private static IPropertyInfo<string> TextTypeNameProperty = RegisterProperty<string>(p => p.TextTypeName, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		public string TextTypeName { get { return ReadProperty(TextTypeNameProperty); } set { SetProperty(TextTypeNameProperty, value); } }
		private static IPropertyInfo<string> TextTypeIconProperty = RegisterProperty<string>(p => p.TextTypeIcon, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		public string TextTypeIcon { get { return ReadProperty(TextTypeIconProperty); } set { SetProperty(TextTypeIconProperty, value); } }

		#region System
		/// <summary>
		/// Fixed to History, which picks the change-log kind for the ILogChange interface.
		/// </summary>
		public LogType LogType { get { return LogType.History; } }
		#endregion System

		[Serializable()]
		private sealed class Criteria : AvalancheX.CriteriaBase<Criteria>
		{
			#region Parameters
			private static IPropertyInfo<int> IDContactProperty = RegisterProperty<int>(p => p.IDContact);
			public int IDContact { get { return ReadProperty(IDContactProperty); } private set { LoadProperty(IDContactProperty, value); } }
			private static IPropertyInfo<int> IDTextTypeProperty = RegisterProperty<int>(p => p.IDTextType);
			public int IDTextType { get { return ReadProperty(IDTextTypeProperty); } private set { LoadProperty(IDTextTypeProperty, value); } }
			#endregion Parameters

			#region Constructor
			public Criteria(int idContact, int idTextType) { IDContact = idContact; IDTextType = idTextType; }
			#pragma warning disable 1062
			private Criteria(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
			#pragma warning restore 1062
			#endregion Constructor
		}

		#region Factory Methods

		internal static ContactText Get(DataMap map) { return new ContactText(map); }
		internal static ContactText Get(int idContact, int idTextType) { return new ContactText(idContact, idTextType); }
		internal static ContactText Get(int idContact, int idTextType, string textTypeName, string textTypeIcon) { return new ContactText(idContact, idTextType, textTypeName, textTypeIcon); }

		#endregion Factory Methods

		#region Load Knowledge

		private ContactText(DataMap map) { Fetch(map); }
		private ContactText() { }
		#pragma warning disable 1062
		private ContactText(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		#pragma warning restore 1062

		/// <summary>
		/// Name and icon come from the dial entry whose ID equals idTextType. Text starts empty,
		/// and MarkOld makes the blank entry count as existing, so it stays clean until a property
		/// is set.
		/// </summary>
		private ContactText(int idContact, int idTextType) : this()
		{
			LoadProperty(IDContactProperty, idContact);
			LoadProperty(IDTextTypeProperty, idTextType);
			var dialEntry = ToolSupport.GetDial("ContactTextTypeX").GetEntry("ID", idTextType) as DialEntry;
			LoadProperty(TextTypeNameProperty, dialEntry.Name);
			LoadProperty(TextTypeIconProperty, dialEntry.Icon);
			LoadProperty(TextProperty, string.Empty);
			this.MarkOld();
		}
		/// <summary>
		/// Same as the dial-based constructor, but the caller supplies the name and icon, so no
		/// dial lookup is made.
		/// </summary>
		private ContactText(int idContact, int idTextType, string textTypeName, string textTypeIcon) : this()
		{
			LoadProperty(IDContactProperty, idContact);
			LoadProperty(IDTextTypeProperty, idTextType);
			LoadProperty(TextTypeNameProperty, textTypeName);
			LoadProperty(TextTypeIconProperty, textTypeIcon);
			LoadProperty(TextProperty, string.Empty);
			this.MarkOld();
		}

		protected override void AddBusinessRules() { }

		#endregion Load Knowledge

		#region Fetch
		/// <summary>
		/// Values are copied from the row map and the entry is marked as existing and clean.
		/// </summary>
		private void Fetch(DataMap map)
		{
			this.FetchValues(map);
			this.MarkOld();
		}
		#endregion Fetch

		#region Update

		/// <summary>
		/// MarkOld after the write means a second call does nothing until something changes again.
		/// </summary>
		internal void Update()
		{
			if (IsDirty)
			{
				base.Update("pContactText_IUD");
				this.MarkOld();
			}
		}

		#endregion Update
	}
}
