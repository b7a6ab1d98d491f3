/*
 * Holds a lookup list of owner entries, each carrying a country, language and currency id, and
 * finds them by owner id. Each static GetID method takes the list registered as
 * "ContactOwnerInfoDialX" from ToolSupport.GetDial, looks for the first entry whose ID matches,
 * and returns int.MinValue when none does. Get(code) loads the list in process on the server or
 * through the DataPortal elsewhere. GetGetChildMethod hands each data row to
 * ContactOwnerInfoEntry.Get.
 */
using System;
using System.Linq;
using AvalancheX;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Business;
using AvalancheX.Services;
using AvalancheX.Transport.Client;
using AvalancheX.Tools;

namespace VELVITO.Library.Contact
{
	#region Declaration

	[Serializable]
	public class ContactOwnerInfoEntry : DialEntryBase<ContactOwnerInfoEntry>
	{
		#region Fields

		/// <summary>
		/// These properties have no setters. Their values come only from the DataMap passed to the
		/// base constructor.
		/// </summary>
		private static readonly FieldManager.IPropertyInfo<int> IDCountryProperty = RegisterProperty<int>(p => p.IDCountry);
		public int IDCountry
		{
			get { return ReadProperty(IDCountryProperty); }
		}

		private static readonly FieldManager.IPropertyInfo<int> IDLanguageProperty = RegisterProperty<int>(p => p.IDLanguage);
		public int IDLanguage
		{
			get { return ReadProperty(IDLanguageProperty); }
		}

		private static readonly FieldManager.IPropertyInfo<int> IDCurrencyProperty = RegisterProperty<int>(p => p.IDCurrency);
		public int IDCurrency
		{
			get { return ReadProperty(IDCurrencyProperty); }
		}

		#endregion

		#region Factory Methods

		internal static ContactOwnerInfoEntry New()
		{
			return new ContactOwnerInfoEntry();
		}

		internal static ContactOwnerInfoEntry Get(DataMap map)
		{
			return new ContactOwnerInfoEntry(map);
		}

		#endregion

		#region Constructor

		private ContactOwnerInfoEntry() { }

		private ContactOwnerInfoEntry(DataMap map) : base(map) { }

		private ContactOwnerInfoEntry(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

		#endregion
	}

	#endregion

	[Serializable]
	public class ContactOwnerInfoDial : DialBase<ContactOwnerInfoDial, ContactOwnerInfoEntry>
	{
		/// <summary>
		/// Returns int.MinValue when no entry has the given ID. For example, asking for an owner id
		/// that is not in the list gives int.MinValue rather than an exception. The cast expects
		/// the registered list to be a ContactOwnerInfoDial.
		/// </summary>
		public static int GetIDCountry(int idOwner)
		{
			var dial = ((ContactOwnerInfoDial)ToolSupport.GetDial("ContactOwnerInfoDialX"));
			return dial.FirstOrDefault(p => p.ID == idOwner)?.IDCountry ?? int.MinValue;
		}

		public static int GetIDLanguage(int idOwner)
		{
			var dial = ((ContactOwnerInfoDial)ToolSupport.GetDial("ContactOwnerInfoDialX"));
			return dial.FirstOrDefault(p => p.ID == idOwner)?.IDLanguage ?? int.MinValue;
		}

		public static int GetIDCurrency(int idOwner)
		{
			var dial = ((ContactOwnerInfoDial)ToolSupport.GetDial("ContactOwnerInfoDialX"));
			return dial.FirstOrDefault(p => p.ID == idOwner)?.IDCurrency ?? int.MinValue;
		}

		#region Factory Methods		

		/// <summary>
		/// The new entry is added to this list before it is returned, so callers get an entry that
		/// is already part of it.
		/// </summary>
		public override IDialEntry GetNewEntry()
		{
			var entry = ContactOwnerInfoEntry.New();
			this.Add(entry);
			return entry;
		}

		/// <summary>
		/// On the server the list fetches itself directly. Elsewhere the same code is wrapped in a
		/// Criteria and passed to the DataPortal.
		/// </summary>
		public static ContactOwnerInfoDial Get(string code)
		{
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				var dial = new ContactOwnerInfoDial();
				dial.Fetch(new Criteria(code));
				return dial;
			}
			else

				return AvalancheX.Transport.Client.DataPortal.Fetch<ContactOwnerInfoDial>(new Criteria(code));
		}

		#endregion

		#region Constructor

		protected ContactOwnerInfoDial() { }

		private ContactOwnerInfoDial(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{

		}

		#endregion

		/// <summary>
		/// Used when rows are loaded to build each entry from its DataMap through the private map
		/// constructor.
		/// </summary>
		protected override Func<DataMap, ContactOwnerInfoEntry> GetGetChildMethod()
		{
			return ContactOwnerInfoEntry.Get;
		}
	}
}
