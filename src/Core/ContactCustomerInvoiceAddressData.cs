/*
 * Plain data holder for a customer's invoice details: a company name, three identifier numbers and
 * a nested address, with no logic.
 */
using System;

namespace VELVITO.Library.Core
{
	/// <summary>
	/// Popisuje invoice objednavku Contact-u
	/// </summary>
    public class ContactCustomerInvoiceAddressData
	{
		
		public String CompanyName { get; set; }
		public String NumID { get; set; }
		public String NumTax { get; set; }
		public String NumVATSK { get; set; }

		public ContactCustomerAddressData Address { get; set; }
	}
}
