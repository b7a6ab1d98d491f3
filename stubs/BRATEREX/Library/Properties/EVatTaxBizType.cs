// Stand-in for a BRATEREX.Library type (outside library, not available): written from src/'s callers.
namespace BRATEREX.Library.Properties
{
    /// <summary>
    /// Which item taxes are loaded: ArticleEdit passes it as the tax type of ItemTaxCollection.Get
    /// and also compares it with ItemTax.IDTaxBizType. SALE is the VAT (percentage) taxes, code 10;
    /// PURCHASE the fee (amount) taxes, code 20 (ItemTax.ComputedValue).
    /// </summary>
    public enum EVatTaxBizType
    {
        SALE = 10,
        PURCHASE = 20
    }
}
