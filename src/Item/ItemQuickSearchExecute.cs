using AvalancheX;
using AvalancheX.Transport.Client;
using System;
using System.Collections.Generic;
using VELVITO.Library.Item;

namespace VELVITO.Library.Item
{
    partial class ItemQuickSearch
    {

        /// <summary>
        /// Executes quick search.
        /// </summary>
        /// <param name="searchedText"> Searched text. </param>
        /// <param name="idCatalogList"> List of ID select catalog. </param>
        /// <param name="idProducer"> ID producer. </param>
        /// <param name="idSortiment"> ID sortiment. </param>
        /// <returns> Array of Items ID. </returns>
        public static int[] Execute(string searchedText, int[] idCatalogList = null, int idProducer = int.MinValue, int idSortiment = int.MinValue)
        {
            // Throws ArgumentNullException for an empty string as well as for null;
            // whitespace-only text passes and is searched without a text filter.
            if (string.IsNullOrEmpty(searchedText))
                throw new ArgumentNullException(nameof(searchedText));
                       
            var cmd = new ItemQuickSearch(searchedText, idCatalogList, idProducer, idSortiment);            

            cmd = DataPortal.Execute(cmd);
                        
            return cmd.FoundResults;
        }

        /// <summary>
        /// Asynchronously executes quick search.
        /// </summary>
        /// <param name="searchedText"> Searched text. </param>
        /// <param name="idCatalogList"> List of ID select catalog. </param>
        /// <param name="idProducer"> ID producer. </param>
        /// <param name="idSortiment"> ID sortiment. </param>
        /// <returns> Array of Items ID. </returns>
        public static async System.Threading.Tasks.Task<int[]> ExecuteAsync(string searchedText, int[] idCatalogList = null, int idProducer = int.MinValue, int idSortiment = int.MinValue)
        {
            // Unlike Execute, this does not check the text, so null or empty text runs the search
            // with no text filter.
            var cmd = new ItemQuickSearch(searchedText, idCatalogList, idProducer, idSortiment);

            cmd = await DataPortal.ExecuteAsync(cmd);

            return cmd.FoundResults;
        }
    }
}
