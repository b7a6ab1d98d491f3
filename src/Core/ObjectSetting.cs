using System;
using System.Linq;
using System.Globalization;
using System.Text;
using AvalancheX.Data;
using AvalancheX.Business.FieldManager;
using AvalancheX.Business;
using AvalancheX.Validation;
using AvalancheX.Serialization;
using VECTON.Library.Properties;

namespace VELVITO.Library.Core
{
	/// <summary>
	/// Read-write business object of type <see cref="AvalancheX.BusinessBase{T}"/> holding a setting of an object.
	/// </summary>
	[Serializable]
	public sealed class ObjectSetting : AvalancheX.BusinessBase<ObjectSetting>
	{
		#region [ Fields and Properties ]
		private static readonly IPropertyInfo<int> IDObjectProperty = RegisterProperty<int>(p => p.IDObject);
		/// <summary>
		/// Foreign key to the object with to which the setting applies.
		/// </summary>
		public int IDObject
		{
			get { return this.ReadProperty<int>(IDObjectProperty); }
			internal set { this.SetProperty<int>(IDObjectProperty, value); }
		}

		private static readonly IPropertyInfo<int> IDSettingProperty = RegisterProperty<int>(p => p.IDSetting);
		/// <summary>
		/// Unique identifier of the setting type.
		/// </summary>
		/// <remarks>
		/// When the settings are displayed in a specific order in a user interface, 
		/// you should order the collection by the <see cref="IDSetting"/> property.
		/// This way you avoid having to programatically change the user interface 
		/// when introducing a new setting.
		/// </remarks>
		public int IDSetting
		{
			get { return this.ReadProperty<int>(IDSettingProperty); }
		}

