/*
 * Plain data class holding an organization's name, company, contact person's first and last name,
 * and its street, postal code and city.
 */
namespace Fennedor.Client
{
    /// <summary>
    /// To create an organization
    /// </summary>
    public class Organization
    {
        public string Name { get; set; }

        public string Company { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string StreetName { get; set; }

        public string PostalCode { get; set; }

        public string City { get; set; }
    }
}
