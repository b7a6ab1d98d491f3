/*
 * Holds the cancel-reason entries loaded for a code and answers which of them apply to a given
 * document type by checking each entry's list of document type IDs. Get fetches in-process when
 * running on the server and goes through the data portal otherwise. Fetched rows become entries
 * through the child factory returned by GetGetChildMethod.
 */
namespace VELVITO.Library.Doc
{
	using System;
	using System.Linq;
	using AvalancheX;
	using AvalancheX.Business;
	using AvalancheX.Data;
	using AvalancheX.Tools;
	using AvalancheX.Transport.Client;
	
	[Serializable]
	public class DocCancelReasonType : DialBase<DocCancelReasonType, DocCancelReasonTypeEntry>
	{	

		#region Methods
		
		public override AvalancheX.Tools.IDialEntry GetNewEntry()
		{
			// The entry is added to this list before it is returned, so the caller edits an entry
			// the list already holds.
			var newEntry = DocCancelReasonTypeEntry.New();
			Add( newEntry );
			return newEntry;
		}

		public Boolean HasDocTypeAnyReasonType( Int32 idDocType )
		{
			// True as soon as one entry lists idDocType; false for an empty list.
			return this.Any( r => r.IDDocTypeList.Contains( idDocType ) );
		}
		
		public DocCancelReasonTypeEntry[] GetDocTypeReasonTypeList( Int32 idDocType )
		{
			// Union with a fresh Empty entry appends the placeholder with ID Int32.MinValue, so
			// the array has at least one element even when no reason matches idDocType.
			return this.Where(r => r.IDDocTypeList.Contains( idDocType )).Union( new DocCancelReasonTypeEntry[] { DocCancelReasonTypeEntry.Empty() } ).ToArray();
		}
		#endregion

		#region Factory Methods
	
		public static DocCancelReasonType Get(String code)
		{
			// On the server the Criteria is fetched directly into a new instance; anywhere else
			// the same Criteria goes through DataPortal.Fetch.
			if (ApplicationContext.ExecutionLocation == ApplicationContext.ExecutionLocations.Server)
			{
				DocCancelReasonType dial = new DocCancelReasonType();
				dial.Fetch(new Criteria(code));
				return dial;
			}
			else
				return DataPortal.Fetch<DocCancelReasonType>(new Criteria(code));
		}
		
		#endregion


		#region Constructors
		
		protected DocCancelReasonType()
		{ } //prevent direct creation
		
		protected DocCancelReasonType(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
		#endregion

		#region Data Access

		/// <summary>
		/// Each fetched DataMap row is turned into an entry by DocCancelReasonTypeEntry.Get.
		/// </summary>
		protected override Func<DataMap, DocCancelReasonTypeEntry> GetGetChildMethod()
		{
			return DocCancelReasonTypeEntry.Get;
		}
		#endregion
	}
}
