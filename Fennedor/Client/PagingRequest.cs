namespace Fennedor.Client
{
    /// <summary>
    ///  Paging request required for almost all the server request (PagingHelper.cs)
    /// </summary>
    public class PagingRequest
    {
        /// <summary>
        /// Page that is required to see. If its empty all the records will be showed. (Optional)
        /// </summary>
        public int? Page { get; set; }

        /// <summary>
        /// Rows per page targeted.
        /// </summary>
        public int? RowsPerPage { get; set; }

        /// <summary>
        /// Property used for sorting.
        /// </summary>
        public string SortBy { get; set; }

        /// <summary>
        /// Flag that shows if the order is descending. True if yes. False if is ascending.
        /// </summary>
        public bool Descending { get; set; }

        /// <summary>
        /// String with the filter to apply to the data before the paging.
        /// </summary>
        public string Filter { get; set; }

        /// <summary>
        /// Use instead of page, if specified, page will be treated as index (count per rows).
        /// </summary>
        public int? Index { get; set; }
    }
}
