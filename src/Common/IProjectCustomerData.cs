/*
 * Supplies a project's customer data: the project ID, e-mail, password, and a source type with its
 * value.
 */
namespace VELVITO.Library.Common
{
    public interface IProjectCustomerData
    {
        int GetIDProject();
        string GetEmail();
        string GetPassword();
        string GetSourceType();
        string GetSourceTypeValue();
    }
}
