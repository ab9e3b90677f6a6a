/*
 * Shows a borderless progress window while a background thread reads the processor name, a
 * preferred video adapter and installed RAM through WMI, then opens a web address carrying those
 * values in its query string and quits. A UI timer animates the bar up to 90 on its own schedule.
 * The worker polls the shared progress field until it reaches 90, then marshals the finished state
 * to the UI thread with Invoke. Any exception during the scan leaves the window open with an error
 * message and opens no address.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using System.Threading;
using System.Diagnostics;

namespace QuadeNia
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs an STA thread; Application.Run returns once Application.Exit is
        /// called.
        /// </summary>
        [STAThread] static void Main() { Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false); Application.Run(new ScannerForm()); }
    }

    public class ScannerForm : Form
    {
        private Label lblTitle, lblStatus, lblSubtitle;
        private ProgressBar pBar;
        private System.Windows.Forms.Timer scanTimer;
        /// <summary>
        /// The UI timer writes this and the scan thread polls it. It takes only even values from 0
        /// to 90 until it is set to 100.
        /// </summary>
        private int progress = 0;
        /// <summary>
        /// These defaults remain when WMI returns no usable name.
        /// </summary>
        private string cpu = "Bilinmeyen CPU", gpu = "Bilinmeyen GPU";
        private long ramGB = 0;

        public ScannerForm()
        {
            this.Text = "MELRITRO Sistem Tarayıcı";
            this.Size = new Size(420, 260);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.FormBorderStyle = FormBorderStyle.None;
            this.BackColor = Color.FromArgb(9, 10, 15);
            // Releasing capture and sending WM_NCLBUTTONDOWN (0xA1) with HTCAPTION (0x2) makes
            // Windows treat the press as a title-bar drag, which a window with no border lacks.
            this.MouseDown += (s, e) => { if (e.Button == MouseButtons.Left) { NativeMethods.ReleaseCapture(); NativeMethods.SendMessage(this.Handle, 0xA1, 0x2, 0); } };

            Button btnClose = new Button { Text = "X", Font = new Font("Segoe UI", 10, FontStyle.Bold), ForeColor = Color.Gray, FlatStyle = FlatStyle.Flat, Size = new Size(40, 40), Location = new Point(380, 0), Cursor = Cursors.Hand };
            btnClose.FlatAppearance.BorderSize = 0;
            btnClose.FlatAppearance.MouseOverBackColor = Color.Red;
            btnClose.Click += (s, e) => Application.Exit();
            this.Controls.Add(btnClose);

            lblTitle = new Label { Text = "MELRITRO DONANIM TARAMASI", Font = new Font("Segoe UI", 16, FontStyle.Bold), ForeColor = Color.FromArgb(255, 77, 0), AutoSize = true, Location = new Point(60, 40) };
            this.Controls.Add(lblTitle);
            lblSubtitle = new Label { Text = "Kaldırır Mı? özelliği için sistem taranıyor...", Font = new Font("Segoe UI", 9, FontStyle.Regular), ForeColor = Color.FromArgb(148, 163, 184), AutoSize = true, Location = new Point(85, 80) };
            this.Controls.Add(lblSubtitle);
            lblStatus = new Label { Text = "Ekran Kartı Okunuyor...", Font = new Font("Segoe UI", 11, FontStyle.Bold), ForeColor = Color.White, AutoSize = true, Location = new Point(115, 130) };
            this.Controls.Add(lblStatus);

            pBar = new ProgressBar { Style = ProgressBarStyle.Continuous, Size = new Size(320, 8), Location = new Point(50, 170) };
            this.Controls.Add(pBar);

            scanTimer = new System.Windows.Forms.Timer();
            // At +2 per 40 ms tick, the bar reaches 90 after 45 ticks, about 1.8 seconds, however
            // fast the scan runs.
            scanTimer.Interval = 40;
            scanTimer.Tick += ScanTimer_Tick;
            scanTimer.Start();

            Thread scanThread = new Thread(DoScan);
            // A background thread does not keep the process alive, so closing with X also ends the
            // scan.
            scanThread.IsBackground = true;
            scanThread.Start();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, Color.FromArgb(255, 77, 0), 1, ButtonBorderStyle.Solid, Color.FromArgb(255, 77, 0), 1, ButtonBorderStyle.Solid, Color.FromArgb(255, 77, 0), 1, ButtonBorderStyle.Solid, Color.FromArgb(255, 77, 0), 1, ButtonBorderStyle.Solid);
        }

        private void ScanTimer_Tick(object sender, EventArgs e)
        {
            if (progress < 90) progress += 2;
            pBar.Value = progress;
            // Exact equality works because progress steps 0, 2, 4… and passes 30 and 60 once each.
            if (progress == 30) lblStatus.Text = "İşlemci Kontrol Ediliyor...";
            if (progress == 60) lblStatus.Text = "Bellek (RAM) Ölçülüyor...";
        }

        private void DoScan()
        {
            try
            {
                Thread.Sleep(800);
                using (var searcher = new ManagementObjectSearcher("select Name from Win32_Processor"))
                {
                    // Only the first processor counts. The break sits outside the null check, so a
                    // null Name on the first result still ends the loop and keeps the default.
                    foreach (ManagementObject obj in searcher.Get()) { object prop = obj["Name"]; if (prop != null) cpu = prop.ToString(); break; }
                }

                using (var searcher = new ManagementObjectSearcher("select Name from Win32_VideoController"))
                {
                    string bestGpu = "";
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        object prop = obj["Name"];
                        if (prop != null)
                        {
                            string currentGpu = prop.ToString();
                            // Generic display adapters are skipped entirely.
                            if (currentGpu.Contains("Basic Display") || currentGpu.Contains("Standart")) continue;
                            // A name with a discrete-card marker replaces any earlier pick. Other
                            // names count only while nothing is picked yet. For example, "Intel
                            // UHD 620" followed by "NVIDIA GeForce GTX 1650" yields the NVIDIA
                            // name.
                            if (currentGpu.IndexOf("NVIDIA", StringComparison.OrdinalIgnoreCase) >= 0 || currentGpu.IndexOf(" RX ", StringComparison.OrdinalIgnoreCase) >= 0 || currentGpu.IndexOf("RTX", StringComparison.OrdinalIgnoreCase) >= 0 || currentGpu.IndexOf("GTX", StringComparison.OrdinalIgnoreCase) >= 0) bestGpu = currentGpu;
                            else if (string.IsNullOrEmpty(bestGpu)) bestGpu = currentGpu;
                        }
                    }
                    if (!string.IsNullOrEmpty(bestGpu)) gpu = bestGpu;
                }

                using (var searcher = new ManagementObjectSearcher("select TotalPhysicalMemory from Win32_ComputerSystem"))
                {
                    // Rounds up to whole GiB: 17,079,869,440 bytes is about 15.9 GiB, which gives
                    // 16.
                    foreach (ManagementObject obj in searcher.Get()) { long ramBytes = Convert.ToInt64(obj["TotalPhysicalMemory"]); ramGB = (long)Math.Ceiling(ramBytes / (1024.0 * 1024.0 * 1024.0)); break; }
                }

                // Collapses runs of whitespace so each name has single spaces.
                cpu = System.Text.RegularExpressions.Regex.Replace(cpu, @"\s+", " ").Trim();
                gpu = System.Text.RegularExpressions.Regex.Replace(gpu, @"\s+", " ").Trim();

                // The completed state is never shown before the animated bar reaches 90.
                while (true) { if (progress >= 90) break; Thread.Sleep(50); }

                // Invoke blocks until the UI thread runs this. Stopping the timer keeps it from
                // overwriting progress afterwards.
                this.Invoke((MethodInvoker)(() => {
                    progress = 100; pBar.Value = 100; scanTimer.Stop();
                    lblStatus.Text = "Analiz Tamamlandı! Sonuçlar açılıyor...";
                    lblStatus.ForeColor = Color.FromArgb(16, 185, 129);
                    lblStatus.Location = new Point(65, 130);
                }));

                Thread.Sleep(1500);

                // EscapeDataString encodes spaces as %20; swapping in + turns "Intel Core i5" into
                // "Intel+Core+i5".
                string url_cpu = Uri.EscapeDataString(cpu).Replace("%20", "+");
                string url_gpu = Uri.EscapeDataString(gpu).Replace("%20", "+");
                
                string targetUrl = "https://melritro.example/kaldirir-mi?scan=success&cpu=" + url_cpu + "&gpu=" + url_gpu + "&ram=" + ramGB;
                // UseShellExecute lets the shell open the address with the default handler.
                ProcessStartInfo psi = new ProcessStartInfo { FileName = targetUrl, UseShellExecute = true };
                Process.Start(psi);

                this.Invoke((MethodInvoker)(() => Application.Exit()));
            }
            catch (Exception) 
            {
                // Any failure in WMI, Invoke or the launch ends up here, and the form stays open.
                this.Invoke((MethodInvoker)(() => { scanTimer.Stop(); lblStatus.Text = "Hata: Lütfen Yönetici Olarak Çalıştırın."; lblStatus.ForeColor = Color.Red; }));
            }
        }
    }
}
