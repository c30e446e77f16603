// Stand-in for the PagedList library, written from the calls of DICOMWorklistManager: one page of a
// query, fetched with Skip/Take, and the counts that a pager shows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PagedList
{
	public class PagedList<T> : IEnumerable<T>
	{
		readonly List<T> _Items;

		/// <summary>
		/// pageNumber counts from 1. The query must be ordered for Skip to be defined.
		/// </summary>
		public PagedList(IQueryable<T> superset, int pageNumber, int pageSize)
		{
			if (pageNumber < 1)
				throw new ArgumentOutOfRangeException("pageNumber", pageNumber, "PageNumber cannot be below 1.");
			if (pageSize < 1)
				throw new ArgumentOutOfRangeException("pageSize", pageSize, "PageSize cannot be less than 1.");
			PageNumber = pageNumber;
			TotalItemCount = superset == null ? 0 : superset.Count();
			PageCount = (TotalItemCount + pageSize - 1) / pageSize;
			_Items = TotalItemCount == 0 ? new List<T>() : superset.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
		}

		public int PageNumber { get; private set; }
		public int PageCount { get; private set; }
		public int TotalItemCount { get; private set; }
		public bool HasPreviousPage => PageNumber > 1;
		public bool HasNextPage => PageNumber < PageCount;

		public IEnumerator<T> GetEnumerator() => _Items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
