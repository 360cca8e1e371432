/*
 * Extension methods on the client send organization requests, each in a blocking and an awaited
 * form that build the same request. Every failure is passed to the client's HandleException and
 * then propagates to the caller.
 */
using ServiceStack.Logging;
using System;
using System.Threading.Tasks;

namespace Fennedor.Client
{
    /// <summary>
    /// Organization calls that let the client handle the error first, then rethrow it unchanged.
    /// </summary>
    public static class OrganizationExtensionMethods
    {

        /// <summary>
        /// Copies seven organization fields into the request. A null organization throws inside the
        /// try, so HandleException also sees that error.
        /// </summary>
        public static void CreateOrganization(this ReddcryptClient c, Organization organization)
        {
            try
            {
                c.Send(new CreateOrganizationRequest()
                {
                    Name = organization.Name,
                    Company = organization.Company,
                    FirstName = organization.FirstName,
                    LastName = organization.LastName,
                    StreetName = organization.StreetName,
                    PostalCode = organization.PostalCode,
                    City = organization.City,
                });
            }
            catch(Exception e)
            {
                c.HandleException(e);
                // Rethrow keeps the original stack trace after the client has seen the error.
                throw;
            }
        }

        public static async Task CreateOrganizationAsync(this ReddcryptClient c, Organization organization)
        {
            try
            {
                // The await sits inside the try, so faults from the asynchronous send are caught
                // here. Without the await they would bypass HandleException.
                await c.SendAsync(new CreateOrganizationRequest()
                {
                    Name = organization.Name,
                    Company = organization.Company,
                    FirstName = organization.FirstName,
                    LastName = organization.LastName,
                    StreetName = organization.StreetName,
                    PostalCode = organization.PostalCode,
                    City = organization.City,
                });
            }
            catch (Exception e)
            {
                c.HandleException(e);
                // In an async method the rethrown exception faults the returned task, so callers
                // see it when they await.
                throw;
            }
        }

        public static void InviteUserToOrganization(this ReddcryptClient c, string organizationId, string address)
        {
            try
            {
                // The organization id goes into Id and the address into UserAddress. Neither value
                // is checked before sending.
                c.Send(new InviteUserToOrganizationRequest()
                {
                    Id = organizationId,
                    UserAddress = address
                });
            }
            catch (Exception e)
            {
                c.HandleException(e);
                throw;
            }
        }

        public static async Task InviteUserToOrganizationAsync(this ReddcryptClient c, string organizationId, string address)
        {
            try
            {
                // Awaited inside the try, as in CreateOrganizationAsync, so send failures reach
                // HandleException.
                await c.SendAsync(new InviteUserToOrganizationRequest()
                {
                    Id = organizationId,
                    UserAddress = address
                });
            }
            catch (Exception e)
            {
                c.HandleException(e);
                throw;
            }
        }
    }
}
