// Replacement for the PagedList package (not served here): one page of a list, and what paging links need.
using System;
using System.Collections.Generic;
using System.Linq;

namespace PagedList
{
    public class PagedList<T> : List<T>
    {
        public PagedList(IEnumerable<T> superset, int pageNumber, int pageSize)
        {
            List<T> all = superset.ToList();
            PageNumber = pageNumber;
            PageCount = (all.Count + pageSize - 1) / pageSize;
            AddRange(all.Skip((pageNumber - 1) * pageSize).Take(pageSize));
        }

        public int PageNumber { get; private set; }
        public int PageCount { get; private set; }
        public bool HasPreviousPage { get { return PageNumber > 1; } }
        public bool HasNextPage { get { return PageNumber < PageCount; } }
    }
}
