/*
 * Static WPF helpers that map a character to a Key, write to the clipboard without throwing, check
 * integer ranges, wrap arbitrary objects as PflegeListBoxItem entries via reflection, find the
 * data item behind a grid element, start the calculator or Excel, and flatten a TextBlock's
 * inlines to text. The methods do not call one another. The only shared state is the cached Excel
 * availability flag, which CanOpenExcel fills on its first call and never resets. Launch failures
 * are logged and then shown to the user through the passed window view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Reflection;
using QUAVABEX.UI.Controls.Dialogs;
using System.Windows.Input;
using QUAVABEX.UI.Controls.InputFields;
using System.Windows.Documents;
using System.ComponentModel;
using Infragistics.Windows.DataPresenter;
using QUAVABEX.LoggingMS;
using QUAVABEX.UI.Base.ViewModels;
using Microsoft.Win32;

namespace QUAVABEX.UI
{
    public static class Helper
    {
        /// <summary>
        /// Cached result of CanOpenExcel: null means the registry has not been read yet. After the
        /// first call it keeps that answer for the rest of the process.
        /// </summary>
        private static bool ? _bCanOpenExcel = null;
        public static Key CharToKey(char c)
        {
            var keyConverter = new System.Windows.Forms.KeysConverter();
            // Digits are mapped by their offset from Key.D0, so '7' gives Key.D0 + 7 = Key.D7.
            // Other characters are uppercased and parsed by enum name, so 'a' gives Key.A, and a
            // character with no matching Key name makes Enum.Parse throw.
            if (c >= '0' && c <= '9')
                return Key.D0 + (c - '0');
            return (Key)Enum.Parse(typeof(Key), char.ToUpper(c).ToString());
        }

        /// <summary>
        /// Überprüft ob <see cref="System.String"/> NULL oder Emptystring ist
        /// Versteckt
        /// </summary>
        /// <param name="str">String</param>
        /// <returns>Boolean</returns>
        [Obsolete("String.IsNullOrEmpty verwenden")]
        public static bool IsNullOrEmpty(this String str)
        {
            return String.IsNullOrEmpty(str);
        }

        /// <summary>
        /// Versucht Text in die Zwischenablage zu kopieren
        /// </summary>
        /// <param name="text">Zu kopierender Text</param>
        /// <param name="bClear">Zwischenablage zuerst leeren</param>
        public static void TrySetClipboard(string text, bool bClear = false)
        {
            try
            {
                // Clearing happens only on request and always before SetText, so the clipboard
                // ends up holding just the new text.
                if (bClear)
                    Clipboard.Clear();

                Clipboard.SetText(text);
            }
            catch (Exception ex)
            {
                // Any exception is logged as a warning and swallowed, so callers get no sign that
                // the copy failed.
                BDSUILog.Logger.LogWarningWC(ex, "Fehler beim Setzten des Clipboards", "TrySetClipboard");
            }
        }

        /// <summary>
        /// Prüft ob der <see cref="int"/> zwischen den gegebenen Extremwerten (incl.) liegt
        /// </summary>
        /// <param name="i">Zu prüfender Wert</param>
        /// <param name="iMin">Minimumwert</param>
        /// <param name="iMax">Maximumwert</param>
        /// <returns></returns>
        public static bool Between(this int i, int iMin, int iMax)
        {
            // Both bounds are inclusive, so 5.Between(1, 5) is true; if iMin > iMax the result is
            // always false.
            return i >= iMin && i <= iMax;
        }

        /// <summary>
        /// Erstellt eine Liste an Items fürs PflegeListBoxgesteuter bsetimmte Eigenschaften der gegebenen Klasse werden als DisplayName verwendet
        /// </summary>
        /// <typeparam name="T">Typ des zu verwendente Objekts</typeparam>
        /// <param name="list">Zu verwendende Liste</param>
        /// <param name="DisplayMemberPropertyName">Eigenschaftsname der zu verwendenden DisplayMemberProzpety <see cref="T"/></param>
        /// <param name="DisplayMember2ToolTipPropertyName">Eigenschaftsname der zu verwendenden DisplayMember2isplayMemberProzpety (ToolTip) <see cref="T"/></param>
        /// <returns>Liste von <see cref="PflegeListBoxItem"/></returns>
        public static List<PflegeListBoxItem> ToPflegeList<T>(this List<T> list,
                                                              string DisplayMemberPropertyName,
                                                              string DisplayMember2ToolTipPropertyName = null,
                                                              Func<object, bool> deaktiviert = null,
                                                              Func<object, bool> durchgestrichen = null,
                                                              Func<object, bool> CheckBox1Fkt = null,
                                                              Func<object, bool> CheckBox2Fkt = null,
                                                              Func<object, bool> CheckBox3Fkt = null)
        {
            // The Background property is looked up once, on the runtime type of the first element,
            // and the same PropertyInfo is then used for every element. An empty list skips the
            // lookup and returns an empty result.
            PropertyInfo mybackground = null;

            if (list.Count > 0)
                mybackground = list[0].GetType().GetProperties().FirstOrDefault(n => n.Name == "Background");

            var retVal = new List<PflegeListBoxItem>();
            for (int i = 0; i < list.Count; i++)
            {
                PflegeListBoxItem item = new PflegeListBoxItem();
                item.Content = list[i];
                item.DisplayMemberPropertyName = DisplayMemberPropertyName;
                item.DisplayMember2ToolTipPropertyName = DisplayMember2ToolTipPropertyName;
                item.IstDeaktiviertFunc = deaktiviert;
                item.IstDurchgestrichenFunc = durchgestrichen;
                item.CheckBox1Func = CheckBox1Fkt;
                item.CheckBox2Func = CheckBox2Fkt;
                item.CheckBox3Func = CheckBox3Fkt;
                // Zero-based position of the item in the input list.
                item.DefaultOrder = i;

                if (mybackground != null)
                {
                    // Calls the property's first accessor on the content object and casts the
                    // result to Brush, so a value of another type throws InvalidCastException.
                    item.Background = (Brush)mybackground.GetAccessors()[0].Invoke(item.Content, null);
                }

                retVal.Add(item);
            }
            return retVal;
        }

        public static object FindDataItemfromDragDropUIElement(this UIElement uiElement)
        {
            // Walks up the visual tree to the enclosing DataRecordPresenter, takes its Record as a
            // DataRecord and returns the bound object of that row.
            return ((uiElement.FindVisualParent<DataRecordPresenter>() as RecordPresenter).Record as DataRecord).DataItem;
        }

        public async static void OpenCalculator(IWindowViewModel wnd)
        {
            try
            {
                // Any exception from starting the process is logged first and then reported to the
                // user as an error message on wnd.
                System.Diagnostics.Process.Start("calc");
            }
            catch (Exception ex)
            {
                BDSUILog.Logger.LogErrorWC(ex, "Fehler beim Starten des Taschenrechner-Prozess.", "OpenCalculator");
                await wnd.ShowMessageBox("Der Rechner konnte nicht gestartet werden!", MessageType.Error);
            }

        }

        public static bool CanOpenExcel()
        {
            if (!_bCanOpenExcel.HasValue)
            {
                try
                {
                    // Excel counts as available when HKEY_CLASSES_ROOT\Excel.Application\CurVer
                    // exists. Any exception during the lookup is stored as false.
                    _bCanOpenExcel = Registry.ClassesRoot.OpenSubKey("Excel.Application\\CurVer") != null;
                }
                catch
                {
                    _bCanOpenExcel = false;
                }
            }
            return _bCanOpenExcel.Value;
        }


        public async static void OpenExcel(IWindowViewModel wnd)
        {
            try
            {
                #region Start Excel via Latebinding
                // Late binding through the ProgID. If Excel is not registered this yields null and
                // the method returns without any message.
                dynamic XLApp = Type.GetTypeFromProgID("Excel.Application");
                if (XLApp != null)
                {

                    dynamic excelInstance = Activator.CreateInstance(XLApp);
                    dynamic workbooks = excelInstance.Workbooks;
                    // An empty workbook is added before the window is made visible, so Excel opens
                    // with a blank workbook.
                    workbooks.Add();
                    excelInstance.Visible = true;
                    // Releases the application's COM references to the workbooks collection and
                    // the Excel instance. The visible Excel window stays open for the user.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(workbooks);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(excelInstance);
                } 
                #endregion
            }
            catch (Exception ex)
            {
                BDSUILog.Logger.LogErrorWC(ex, "Fehler beim Starten von Microsoft Excel.", "OpenExcel");
                await wnd.ShowMessageBox("Fehler beim Starten von Microsoft Excel.", MessageType.Error);
            }
        }

        public static string GetInlinesAsText(TextBlock txt)
        {
            // A null TextBlock yields an empty string rather than an exception.
            if (txt == null)
                return "";
            var text = new StringBuilder();
            foreach (var inline in txt.Inlines)
            {
                // Only LineBreak and Run inlines contribute text, and other inline types are
                // skipped. For example, Run "A", LineBreak, Run "B" gives "A",
                // Environment.NewLine, "B".
                if (inline is LineBreak)
                {
                    text.AppendLine();
                }
                else if (inline is Run)
                {
                    text.Append(((Run)inline).Text);
                }
            }
            return text.ToString();
        }
    }
}
