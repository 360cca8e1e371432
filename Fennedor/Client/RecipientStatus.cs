/*
 * Delivery outcome for one recipient address: its status, response code and last error message.
 */
namespace Fennedor.Client
{
    /// <summary>
    /// Recipient status
    /// </summary>
    public class RecipientStatus
    {
        public string Address { get; set; }

        public DeliveryStatus Status { get; set; }

        public int ResponseCode { get; set; }

        public string LastErrorMessage { get; set; }
    }
}
