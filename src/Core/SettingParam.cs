using System;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;

namespace VELVITO.Library.Core
{
	/// <summary>
	/// Read-only parameter of a setting; its values are only set when it is built.
	/// </summary>
	[Serializable]
	public sealed class SettingParam : AvalancheX.BusinessBase<SettingParam>
	{
		#region [ Properties ]
		private static readonly IPropertyInfo<int> IDSettingParamTypeProperty = RegisterProperty<int>(p => p.IDSettingParamType);
		public int IDSettingParamType
		{
			get { return this.ReadProperty<int>(IDSettingParamTypeProperty); }			
		}

		private static readonly IPropertyInfo<string> ValueProperty = RegisterProperty<string>(p => p.Value);
		public string Value
		{
			get { return this.ReadProperty<string>(ValueProperty); }
		}
		#endregion

		#region [ Factory Methods ]
		internal static SettingParam Get(int idSettingParamType, string value)
		{
			return new SettingParam(idSettingParamType, value);
		}
		#endregion

		#region [ Constructors ]
		private SettingParam(int idSettingParamType, string value)
		{
			this.Fetch(idSettingParamType, value);
		}
		#endregion
		
		#region [ Serialization ]
		/// <summary>
		/// Initializes a new instance of the <see cref="SettingParam"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		private SettingParam(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		#endregion

		#region [ Data Access ]
		/// <summary>
		/// Loads the setting param with the specified type and value.
		/// </summary>
		/// <param name="idSettingParamType">The setting param type id.</param>
		/// <param name="value">The param value.</param>
		private void Fetch(int idSettingParamType, string value)
		{			
			this.LoadProperty<int>(IDSettingParamTypeProperty, idSettingParamType);			
			this.LoadProperty<string>(ValueProperty, value);

			// Marked old so that a newly built parameter never counts as new or dirty.
			this.MarkOld();
		}		
		#endregion
	}
}
