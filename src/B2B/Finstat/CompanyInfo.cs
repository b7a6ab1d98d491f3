/*
 * Holds company lookup data: a Name and Ico pair, and an address extended with a Name that its
 * text output puts on its own line before the base address text.
 */
namespace VELVITO.Library.B2B.Finstat
{
    using System.Text;

    public class BaseInfo
    {
        public string Name { get; set; }

        public string Ico { get; set; }
    }

    public class FullAddress : Address
    {
        public string Name { get; set; }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("Name: {0}", Name));
            sb.AppendLine(base.ToString());
            return sb.ToString();
        }
    }
}
