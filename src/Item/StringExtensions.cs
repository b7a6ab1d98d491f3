/*
 * Wraps a string in percent signs, forming a LIKE containment pattern.
 */
namespace VELVITO.Library.Item
{
    static class StringExtensions
    {
        public static string AsSqlLike(this string value)
        {
            return "%" + value + "%";
        }
    }
}
