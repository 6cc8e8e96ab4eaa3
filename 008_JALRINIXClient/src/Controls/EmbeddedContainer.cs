using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace JALRINIX.Client.Controls
{
    /// <summary>
    /// Content of an embedded window, which lies over the host window and leaves a hole where the
    /// control it belongs to stays visible. Columns: the overlay left of the hole (OverlayLeft),
    /// the dialog column (InnerWindowWidth), the rest, and on the right the document area
    /// (OverlayRight, with docAndQueue for views that pick documents). Rows: the overlay above the
    /// hole (OverlayTop), the hole when the dialog is below it (HoleTopHeight), the rest, and the
    /// hole's height when the dialog is above it (HoleBottomHeight). EmbeddedWindowHelper puts the
    /// dialog (Container, holding InnerContainer) into row 0 above the hole or row 2 below it.
    /// </summary>
    public class EmbeddedContainer : UserControl
    {
        public EmbeddedContainer()
        {
            OverlayLeft = new ColumnDefinition { Width = new GridLength(0) };
            InnerWindowWidth = new ColumnDefinition { Width = GridLength.Auto };
            OverlayRight = new ColumnDefinition { Width = new GridLength(0) };
            OverlayTop = new RowDefinition { Height = new GridLength(0) };
            HoleTopHeight = new RowDefinition { Height = new GridLength(0) };
            HoleBottomHeight = new RowDefinition { Height = new GridLength(0) };
            HoleWidth = new ColumnDefinition { Width = GridLength.Auto };

            var root = new Grid();
            root.ColumnDefinitions.Add(OverlayLeft);
            root.ColumnDefinitions.Add(InnerWindowWidth);
            root.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            root.ColumnDefinitions.Add(OverlayRight);
            root.RowDefinitions.Add(OverlayTop);
            root.RowDefinitions.Add(HoleTopHeight);
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            root.RowDefinitions.Add(HoleBottomHeight);

            InnerContainer = new Border();
            Container = new Grid();
            Container.Children.Add(InnerContainer);
            Grid.SetColumn(Container, 1);
            Grid.SetRow(Container, 2);
            root.Children.Add(Container);

            // Frame around the hole, shown when the helper asks for a border around the control.
            var holeGrid = new Grid();
            holeGrid.ColumnDefinitions.Add(HoleWidth);
            BorderAroundHoleBottom = new Border
            {
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(2),
                Child = holeGrid,
                HorizontalAlignment = HorizontalAlignment.Left,
                Visibility = Visibility.Collapsed,
                IsHitTestVisible = false
            };
            Grid.SetColumn(BorderAroundHoleBottom, 1);
            Grid.SetRow(BorderAroundHoleBottom, 1);
            root.Children.Add(BorderAroundHoleBottom);

            docAndQueue = new DocAndQueue();
            DocumentArea = new Grid();
            DocumentArea.Children.Add(docAndQueue);
            Grid.SetColumn(DocumentArea, 3);
            Grid.SetRowSpan(DocumentArea, 4);
            root.Children.Add(DocumentArea);

            Content = root;
            SetDocumentAreaVisible(false);
        }

        public ColumnDefinition OverlayLeft { get; }
        public ColumnDefinition InnerWindowWidth { get; }
        public ColumnDefinition OverlayRight { get; }
        public ColumnDefinition HoleWidth { get; }
        public RowDefinition OverlayTop { get; }
        public RowDefinition HoleTopHeight { get; }
        public RowDefinition HoleBottomHeight { get; }

        /// <summary>The dialog: placed above or below the hole.</summary>
        public Grid Container { get; }

        /// <summary>Holds the hosted view.</summary>
        public Border InnerContainer { get; }

        public Border BorderAroundHoleBottom { get; }

        public Grid DocumentArea { get; }

        public DocAndQueue docAndQueue { get; }

        /// <summary>
        /// Shows or hides the document area on the right.
        /// </summary>
        public void SetDocumentAreaVisible(bool visible)
        {
            DocumentArea.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
