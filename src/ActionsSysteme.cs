/*
 * Turns toolbox button requests into Windows actions: simulated keyboard shortcuts sent through
 * keybd_event, shell launches of tools and folders, elevated commands, and cleanup or diagnostic
 * work that returns a text report. Actions that need administrator rights build a cmd.exe or
 * powershell.exe command line and hand it to ExecuterEnAdmin, which starts it with the "runas"
 * verb and does not wait for it to finish. Keyboard actions mostly go through EnvoyerWinCombo,
 * which presses keys and releases them in reverse order. The class keeps no state between calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace HackMasterProApp
{
    /// <summary>
    /// Static helpers behind the toolbox buttons. Every public entry point catches its own failures
    /// and reports them in a message box, so a button click never throws into the form.
    /// </summary>
    public static class ActionsSysteme
    {
        /// <summary>
        /// Each call injects a single key event: flags 0 is a press and KEYEVENTF_KEYUP is a
        /// release, so every press below needs a matching release.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        [DllImport("user32.dll")]
        private static extern bool LockWorkStation();

        [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint SHEmptyRecycleBin(IntPtr hwnd, string pszRootPath, uint dwFlags);

        /// <summary>
        /// Flag for a key release, followed by the virtual-key codes of the Windows key, Ctrl,
        /// Shift and Alt.
        /// </summary>
        private const uint KEYEVENTF_KEYUP = 0x0002;
        private const byte VK_LWIN = 0x5B;
        private const byte VK_CONTROL = 0x11;
        private const byte VK_SHIFT = 0x10;
        private const byte VK_MENU = 0x12;

        /// <summary>
        /// Holds the Windows key, and Shift when asked, while tapping vkTouche, so that (byte)'E'
        /// yields Win+E. Casting a letter or digit works because those virtual-key codes equal the
        /// uppercase ASCII codes.
        /// </summary>
        private static void EnvoyerWinCombo(byte vkTouche, bool avecShift = false)
        {
            keybd_event(VK_LWIN, 0, 0, UIntPtr.Zero);
            if (avecShift) keybd_event(VK_SHIFT, 0, 0, UIntPtr.Zero);
            keybd_event(vkTouche, 0, 0, UIntPtr.Zero);
            // Keeps the key down for 35 ms before releasing it.
            System.Threading.Thread.Sleep(35);
            keybd_event(vkTouche, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            if (avecShift) keybd_event(VK_SHIFT, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            // The Windows key is released last. If it stayed down, later typing would be read as
            // Windows shortcuts.
            keybd_event(VK_LWIN, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
        }

        /// <summary>
        /// Maps a card id to one action. An id that matches no case does nothing. Most ids send a
        /// Win chord, while "win7" locks the session directly and "win4" goes through the clipboard
        /// helper.
        /// </summary>
        public static void SimulerRaccourciWindows(string idCarte)
        {
            try
            {
                switch (idCarte)
                {
                    case "win14": EnvoyerWinCombo((byte)'E'); break;
                    case "win21": EnvoyerWinCombo((byte)'I'); break;
                    // This chord has no Windows key: Ctrl and Shift are held, the third key is
                    // tapped, and then they are released in reverse order.
                    case "win9":
                        keybd_event(VK_CONTROL, 0, 0, UIntPtr.Zero);
                        keybd_event(VK_SHIFT, 0, 0, UIntPtr.Zero);
                        keybd_event(0x1B, 0, 0, UIntPtr.Zero);
                        keybd_event(0x1B, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                        keybd_event(VK_SHIFT, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                        keybd_event(VK_CONTROL, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                        break;
                    case "win26": EnvoyerWinCombo((byte)'1'); break;
                    // Passing true adds Shift, giving Win+Shift+S.
                    case "win5": EnvoyerWinCombo((byte)'S', true); break;
                    case "win4": ActiverEtOuvrirPressePapiers(); break;
                    // Numeric arguments are raw virtual-key codes, not characters.
                    case "win6": EnvoyerWinCombo(190); break;
                    case "win24": EnvoyerWinCombo((byte)'N'); break;
                    case "win25": EnvoyerWinCombo((byte)'A'); break;
                    case "win23": EnvoyerWinCombo((byte)'K'); break;
                    case "win7": LockWorkStation(); break;
                    case "win8": EnvoyerWinCombo((byte)'P'); break;
                    case "win15": EnvoyerWinCombo((byte)'M'); break;
                    case "win16": EnvoyerWinCombo((byte)'D'); break;
                    case "win17": EnvoyerWinCombo(188); break;
                    case "win18": EnvoyerWinCombo(40); break;
                    case "win19": EnvoyerWinCombo(38); break;
                    case "win20": EnvoyerWinCombo(37); break;
                    case "win27": EnvoyerWinCombo((byte)'Z'); break;
                    case "win28": EnvoyerWinCombo((byte)'H'); break;
                }
            }
            catch (Exception ex) { MessageBox.Show("Erreur lors de la simulation du raccourci : " + ex.Message); }
        }

        /// <summary>
        /// The "runas" verb only works with UseShellExecute set to true, and it raises the
        /// elevation prompt. Declining the prompt makes Process.Start throw. The method returns
        /// right after the launch and never reads output or waits for the exit. Pass cacherFenetre
        /// as false for commands whose window the user should read.
        /// </summary>
        public static void ExecuterEnAdmin(string fichier, string arguments, bool cacherFenetre = true)
        {
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = fichier,
                    Arguments = arguments,
                    Verb = "runas",
                    UseShellExecute = true,
                    WindowStyle = cacherFenetre ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal
                };
                Process.Start(startInfo);
            }
            catch
            {
                // Every failure ends here with the same text, including ones that have nothing to
                // do with rights, such as a missing executable.
                MessageBox.Show("Action annulée : les privilèges Administrateur sont requis.", "HackMaster Pro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Three keywords get special handling. Any other string goes to the shell as is, so it can
        /// be anything the shell can open.
        /// </summary>
        public static void OuvrirOutilWindows(string commande)
        {
            try
            {
                if (commande == "%temp%")
                {
                    // "%temp%" is not passed on; it becomes the folder returned by
                    // Path.GetTempPath().
                    Process.Start(new ProcessStartInfo(Path.GetTempPath()) { UseShellExecute = true });
                }
                else if (commande == "shell:startup")
                {
                    // "shell:startup" is given to Explorer as an argument rather than started
                    // itself.
                    Process.Start(new ProcessStartInfo("explorer.exe", "shell:startup") { UseShellExecute = true });
                }
                else if (commande == "wt-admin")
                {
                    // Opens Windows Terminal elevated and with a visible window.
                    ExecuterEnAdmin("wt.exe", "", false);
                }
                else
                {
                    Process.Start(new ProcessStartInfo(commande) { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Impossible d'ouvrir '" + commande + "' :\n" + ex.Message, "HackMaster Pro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Writes EnableClipboardHistory = 1 as a DWORD under the current user's Clipboard key,
        /// then sends Win+V. The value is written first, so the panel opens with history on.
        /// CreateSubKey opens the key if it exists and creates it if not.
        /// </summary>
        public static void ActiverEtOuvrirPressePapiers()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Clipboard"))
                {
                    key?.SetValue("EnableClipboardHistory", 1, RegistryValueKind.DWord);
                }
                EnvoyerWinCombo((byte)'V');
            }
            catch (Exception ex) { MessageBox.Show("Erreur Presse-papiers : " + ex.Message); }
        }

        /// <summary>
        /// Opens the shell folder with that CLSID through Explorer.
        /// </summary>
        public static void OuvrirGodMode()
        {
            try
            {
                Process.Start(new ProcessStartInfo("explorer.exe", "shell:::{ED7BA470-8E54-465E-825C-99712043E01C}") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Impossible d'ouvrir le God Mode :\n" + ex.Message, "HackMaster Pro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Restarts Explorer from an elevated, hidden PowerShell. Stop-Process -Force ends every
        /// explorer process, and Start-Process starts a new one.
        /// </summary>
        public static void ResetBarreDesTaches()
        {
            ExecuterEnAdmin("powershell.exe", "-NoProfile -ExecutionPolicy Bypass -Command \"Stop-Process -Name explorer -Force; Start-Process explorer\"");
        }

        public static void ResetPiloteClavier()
        {
            // Disables every keyboard-class device, waits two seconds, then re-enables them.
            // SilentlyContinue lets the pipeline move past a device that refuses.
            ExecuterEnAdmin("powershell.exe", "-NoProfile -ExecutionPolicy Bypass -Command \"Get-PnpDevice -Class Keyboard | Disable-PnpDevice -Confirm:$false -ErrorAction SilentlyContinue; Start-Sleep -Seconds 2; Get-PnpDevice -Class Keyboard | Enable-PnpDevice -Confirm:$false -ErrorAction SilentlyContinue\"");
        }

        public static void ReparerReseauComplet()
        {
            // In cmd, "&" runs each command in turn whatever the previous one returned. /k keeps
            // the visible window open so the output can be read.
            string netCmd = "ipconfig /flushdns & netsh winsock reset & netsh int ip reset & ipconfig /release & ipconfig /renew";
            ExecuterEnAdmin("cmd.exe", "/k echo === REPARATION RESEAU HACKMASTER PRO === & " + netCmd, false);
        }

        /// <summary>
        /// Empties the user temp folder and Windows\Temp. Top-level files are deleted first, then
        /// each top-level folder is removed depth-first, and locked or denied items are skipped.
        /// elementsSupprimes counts top-level files plus top-level folders that were fully removed.
        /// Files deleted inside subfolders add bytes but not items. For example, 3 loose files and
        /// one folder holding 50 files count as 4.
        /// </summary>
        public static string NettoyerFichiersTemporaires(bool viderCorbeille)
        {
            // The total only counts files whose deletion succeeded, at the top level and inside
            // SupprimerDossierRecursif.
            long totalOctetsLiberes = 0;
            int elementsSupprimes = 0;

            string[] cheminsTemp = new string[]
            {
                Path.GetTempPath(),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "Temp")
            };

            foreach (string cheminRoot in cheminsTemp)
            {
                try
                {
                    // A missing root is skipped. Any other failure while listing a root is
                    // swallowed by the outer catch, and the next root is tried.
                    if (!Directory.Exists(cheminRoot)) continue;
                    DirectoryInfo di = new DirectoryInfo(cheminRoot);

                    foreach (FileInfo file in di.GetFiles("*", SearchOption.TopDirectoryOnly))
                    {
                        try
                        {
                            // The length is read before Delete so that the freed size is known
                            // afterwards.
                            long taille = file.Length;
                            file.Delete();
                            totalOctetsLiberes += taille;
                            elementsSupprimes++;
                        }
                        catch (IOException) { /* Fichier verrouillé ou utilisé */ }
                        catch (UnauthorizedAccessException) { }
                    }

                    foreach (DirectoryInfo dir in di.GetDirectories())
                    {
                        try
                        {
                            SupprimerDossierRecursif(dir, ref totalOctetsLiberes);
                            // A top-level folder counts as one item only once it is gone.
                            if (!Directory.Exists(dir.FullName)) elementsSupprimes++;
                        }
                        catch (IOException) { /* Dossier partagé ou verrouillé */ }
                        catch (UnauthorizedAccessException) { }
                    }
                }
                catch (Exception) { }
            }

            if (viderCorbeille)
            {
                // A failure here is ignored. The space freed in the recycle bin is not included in
                // the returned total.
                try { SHEmptyRecycleBin(IntPtr.Zero, null, 0x0001 | 0x0002 | 0x0004); } catch { }
            }

            // Bytes become megabytes by dividing by 1024 × 1024, rounded to two places. For
            // example, 5,767,168 bytes gives 5.5.
            double megaOctets = Math.Round(totalOctetsLiberes / (1024.0 * 1024.0), 2);
            return $"Nettoyage terminé :\n• {elementsSupprimes} éléments temporaires purgés\n• {megaOctets} Mo d'espace libéré immédiatement.";
        }

        /// <summary>
        /// Depth-first: files first, then subfolders, then the folder itself. dir.Delete(false)
        /// only succeeds on an empty folder, so a locked file anywhere below keeps that folder and
        /// all its parents in place. The outer catch covers a failed GetFiles or GetDirectories.
        /// </summary>
        private static void SupprimerDossierRecursif(DirectoryInfo dir, ref long octetsLibere)
        {
            try
            {
                foreach (FileInfo f in dir.GetFiles())
                {
                    // The size is added only once Delete succeeded.
                    try { long taille = f.Length; f.Delete(); octetsLibere += taille; }
                    catch (IOException) { } catch (UnauthorizedAccessException) { }
                }
                foreach (DirectoryInfo sub in dir.GetDirectories())
                {
                    try { SupprimerDossierRecursif(sub, ref octetsLibere); }
                    catch (IOException) { } catch (UnauthorizedAccessException) { }
                }
                try { dir.Delete(false); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs PowerShell unelevated with no window and returns its standard output as formatted
        /// text. ReadToEnd blocks until PowerShell closes its output. Out-String -Width 120 sets
        /// the line width of the table. Size/1GB rounded to one decimal fills the size column.
        /// </summary>
        public static string LireSanteDisquesSMART()
        {
            try
            {
                var psi = new ProcessStartInfo("powershell.exe", "-NoProfile -Command \"Get-PhysicalDisk | Select-Object FriendlyName, MediaType, BusType, HealthStatus, OperationalStatus, @{Name='Taille(Go)';Expression={[math]::Round($_.Size/1GB,1)}} | Format-Table -AutoSize | Out-String -Width 120\"");
                psi.RedirectStandardOutput = true;
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                using (Process p = Process.Start(psi))
                {
                    string resultat = p.StandardOutput.ReadToEnd();
                    // Empty or whitespace-only output is reported as no disk found.
                    return string.IsNullOrWhiteSpace(resultat) ? "Aucun disque détecté." : resultat.Trim();
                }
            }
            catch (Exception ex) { return "Erreur lecture SMART : " + ex.Message; }
        }

        /// <summary>
        /// Validates a drive spec, asks for confirmation, then runs chkdsk elevated in a window
        /// that stays open. Null, blank or malformed input returns silently.
        /// </summary>
        public static void ReparerLecteurChkdsk(string lecteur)
        {
            if (string.IsNullOrWhiteSpace(lecteur)) return;
            // Keeps the first two characters, for example "D:\\" becomes "D:". Shorter input is
            // not a drive and returns.
            if (lecteur.Trim().Length < 2) return;
            string driveLetter = lecteur.Trim().Substring(0, 2);
            // For example, "c:\\temp" passes as "c:", while "12" or "\\\\?" is rejected.
            if (!char.IsLetter(driveLetter[0]) || driveLetter[1] != ':') return;
            DialogResult res = MessageBox.Show($"Lancer la réparation système (chkdsk {driveLetter} /f /x) ?\nLe lecteur sera temporairement démonté pour réparer les erreurs.", "Diagnostic SSD / USB", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (res == DialogResult.Yes) ExecuterEnAdmin("cmd.exe", $"/k chkdsk {driveLetter} /f /x", false);
        }

        /// <summary>
        /// Lets the user pick a folder, confirms, and then runs rmdir /s /q on it through the \\?\
        /// prefix, which lifts the usual path length limit. The command runs hidden, and /c closes
        /// it when done.
        /// </summary>
        public static void SupprimerDossierFantome()
        {
            using (FolderBrowserDialog fbd = new FolderBrowserDialog() { Description = "Sélectionne le dossier corrompu ou fantôme impossible à supprimer :" })
            {
                if (fbd.ShowDialog() == DialogResult.OK)
                {
                    string dossier = fbd.SelectedPath;
                    DialogResult res = MessageBox.Show($"ATTENTION : Détruire définitivement via le noyau Windows (\\\\?\\) le dossier :\n{dossier} ?", "Suppression Forcée", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (res == DialogResult.Yes)
                    {
                        ExecuterEnAdmin("cmd.exe", $"/c rmdir /s /q \"\\\\?\\{dossier}\"");
                        // This message appears as soon as the command is launched. It does not
                        // wait for the result.
                        MessageBox.Show("Commande de destruction envoyée au noyau Windows.", "HackMaster Pro");
                    }
                }
            }
        }

        public static void SauvegardeRobocopy()
        {
            // The destination dialog only opens when the source dialog returned OK, because &&
            // short-circuits.
            using (FolderBrowserDialog fbdSource = new FolderBrowserDialog() { Description = "1/2 : Dossier SOURCE à sauver (ex: SSD ou clé USB) :" })
            {
                using (FolderBrowserDialog fbdDest = new FolderBrowserDialog() { Description = "2/2 : Dossier DESTINATION sur ton PC :" })
                {
                    if (fbdSource.ShowDialog() == DialogResult.OK && fbdDest.ShowDialog() == DialogResult.OK)
                    {
                        // /E copies subfolders, including empty ones. /R:1 /W:1 limits retries on
                        // locked files to one retry after one second instead of robocopy's long
                        // defaults. The trailing backslash of a drive root such as "E:\" would
                        // escape the closing quote: it is doubled, and robocopy reads one back.
                        string source = fbdSource.SelectedPath.EndsWith("\\") ? fbdSource.SelectedPath + "\\" : fbdSource.SelectedPath;
                        string destination = fbdDest.SelectedPath.EndsWith("\\") ? fbdDest.SelectedPath + "\\" : fbdDest.SelectedPath;
                        // /k keeps the visible window open with robocopy's summary.
                        ExecuterEnAdmin("cmd.exe", $"/k robocopy \"{source}\" \"{destination}\" /E /R:1 /W:1", false);
                    }
                }
            }
        }
    }
}
