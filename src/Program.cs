using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TELNOTRO
{
    // TELNOTRO two-in-one:
    //   1) Double-clicked: downloads the TELNOTRO client, registers the bbclient://
    //      protocol and places a desktop shortcut.
    //   2) Opened from a bbclient:// link ("Jugar" on the site): launches the client
    //      with the game id and ticket from the link.
    internal static class Program
    {
        private static readonly string DOM = Environment.GetEnvironmentVariable("TELNOTRO_DOM") ?? "play-server.example";
        private static readonly string SITE = "https://" + DOM;
        private static readonly string ZIP = SITE + "/downloads/telnotro-cliente-pc-v2.zip";

        private const string CA = "https://play-server.example/downloads/play-server-ca.crt";
        private const string CLIENT_EXE = "CarbonPlayerBeta.exe";

        private static string Dest { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TELNOTRO"); } }
        private static string ClientDir { get { return Path.Combine(Dest, "Client"); } }
        private static string ClientExe { get { return Path.Combine(ClientDir, CLIENT_EXE); } }
        private static string Self { get { return Assembly.GetExecutingAssembly().Location; } }

        [STAThread]
        private static void Main(string[] args)
        {
            string first = args.Length > 0 ? args[0] : "";
            if (first.IndexOf("bbclient://", StringComparison.OrdinalIgnoreCase) >= 0) Play(first);
            else Installer();
        }

        // ---------- Play (Jugar) ----------
        private static void Play(string url)
        {
            string place = Match(url, @"place=(\d+)");
            string ticket = Match(url, @"ticket=([^&]+)");
            ticket = Regex.Replace(ticket, "[\"\\\\]", "");
            if (place.Length == 0) { MessageBox.Show("El enlace de juego no trae el ID del juego.", "TELNOTRO", MessageBoxButtons.OK, MessageBoxIcon.Exclamation); return; }
            if (!File.Exists(ClientExe))
            {
                var r = MessageBox.Show("Todavia no tienes el cliente TELNOTRO instalado.\n\n¿Lo instalo ahora? (tarda un par de minutos)", "TELNOTRO", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (r != DialogResult.Yes) return;
                if (!EnsureClient(null)) return;
            }
            try
            {
                string joinUrl = "https://" + DOM + "/game/PlaceLauncher.ashx?placeid=" + place + "&ticket=" + ticket + "&2020=true";
                ProcessStartInfo si = new ProcessStartInfo(ClientExe);
                si.Arguments = "-a \"https://" + DOM + "/Login/Negotiate.ashx\" -j \"" + joinUrl + "\" -t \"" + ticket + "\"";
                si.WorkingDirectory = ClientDir;
                si.UseShellExecute = true;
                Process.Start(si);
            }
            catch (Exception ex) { MessageBox.Show("No pude abrir el juego: " + ex.Message, "TELNOTRO", MessageBoxButtons.OK, MessageBoxIcon.Hand); }
        }

        private static string Match(string s, string pattern)
        {
            Match m = Regex.Match(s ?? "", pattern, RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : "";
        }

        // ---------- Installer ----------
        private static void Installer()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            using (Form f = new Form())
            {
                f.Text = "TELNOTRO"; f.FormBorderStyle = FormBorderStyle.FixedDialog; f.StartPosition = FormStartPosition.CenterScreen;
                f.MaximizeBox = false; f.MinimizeBox = false; f.ClientSize = new Size(460, 190);
                f.BackColor = System.Drawing.Color.FromArgb(24, 24, 28); f.ForeColor = System.Drawing.Color.White;
                PictureBox pb = new PictureBox(); try { pb.Image = System.Drawing.Icon.ExtractAssociatedIcon(Self).ToBitmap(); } catch { }
                pb.SizeMode = PictureBoxSizeMode.Zoom; pb.SetBounds(20, 24, 96, 96); f.Controls.Add(pb);
                Label t = new Label(); t.Text = "TELNOTRO"; t.Font = new Font("Segoe UI", 20, FontStyle.Bold); t.SetBounds(136, 24, 300, 36); f.Controls.Add(t);
                Label status = new Label(); status.Text = "Preparando..."; status.Font = new Font("Segoe UI", 9); status.SetBounds(136, 64, 300, 40); f.Controls.Add(status);
                ProgressBar bar = new ProgressBar(); bar.SetBounds(136, 108, 300, 14); bar.Style = ProgressBarStyle.Marquee; f.Controls.Add(bar);
                f.Shown += (s, e) => { Application.DoEvents(); RunInstall(f, status); };
                Application.Run(f);
            }
        }

        private static void RunInstall(Form f, Label status)
        {
            try
            {
                status.Text = "Comprobando el cliente..."; Application.DoEvents();
                if (!EnsureClient(status)) { status.Text = "No se pudo descargar el cliente."; return; }

                status.Text = "Registrando el boton Jugar..."; Application.DoEvents();
                RegisterHandler();              // bbclient:// -> this exe
                MakeShortcut();

                status.Text = "Abriendo la web..."; Application.DoEvents();
                try { Process.Start(SITE); } catch { }
                System.Threading.Thread.Sleep(700);
                f.Close();
            }
            catch (Exception ex) { status.Text = "Error: " + ex.Message; }
        }

        private static bool EnsureClient(Label status)
        {
            if (File.Exists(ClientExe)) return true;
            string tmp = Path.Combine(Path.GetTempPath(), "telnotro-cliente.zip");
            try
            {
                Directory.CreateDirectory(Dest);
                if (File.Exists(tmp)) File.Delete(tmp);
                if (!Download(ZIP, tmp, status) || new FileInfo(tmp).Length < 20000000)
                { MessageBox.Show("No se pudo descargar el cliente desde " + DOM, "TELNOTRO"); return false; }

                if (status != null) { status.Text = "Descomprimiendo..."; Application.DoEvents(); }
                string tmpDir = Path.Combine(Path.GetTempPath(), "telnotro-unzip");
                if (Directory.Exists(tmpDir)) Directory.Delete(tmpDir, true);
                ZipFile.ExtractToDirectory(tmp, tmpDir);

                Directory.CreateDirectory(ClientDir);
                string src = tmpDir;
                string inner = Path.Combine(tmpDir, "Cliente");
                if (Directory.Exists(inner)) src = inner;
                foreach (string d in Directory.GetDirectories(src, "*", SearchOption.AllDirectories))
                    Directory.CreateDirectory(d.Replace(src, ClientDir));
                foreach (string fpath in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
                {
                    string dest = fpath.Replace(src, ClientDir);
                    if (File.Exists(dest)) File.SetAttributes(dest, FileAttributes.Normal);
                    File.Copy(fpath, dest, true);
                }
                try { Directory.Delete(tmpDir, true); } catch { }
                try { File.Delete(tmp); } catch { }
                return File.Exists(ClientExe);
            }
            catch (Exception ex) { MessageBox.Show("Error instalando el cliente: " + ex.Message, "TELNOTRO"); return false; }
        }

        private static bool Download(string url, string path, Label status)
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                using (WebClient c = new WebClient()) { c.Headers.Add("User-Agent", "TELNOTRO/2.0"); c.DownloadFile(url, path); }
                return true;
            }
            catch { return false; }
        }

        // ---------- protocol + shortcut ----------
        private static void RegisterHandler()
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\Classes\bbclient"))
                {
                    k.SetValue("", "URL: bbclient Protocol"); k.SetValue("URL Protocol", "");
                    using (RegistryKey c = k.CreateSubKey(@"shell\open\command"))
                        c.SetValue("", "\"" + Self + "\" \"%1\"");
                }
            }
            catch { }
        }

        private static void MakeShortcut()
        {
            try
            {
                string lnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "TELNOTRO.lnk");
                Type t = Type.GetTypeFromProgID("WScript.Shell");
                dynamic sh = Activator.CreateInstance(t);
                dynamic s = sh.CreateShortcut(lnk);
                s.TargetPath = Self; s.WorkingDirectory = Dest; s.IconLocation = Self + ",0"; s.Description = "TELNOTRO"; s.Save();
            }
            catch { }
        }
    }
}
