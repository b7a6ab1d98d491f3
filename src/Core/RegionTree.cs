using System;
using AvalancheX;
using AvalancheX.Business;
using AvalancheX.Business.FieldManager;
using AvalancheX.Data;
using AvalancheX.Resources;
using AvalancheX.Serialization;
using System.Runtime.Serialization;
using AvalancheX.Transport.Client;
using VECTON.Library;
using VECTON.Library.Properties;
using System.ComponentModel.DataAnnotations;
using AvalancheX.Tools;

namespace VELVITO.Library.Core
{
	/// <summary>BusinessBase RegionTree</summary>
	[Serializable]
	public sealed class RegionTree : TreeBase<RegionTree>

	{

		#region [Properties]
		/// <summary>
		/// Read-only. The value comes only from the fetched data map.
		/// </summary>
		private static readonly IPropertyInfo<string> IDIconProperty = RegisterProperty<string>(p => p.IDIcon);
		public string IDIcon { get { return ReadProperty(IDIconProperty); } }
		#endregion

		#region [Business rules]
		protected override void AddBusinessRules()
		{ }

		#endregion

		#region [Factory]

		internal static RegionTree Get(DataMap map)
		{
			return new RegionTree(map);
		}

		#endregion

		#region [Constructor]
		private RegionTree(DataMap map)
		{
			// Rows come only from the fetched data map, and each node is marked old right away. A
			// save then treats it as an existing row, not a new one.
			Fetch(map);
		}

		private RegionTree()
		{
			/* Prevence proti primemu vytvareni instanci tridy 'RegionTree' */
		}
		#endregion

		#region [Serialization]

		/// <summary>
		/// Initializes a new instance of the <see cref="RegionTree"/> class, initializing it from serialized data.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> object that contains the data.</param>
		/// <param name="context">The source for this deserialization.</param>
		private RegionTree(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			/* Prevence proti primemu vytvareni instanci tridy 'RegionTree' */
		}
		#endregion

		#region [Data access]

		private void Fetch(DataMap map)
		{
			this.FetchValues(map);
			this.MarkOld();
		}

		#endregion
	}

}
