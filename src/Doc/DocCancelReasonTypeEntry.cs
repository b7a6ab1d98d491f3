/*
 * Represents one cancel-reason entry whose applicable document type IDs are read from an XML
 * string when the entry is fetched. The nested converter parses that XML into an integer array.
 * Converting back is not supported, and the list has only a getter, so it is read-only. Empty
 * builds the placeholder entry that stands for choosing nothing.
 */
namespace VELVITO.Library.Doc
{
	using System;
	using System.Linq;
	using System.Xml;
	using XmlConvert = System.Xml.XmlConvert;
	using System.Xml.Linq;
	using AvalancheX.Business;
	using AvalancheX.Data;
	using AvalancheX.Security;
	using AvalancheX.Tools;
	using AvalancheX.Validation;

	[Serializable]
	public sealed class DocCancelReasonTypeEntry : DialEntryBase<DocCancelReasonTypeEntry>
	{
		#region Fields
		/// <summary>
		/// Registered with Fetch(true) and the XML converter, so the fetched string value is turned
		/// into the Int32 array.
		/// </summary>
		static AvalancheX.Business.FieldManager.IPropertyInfo<Int32[]> IDDocTypeListProperty = RegisterProperty<Int32[]>( p => p.IDDocTypeList, new AvalancheX.Business.FieldManager.IPropertyMetadata[] { new AvalancheX.Business.FieldManager.PropertyMetadata.Fetch( true ) { Converter = IDDocTypeXmlConverter.Instance } } );
		#endregion

		#region Properties
		public Int32[] IDDocTypeList
		{
			get
			{
				return ReadProperty( IDDocTypeListProperty );
			}
		}
		#endregion
		
		#region Methods

		#region Factory Methods
		internal static DocCancelReasonTypeEntry Empty()
		{
			var empty = New();
			// Int32.MinValue marks the placeholder as having no real ID.
			empty.ID = Int32.MinValue;
			empty.Name = BRATEREX.Library.Properties.Resources.Common_Nothing;
			return empty;		
		}
		
		internal static DocCancelReasonTypeEntry New()
		{	
			return new DocCancelReasonTypeEntry();
		}
		
		internal static DocCancelReasonTypeEntry Get( DataMap map )
		{	
			return new DocCancelReasonTypeEntry( map );	
		}
		#endregion

		#endregion

		#region Constructors
		
		private DocCancelReasonTypeEntry()
		{ } //prevent direct creation
		
		private DocCancelReasonTypeEntry(DataMap map) 
			: base(map)
		{ }

		
		private DocCancelReasonTypeEntry(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		
		#endregion		
		
		#region Data Converters
		private sealed class IDDocTypeXmlConverter : AvalancheX.Data.DataConverterBase<IDDocTypeXmlConverter, String, Int32[]>
		{
			public override Int32[] ConvertSource( String source )
			{
				// A null or empty source gives an empty array rather than null, so Contains calls
				// on IDDocTypeList get no null. Otherwise every IDDocType child of the root is
				// read as an integer; for example, a root holding IDDocType elements 5 and 9 gives
				// {5, 9}, and non-numeric text makes XmlConvert throw.
				if (!( String.IsNullOrEmpty( source ) ))
					return XDocument.Parse( source ).Root.Elements( "IDDocType" ).Select( i => XmlConvert.ToInt32( i.Value ) ).ToArray();
					
				return Array.Empty<Int32>();
			}

			public override String ConvertTarget( Int32[] target ) 
			{ 
				// Writing the list back as XML is not supported; any call throws.
				throw new NotSupportedException();
			}			
		}
		#endregion		
	}	
}
