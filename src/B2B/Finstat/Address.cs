namespace VELVITO.Library.B2B.Finstat
{
    /// <summary>
    /// A registered office address as the Finstat.sk API gives it.
    /// </summary>
    public class Address
    {
        public string Street { get; set; }

        public string StreetNumber { get; set; }

        public string ZipCode { get; set; }

        public string City { get; set; }

        public string District { get; set; }

        /// <summary>
        /// One line: street and number, then ZIP code and city, e.g. "Hlavná 1, 04001 Košice".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} {1}, {2} {3}", Street, StreetNumber, ZipCode, City);
        }
    }
}
