using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ElroZo.UI
{
	/// <summary>
	/// Paginator, der von einem anderen nur die Seiten der angegebenen Bereiche liefert (Seitenzahlen ab 1, wie im
	/// Druckdialog). Zum Drucken einer Seitenauswahl.
	/// </summary>
	public class PageRangePaginator : DocumentPaginator
	{
		private readonly DocumentPaginator _paginator;
		private readonly List<int> _pages;

		public PageRangePaginator(DocumentPaginator paginator, List<PageRange> pageRanges)
		{
			_paginator = paginator;
			if (!_paginator.IsPageCountValid)
				_paginator.ComputePageCount();
			int count = _paginator.PageCount;
			_pages = pageRanges
				.SelectMany(r => Enumerable.Range(r.PageFrom, r.PageTo - r.PageFrom + 1))
				.Where(p => p >= 1 && p <= count)
				.Distinct()
				.Select(p => p - 1)
				.ToList();
		}

		public override DocumentPage GetPage(int pageNumber)
		{
			return _paginator.GetPage(_pages[pageNumber]);
		}

		public override bool IsPageCountValid => true;

		public override int PageCount => _pages.Count;

		public override Size PageSize
		{
			get { return _paginator.PageSize; }
			set { _paginator.PageSize = value; }
		}

		public override IDocumentPaginatorSource Source => _paginator.Source;
	}
}
