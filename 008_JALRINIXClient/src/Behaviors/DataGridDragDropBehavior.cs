using QUAVABEX.UI.Controls.Dialogs;
using JALRINIX.Client.Controls;
using Infragistics.DragDrop;
using Infragistics.Windows;
using Infragistics.Windows.DataPresenter;
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace JALRINIX.Client.Behaviors
{
    /// <summary>
    /// Wendet das als Commnad übergebene Interface <see cref="IDragDropStaticVM"/> je nach 
    /// regel an (<see cref="IDragDropStaticVM.CanDrop()"/> und <see cref="IDragDropStaticVM.CannotDrag()"/>).
    /// </summary>
    /// <seealso cref="Behavior{JALRINIX.Client.Controls.DataGrid}" />
    public class DataGridDragDropBehavior : Behavior<Controls.DataGrid>
    {
        /// <summary>
        /// Base pack URI. File names such as cursorDrag.png are appended directly to it, so it must
        /// end with a slash.
        /// </summary>
        public const string IMGURI = @"pack://application:,,,/ElroZo.UI;component/Images/";

        /// <summary>
        /// The grid's inner presenter, taken in OnAttached. Selection, resources and the hosting
        /// Window are all read from it.
        /// </summary>
        private DataPresenterBase dataPresenter;

        public static readonly DependencyProperty DropCommandProperty = DependencyProperty.Register(nameof(DropCommand), typeof(ICommand), typeof(DataGridDragDropBehavior), new PropertyMetadata(null));

        public static readonly DependencyProperty IsDragEnabledProperty = DependencyProperty.Register(nameof(IsDragEnabled), typeof(bool), typeof(DataGridDragDropBehavior), new PropertyMetadata(true));

        public ICommand DropCommand
        {
            get { return (ICommand)GetValue(DropCommandProperty); }
            set
            {
                SetValue(DropCommandProperty, value);
            }
        }

        /// <summary>
        /// Setzt ob das Drag & Drop aktiv sein soll
        /// </summary>
        public bool IsDragEnabled
        {
            get { return (bool)GetValue(IsDragEnabledProperty); }
            set { SetValue(IsDragEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register(nameof(IsDragging), typeof(bool), typeof(DataGridDragDropBehavior), new PropertyMetadata(false));

        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            set { SetValue(IsDraggingProperty, value); }
        }


        /// <summary>
        /// Wird aufgerufen wird eine Instanz dieser Klasse mit dem <see cref="JALRINIX.Client.Controls.DataGrid"/> verküpft wird.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            dataPresenter = AssociatedObject.xamDataGrid;

            // Wird gebraucht, um falsches Verhalten beim Mehrfachselektieren zu verhindern
            EventManager.RegisterClassHandler(typeof(XamDataGrid), UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(XamDataGrid_MouseLeftButtonDown));

            // initialisieren des eventhandlers in der DataGrid
            Style recordStyle = (Style)dataPresenter.Resources[typeof(DataRecordPresenter)];
            // The handler goes into the shared record style, so every record presenter built from
            // that style gets its Loaded event wired. The style must already be in the presenter's
            // resources under the DataRecordPresenter type key.
            recordStyle.Setters.Add(new EventSetter(FrameworkElement.LoadedEvent, new RoutedEventHandler(OnRecordPresenterLoaded)));
        }

        /// <summary>
        /// Renders a vector DrawingImage into a 96 DPI bitmap. Width and height are truncated to
        /// whole pixels, so 18.7 x 18.2 becomes 18 x 18.
        /// </summary>
        public static BitmapSource ToBitmapSource(DrawingImage source)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawImage(source, new System.Windows.Rect(new System.Windows.Point(0, 0), new System.Windows.Size(source.Width, source.Height)));
            drawingContext.Close();

            RenderTargetBitmap bmp = new RenderTargetBitmap(
                (int)source.Width, (int)source.Height, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(drawingVisual);

            return bmp;
        }

        /// <summary>
        /// Setzt das Drag und Drop neu, wenn sich der DataContext des <see cref="DataRecordPresenter"/> ändert
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private void RecordPresenterOnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is DataRecordPresenter recordPresenter))
            {
                return;
            }

            SetDragDrop(recordPresenter);
        }

        /// <summary>
        /// Wird aufgerufen wenn der <see cref="DataRecordPresenter"/> geladen wurde
        /// setzt das <see cref="IDragDropStaticVM"/> bzw. das Cursorbild
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnRecordPresenterLoaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is DataRecordPresenter recordPresenter))
            {
                return;
            }

            // This rebuilds drag and drop whenever the presenter is given a different record, so
            // the settings always match the item it currently shows.
            recordPresenter.DataContextChanged += RecordPresenterOnDataContextChanged;
            SetDragDrop(recordPresenter);
        }

        /// <summary>
        /// Setzt das Drag und Drop im <see cref="DataRecordPresenter"/> 
        /// </summary>
        /// <param name="recordPresenter">Der zu setzende <see cref="DataRecordPresenter"/>.</param>
        private void SetDragDrop(DataRecordPresenter recordPresenter)
        {
            // These are cleared first. A presenter whose new item is not an IDragDropStaticVM then
            // keeps no drag source or drop target left over from its previous item.
            DragDropManager.SetDragSource(recordPresenter, null);
            DragDropManager.SetDropTarget(recordPresenter, null);

            if (!(recordPresenter.DataContext is DataRecord dataRecord))
            {
                return;
            }

            if (!(dataRecord.DataItem is IDragDropStaticVM dragSourceSviewModel))
            {
                return;
            }

            // The returned message is captured by the Drop handler below and decides whether a
            // drop only shows this hint.
            string sourceNotDraggableMsg = dragSourceSviewModel.CannotDrag();
            if (sourceNotDraggableMsg != "")
            {
                // Cursor mit rotem Verbotsscheild
                DataTemplate doNotDropCursor = (DataTemplate)recordPresenter.FindResource("doNotDropCursor");

                // Cursor mit Drag Symbol
                var imageFactory = new FrameworkElementFactory(typeof(Image));
                BitmapImage imageSource = new BitmapImage();
                imageSource.BeginInit();
                imageSource.UriSource = new Uri($"{IMGURI}cursorDrag.png");
                imageSource.EndInit();

                imageFactory.SetValue(Image.SourceProperty, imageSource);
                imageFactory.SetValue(Image.WidthProperty, 18d);

                DataTemplate dragCursorTemplate = new DataTemplate
                {
                    VisualTree = imageFactory
                };

                // Drag & Drop setzen
                // Regeln für die angezeigte Taste und den Cursorbilder sind z.B. hier definiert
                // http://www.infragistics.com/products/wpf/datapresenter/help/#%25%5FDragDropConfiguration%2Ehtm
                var dragSource = new DragSource();
                dragSource.DragStart += dragSource_DragStart;
                dragSource.Drop += (s1, e1) => { OnRecordDragDrop(s1, e1, sourceNotDraggableMsg); };
                dragSource.DragCancel += DragSource_DragCancel;


                // The drag template comes from the resources of the hosting Window. The grid must
                // sit inside a Window that defines "dragTemplate".
                dragSource.DragTemplate = ((Window)Utilities.GetAncestorFromType(dataPresenter, typeof(Window), true)).Resources["dragTemplate"] as DataTemplate;
                dragSource.IsDraggable = true;
                dragSource.DropNotAllowedCursorTemplate = doNotDropCursor; // Cursor mit rotem Verbotsscheild
                dragSource.MoveCursorTemplate = dragCursorTemplate;        // Cursor mit Drag Symbol

                // Drag über das Verboten-Symbol setzten, wenn Quell-Objekt nicht ziehbar ist
                if (sourceNotDraggableMsg != null)
                {
                    // While moving, the pointer then shows the same prohibited cursor as an
                    // invalid drop.
                    dragSource.MoveCursorTemplate = dragSource.DropNotAllowedCursorTemplate;
                }

                DragDropManager.SetDragSource(recordPresenter, dragSource);
            }

            // The drop target is registered separately from the drag source, so an item can accept
            // drops without being draggable.
            if (dragSourceSviewModel.CanDrop())
            {
                var dropTarget = new DropTarget();
                dropTarget.DropTargetMarkerBrush = (Brush) dataPresenter.FindResource("AIT2DataGridSelectedBackground");
                dropTarget.IsDropTarget = true;

                // Zieltabellenzeile als Target registieren
                DragDropManager.SetDropTarget(recordPresenter, dropTarget);
            }
        }

        private void dragSource_DragStart(object sender, DragDropStartEventArgs e)
        {
            // This is checked at the start of each drag, so a change to IsDragEnabled takes effect
            // with the next drag.
            if (!IsDragEnabled)
            {
                e.Cancel = true;
                return;
            }

            ArrayList selectedData = new ArrayList();
            DataRecord lastDataRecord = null;

            // Every selected record is carried, not only the row under the mouse. Records that are
            // not data records, such as group rows, are skipped.
            foreach (Record record in dataPresenter.SelectedItems.Records)
            {
                if (record is DataRecord dataRecord)
                {
                    lastDataRecord = dataRecord;
                    selectedData.Add(dataRecord.DataItem);
                }
            }

            var draggingData = new DraggingData();
            draggingData.Items = selectedData;

            // Only child records have a ParentRecord. For them, the field name of the last
            // record's child collection is passed along.
            if (lastDataRecord != null && lastDataRecord.ParentRecord != null)
            {
                draggingData.SourceProperty = lastDataRecord.RecordManager.Field.Name;
            }

            e.Data = draggingData;

            // IsDragging is reset on every way a drag can end: in the drop handler and in
            // DragCancel.
            IsDragging = true;
        }

        private void OnRecordDragDrop(object sender, DropEventArgs dragInfo, string sourceNotDraggableMsg)
        {
            // A hit test at the drop position finds the row actually under the pointer, starting
            // from the element that was hit.
            DataRecordPresenter recordPresenter = Utilities.GetAncestorFromType(
                dragInfo.DropTarget.InputHitTest(dragInfo.GetPosition(dragInfo.DropTarget)) as DependencyObject,
                typeof(DataRecordPresenter), true) as DataRecordPresenter;

            if (recordPresenter != null)
            {
                DataRecord dataRecord = recordPresenter.DataRecord;

                if (dataRecord?.DataItem != null)
                {
                    object dataRecordDataItem = dataRecord.DataItem;
                    Type dataRecordType = dataRecordDataItem.GetType();

                    if (dragInfo.Data is DraggingData data && data.Items.Count > 0)
                    {
                        // Only the first dragged item is compared and passed on. Any further
                        // selected items are ignored here.
                        object dragObject = data.Items[0];

                        // Über geziehtes Objekt? Kein Drag 
                        if (dataRecordDataItem == dragObject)
                        {
                            IsDragging = false;
                            return;
                        }

                        // Wenn Quell-Objekts nicht gezogen werden kann, eine Hinweise, aber kein Fehler
                        if (sourceNotDraggableMsg != null)
                        {
                            base.AssociatedObject.ShowMessageBox(sourceNotDraggableMsg, QUAVABEX.UI.Controls.Dialogs.MessageType.Information);
                            IsDragging = false;
                            return;
                        }

                        // The command runs only if the dragged object is an instance of the
                        // target's runtime type, meaning the same class or a subclass. The tuple
                        // is ordered (source, target).
                        if (dataRecordType.IsInstanceOfType(dragObject))
                        {
                            DropCommand?.Execute(
                                new Tuple<IDragDropStaticVM, IDragDropStaticVM>(
                                    dragObject as IDragDropStaticVM, dataRecordDataItem as IDragDropStaticVM));
                        }
                    }

                }
            }

            IsDragging = false;
        }

        private void DragSource_DragCancel(object sender, DragDropEventArgs e)
        {
            IsDragging = false;
        }

        private static void XamDataGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // By default, clicking on an already selected item does not clear the
            // other selections (Ctrl-click or Shift-click are required to do that
            // in single selection mode). Windows ListBox behaves differently which
            // is what most Windows users are familiar with.
            if (sender is DataPresenterBase dataPresenter)
            {
                DataRecordPresenter presenter =
                    Utilities.GetAncestorFromType(e.OriginalSource as DependencyObject, typeof(DataRecordPresenter), true) as DataRecordPresenter;

                // The click is swallowed only when the pressed row is selected, it is the single
                // selected item and it is also the active item. The selection then stays as it is.
                if (presenter != null &&
                    presenter.IsSelected &&
                    dataPresenter.SelectedItems.Skip(1).Any() == false &&
                    dataPresenter.SelectedDataItem == dataPresenter.ActiveDataItem)
                {
                    e.Handled = true;
                }
            }
        }
    }

    /// <summary>
    /// Daten, die von der <see cref="DragSource"/> aus an das Drop-Ziel übergeben werden.
    /// </summary>
    class DraggingData
    {
        /// <summary>
        /// Gets die gradagten Items.
        /// </summary>
        /// <value>The items.</value>
        public ArrayList Items { get; internal set; }

        /// <summary>
        /// Gets den Eigentschaftnamen in der Drag Quelle.
        /// </summary>
        /// <value>The source property.</value>
        public string SourceProperty { get; internal set; }
    }

}
