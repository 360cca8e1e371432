using System.Collections.Generic;

namespace Fennedor.Client
{
    /// <summary>
    /// Paging response result to all the paging results
    /// </summary>
    public class PagingResponse<T>
    {
        /// <summary>
        /// Paging data result. The records of the requested page.
        /// </summary>
        public List<T> Rows { get; set; }

        /// <summary>
        /// Paging data result. The total number of records in the server.
        /// </summary>
        public int TotalRows { get; set; }
    }
}
