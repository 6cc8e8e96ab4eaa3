/*
 * Extends the WPF DocumentViewer with printing, scroll-offset tracking, and restoration of the
 * scroll position after zoom commands. A zoom command records the zoom ratio and the current
 * offsets, then sets the ignore-zoom flag. The ScrollChanged handler, attached once through
 * GetScrollViewer, then waits for the scroll viewer to land at the origin and scrolls back to the
 * stored offsets divided by that ratio. Printing takes the default print ticket and job name from
 * the enclosing TDocumentViewer and hands the paginator to DoPrint, with errors shown through the
 * connector set by InitMessageboxConnector.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps;

using EvriTia;

using QUAVABEX.UI;

namespace ElroZo.UI
{
	public class TDocumentViewerControl : DocumentViewer
	{
		/// <summary>
		/// Stays null until InitMessageboxConnector runs; OnPrintCommand reports every error
		/// through it.
		/// </summary>
		AIT2MessageBoxConnector _connector;
		/// <summary>
		/// GetScrollViewer is called often, so this flag makes sure sv_ScrollChanged is attached
		/// only on the first call that finds a scroll viewer.
		/// </summary>
		bool _bEventsNotSet = true;
		/// <summary>
		/// Set by StoreZoom after a zoom step and cleared by sv_ScrollChanged once the saved
		/// offsets have been reapplied.
		/// </summary>
		bool _bIgnoreZoom = false;

		/// <summary>
		/// Holds -1 until the first scroll event copies the real offsets in.
		/// </summary>
		double _Left = -1;
		double _Top = -1;
		/// <summary>
		/// Ratio of old zoom to new zoom. For example, zooming from 100 to 200 gives 0.5, so a
		/// saved offset of 300 is restored as 300 / 0.5 = 600.
		/// </summary>
		double _ZoomFactor = 1;
		double _OrigHorizontal;
		double _OrigVertical;

		public int PageWidth { get; set; }
		public int PageHeight { get; set; }
		
        public VisualHost _VisualHost { get; set;}

		/// <summary>
        /// Kapselung der MessageBox
        /// </summary>
        /// <param name="connector"></param>
		public void InitMessageboxConnector(AIT2MessageBoxConnector connector)
		{
			_connector = connector;
		}

        /// <summary>
        /// Wird benötigt um nach dem Laden des Ausgabe-Dokumentes die Anzeige zu aktualisieren.
        /// </summary>
        protected override void OnDocumentChanged()
        {
            base.OnDocumentChanged();

            // DocumentChanged is raised only when a document is present, not when the document is
            // cleared.
            if (Document != null)
            {
                if (DocumentChanged != null)
                    DocumentChanged(this, new EventArgs());
            }
        }

        public event EventHandler DocumentChanged;

		/// <summary>
		/// Druckt den angezeigten Auszug eines Scanvorgangs
		/// </summary>
		protected override void OnPrintCommand()
		{
			if (Document == null)
			{
				// Returns before any print dialog opens, so an empty preview never reaches
				// DoPrint.
				_connector.ShowError("Die Vorschau ist derzeit leer und kann deshalb nicht gedruckt werden!", "Fehler beim Drucken");
				return;
			}
			try
			{
				PrintDialog pd = new PrintDialog();
				pd.UserPageRangeEnabled = true;
                // The ticket and, later, the job name come from the nearest TDocumentViewer above
                // this control in the visual tree.
                pd.PrintTicket = this.FindVisualParent<TDocumentViewer>().DefaultPrintTicket;
				bool? res = pd.ShowDialog();
				// Gives focus back to the viewer after the modal dialog closes, whatever the user
				// chose.
				this.Focus();
				if (res.HasValue && res.Value)
				{
					DoPrint(pd.PrintTicket, pd.PageRange, pd.PrintQueue, pd.PageRangeSelection, Document.DocumentPaginator,this.FindVisualParent<TDocumentViewer>().JobName);
				}
			}
			catch (Exception err)
			{
				_connector.ShowError("Fehler beim Drucken!\r\n\r\n"+err.Message,"Fehler");
			}
		}

		/// <summary>
		/// Writes synchronously through the XPS writer of the chosen queue; the caller handles
		/// exceptions.
		/// </summary>
		public static void DoPrint(PrintTicket pt, PageRange pr, PrintQueue pq, PageRangeSelection prs, DocumentPaginator pagi, string JobName)
		{
			XpsDocumentWriter xdw = PrintQueue.CreateXpsDocumentWriter(pq);                        
            // A null job name becomes "Dokument". It is set before Write so the submitted job
            // carries the description.
            pq.CurrentJobSettings.Description = JobName ?? "Dokument";

			// Only a user page selection wraps the paginator in a PageRangePaginator built from
			// the single chosen range; every other selection sends the full paginator.
			if (prs == PageRangeSelection.UserPages)
			{
				xdw.Write(new PageRangePaginator(pagi, new List<PageRange>() { pr }), pt);
			}
			else
			{
				xdw.Write(pagi, pt);
			}
		}

		void DocumentPaginator_GetPageCompleted(object sender, GetPageCompletedEventArgs e)
		{
			try
			{
				if (!e.Cancelled)
				{
					FixedPage page = e.DocumentPage.Visual as FixedPage;
					if (page != null)
					{
						// Adds a new VisualHost only when the current host is not already a child
						// of this page, and records the page size truncated to int. Any exception
						// here is swallowed.
						if (_VisualHost.Parent != page)
						{
							PageWidth  = (int)page.Width;
							PageHeight  = (int)page.Height;
							_VisualHost = new VisualHost();
							page.Children.Add(_VisualHost);
						}
					}
				}
			}
			catch (Exception) { }
		}

		public ScrollViewer GetScrollViewer()
		{
			// Among the nested scroll viewers, picks the one with the tallest content extent;
			// returns null if there is none.
			ScrollViewer sv = this.FindVisualChildren<ScrollViewer>().ToList().OrderByDescending(n => n.ExtentHeight).FirstOrDefault();

            if (sv != null)
            {
                if (_bEventsNotSet)
                {
                    _bEventsNotSet = false;
				    sv.ScrollChanged += new ScrollChangedEventHandler(sv_ScrollChanged);
                }
            }

			return sv;
		}        

		public double Left
		{
			get { return _Left; }
			set
			{
				_Left = value;
			}
		}

		public double Top
		{
			get { return _Top; }
			set
			{
				_Top = value;
			}
		}

		void sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Every scroll event mirrors the offsets into Left and Top.
			_Top = e.VerticalOffset;
			_Left = e.HorizontalOffset;

            if (e.VerticalChange != 0)
            {
                // VerticalChanged is raised only for vertical movement, with the scroll viewer as
                // sender and null arguments.
                if (VerticalChanged != null)
                {
                    VerticalChanged(sender, null);
                }
			}

			// The restore waits for a scroll event at offset (0,0). The flag is cleared first, so
			// the stored offsets, scaled by the zoom ratio, are applied only once.
			if (_bIgnoreZoom && (e.VerticalOffset==0) && (e.HorizontalOffset==0))
			{
				_bIgnoreZoom = false;
                (sender as ScrollViewer).ScrollToHorizontalOffset(_OrigHorizontal / _ZoomFactor);
				(sender as ScrollViewer).ScrollToVerticalOffset(_OrigVertical / _ZoomFactor);
			}
		}

		public event PropertyChangedEventHandler VerticalChanged;

		public bool IgnoreZoom
		{
			get { return _bIgnoreZoom; }
			set { _bIgnoreZoom = value; }
		}

		protected override void OnDecreaseZoomCommand()
		{
			// Zoom is read before and after the base command so the ratio reflects the step the
			// base class actually took.
			double zoomBefore = Zoom;
			base.OnDecreaseZoomCommand();
			double zoomAfter = Zoom;
			StoreZoom(zoomBefore, zoomAfter);
		}

		private void StoreZoom(double ZoomBefore, double ZoomAfter)
		{
			_ZoomFactor = ZoomBefore / ZoomAfter;
			// Offsets are captured at the old zoom; sv_ScrollChanged rescales them once the view
			// resets.
			_OrigHorizontal = GetScrollViewer().HorizontalOffset;
			_OrigVertical = GetScrollViewer().VerticalOffset;
			_bIgnoreZoom = true;
		}

		protected override void OnIncreaseZoomCommand()
		{
			double zoomBefore = Zoom;
			base.OnIncreaseZoomCommand();
			double zoomAfter = Zoom;
			StoreZoom(zoomBefore, zoomAfter); 
		}
    }
}
