/*
 * Shows a small status window while an installer process runs, then starts the main executable
 * once that process is gone. On load, a background thread runs DoWork, which keeps reading
 * Fixwerte.MSIExecPId until it is not -1, then checks on each pass whether a process with that id
 * still exists. DoOutput writes timestamped lines into the text box through the UI thread. When
 * the lookup fails, StartProg waits, launches the executable, tries to bring its window to the
 * front and closes the form. Setting Shutdown to true ends the loop without starting anything.
 */
using QUAVABEX.Threading;
using JALRINIX.Common;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace JALRINIX.DataService
{
    public class Updatestatus : Form
    {
        private readonly Microsoft.Extensions.Logging.ILogger _logger;
        /// <summary>
        /// DoWork checks this only at the top of each pass, so a pass that has already begun still
        /// finishes its sleeps.
        /// </summary>
        private bool _bShutdown;
        private System.ComponentModel.IContainer components;
        private Label lblTitle;
        private TextBox txtHD;

        [DllImport("USER32.DLL")]
        public static extern Boolean SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// -1 means no installer id is known yet; once a real id is read it is kept for the rest of
        /// the loop.
        /// </summary>
        private int _pid = -1;

        public Updatestatus(Microsoft.Extensions.Logging.ILogger logger)
        {
            InitializeComponent();
            _logger = logger;
            Load += Updatestatus_Load;
        }

        public Boolean Shutdown
        {
            get { return _bShutdown; }
            set { _bShutdown = value; }
        }

        private void Updatestatus_Load(object sender, EventArgs e)
        {
            // The polling runs off the UI thread so the sleeps in DoWork and StartProg do not
            // freeze the window.
            new Thread(DoWork).Start2("Updatestatus_Load");
        }

        private void DoOutput(string sOut)
        {
            // Invoke blocks the worker until the UI thread has appended the line, so lines appear
            // in the order they were sent.
            txtHD.Invoke(new Action(() => {
                txtHD.Text += DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss") + " " + sOut + "\r\n";
                txtHD.SelectionStart = txtHD.Text.Length;
                txtHD.ScrollToCaret();
            }));
        }

        private void DoWork()
        {
            Process p = null;

            while (!_bShutdown)
            {
                if (_pid == -1)
                {
                    // This is read again on every pass while the id is still -1, so the form can
                    // open before the installer has published its id.
                    _pid = Fixwerte.MSIExecPId;
                }

                if (_pid != -1)
                {
                    /* wait for process */
                    try
                    {
                        // GetProcessById throws when no process with that id is running; the catch
                        // then leaves p null, which means the installer has ended.
                        p = Process.GetProcessById(_pid);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogInformation(ex, $"DoWork: Der Setup-Prozess (PID: '{_pid}') kann nicht mehr ausgelesen werden. Wahrscheinlich ist dieser bereits abgeschlossen.");
                    }

                    // p is reset to null at the end of every pass, so a null here can only come
                    // from a failed lookup in this pass.
                    if (p == null)
                    {
                        /* no process --> make start of the program */
                        StartProg();
                        return;
                    }
                }

                if (_pid == -1)
                {
                    DoOutput("Warte auf Start des Setupprogramms ...");
                    Thread.Sleep(2500);
                }

                if (p != null)
                {
                    // While the installer is alive, each pass takes about 1.5 s and adds one line.
                    Thread.Sleep(500);
                    DoOutput("Aktualisierung läuft ...");
                    Thread.Sleep(1000);
                    p = null;
                }
            }
        }

        public void StartProg()
        {
            // The executable is looked up one folder above the entry assembly's folder; for
            // example, C:\App\Service gives C:\App.
            string InstallationPath = Directory.GetParent(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location))?.FullName;

            DoOutput("Starte Programm ...");

            // anderen Prozess schließen erlauben
            Thread.Sleep(5000);

            Process p = null;
            try
            {
                // A failed start is only logged; p stays null and the loop below then waits out
                // all its retries.
                p = Process.Start(Path.Combine(InstallationPath, Fixwerte.MAIN_EXE));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"StartProg: Starten des Clients nach dem Update aus dem Verzeichnis '{InstallationPath}' fehlgeschlagen.");
            }

            // There are ten tries 2.5 s apart, about 25 s in all, because the new process may not
            // have a main window yet.
            const int retries = 10;
            for (int i = 0; i < retries; i++)
            {
                Thread.Sleep(2500);
                if (TrySetForegroundWindow(p))
                    break;
            }

            // StartProg runs on the worker thread, so Close has to be marshalled to the UI thread.
            Invoke(new Action(Close));
        }

        /// <summary>
        /// Attempts to set the foreground window for a given process.
        /// </summary>
        /// <param name="p">The process for which to attempt to raise its main window</param>
        /// <returns>Whether the attempt was successful</returns>
        private Boolean TrySetForegroundWindow(Process p)
        {
            if (p != null)
            {
                try
                {
                    return SetForegroundWindow(p.MainWindowHandle);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"TrySetForegroundWindow: Prozess '{p}'");
                }
            }

            return false;
        }

        protected override void Dispose(bool disposing)
        {
            // The components are released only on an explicit Dispose, not from the finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Updatestatus));
            lblTitle = new Label();
            txtHD = new TextBox();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.AutoSize = true;
            lblTitle.Font = new System.Drawing.Font("Verdana", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            lblTitle.Location = new System.Drawing.Point(19, 9);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new System.Drawing.Size(340, 23);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "Obleza Digital Aktualisierung...";
            // 
            // txtHD
            // 
            txtHD.Location = new System.Drawing.Point(16, 46);
            txtHD.Multiline = true;
            txtHD.Name = "txtHD";
            txtHD.Size = new System.Drawing.Size(488, 143);
            txtHD.TabIndex = 1;
            // 
            // Updatestatus
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(519, 200);
            Controls.Add(txtHD);
            Controls.Add(lblTitle);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            MaximumSize = new System.Drawing.Size(535, 239);
            MinimumSize = new System.Drawing.Size(535, 239);
            Name = "Updatestatus";
            SizeGripStyle = SizeGripStyle.Hide;
            Text = "Updatestatus";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
