// Stand-in for the WIA device selection dialog: a WinForms window listing the stand-in scanners.
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WIA
{
    public class CommonDialog
    {
        /// <summary>
        /// Shows the scanners of the given type and connects the chosen one. No scanner throws
        /// the no-device error; with one scanner and alwaysSelectDevice false it is taken without
        /// asking; a cancelled dialog gives null, or the cancel error when cancelError is set.
        /// </summary>
        public Device ShowSelectDevice(WiaDeviceType deviceType, bool alwaysSelectDevice, bool cancelError)
        {
            var devices = new DeviceManager().DeviceInfos
                .Where(d => deviceType == WiaDeviceType.UnspecifiedDeviceType || d.Type == deviceType)
                .ToList();
            if (devices.Count == 0)
            {
                throw new COMException("Es ist kein Gerät verfügbar.", WiaHResult.NoDeviceAvailable);
            }
            if (devices.Count == 1 && !alwaysSelectDevice)
            {
                return devices[0].Connect();
            }

            using (var form = new Form { Text = "Gerät auswählen", Width = 420, Height = 260, StartPosition = FormStartPosition.CenterScreen, FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false })
            {
                var list = new ListBox { Left = 12, Top = 12, Width = 380, Height = 150, DisplayMember = nameof(DeviceInfo.Name) };
                list.Items.AddRange(devices.Cast<object>().ToArray());
                list.SelectedIndex = 0;
                var ok = new Button { Text = "OK", Left = 226, Top = 178, Width = 80, DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Abbrechen", Left = 312, Top = 178, Width = 80, DialogResult = DialogResult.Cancel };
                form.Controls.AddRange(new Control[] { list, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                if (form.ShowDialog() == DialogResult.OK && list.SelectedItem is DeviceInfo chosen)
                {
                    return chosen.Connect();
                }
            }
            if (cancelError)
            {
                throw new COMException("Die Auswahl wurde abgebrochen.", WiaHResult.Cancelled);
            }
            return null;
        }
    }
}
