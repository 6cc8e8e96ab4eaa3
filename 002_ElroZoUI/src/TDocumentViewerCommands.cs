using System.Windows.Controls.Primitives;
using System.Windows.Documents.Serialization;
using System.Windows.Input;
using System.Windows.Xps.Serialization;

namespace ElroZo.UI
{
    /// <summary>
    /// Static holder of routed UI commands for the document viewer; handlers must bind them through
    /// CommandBindings since nothing here executes them.
    /// </summary>
    public static class TDocumentViewerCommands
    {
        /// <summary>
        /// All commands are created once here, so every binding and input gesture shares the same
        /// instances.
        /// </summary>
        static TDocumentViewerCommands()
        {
            // The first argument is the display text and the second the command name; owner type
            // is this class for routed lookup.
            _RecognizeBarcode = new RoutedUICommand("BarcodeRecognition", "RecognizeBarcode", typeof(TDocumentViewerCommands));
            _RecognizeText = new RoutedUICommand("TextRecognition", "RecognizeText", typeof(TDocumentViewerCommands));
            _Rotate = new RoutedUICommand("Rotation", "Rotate", typeof(TDocumentViewerCommands));
            // NextPage and PreviousPage use the same string for text and name, unlike the
            // recognition and rotate commands.
            _NextPage = new RoutedUICommand("NextPage", "NextPage", typeof(TDocumentViewerCommands));
            _PreviousPage = new RoutedUICommand("PreviousPage", "PreviousPage", typeof(TDocumentViewerCommands));
        }

        private static RoutedUICommand _RecognizeBarcode;
        private static RoutedUICommand _RecognizeText;
        private static RoutedUICommand _Rotate;
        private static RoutedUICommand _NextPage;
        private static RoutedUICommand _PreviousPage;

        #region Recognize Barcode

        /// <summary>
        /// Gets the RoutedUICommand value which represents the barcode recognition command.
        /// </summary>
        public static RoutedUICommand RecognizeBarcode
        {
            get
            {
                return _RecognizeBarcode;
            }
        }

        #endregion

        #region Recognize Text

        /// <summary>
        /// Gets the RoutedUICommand value which represents the text recognition command.
        /// </summary>
        public static RoutedUICommand RecognizeText
        {
            get
            {
                return _RecognizeText;
            }
        }

        #endregion

        #region Rotate

        /// <summary>
        /// Gets the RoutedUICommand value which represents the rotate command.
        /// </summary>
        public static RoutedUICommand Rotate
        {
            get
            {
                return _Rotate;
            }
        }

        #endregion

        #region NextPage

        /// <summary>
        /// Gets the RoutedUICommand value which represents the next page command.
        /// </summary>
        public static RoutedUICommand NextPage
        {
            get
            {
                return _NextPage;
            }
        }

        #endregion

        #region Previous

        /// <summary>
        /// Gets the RoutedUICommand value which represents the previous page command.
        /// </summary>
        public static RoutedUICommand PreviousPage
        {
            get
            {
                return _PreviousPage;
            }
        }

        #endregion
    }
}
