using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Fennedor.Client
{
    /// <summary>
    /// Filters, sorts and pages an in-memory list for a PagingRequest.
    /// </summary>
    public class PagingHelper<T>
    {
        /// <summary>
        /// Paging data result. The records of the requested page.
        /// </summary>
        public List<T> Page { get; private set; }

        /// <summary>
        /// Paging data result. The total number of records in the server.
        /// </summary>
        public int TotalRows { get; private set; }

        private PagingHelper() { }

        /// <summary>
        /// Prepare the list into a paging result considering the request.
        /// <param name="list">List with all the records</param>
        /// <param name="request">Client request</param>
        /// </summary>
        private void PreparePage(List<T> list, PagingRequest request)
        {
            // Filtering applies only when T declares a public static FilterList taking the list
            // and the filter text.
            if (!String.IsNullOrWhiteSpace(request.Filter) && HasStaticMethod(typeof(T), "FilterList"))
            {
                list = new List<T>(InvokeStaticMethod("FilterList", new object[] { list, request.Filter }) as IEnumerable<T>);
            }

            // Counted after filtering but before paging, so it is the number of matching rows.
            TotalRows = list.Count;

            if (!string.IsNullOrEmpty(request.SortBy))
            {
                list = SortList(request.SortBy, request.Descending, list);
            }

            // Page takes precedence over Index; RowsPerPage must be set in both cases or the cast
            // throws.
            if (request.Page != null && request.Page > 0)
            {
                Page = GetPage((int)request.Page, (int)request.RowsPerPage, list);
            }
            else if (request.Index != null)
            {
                Page = GetPage((int)request.Index + 1, (int)request.RowsPerPage, list);
            }
            else
            {
                // With no page or index, the whole sorted list is returned.
                Page = list.ToList();
            }
        }

        /// <summary>
        /// Extract the items for a page.
        /// </summary>
        /// <param name="page">Page requested</param>
        /// <param name="rowsPerPage">Rows per page requested</param>
        /// <param name="list">Full list of items</param>
        /// <returns>List of items for this page</returns>
        private List<T> GetPage(int page, int rowsPerPage, List<T> list)
        {
            // With rowsPerPage 10 and 25 items there are 3 pages; page 4 returns an empty list.
            int totalPages = (int)Math.Ceiling((double)list.Count / rowsPerPage);
            if (page > totalPages)
            {
                return new List<T>();
            }
            // Pages are 1-based: page 3 with 10 rows gives offset 20, and the last page is
            // shortened to the 5 remaining rows.
            int offset = (page * rowsPerPage) - rowsPerPage;
            if ((offset + rowsPerPage) > list.Count)
            {
                rowsPerPage = list.Count - offset;
            }
            return list.Skip(offset).Take(rowsPerPage).ToList();
        }

        /// <summary>
        /// Sort the list
        /// </summary>
        /// <param name="propertyName">Property that will be evaluated</param>
        /// <param name="descending">flag that shows if the order is descending. True if yes. False if is ascending</param>
        /// <returns>Sorted list</returns>
        private List<T> SortList(string propertyName, bool descending, List<T> data)
        {
            List<T> res = new List<T>();
            if (descending)
            {
                // Sorts by a property read through reflection; an unknown property name throws.
                res = data.OrderByDescending(n => GetDynamicSortProperty(n, propertyName)).ToList();
            }
            else
            {
                res = data.OrderBy(n => GetDynamicSortProperty(n, propertyName)).ToList();
            }
            return res;
        }

        /// <summary>
        /// Reads the runtime type, so properties declared on subclasses can also be used.
        /// </summary>
        private object GetDynamicSortProperty(object item, string propName)
        {
            //Use reflection to get the sort value
            return item.GetType().GetProperty(propName).GetValue(item, null);
        }

        private object InvokeStaticMethod(string MethodName, object[] Args)
        {
            return typeof(T).InvokeMember(MethodName, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static, null, null, Args);
        }

        private bool HasStaticMethod(Type type, string methodName)
        {
            return type.GetMethods(BindingFlags.Static | BindingFlags.InvokeMethod | BindingFlags.Public).Where(method => method.Name == methodName).Count() > 0;
        }

        /// <summary>
        /// Process a list into a paging result considering the request. 
        /// <param name="list">List with all the records</param>
        /// <param name="request">Client request</param>
        /// <returns>Paging response</returns>
        /// </summary>
        public static PagingResponse<T> GetPagingResponse(List<T> list, PagingRequest request)
        {
            PagingHelper<T> pagingHelper = new PagingHelper<T>();
            pagingHelper.PreparePage(list, request);
            return new PagingResponse<T>()
            {
                Rows = pagingHelper.Page,
                TotalRows = pagingHelper.TotalRows
            };
        }
    }
}
