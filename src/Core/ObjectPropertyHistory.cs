/*
 * Read-only history entry for one changed property of an object, built from a single DataMap row.
 * Fetch loads the row's values. When the property type is 1 and a source dial is named, it
 * replaces the value descriptions with the dial's display text, then marks the entry old. For
 * property type 3, the value and its description hold "||"-separated lists, and the link
 * properties pair them by position. VersionDescription formats the version, time and user, padding
 * the version to the widest version in the parent collection so the entries line up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Components;
using AvalancheX.Data;
using AvalancheX.Tools;
using AvalancheX.Transport.Client;
using VECTON.Library.Properties;

namespace VELVITO.Library.Core
{
	[Serializable]
	public sealed class ObjectPropertyHistory : BusinessBase<ObjectPropertyHistory>
	{
		#region BusinessMethods

		/// <summary>
		/// Registered with key metadata, marking this id as the identifying field of the history
		/// row.
		/// </summary>
		private static IPropertyInfo<int> IDObjectHistoryProperty = RegisterProperty<int>(p => p.IDObjectHistory, new PropertyMetadata.Key());

		public int IDObjectHistory => ReadProperty(IDObjectHistoryProperty);

		private static IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);

		public int IDObject => ReadProperty(IDObjectProperty);

		private static IPropertyInfo<int> VersionProperty = RegisterProperty<int>(p => p.Version, Resources.ObjectPropertyHistory_Version);

		public int Version => ReadProperty(VersionProperty);

		private static IPropertyInfo<DateTime> ChangeTimeProperty = RegisterProperty<DateTime>(p => p.ChangeTime, Resources.ObjectPropertyHistory_ChangeTime);

		public DateTime ChangeTime => ReadProperty(ChangeTimeProperty);

		private static IPropertyInfo<int> IDUserChangeProperty = RegisterProperty<int>(p => p.IDUserChange, Resources.ObjectPropertyHistory_IDUserChange);

		public int IDUserChange => ReadProperty(IDUserChangeProperty);

		private static IPropertyInfo<int> IDObjectPropertyTypeProperty = RegisterProperty<int>(p => p.IDObjectPropertyType, Resources.ObjectPropertyHistory_IDObjectPropertyType);

		public int IDObjectPropertyType => ReadProperty(IDObjectPropertyTypeProperty);

		private static IPropertyInfo<string> ObjectPropertyNameProperty = RegisterProperty<string>(p => p.ObjectPropertyName, Resources.ObjectPropertyHistory_ObjectPropertyName);

		public string ObjectPropertyName => ReadProperty(ObjectPropertyNameProperty);

		private static IPropertyInfo<string> ObjectPropertyCategoryNameProperty = RegisterProperty<string>(p => p.ObjectPropertyCategoryName, Resources.ObjectPropertyHistory_ObjectPropertyCategoryName);

		public string ObjectPropertyCategoryName => ReadProperty(ObjectPropertyCategoryNameProperty);

		/// <summary>
		/// Kept private. Fetch reads it only as the name of the dial used to resolve type-1 values
		/// into display text.
		/// </summary>
		private static IPropertyInfo<string> ObjectPropertySourceProperty = RegisterProperty<string>(p => p.ObjectPropertySource);

		private string ObjectPropertySource => ReadProperty(ObjectPropertySourceProperty);

		private static IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value, Resources.ObjectPropertyHistory_Value);

		public string Value => ReadProperty(ValueProperty);

		/// <summary>
		/// Shares the Value label. For type-1 properties with a source, Fetch overwrites whatever
		/// the row supplied with the dial's display text.
		/// </summary>
		private static IPropertyInfo<string> ValueDescriptionProperty = RegisterProperty<string>(p => p.ValueDescription, Resources.ObjectPropertyHistory_Value);

		public string ValueDescription => ReadProperty(ValueDescriptionProperty);

		/// <summary>
		/// For type 3, Value and ValueDescription are split on "||" and paired by index. For
		/// example, "12||15" with "A||B" gives (12, A) and (15, B). If the two lists have different
		/// lengths the result is empty, and other property types also give an empty list. With type
		/// 3, a null Value or ValueDescription throws when Split is called.
		/// </summary>
		public List<Tuple<string, string>> ObjectValueLinks
		{
			get
			{
				var result = new List<Tuple<string, string>>();

				if (IDObjectPropertyType == 3)
				{
					var dataObjectsLinks = Value.Split(new[] {"||"}, StringSplitOptions.None);
					var dataObjectsLinksDescription = ValueDescription.Split(new[] {"||"}, StringSplitOptions.None);

					if (dataObjectsLinks.Length == dataObjectsLinksDescription.Length)
						for (var i = 0; i < dataObjectsLinks.Length; i++)
							result.Add(new Tuple<string, string>(dataObjectsLinks[i], dataObjectsLinksDescription[i]));
				}

				return result;
			}
		}

		private static IPropertyInfo<string> OldValueProperty = RegisterProperty<string>(p => p.OldValue, Resources.ObjectPropertyHistory_OldValue);

		public string OldValue => ReadProperty(OldValueProperty);

		private static IPropertyInfo<string> OldValueDescriptionProperty = RegisterProperty<string>(p => p.OldValueDescription, Resources.ObjectPropertyHistory_OldValue);

		public string OldValueDescription => ReadProperty(OldValueDescriptionProperty);

		public List<Tuple<string, string>> ObjectOldValueLinks
		{
			get
			{
				var result = new List<Tuple<string, string>>();

				if (IDObjectPropertyType == 3 && OldValue != null)
				{
					// Same "||" pairing as ObjectValueLinks, but for the previous value; an empty
					// list is returned when OldValue is null, and it throws when OldValueDescription is null.
					var dataObjectsLinks = OldValue.Split(new[] { "||" }, StringSplitOptions.None);
					var dataObjectsLinksDescription = OldValueDescription.Split(new[] { "||" }, StringSplitOptions.None);

					if (dataObjectsLinks.Length == dataObjectsLinksDescription.Length)
						for (var i = 0; i < dataObjectsLinks.Length; i++)
							result.Add(new Tuple<string, string>(dataObjectsLinks[i], dataObjectsLinksDescription[i]));
				}

				return result;
			}
		}

		public string VersionDescription
		{
			get
			{
				// The user name is left empty when the user id has no entry in the dial.
				var changeUser = (string) ToolSupport.GetDial("ContactUserFullDial").GetEntry("ID", IDUserChange)?.GetPropertyValue("Name");
				// Width of the largest version in the parent collection. For example, with
				// versions 3 and 12 the width is 2, so version 3 prints as "03". Without such a
				// parent the width is 0 and no padding is added.
				var maxPadding = Parent is ObjectPropertyHistoryCollection ? ((ObjectPropertyHistoryCollection) Parent).Max(o => o.Version).ToString().Length : 0;

				// ChangeTime is formatted with the current culture, so the text differs between
				// locales.
				return string.Format("{0}; {1}; {2}", Version.ToString().PadLeft(maxPadding, '0'), ChangeTime.ToString(), changeUser);
			}
		}

		protected override void AddBusinessRules() { }

		#endregion

		#region Constructors

		/// <summary>
		/// Child factory handed to the collection's fetch. It is called once per returned row and
		/// builds an entry that is already marked old.
		/// </summary>
		internal static ObjectPropertyHistory Get(DataMap map)
		{
			return new ObjectPropertyHistory(map);
		}
		
		private ObjectPropertyHistory(SerializationInfo info, StreamingContext context) : base(info, context) { }

		private ObjectPropertyHistory(DataMap map)
		{
			Fetch(map);
		}

		#endregion
		#region Factory Methods

		private ObjectPropertyHistory() { }

		private void Create(DataMap map)
		{
			FetchValues(map);
		}

		/// <summary>
		/// FetchValues must run first so that the type, the source and the raw values are
		/// available. MarkOld comes last, so the loaded descriptions do not leave the entry looking
		/// new.
		/// </summary>
		private void Fetch(DataMap map)
		{
			FetchValues(map);
			if (IDObjectPropertyType == 1 && !string.IsNullOrEmpty(ObjectPropertySource))
			{
				var dial = ToolSupport.GetDial(ObjectPropertySource);

				LoadDialValueDescription(ValueProperty, ValueDescriptionProperty, dial);
				LoadDialValueDescription(OldValueProperty, OldValueDescriptionProperty, dial);
			}

			MarkOld();
		}

		/// <summary>
		/// The raw value must be an integer id, and int.Parse throws on any other text. A null or
		/// empty value, or int.MinValue, leaves the description as loaded. An id with no dial entry
		/// gets the formatted not-found message with the id.
		/// </summary>
		private void LoadDialValueDescription(IPropertyInfo<string> valueProperty, IPropertyInfo<string> valueDescriptionProperty, IDial dial)
		{
			var value = ReadProperty(valueProperty);
			if (!string.IsNullOrEmpty(value))
			{
				var id = int.Parse(value);
				if (id != int.MinValue)
				{
					var dialEntry = dial.GetEntry("ID", id);
					var valueDescription = dialEntry != null ? dialEntry.DisplayText : string.Format(Resources.ObjectPropertyHistory_DialEntryNotFound, id.ToString());
					LoadProperty(valueDescriptionProperty, valueDescription);
				}
			}
		}
		#endregion

		#region Nested Classes

		/// <summary>
		/// Holds a single parent id, registered as a key.
		/// </summary>
		[Serializable]
		private sealed class Criteria : CriteriaBase<Criteria>
		{
			private static IPropertyInfo<int> IDParentProperty = RegisterProperty<int>(p => p.IDParent, new PropertyMetadata.Key());
			public int IDParent
			{
				get { return ReadProperty(IDParentProperty); }
				private set { LoadProperty(IDParentProperty, value); }
			}

			public Criteria(int idParent)
			{
				IDParent = idParent;
			}
			private Criteria(SerializationInfo info, StreamingContext context) : base(info, context) { }
		}
		#endregion
	}
}
