/*
 * Plain data carriers for a customer's delivery details, a postal address plus the recipient's
 * contact details. They hold values only, with no validation.
 */
namespace VELVITO.Library.Core
{
  public sealed class ContactCustomerAddressData
  {
    public string Street { get; set; }
    public string City { get; set; }
    public string ZIP { get; set; }
    public string CountryCode { get; set; }
  }

  public sealed class ContactCustomerDeliveryAddressData
  {
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string CompanyName { get; set; }
    public string Email { get; set; }
    public string Phone { get; set; }
    /// <summary>
    /// The nested postal address is held as a separate object.
    /// </summary>
    public ContactCustomerAddressData Address { get; set; }
  }
}
