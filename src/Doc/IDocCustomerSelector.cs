/*
 * Exposes a document's customer role and customer contact, VAT number checks and a settable B2B
 * partner id, on top of the partner selector contract.
 */
using AvalancheX.Business;
using VELVITO.Library.Contact;
using VELVITO.Library.Core;
using VELVITO.Library.Main;

namespace VELVITO.Library.Doc
{
    public interface IDocCustomerSelector : IDDocPartnerSelector
    {
      DocContactRole DocContactRoleCustomer { get; }
      ContactInfo Customer { get; }
      void ValidateVATNumCheck(bool customerChanged = false);
      bool CanVATNumCheck();
      /// <summary>
      /// This overload passes its values through ref parameters, so the call can overwrite the
      /// caller's numTax, isVOIS, idCountry, isCustomerVATNumValid and numVAT variables.
      /// </summary>
      bool CanVATNumCheck(ref string numTax, ref bool isVOIS, ref int idCountry, ref bool isCustomerVATNumValid, ref string numVAT);
      string IDCustomerB2BPartner { get; set; }
      bool IsCustomerWeb { get; }
    }
}
