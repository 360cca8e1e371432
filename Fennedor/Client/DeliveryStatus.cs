/*
 * Delivery state of a mail for one recipient, with explicit numeric values.
 */
namespace Fennedor.Client
{
    public enum DeliveryStatus
    {
        New = 0,

        Delivered = 1,

        Deferred = 2,

        Failed = 3,
    }
}
