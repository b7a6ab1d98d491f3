/*
 * Represents one contact role on a document: a document ID, a role type and the contact assigned
 * to it, with the contact's object type, name and icon kept alongside. Setting IDContact looks up
 * the contact's object type through container dials. The Contact property then loads a company or
 * person object for that type on first read. Two validation rules check that an obligatory role
 * has a contact and that the supplier and mediator roles in the parent collection do not share a
 * contact, rechecking the counterpart role as well. Update and DeleteSelf call
 * pDocContactRole_IUD, while the Batch variants only reset the object's new or old state.
 */
namespace VELVITO.Library.Doc
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using AvalancheX;
	using AvalancheX.Business;
	using AvalancheX.Business.ObjectLogging;
	using AvalancheX.Components;
	using AvalancheX.Data;
	using AvalancheX.Services;
	using AvalancheX.Validation;
	using VELVITO.Library.Core;

	[Serializable]
	public sealed class DocContactRole : BusinessBase<DocContactRole>, ILogChange
	{
		#region Fields
		private static AvalancheX.Business.FieldManager.IPropertyInfo<Int32> IDDocProperty = RegisterProperty<Int32>( p => p.IDDoc);			
		public Int32 IDDoc
		{
			get
			{
				return ReadProperty(IDDocProperty);
			}
			internal set
			{
				LoadProperty( IDDocProperty, value );
			}
		}

		private static AvalancheX.Business.FieldManager.IPropertyInfo<Int32> IDDocContactRoleTypeProperty = RegisterProperty<Int32>( p => p.IDDocContactRoleType, BRATEREX.Library.Properties.Resources.DocContactRole_IDDocContactRoleType);			
		public Int32 IDDocContactRoleType
		{
			get
			{
				return ReadProperty(IDDocContactRoleTypeProperty);
			}
		}

		/// <summary>
		/// Carries LogHistory metadata built from the DOCCONTACTROLE name, the IDDoc property and
		/// the role type paired with the DocContactRoleTypeX dial name.
		/// </summary>
		private static AvalancheX.Business.FieldManager.IPropertyInfo<Int32> IDContactProperty = RegisterProperty<Int32>( p => p.IDContact, new FieldManager.IPropertyMetadata[] { new LogHistory( "DOCCONTACTROLE", IDDocProperty, (IDDocContactRoleTypeProperty, "DocContactRoleTypeX") ) } );			
		public Int32 IDContact
		{
			get
			{
				return ReadProperty(IDContactProperty);
			}
			set
			{
				// Clears the cached Contact so the getter reloads it for the new ID.
				LoadProperty(ContactProperty, null);

				// Int32.MinValue means no contact, so the object type is set to the same marker.
				if (value == Int32.MinValue)
				{
					LoadProperty(IDContactObjectTypeProperty, Int32.MinValue);
				}
				else
				{
					// The anonymous partner's type code comes from the PartnerAnonymousX dial, and
					// any other ID asks ContactTypeCommand. The code is then mapped to an object
					// type ID through the ObjectContactTypeX dial.
					var contactTypeCode = value == CoreModule.PartnerIDAnonymous ? ( (VELVITO.Library.Contact.PartnerAnonymousEntry)this.GetContainerDial("PartnerAnonymousX").GetEntry( "ID", CoreModule.PartnerIDAnonymous )).ContactTypeCode : ContactTypeCommand.Execute( value );
					LoadProperty( IDContactObjectTypeProperty, (Int32)this.GetContainerDial("ObjectContactTypeX").GetEntry("Code", contactTypeCode).Value );

				}
				// The object type is already loaded at this point, so anything reacting to the
				// IDContact change sees the matching type.
				SetProperty(IDContactProperty, value);
				
				// Contact has no setter here, so its change is raised by hand.
				OnPropertyChanged("Contact");
			}
		}

		/// <summary>
		/// Unlike the IDContact setter, this takes the object type from the caller instead of
		/// looking it up, and it also sets the name.
		/// </summary>
		public void SetContact( Int32 idContact, Int32 idContactType, String contactName = "" )
		{
			LoadProperty(IDContactObjectTypeProperty, idContactType);
			LoadProperty(ContactProperty, null);
			SetProperty(ContactNameProperty, contactName);
			SetProperty(IDContactProperty, idContact);
				
			OnPropertyChanged("Contact");
		
		}

		/// <summary>
		/// The Insert(false) and Update(false) metadata keep this and the similar display fields
		/// below out of inserts and updates.
		/// </summary>
		private static AvalancheX.Business.FieldManager.IPropertyInfo<Int32> IDContactObjectTypeProperty = RegisterProperty<Int32>( p => p.IDContactObjectType, new FieldManager.IPropertyMetadata[] { new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false) } );			
		public Int32 IDContactObjectType
		{
			get
			{
				return ReadProperty(IDContactObjectTypeProperty);
			}
		}

		private static AvalancheX.Business.FieldManager.IPropertyInfo<String> DocContactRoleTypeIconProperty = RegisterProperty<String>( p => p.DocContactRoleTypeIcon, new FieldManager.IPropertyMetadata[] { new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false) } );			
		public String DocContactRoleTypeIcon
		{
			get
			{
				return ReadProperty(DocContactRoleTypeIconProperty);
			}
		}

		private static AvalancheX.Business.FieldManager.IPropertyInfo<String> ContactNameProperty = RegisterProperty<String>( p => p.ContactName, BRATEREX.Library.Properties.Resources.DocContactRole_ContactName, new FieldManager.IPropertyMetadata[] { new FieldManager.PropertyMetadata.Insert(false), new FieldManager.PropertyMetadata.Update(false) } );			
		public String ContactName
		{
			get
			{
				return ReadProperty(ContactNameProperty);
			}
			set
			{
				SetProperty(ContactNameProperty, value);
			}
		}

		/// <summary>
		/// Also Fetch(false), so it is never read from data and is only set through the internal
		/// setter.
		/// </summary>
		private static AvalancheX.Business.FieldManager.IPropertyInfo<Boolean> IsObligatoryProperty = RegisterProperty<Boolean>( p => p.IsObligatory, new FieldManager.IPropertyMetadata[] { new FieldManager.PropertyMetadata.Fetch(false), new FieldManager.PropertyMetadata.Insert( false ), new FieldManager.PropertyMetadata.Update(false) } );			
		public Boolean IsObligatory
		{
			get
			{
				return ReadProperty(IsObligatoryProperty);
			}
			internal set
			{
				LoadProperty( IsObligatoryProperty, value );
			}
		}

		private static AvalancheX.Business.FieldManager.IPropertyInfo<Contact> ContactProperty = RegisterProperty<Contact>( p => p.Contact );			
		public Contact Contact
		{
			get
			{
				// Loaded on first read. For an object type other than company or person, including
				// Int32.MinValue, nothing is loaded.
				if (!FieldManager.FieldExists(ContactProperty) || ReadProperty(ContactProperty) == null)
				{
					switch (IDContactObjectType)
					{
						case (int)Core.ObjectTypes.ContactCompany:
							LoadProperty(ContactProperty, ContactCompany.Get(IDContact));
							break;
						case (int)Core.ObjectTypes.ContactPerson:
							LoadProperty(ContactProperty, ContactPerson.Get(IDContact));
							break;
					}
				}
				return ReadProperty(ContactProperty);
			}
		}

		public LogType LogType => LogType.Object;

		#endregion
		#region Methods

		#region Rules

		protected override void AddBusinessRules()
		{
			// Both rules are attached to IDContact, with priorities 0 and 1.
			ValidationRules.AddRule(ValidateIDContactIsNotEmptyWhenObligatory, new RuleArgs(IDContactProperty), 0);
			ValidationRules.AddRule(MediatorNotEqualsSupplier, new RuleArgs(IDContactProperty), 1);
		}

		private static RuleResult ValidateIDContactIsNotEmptyWhenObligatory(object target, RuleArgs e)
		{
			var docContactRole = target as DocContactRole;
			
			// Passes when the role is not obligatory or when its contact is something other than
			// Int32.MinValue.
			bool ok = !docContactRole.IsObligatory || docContactRole.IDContact != int.MinValue;
				
			if (!ok)
			{
				return RuleResult.Failure(BRATEREX.Library.Properties.Resources.DocContactRole_ObligatoryErrorText);
			}
			
			return ok;
		}

		private static RuleResult MediatorNotEqualsSupplier(object target, RuleArgs e)
		{
			var ok = true;
			DocContactRole docPartnerBase = (DocContactRole)target;

			var idDocContactRoleType = docPartnerBase.ReadProperty(IDDocContactRoleTypeProperty);
			var businessCollection = (docPartnerBase.Parent as DocContactRoleCollection);
			// Rule checking on this role is switched off while the counterpart's rules run,
			// because that run applies this same rule to the counterpart, which comes back to
			// rechecking this role.
			docPartnerBase.ValidationRules.SuppressRuleChecking = true;

			if (businessCollection != null)
			{
				// Only supplier and mediator roles take part; a supplier looks up the mediator
				// role in the same collection, and a mediator looks up the supplier.
				if (idDocContactRoleType == VELVITO.Library.Doc.IDDocContactRoleType.Supplier || idDocContactRoleType == VELVITO.Library.Doc.IDDocContactRoleType.Mediator)
				{
					var matchIDDocContactRoleType = idDocContactRoleType == VELVITO.Library.Doc.IDDocContactRoleType.Supplier ? VELVITO.Library.Doc.IDDocContactRoleType.Mediator : VELVITO.Library.Doc.IDDocContactRoleType.Supplier;

					var counterpartRole = businessCollection.FirstOrDefault(i => i.IDDocContactRoleType == matchIDDocContactRoleType);
					if (counterpartRole != null)
					{
						// The counterpart's IDContact rules are rerun. A property change is raised
						// for it only when its broken state flipped, for example when it was
						// broken before and is valid after.
						var hadErrorBefore = counterpartRole.ValidationRules.GetBrokenRules().Any(i => i.Property == IDContactProperty.Name);
						counterpartRole.ValidationRules.CheckRules(IDContactProperty);
						var hasErrorAfter = counterpartRole.ValidationRules.GetBrokenRules().Any(i => i.Property == IDContactProperty.Name);
						if (!hadErrorBefore.Equals(hasErrorAfter))
							counterpartRole.OnPropertyChanged(IDContactProperty.Name);

						// Two empty contacts (Int32.MinValue) do not count as equal; only the same
						// real contact fails, for example supplier 42 with mediator 42.
						if (docPartnerBase.IDContact != int.MinValue && docPartnerBase.IDContact == counterpartRole.IDContact)
						{
							ok = false;
						}
					}
				}
			}

			// Rule checking is switched back on before the result is returned, on both the passing
			// and the failing path.
			docPartnerBase.ValidationRules.SuppressRuleChecking = false;
			if (!ok)
				return RuleResult.Failure(BRATEREX.Library.Properties.Resources.DocContactRole_MediatorNotEqualsSupplierRule);
			return ok;
		}
		#endregion
		#region Factory Methods
		internal static DocContactRole Get(DataMap map)
		{
			return new DocContactRole( map );
		}

		internal static DocContactRole Get(Int32 idDoc, Int32 idDocContactRoleType)
		{
			// The role type's icon comes from the DocContactRoleTypeX dial; GetAsync does the same
			// after loading the dial asynchronously.
			var dialEntry = ToolSupport.GetDial("DocContactRoleTypeX").GetEntry("ID", idDocContactRoleType) as AvalancheX.Tools.DialEntry;
			return new DocContactRole( idDoc, idDocContactRoleType, dialEntry.Icon );
		}
				
		internal static DocContactRole New(Int32 idDoc, Int32 idDocContactRoleType, String docContactRoleTypeIcon, Int32 idContact, Int32 idContactObjectType)
		{
			return new DocContactRole( idDoc, idDocContactRoleType, docContactRoleTypeIcon, idContact, idContactObjectType );
		}

		internal async static Task<DocContactRole> GetAsync(Int32 idDoc, Int32 idDocContactRoleType)
		{
			var dial = await ToolSupport.GetDialAsync("DocContactRoleTypeX");
			var dialEntry = (AvalancheX.Tools.DialEntry)dial.GetEntry("ID", idDocContactRoleType);
			
			return new DocContactRole(idDoc, idDocContactRoleType, dialEntry.Icon);
		}
		#endregion
		#endregion

		#region Constructors
		private DocContactRole(DataMap map)
		{
			Fetch(map);
		}

		private DocContactRole() { } //prevent direct creation

		/// <summary>
		/// Builds an empty role with contact and object type set to Int32.MinValue and an empty
		/// name, and MarkOld keeps it from being treated as new.
		/// </summary>
		private DocContactRole(Int32 idDoc, Int32 idDocContactRoleType, String docContactRoleTypeIcon)
			: this()
		{
			LoadProperty(IDDocProperty, idDoc);
			LoadProperty(IDDocContactRoleTypeProperty, idDocContactRoleType);
			LoadProperty(DocContactRoleTypeIconProperty, docContactRoleTypeIcon);
			LoadProperty(IDContactProperty, Int32.MinValue);
			LoadProperty(IDContactObjectTypeProperty, Int32.MinValue);
			LoadProperty(ContactNameProperty, String.Empty);

			MarkOld();
		}

		/// <summary>
		/// Unlike the empty-role constructor, this one does not call MarkOld.
		/// </summary>
		private DocContactRole(Int32 idDoc, Int32 idDocContactRoleType, String docContactRoleTypeIcon, Int32 idContact, Int32 idContactObjectType)
			: this()
		{
			LoadProperty(IDDocProperty, idDoc);
			LoadProperty(IDDocContactRoleTypeProperty, idDocContactRoleType);
			LoadProperty(DocContactRoleTypeIconProperty, docContactRoleTypeIcon);
			LoadProperty(IDContactProperty, idContact);
			LoadProperty(IDContactObjectTypeProperty, idContactObjectType);
			LoadProperty(ContactNameProperty, String.Empty);
		}

		private DocContactRole(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		#endregion


		#region Data Access
		private void Fetch(DataMap map)
		{
			FetchValues(map);
			MarkOld();
		}

		internal void Update()
		{
			// Nothing is written when the object is clean. When it is dirty, only its own changes
			// go to pDocContactRole_IUD, with -1 as the second argument.
			if (!IsDirty)
				return;
			
			if (IsSelfDirty)
				base.Update("pDocContactRole_IUD", -1);
			
			// Marked old even when only children were dirty, so a repeated Update writes nothing.
			MarkOld();
		}
		
		internal void UpdateBatch()
		{
			MarkOld();
		}
		
		internal void DeleteSelf()
		{ 
			// Returns without deleting when the object is new or unchanged.
			if (!IsDirty || IsNew)
				return;

			var persister = ServiceProvider.GetService<IPersister>();
			
			// Only the document ID and the role type are passed to the procedure.
			var map = new DataMap( 3 ) { { "IDDoc", IDDoc }, { "IDDocContactRoleType", IDDocContactRoleType } };
			persister.Execute( "pDocContactRole_IUD", map );
			// Marked new after the delete, so the object no longer counts as stored.
			MarkNew();
		}

		/// <summary>
		/// Only resets the state and does not call the persister.
		/// </summary>
		internal void DeleteSelfBatch()
		{
			MarkNew();
		}
		#endregion
	}
}