		private static readonly IPropertyInfo<int> IDSettingTypeProperty =
			RegisterProperty<int>(p => p.IDSettingType, Resources.ObjectSetting_IDSettingType, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		/// <summary>
		/// Foreign key to the setting type which indicates the type of values the object can have, e.g. string, int, etc.
		/// </summary>
		public int IDSettingType
		{
			get { return this.ReadProperty<int>(IDSettingTypeProperty); }
		}

		private static readonly IPropertyInfo<int> IDSettingCategoryProperty =
			RegisterProperty<int>(p => p.IDSettingCategory, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		/// <summary>
		/// Foreign key to the setting category.
		/// </summary>
		public int IDSettingCategory
		{
			get { return this.ReadProperty<int>(IDSettingCategoryProperty); }
		}

		private static readonly IPropertyInfo<string> SettingCategoryNameProperty = 
			RegisterProperty<string>(p => p.SettingCategoryName, Resources.ObjectSetting_SettingCategoryName, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		/// <summary>
		/// Name of the setting category.
		/// </summary>
		public string SettingCategoryName
		{
			get { return this.ReadProperty<string>(SettingCategoryNameProperty); }
		}

		private static readonly IPropertyInfo<string> SettingCodeProperty =
			RegisterProperty<string>(p => p.SettingCode, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		/// <summary>
		/// Short string code indicating the setting type.
		/// </summary>
		public string SettingCode
		{
			get { return this.ReadProperty<string>(SettingCodeProperty); }
		}

		private static readonly IPropertyInfo<string> SettingNameProperty =
			RegisterProperty<string>(p => p.SettingName, Resources.ObjectSetting_SettingName, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		/// <summary>
		/// Name of the setting type.
		/// </summary>
		public string SettingName
		{
			get { return this.ReadProperty<string>(SettingNameProperty); }
		}

		private static readonly IPropertyInfo<string> SettingIconProperty =
			RegisterProperty<string>(p => p.SettingIcon, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		/// <summary>
		/// Icon the setting type.
		/// </summary>
		public string SettingIcon
		{
			get { return this.ReadProperty<string>(SettingIconProperty); }
		}

		private static readonly IPropertyInfo<object> ValueProperty =
			RegisterProperty<object>(p => p.Value, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		/// <summary>
		/// Value associated with the object setting.
		/// </summary>
		public object Value
		{
			get { return this.ReadProperty<object>(ValueProperty); }
			set { this.SetProperty<object>(ValueProperty, value); }
		}

		private static readonly IPropertyInfo<object> ValueParentProperty =
			RegisterProperty<object>(p => p.ValueParent, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		/// <summary>
		/// Value of the parent setting, that is, the value of the setting in the program settings.
		/// </summary>
		public object ValueParent
		{
			get { return this.ReadProperty<object>(ValueParentProperty); }
			internal set { this.SetProperty<object>(ValueParentProperty, value); }
		}

		private static readonly IPropertyInfo<bool> HasParentProperty = 
			RegisterProperty<bool>(p => p.HasParent, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		/// <summary>
		/// Indicates whether the object setting has a parent setting.
		/// </summary>
		public bool HasParent
		{
			get { return this.ReadProperty<bool>(HasParentProperty); }
		}

		/// <summary>
		/// Indicates whether the value of the object setting overrides the value of the parent setting.
		/// </summary>
		public bool OverridesValueParent
		{
			get
			{
				// Without a parent there is nothing to inherit from, so the setting can never be
				// said to override anything.
				if (!this.ReadProperty<bool>(HasParentProperty))
				{
					return false;
				}

				var value = this.ReadProperty<object>(ValueProperty);
				var valueParent = this.ReadProperty<object>(ValueParentProperty);
				var settingType = this.ReadProperty<int>(IDSettingTypeProperty);
				
				// For arrays an structural equality is needed.
				if (settingType == EnumSettingType.IntArray)
				{
					// Arrays compare by reference under Object.Equals, so two loads of the same
					// stored text would always look different without the element-by-element
					// check.
					return !this.ArraysStructuralEqual<int>(value, valueParent);
				}
				else if (settingType == EnumSettingType.Binary)
				{
					return !this.ArraysStructuralEqual<byte>(value, valueParent);
				}

				// Boxed values compare by content here, so a boxed 5 equals another boxed 5 and
				// the setting is not treated as an override.
				return !Object.Equals(value, valueParent);
			}
		}

		private static readonly IPropertyInfo<string> SettingParamsStringProperty = RegisterProperty<string>(p => p.SettingParamsString,
			new PropertyMetadata.Mapping("SettingParams"), new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		/// <summary>
		/// Comma-separated string of the setting params.
		/// </summary>
		public string SettingParamsString
		{
			get { return this.ReadProperty<string>(SettingParamsStringProperty); }
		}

		private static readonly IPropertyInfo<SettingParamCollection> SettingParamsProperty = 
			RegisterProperty<SettingParamCollection>(p => p.SettingParams, new PropertyMetadata.Insert(false), new PropertyMetadata.Update(false));
		/// <summary>
		/// Collection of the object setting params.
		/// </summary>
		public SettingParamCollection SettingParams
		{
			get { return this.ReadProperty<SettingParamCollection>(SettingParamsProperty); }
		}
		#endregion

		#region [ Method Overrides ]
		/// <summary>
		/// Called in the OnPropertyChanged method.
		/// </summary>
		/// <remarks>
		/// Should be overridden if a derived property should be considered a dependent property.
		/// For example, a username of a login would be a dependent property to the password of the login.
		/// </remarks>
		/// <param name="propertyName">The name of the property.</param>
		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			
			if (propertyName == ValueProperty.Name || propertyName == ValueParentProperty.Name)
			{
				// OverridesValueParent is computed from both values and has no backing field, so
				// bound views are only told about it through this extra notification.
				this.OnPropertyChanged("OverridesValueParent");
			}
		}
		#endregion
		
		#region [ Convert Methods ] 
		public object ConvertFromString(string s)
		{
			// Null, empty and whitespace-only text all load as the empty value of the setting's
			// CLR type, not as null, so a missing row and a blank row read back the same.
			if (String.IsNullOrWhiteSpace(s))
			{
				return GetSettingTypeEmptyValue();
			}

			int settingType = this.ReadProperty<int>(IDSettingTypeProperty);
			// The invariant culture keeps stored text readable the same way on every machine,
			// whatever its regional settings.
			CultureInfo ci = CultureInfo.InvariantCulture;

			switch (settingType)
			{
				case EnumSettingType.String:
					return s;
				case EnumSettingType.Int:
					return Int32.Parse(s, ci);
				case EnumSettingType.Decimal:
					return Decimal.Parse(s, ci);
				case EnumSettingType.DateTime:
					// The pattern "G" must match the one used in ConvertToString, or a saved date
					// cannot be read back.
					return DateTime.ParseExact(s, "G", ci);
				case EnumSettingType.Bool:
					return Boolean.Parse(s);
				case EnumSettingType.Enum:
					return Int32.Parse(s, ci);
				case EnumSettingType.IntArray:
					// Empty entries are dropped, so "1,,3" gives [1, 3]; any entry that is not an
					// integer throws a FormatException for the whole value.
					return s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(i => Int32.Parse(i, ci)).ToArray();
				case EnumSettingType.Binary:
					return Convert.FromBase64String(s);
				default:
					return s;
			}
		}

		public string ConvertToString(object value)
		{
			// A value equal to the type's empty value is written as null, so it round-trips
			// through ConvertFromString back to that same empty value.
			if (value == null || value.Equals(GetSettingTypeEmptyValue()))
			{
				return null;
			}

			int settingType = this.ReadProperty<int>(IDSettingTypeProperty);
			CultureInfo ci = CultureInfo.InvariantCulture;

			switch (settingType)
			{
				case EnumSettingType.String:
					return value.ToString();
				case EnumSettingType.Int:
					return ((int)value).ToString(ci);
				case EnumSettingType.Decimal:
					return ((decimal)value).ToString(ci);
				case EnumSettingType.DateTime:
					return ((DateTime)value).ToString("G", ci);
				case EnumSettingType.Bool:
					return value.ToString();
				case EnumSettingType.Enum:
					return ((int)value).ToString(ci);
				case EnumSettingType.IntArray:
					// Writes "1,2,3" with no spaces, which the split in ConvertFromString reads
					// back as [1, 2, 3].
					return String.Join(",", ((int[])value).Select(i => i.ToString(ci)));
				case EnumSettingType.Binary:
					return Convert.ToBase64String((byte[])value);
				default:
					return value.ToString();
			}
		}
		 
		/// <summary>
		/// Compares if the two array objects are structural equal.
		/// </summary>
		/// <typeparam name="T">Array element type.</typeparam>
		/// <param name="obj1">The setting value array object.</param>
		/// <param name="obj2">The setting value array object.</param>
		private bool ArraysStructuralEqual<T>(object obj1, object obj2)
		{
			// A null or non-array value counts as an empty array, so null and an empty array are
			// treated as equal.
			var array1 = obj1 as T[] ?? new T[0];
			var array2 = obj2 as T[] ?? new T[0];
			return new ArrayStructuralEqualityComparer<T>().Equals(array1, array2);
		}

		private Type GetSettingType()
		{
			int settingType = this.ReadProperty<int>(IDSettingTypeProperty);

			switch (settingType)
			{
				case EnumSettingType.String:
					return typeof(String);
				case EnumSettingType.Int:
					return typeof(Int32);
				case EnumSettingType.Decimal:
					return typeof(Decimal);
				case EnumSettingType.DateTime:
					return typeof(DateTime);
				case EnumSettingType.Bool:
					return typeof(Boolean);
				case EnumSettingType.Enum:
					// Enum settings are held as their Int32 number, so the rule in ValueTypeValid
					// rejects a boxed enum value of any enum type.
					return typeof(Int32);
				case EnumSettingType.IntArray:
					return typeof(Int32[]);
				case EnumSettingType.Binary:
					return typeof(Byte[]);					
				default:
					return typeof(Object);
			}
		}

		/// <summary>
		/// Gets the CLR type empty value of the setting.
		/// </summary>
		private object GetSettingTypeEmptyValue()
		{
			return EmptyValues.Get(this.GetSettingType());
		}
		#endregion

		#region [ Validation Rules ]
		protected override void AddBusinessRules()
		{
			ValidationRules.AddRule(ValueTypeValid, new RuleArgs(ValueProperty));
		}

		private static RuleResult ValueTypeValid(object target, RuleArgs e)
		{
			var setting = (ObjectSetting)target;
			var value = setting.ReadProperty<object>(ValueProperty);

			if (value != null)
			{
				// The comparison is exact on the runtime type, so a long or a short in an Int
				// setting fails the rule.
				Type valueType = value.GetType();
				Type settingType = setting.GetSettingType();

				if (valueType != settingType)
				{
					return RuleResult.Failure(Resources.ObjectSetting_ValueTypeValidRule);
				}
			}
			// A null value always passes the rule.
			return true;
		}
		#endregion

		#region [ Factory Methods ]
		internal static ObjectSetting Get(DataMap map)
		{
			return new ObjectSetting(map);
		}
		#endregion

		#region [ Constructor ]
		private ObjectSetting(DataMap map)
		{
			this.Fetch(map);
		}

		private ObjectSetting()
		{
		}
		#endregion

		#region [ Serialization ]
		/// <summary>
		/// Initializes a new instance of the <see cref="ObjectSetting"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		private ObjectSetting(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

		/// <summary>
		/// Sets the object data.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		protected override void OnGetState(System.Runtime.Serialization.SerializationInfo info)
		{
			// Values are serialized as their stored text, so both sides must convert with the same
			// setting type; the base state carries IDSettingType and is loaded before the values
			// are converted back.
			string value = this.ConvertToString(this.Value);
			string valueParent = this.ConvertToString(this.ValueParent);

			base.OnGetState(info);

			// An empty or null string is left out, and OnSetState then loads null, not the type's
			// empty value.
			if (!String.IsNullOrEmpty(value))
			{
				info.AddValue("_value", value);
			}

			if (!String.IsNullOrEmpty(valueParent))
			{
				info.AddValue("_valueParent", valueParent);
			}

		}

		/// <summary>
		/// Loads the object data without firing any events.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		protected override void OnSetState(System.Runtime.Serialization.SerializationInfo info)
		{
			var names = info.GetNameSet();

			// The base state must be loaded first, because ConvertFromString reads IDSettingType
			// from it.
			base.OnSetState(info);
			base.LoadProperty<object>(ValueProperty, names.Contains("_value") ? ConvertFromString(info.GetString("_value")) : null);
			base.LoadProperty<object>(ValueParentProperty, names.Contains("_valueParent") ? ConvertFromString(info.GetString("_valueParent")) : null);
		}
		#endregion

		#region [ Data Access ]
		/// <summary>
		/// Loads object settings with the specified data map.
		/// </summary>
		/// <param name="map">The map.</param>
		private void Fetch(DataMap map)
		{
			// FetchValues must run first so that IDSettingType is loaded before the stored strings
			// are converted.
			this.FetchValues(map);
			
			// Need to convert the object setting strings to CLR types.
			object value = this.ConvertFromString((string)map["Value"]);
			object valueParent = this.ConvertFromString((string)map["ValueParent"]);

			// Load the converted values.
			this.LoadProperty<object>(ValueProperty, value);
			this.LoadProperty<object>(ValueParentProperty, valueParent);

			// The parameter list is built from the "SettingParams" column of the map (SettingParamsString's mapping).
			this.LoadProperty<SettingParamCollection>(SettingParamsProperty, SettingParamCollection.Get((string)map["SettingParams"]));			

			// A freshly fetched setting counts as unchanged, so Update skips it until it is
			// edited.
			this.MarkOld();
		}

		/// <summary>
		/// Updates the object setting.
		/// </summary>
		internal void Update()
		{
			// Update only runs the procedure when this setting itself changed; child-only changes
			// still end with MarkOld.
			if (!this.IsDirty) { return; }

			if (this.IsSelfDirty)
			{
				var map = new DataMap();

				bool overridesValueParent = this.OverridesValueParent;
				
				// The value is only added to the map when there is no parent or when the setting
				// differs from the parent; otherwise the procedure is called without a "Value"
				// entry.
				if (!this.ReadProperty<bool>(HasParentProperty) | overridesValueParent)
				{
					var value = this.ConvertToString(this.ReadProperty<object>(ValueProperty));

					// Only allow the value to be written to the database when:
					// There is a value selected (not null or empty -- such as in a enum type) -OR-
					// It overrides the global setting value.
					if (!String.IsNullOrEmpty(value) | overridesValueParent)
					{
						// An override of a non-empty parent with an empty value is written as an
						// empty string, so it is not stored as null.
						map.Add("Value", value ?? String.Empty);
					}
				}

				// The procedure name is shared for insert, update and delete; the map decides the
				// column values that are sent.
				this.Update("pObjectSetting_IUD", map, useTransaction: true);
			}

			this.MarkOld();
		}
		#endregion	
	}
}
