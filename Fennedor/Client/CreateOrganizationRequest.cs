/*
 * Request posted to the organization route with the organization's name, company, contact first
 * and last name, and street, number, postal code and city; it returns no response body.
 */
namespace Fennedor.Client
{
    using ServiceStack;

    [Route("/organization")]
    public class CreateOrganizationRequest : IPost, IReturnVoid
    {
        public string Name { get; set; }

        public string Company { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string StreetName { get; set; }

        public string StreetNumber { get; set; }

        public string PostalCode { get; set; }

        public string City { get; set; }
    }
}
