/*
 * Hosts a WebView2 browser that shows two HTML pages taken from the executable's embedded
 * resources and turns messages from those pages into Windows actions. The constructor writes a
 * version.txt beside the executable, creates shortcuts, unpacks the pages into a temp folder,
 * builds the window and then starts the browser engine, which serves that folder under the virtual
 * host hackmaster.exe. After each navigation a script is injected: the home page gets a bridge
 * that extends its own data and functions, and the game page gets hooks that report hits and
 * crashes. Pages post "ACTION|value" strings, which RecevoirActionDuSite splits and sends to
 * ActionsSysteme, EffetsWindows, page navigation or the update check. The update check compares a
 * remote version string with VERSION_EXE and can replace the running executable through a batch
 * file.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace HackMasterProApp
{
    /// <summary>
    /// Main and only window. The browser control, the return button, the effects helper and the
    /// extraction folder are fields because the message handler, the navigation handler and the
    /// click handler all reach them after construction.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Created in ConfigurerFenetre and docked to fill the form; its CoreWebView2 exists only
        /// after the await in InitialiserMoteurWeb completes.
        /// </summary>
        private WebView2 webView;
        /// <summary>
        /// Shown only while the game page is open. NaviguerVers sets its visibility on every
        /// navigation.
        /// </summary>
        private Button btnRetourHackMaster;
        /// <summary>
        /// Receives every FX_ and GAME_ message. It is built with this form, so it is created in
        /// the constructor before any page can post a message.
        /// </summary>
        private EffetsWindows effets;
        /// <summary>
        /// Temp folder that holds the unpacked HTML pages. It is set in
        /// ExtraireRessourcesIncorporeesDuExe, and both NaviguerVers and the virtual host mapping
        /// depend on it, so extraction must run before the web engine starts.
        /// </summary>
        private string dossierInterne;
        /// <summary>
        /// Tracks the F11 full-screen toggle so that each key press flips between a borderless
        /// maximized window and a normal sizable one.
        /// </summary>
        private bool pleinEcran = false;

        // 📦 NUMÉRO DE VERSION ACTUEL DE L'APP (.EXE)
        private const string VERSION_EXE = "1.1.1";
        /// <summary>
        /// An address in the HACKMASTER_URL_MAJ environment variable replaces the default
        /// version-file address. It is read once, when the class is first used.
        /// </summary>
        private static readonly string URL_VERCEL_VERSION = Environment.GetEnvironmentVariable("HACKMASTER_URL_MAJ") ?? "https://app-portal.example/version.txt";

        /// <summary>
        /// Container disposed in Dispose. InitializeComponent fills it with an empty container.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Order matters here. The controls must exist before the engine starts, and the folder
        /// must be extracted before the virtual host mapping and the first navigation.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            // --- CRÉATION AUTOMATIQUE DE version.txt À CÔTÉ DE L'EXE ---
            try
            {
                // Uses the same "version|url" layout that VerifierMiseAJourDepuisVercel parses, so
                // this file can be uploaded as the remote version file. An error such as a
                // read-only install folder is swallowed by the empty catch.
                string pathWebsite = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "version.txt");
                File.WriteAllText(pathWebsite, $"{VERSION_EXE}|https://app-portal.example/HackMasterProApp.exe");
            }
            catch { }

            // Runs on every launch, but it only starts PowerShell when the Start Menu shortcut is
            // missing.
            EnregistrerDansMenuDemarrerWindows();

            // Needs the form instance, and is built before any navigation so that effect messages
            // always find it.
            effets = new EffetsWindows(this);
            // Overwrites the pages in the temp folder on every launch, so the folder reflects the
            // embedded copies of the running executable.
            ExtraireRessourcesIncorporeesDuExe();

            // Creates webView and the return button; InitialiserMoteurWeb reads webView straight
            // after.
            ConfigurerFenetre();
            // This method is async void, so the constructor returns before the engine is ready.
            // The first page loads later, from the continuation.
            InitialiserMoteurWeb();
        }

        /// <summary>
        /// Creates a Start Menu shortcut and a desktop shortcut that point to the running
        /// executable. The check only looks at the Start Menu link: if the user deletes only the
        /// desktop one, it is not recreated, and if the Start Menu one is missing, both are
        /// rewritten.
        /// </summary>
        private void EnregistrerDansMenuDemarrerWindows()
        {
            try
            {
                // Full path of the running executable; it becomes the shortcut target and its
                // folder becomes the working directory.
                string exePathReel = Application.ExecutablePath;
                // Skips shortcut creation when running from a Debug build output folder, so
                // development runs leave the Start Menu and desktop alone.
                if (exePathReel.IndexOf(@"\bin\Debug\", StringComparison.OrdinalIgnoreCase) >= 0) return;

                // Per-user Start Menu Programs folder, so no elevation is needed to write the
                // link.
                string menuStartPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", "HackMaster Pro.lnk");
                // Desktop link with the same name. It is only written when the Start Menu link is
                // missing.
                string bureauPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "HackMaster Pro.lnk");

                // The presence of this one link decides whether both links are created.
                if (!File.Exists(menuStartPath))
                {
                    // Each path is placed in a PowerShell single-quoted literal, where a quote is
                    // written as two quotes. Replace turns O'Brien into O''Brien, so a user folder
                    // with an apostrophe still gives a valid command.
                    string psScript = $@"
$WshShell = New-Object -ComObject WScript.Shell;
$Shortcut1 = $WshShell.CreateShortcut('{menuStartPath.Replace("'", "''")}');
$Shortcut1.TargetPath = '{exePathReel.Replace("'", "''")}';
$Shortcut1.WorkingDirectory = '{Path.GetDirectoryName(exePathReel)!.Replace("'", "''")}';
$Shortcut1.Description = 'HackMaster Pro - Application Windows';
$Shortcut1.Save();

$Shortcut2 = $WshShell.CreateShortcut('{bureauPath.Replace("'", "''")}');
$Shortcut2.TargetPath = '{exePathReel.Replace("'", "''")}';
$Shortcut2.WorkingDirectory = '{Path.GetDirectoryName(exePathReel)!.Replace("'", "''")}';
$Shortcut2.Description = 'HackMaster Pro - Application Windows';
$Shortcut2.Save();";

                    // Started hidden and not awaited, so startup does not wait for the shortcut
                    // COM calls. Their result is never read, and the surrounding catch only covers
                    // errors thrown while starting the process.
                    Process.Start(new ProcessStartInfo("powershell.exe", "-NoProfile -ExecutionPolicy Bypass -Command \"" + psScript + "\"")
                    { CreateNoWindow = true, UseShellExecute = false });
                }
            }
            catch { }
        }

        /// <summary>
        /// The folder name is fixed, so every instance and every launch share the same temp folder.
        /// CreateDirectory does nothing when it already exists.
        /// </summary>
        private void ExtraireRessourcesIncorporeesDuExe()
        {
            dossierInterne = Path.Combine(Path.GetTempPath(), "HackMasterPro_ExeEngine");
            Directory.CreateDirectory(dossierInterne);

            // Home page, loaded first and again by the return button.
            ExtraireFichierDepuisExe("index.html");
            // Game page, opened by the PLAY_GAME message.
            ExtraireFichierDepuisExe("twin_breaker_jeu_d_avion_3d_v10.html");
        }

        /// <summary>
        /// Copies one page into the temp folder. It first looks for an embedded resource and
        /// otherwise uses a file beside the executable. If neither exists, nothing is written, and
        /// NaviguerVers later shows its warning unless an older copy is still in the folder.
        /// </summary>
        private void ExtraireFichierDepuisExe(string nomFichier)
        {
            // FileMode.Create below truncates any copy left by an earlier launch.
            string cheminSortie = Path.Combine(dossierInterne, nomFichier);
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Resource names carry a namespace prefix, so the match is on the end of the name,
            // ignoring case. For example, "HackMasterProApp.index.html" matches "index.html". When
            // several names match, the first one listed wins.
            string? resourceName = assembly.GetManifestResourceNames()
                                     .FirstOrDefault(r => r.EndsWith(nomFichier, StringComparison.OrdinalIgnoreCase));

            // Found in the executable: copy it and skip the disk fallback.
            if (resourceName != null)
            {
                // The null-forgiving operator holds because the name comes from
                // GetManifestResourceNames of the same assembly.
                using (Stream stream = assembly.GetManifestResourceStream(resourceName)!)
                using (FileStream fileOut = new FileStream(cheminSortie, FileMode.Create, FileAccess.Write))
                {
                    // Streams the resource to disk without loading the whole page into memory
                    // first.
                    stream.CopyTo(fileOut);
                }
                // Return now, so a loose file on disk never overrides the embedded copy.
                return;
            }

            // Fallback for builds where the page is not embedded but was copied to the output
            // folder.
            string fallbackDev = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, nomFichier);
            if (File.Exists(fallbackDev))
            {
                // Overwrite is true so a stale copy from an earlier launch is replaced.
                File.Copy(fallbackDev, cheminSortie, true);
            }
        }

        /// <summary>
        /// Sets the window's look and builds the two controls. The button is placed over the
        /// browser's top-left area instead of in a separate bar, so the page keeps the full client
        /// area.
        /// </summary>
        private void ConfigurerFenetre()
        {
            // Reuses the executable's own icon, so the window matches the shortcuts created
            // earlier.
            this.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);
            this.Text = "HackMaster Pro - Application Windows (.EXE)";
            // Replaces the 800 by 450 size set in InitializeComponent.
            this.Size = new Size(1400, 880);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.Black;

            // Floating red button drawn over the web content. It starts hidden, and NaviguerVers
            // shows it only on the game page.
            btnRetourHackMaster = new Button
            {
                Text = "⬅ Retour à HackMaster Pro",
                Size = new Size(210, 36),
                Location = new Point(200, 14),
                BackColor = Color.FromArgb(230, 25, 25),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold),
                Cursor = Cursors.Hand,
                Visible = false
            };
            btnRetourHackMaster.FlatAppearance.BorderColor = Color.Gold;
            btnRetourHackMaster.FlatAppearance.BorderSize = 2;
            // Always returns to the home page. Its NavigationCompleted runs the bridge script and
            // the silent update check again.
            btnRetourHackMaster.Click += (s, e) => NaviguerVers("index.html");

            // Fill docking makes the browser take the whole client area. The button is then drawn
            // above it.
            webView = new WebView2 { Dock = DockStyle.Fill, DefaultBackgroundColor = Color.White };
            this.Controls.Add(btnRetourHackMaster);
            this.Controls.Add(webView);
            // Without this the docked browser could cover the button, since both share the same
            // area.
            btnRetourHackMaster.BringToFront();
        }

        /// <summary>
        /// async void because the constructor cannot await it. Any exception here is raised on the
        /// UI thread instead of being returned to a caller.
        /// </summary>
        private async void InitialiserMoteurWeb()
        {
            // Creates the default browser environment. CoreWebView2 is null until this completes,
            // so everything below must come after it.
            await webView.EnsureCoreWebView2Async();
            webView.CoreWebView2.SetVirtualHostNameToFolderMapping("hackmaster.exe", dossierInterne, CoreWebView2HostResourceAccessKind.Allow);

            // Handlers are attached before the first Navigate, so the first page's messages and
            // its completion event are not missed.
            webView.CoreWebView2.WebMessageReceived += RecevoirActionDuSite;
            webView.CoreWebView2.NavigationCompleted += PageChargee;

            // F11 flips pleinEcran. When it is set, the border is removed and the window
            // maximized; pressing again restores a sizable normal window.
            webView.KeyDown += (s, e) => { if (e.KeyCode == Keys.F11) { pleinEcran = !pleinEcran; FormBorderStyle = pleinEcran ? FormBorderStyle.None : FormBorderStyle.Sizable; WindowState = pleinEcran ? FormWindowState.Maximized : FormWindowState.Normal; } };
            // First page shown. If index.html was not extracted, a warning box appears instead.
            NaviguerVers("index.html");
        }

        /// <summary>
        /// Navigation goes through this method for both pages. It checks that the file exists in
        /// the temp folder, sets the return button's visibility and then loads the page through the
        /// virtual host. A missing file stops navigation with a message box, and the current page
        /// stays.
        /// </summary>
        private void NaviguerVers(string fichier)
        {
            string chemin = Path.Combine(dossierInterne, fichier);
            if (!File.Exists(chemin))
            {
                MessageBox.Show($"Le fichier '{fichier}' n'a pas été trouvé dans le .EXE.\n\nDans Visual Studio, clique sur '{fichier}' dans l'Explorateur de solutions et mets 'Action de génération = Ressource incorporée'.", "Fichier non incorporé", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Visibility follows the file name, so any file whose name contains "twin_breaker"
            // shows the return button.
            btnRetourHackMaster.Visible = fichier.Contains("twin_breaker");
            // Uses the mapped virtual host, so the page's origin matches the prefix that
            // RecevoirActionDuSite accepts.
            webView.CoreWebView2.Navigate($"https://hackmaster.exe/{fichier}");
        }

        /// <summary>
        /// Runs after every navigation and picks the injected script by URL substring. The home
        /// page gets the bridge, and the game page gets hit and crash hooks. Other URLs get
        /// nothing. A fresh document resets the window flags, so each load gets the script again.
        /// </summary>
        private async void PageChargee(object? sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Source is null before any load; the empty string then matches neither branch.
            string currentUrl = webView.Source?.ToString() ?? "";

            // The game is tested first, so a URL containing both substrings is treated as the
            // game.
            if (currentUrl.Contains("twin_breaker"))
            {
                // The __twinHooked flag stops a second injection into the same document from
                // adding duplicate observers. A node with class "pop" added to #hud posts
                // GAME_IMPACT with an empty value. When #end loses its "hide" class and #et
                // contains "DÉTRUIT", the script posts GAME_CRASH with the text of #why. A missing
                // element just skips its observer.
                string hookJs = @"
                (function() {
                    if (window.__twinHooked) return;
                    window.__twinHooked = true;
                    const hud = document.getElementById('hud');
                    if (hud) {
                        new MutationObserver(function(muts) {
                            muts.forEach(function(m) {
                                m.addedNodes.forEach(function(n) {
                                    if (n.classList && n.classList.contains('pop'))
                                        window.chrome.webview.postMessage('GAME_IMPACT|');
                                });
                            });
                        }).observe(hud, { childList: true });
                    }
                    const endEl = document.getElementById('end');
                    if (endEl) {
                        new MutationObserver(function() {
                            if (!endEl.classList.contains('hide') && document.getElementById('et')?.textContent.includes('DÉTRUIT')) {
                                window.chrome.webview.postMessage('GAME_CRASH|' + (document.getElementById('why')?.textContent || ''));
                            }
                        }).observe(endEl, { attributes: true, attributeFilter: ['class'] });
                    }
                })();";
                // Awaited so that the hooks are installed before this handler returns. The script
                // itself returns nothing useful.
                await webView.CoreWebView2.ExecuteScriptAsync(hookJs);
            }
            else if (currentUrl.Contains("index.html"))
            {
                // Rebuilds the bridge on every home page load, including each return from the
                // game.
                await webView.CoreWebView2.ExecuteScriptAsync(ScriptPontHackMaster());

                // --- VÉRIFICATION SILENCIEUSE À CHAQUE CHARGEMENT DE LA PAGE D'ACCUEIL ---
                _ = VerifierMiseAJourDepuisVercel(false);
            }
        }

        /// <summary>
        /// With afficherSiDejaAJour false, only the update prompt can appear. A network or parse
        /// error stays silent unless the user had already accepted the update. With true, from the
        /// CHECK_UPDATE button, the "already up to date" box and any error box are also shown.
        /// Accepting downloads the new executable to temp, writes a batch file that replaces the
        /// running one, starts it and exits the app.
        /// </summary>
        private async Task VerifierMiseAJourDepuisVercel(bool afficherSiDejaAJour)
        {
            // Set before the download starts, so a failed download or write after the user said
            // yes still shows the error box.
            bool majAcceptee = false;
            try
            {
                using var client = new HttpClient();
                // Keeps a silent startup check from hanging for long on a bad connection.
                client.Timeout = TimeSpan.FromSeconds(6);
                // The tick count added as a query value makes each request URL unique, so caches
                // return the current file. The "version|url" body from the constructor's
                // version.txt fits this parser.
                string reponse = await client.GetStringAsync(URL_VERCEL_VERSION + "?t=" + DateTime.Now.Ticks);
                var parties = reponse.Trim().Split('|');

                string versionDistante = parties[0].Trim();
                string urlExeDistant = parties.Length > 1 ? parties[1].Trim() : "https://app-portal.example/HackMasterProApp.exe";

                // Plain string inequality, with no version ordering. Any remote string that is not
                // exactly "1.1.1" leads to the prompt.
                if (versionDistante != VERSION_EXE)
                {
                    var result = MessageBox.Show($"🚀 Une nouvelle mise à jour de HackMaster Pro est disponible !\n\n" +
                                                 $"• Version actuelle : v{VERSION_EXE}\n" +
                                                 $"• Nouvelle version : v{versionDistante}\n\n" +
                                                 $"Voulez-vous télécharger et installer la mise à jour maintenant ?",
                                                 "Mise à jour disponible - HackMaster Pro", MessageBoxButtons.YesNo, MessageBoxIcon.Information);

                    // Only an explicit Yes downloads anything; No ends the check silently.
                    if (result == DialogResult.Yes)
                    {
                        majAcceptee = true;
                        string exeActuel = Application.ExecutablePath;
                        // Fixed temp names; an earlier download or script at these paths is
                        // overwritten.
                        string exeNouveau = Path.Combine(Path.GetTempPath(), "HackMasterPro_New.exe");
                        string scriptMaj = Path.Combine(Path.GetTempPath(), "maj_hackmaster.bat");

                        // Les 6 s ne valent que pour version.txt : l'exe a son propre client, au délai par défaut.
                        using var clientTelechargement = new HttpClient();
                        // The whole executable is held in memory as one array before it is written
                        // to disk.
                        byte[] fichierExe = await clientTelechargement.GetByteArrayAsync(urlExeDistant);
                        File.WriteAllBytes(exeNouveau, fichierExe);

                        // The batch file waits 2 seconds so this process can exit and release its
                        // lock on the executable. It then moves the download over it, starts the
                        // new copy, and %~f0 deletes the batch file itself.
                        string contenuBat = $@"@echo off
timeout /t 2 /nobreak >nul
move /y ""{exeNouveau}"" ""{exeActuel}"" >nul
start """" ""{exeActuel}""
del ""%~f0""";

                        File.WriteAllText(scriptMaj, contenuBat);
                        // Started without waiting. The exit on the next line has to happen inside
                        // the batch file's 2-second wait for the move to succeed.
                        Process.Start(new ProcessStartInfo(scriptMaj) { CreateNoWindow = true, UseShellExecute = false });
                        // Closes the app while the batch file waits.
                        Application.Exit();
                    }
                }
                else if (afficherSiDejaAJour)
                {
                    // Only reached from the manual check, when the remote string equals
                    // VERSION_EXE.
                    MessageBox.Show($"✅ Ton application HackMaster Pro est déjà à jour (v{VERSION_EXE}) !", "Aucune mise à jour", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch
            {
                // Si on est lancé par bouton manuel, ou si la mise à jour a été acceptée, on affiche l'erreur. Sinon, au lancement, on reste silencieux.
                if (afficherSiDejaAJour || majAcceptee)
                {
                    // Shown for a manual check or an accepted update; a silent startup check that
                    // fails shows nothing.
                    MessageBox.Show("Impossible de vérifier la mise à jour pour le moment.\nVérifie ta connexion Internet ou que 'version.txt' est bien en ligne sur app-portal.example.",
                        "Serveur de mise à jour", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Dispatches messages posted by the pages. Each message is "ACTION|value", split on the
        /// first '|' only. For example, "CMD_ADMIN|a|b" gives action CMD_ADMIN and value "a|b", and
        /// "GOD_MODE|" gives an empty value. Unknown actions fall through the switch and are
        /// ignored. It is async void because WebView2 raises the event synchronously while some
        /// branches await.
        /// </summary>
        private async void RecevoirActionDuSite(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            // A null Source makes the conditional call yield null, and "!= true" then rejects it.
            // Only pages under the mapped virtual host are accepted.
            if (e.Source?.StartsWith("https://hackmaster.exe/", StringComparison.OrdinalIgnoreCase) != true) return;
            string message = e.TryGetWebMessageAsString();
            // Drops null or empty messages before splitting.
            if (string.IsNullOrEmpty(message)) return;
            string[] parties = message.Split(new char[] { '|' }, 2);
            string action = parties[0];
            string valeur = parties.Length > 1 ? parties[1] : "";

            switch (action)
            {
                // Opens the public site in the default browser through the shell, not inside the
                // WebView.
                case "OPEN_WEB":
                    Process.Start(new ProcessStartInfo("https://app-portal.example") { UseShellExecute = true });
                    break;

                case "CHECK_UPDATE":
                    // Awaited with the manual flag, so an "already up to date" result and any
                    // error are both reported.
                    await VerifierMiseAJourDepuisVercel(true);
                    break;

                case "PLAY_GAME":
                    // Leaves the home page. The game's NavigationCompleted installs the hit and
                    // crash hooks, and the return button appears.
                    NaviguerVers("twin_breaker_jeu_d_avion_3d_v10.html");
                    break;

                case "RUN":
                    // The value is passed through unchanged: a Run command such as "ncpa.cpl",
                    // "%temp%" or "shell:startup".
                    ActionsSysteme.OuvrirOutilWindows(valeur);
                    break;
                case "SIM_KEY":
                    // The value is a shortcut card id such as "win7", sent by the bridge's table
                    // buttons.
                    ActionsSysteme.SimulerRaccourciWindows(valeur);
                    break;

                case "CLIPBOARD_WINV":
                    ActionsSysteme.ActiverEtOuvrirPressePapiers();
                    break;

                case "GOD_MODE":
                    ActionsSysteme.OuvrirGodMode();
                    break;

                case "RESET_TASKBAR":
                    ActionsSysteme.ResetBarreDesTaches();
                    break;

                case "RESET_KEYBOARD":
                    ActionsSysteme.ResetPiloteClavier();
                    break;

                case "REPAIR_NETWORK":
                    ActionsSysteme.ReparerReseauComplet();
                    break;

                case "CLEAN_TEMP":
                    // The page sends "0" for temp files only and "1" to add the Recycle Bin; any
                    // value other than "1" counts as false.
                    string ReponseClean = ActionsSysteme.NettoyerFichiersTemporaires(valeur == "1");
                    MessageBox.Show(ReponseClean, "HackMaster Pro", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;

                case "SSD_SMART":
                    // The text is placed in a JavaScript template literal. Backslashes are escaped
                    // first, so the backslashes added before backticks are not doubled again.
                    // Carriage returns are dropped, and the line feeds that remain are legal
                    // inside the backtick string.
                    string res = ActionsSysteme.LireSanteDisquesSMART().Replace("\\", "\\\\").Replace("`", "\\`").Replace("\r", "");
                    // textContent shows the report as plain text in the SSD card's output block.
                    await webView.CoreWebView2.ExecuteScriptAsync("document.getElementById('ssd-smart-out').textContent = `" + res + "`;");
                    break;

                case "SSD_CHKDSK":
                    // The value is a drive from the page's select list, such as "F:".
                    ActionsSysteme.ReparerLecteurChkdsk(valeur);
                    break;

                case "SSD_GHOST":
                    ActionsSysteme.SupprimerDossierFantome();
                    break;

                case "SSD_ROBOCOPY":
                    ActionsSysteme.SauvegardeRobocopy();
                    break;

                case "CMD_ADMIN":
                    // Values starting with these prefixes are run by PowerShell and the rest by
                    // cmd. For example, "Stop-Process -Name explorer -Force; Start-Process
                    // explorer" goes to PowerShell, while "ipconfig /flushdns && netsh winsock
                    // reset" goes to cmd. StartsWith here is culture-sensitive and case-sensitive.
                    if (valeur.StartsWith("irm ") || valeur.StartsWith("Get-PnpDevice") || valeur.StartsWith("Stop-Process") || valeur.StartsWith("("))
                    {
                        ActionsSysteme.ExecuterEnAdmin("powershell.exe", $"-NoProfile -ExecutionPolicy Bypass -Command \"{valeur}\"");
                    }
                    else
                    {
                        // /k leaves the console open after the command, so its output stays
                        // visible.
                        ActionsSysteme.ExecuterEnAdmin("cmd.exe", $"/k {valeur}");
                    }
                    break;

                // The bridge sends "ON" or "OFF" from the page's own state after its toggle runs,
                // so the Windows effect follows the page effect.
                case "FX_MATRIX": effets.BasculerMatrixWindows(valeur == "ON"); break;
                case "FX_BUBBLES_CSS": effets.BasculerBullesCssWindows(valeur == "ON"); break;
                case "FX_BUBBLES_REAL": effets.LancerVraiesBullesWindows(); break;
                case "FX_SHAKE": effets.BasculerSeisme(valeur == "ON"); break;
                case "FX_CURSOR": effets.BasculerBugCurseur(valeur == "ON"); break;
                // The value is the spin count from the page; a non-numeric value is ignored.
                case "FX_SPIN": if (int.TryParse(valeur, out int c)) effets.TourbillonBureau(c); break;

                // Awaited so the impact shake finishes inside this handler.
                case "GAME_IMPACT": await effets.SecouerImpactAvion(); break;
                // The value is the crash reason text from the game's #why element, possibly empty.
                case "GAME_CRASH": effets.DeclencherCrashAvion(valeur); break;
            }
        }

        /// <summary>
        /// Builds the home page bridge script. It depends on globals of index.html (data,
        /// renderPage, navigate, makeHackCard, the effect toggles, their state variables and
        /// calculateStats), wraps some of them and adds markup. The __hmReady flag keeps repeated
        /// injection into the same document from adding the content twice. sendExe joins action and
        /// value with '|', the same format RecevoirActionDuSite splits. Devs exec strings
        /// containing ':' are split the same way: "CMD_ADMIN:net user" sends CMD_ADMIN with value
        /// "net user", and the special value SSD_CHKDSK_F sends SSD_CHKDSK with "F:".
        /// </summary>
        private string ScriptPontHackMaster()
        {
            // Tab auto-scroll: the edge zone is the smaller of 130 px and 24% of the bar's width,
            // and the speed rises to 11 px per frame at the outer edge. For a 1000 px bar the zone
            // is 130, and a pointer at x=65 gives -((130-65)/130)*11 = -5.5. The frame loop stops
            // once the speed is 0.2 or less. The wheel listener is non-passive so preventDefault
            // can turn vertical scrolling into horizontal. Table rows use index i+1 to skip the
            // header, the exe-b class stops duplicate buttons after re-rendering, and the wrapped
            // renderPage re-adds buttons on each render. The version in the update card is literal
            // text and does not follow VERSION_EXE.
            return @"
            (function() {
                if (window.__hmReady) return;
                window.__hmReady = true;
                const sendExe = (a, v = '') => window.chrome.webview.postMessage(a + '|' + v);

                const adSide = document.querySelector('.home-ad-sidebar');
                if (adSide) adSide.style.display = 'none';

                // 1. DÉFILEMENT AUTOMATIQUE DES ONGLETS AU MOUVEMENT DE LA SOURIS + MOLETTE
                const navTabs = document.getElementById('nav-tabs-container');
                if (navTabs) {
                    let scrollSpeed = 0;
                    let scrollRAF = null;

                    function loopAutoScroll() {
                        if (Math.abs(scrollSpeed) > 0.2) {
                            navTabs.scrollLeft += scrollSpeed;
                            scrollRAF = requestAnimationFrame(loopAutoScroll);
                        } else {
                            scrollRAF = null;
                        }
                    }

                    navTabs.style.scrollBehavior = 'auto';

                    navTabs.addEventListener('mousemove', function(e) {
                        const rect = navTabs.getBoundingClientRect();
                        const x = e.clientX - rect.left;
                        const zone = Math.min(130, rect.width * 0.24);

                        if (x < zone) {
                            scrollSpeed = -((zone - x) / zone) * 11;
                        } else if (x > rect.width - zone) {
                            scrollSpeed = ((x - (rect.width - zone)) / zone) * 11;
                        } else {
                            scrollSpeed = 0;
                        }

                        if (scrollSpeed !== 0 && !scrollRAF) {
                            scrollRAF = requestAnimationFrame(loopAutoScroll);
                        }
                    });

                    navTabs.addEventListener('mouseleave', function() {
                        scrollSpeed = 0;
                    });

                    navTabs.addEventListener('wheel', function(e) {
                        e.preventDefault();
                        navTabs.scrollLeft += (e.deltaY !== 0 ? e.deltaY : e.deltaX);
                    }, { passive: false });
                }

                // 2. Bouton '🌐 Site' dans la barre du haut
                const navRight = document.querySelector('.nav-right');
                if (navRight) {
                    const bWeb = document.createElement('button');
                    bWeb.className = 'lang-btn';
                    bWeb.innerHTML = '<i class=""fa-solid fa-globe""></i> Site';
                    bWeb.onclick = () => sendExe('OPEN_WEB');
                    navRight.insertBefore(bWeb, document.getElementById('lang-btn'));
                }

                // 3. Ajout des commandes Win+R et PowerShell dans data.windows
                data.windows.run_commands.push(
                    { id:'run_wt', type:'shortcut', title:{fr:'Windows Terminal (Admin)', en:'Windows Terminal (Admin)'}, desc:{fr:'Ouvre directement Windows Terminal en mode Administrateur.', en:'Opens Windows Terminal as Admin.'}, keys:['Win','R'], cmdToType:'wt-admin' },
                    { id:'run_uac', type:'shortcut', title:{fr:'Paramètres UAC (Admin)', en:'UAC Settings'}, desc:{fr:'Modifie les demandes d\'autorisation Administrateur.', en:'Changes UAC settings.'}, keys:['Win','R'], cmdToType:'UserAccountControlSettings' },
                    { id:'run_rsop', type:'shortcut', title:{fr:'Stratégies de groupe (RSoP)', en:'Group Policy RSoP'}, desc:{fr:'Affiche les stratégies GPO actives sur le PC.', en:'Displays active Group Policies.'}, keys:['Win','R'], cmdToType:'rsop.msc' }
                );
                data.windows.commands.unshift(
                    { id:'win_ctitus', type:'command', title:{fr:'Chris Titus WinUtil', en:'Chris Titus WinUtil'}, desc:{fr:'Outil complet d\'optimisation et de nettoyage Windows en PowerShell.', en:'Complete Windows utility in PowerShell.'}, code:'irm https://www.christitus.com/win | iex' }
                );

                // 4. REMPLISSAGE DE L'ONGLET DEVS
                data.devs = {
                    scripts: [
                        { id:'dev1', icon:'<i class=""fa-solid fa-terminal""></i>', type:'command', title:{fr:'PowerShell : Redémarrer l\'interface Windows Explorer', en:'PowerShell: Restart Explorer Shell'}, desc:{fr:'Commande issue de ton script Reset_Taskbar.bat pour tuer et relancer proprement le shell graphique Windows.', en:'Cleanly kills and restarts the Windows Explorer shell process.'}, code:'Stop-Process -Name explorer -Force; Start-Process explorer', exec:'RESET_TASKBAR' },
                        { id:'dev2', icon:'<i class=""fa-solid fa-keyboard""></i>', type:'command', title:{fr:'PowerShell PnP : Réinitialiser les pilotes matériels Clavier', en:'PowerShell PnP: Reset Keyboard Drivers'}, desc:{fr:'Commande issue de ton script ResetClavier.bat : désactive puis réactive à chaud tous les périphériques de classe Keyboard.', en:'Disables and re-enables all Keyboard class PnP devices.'}, code:'Get-PnpDevice -Class Keyboard | Disable-PnpDevice -Confirm:$false -ErrorAction SilentlyContinue; Start-Sleep -Seconds 2; Get-PnpDevice -Class Keyboard | Enable-PnpDevice -Confirm:$false -ErrorAction SilentlyContinue', exec:'RESET_KEYBOARD' },
                        { id:'dev3', icon:'<i class=""fa-solid fa-network-wired""></i>', type:'command', title:{fr:'Stack Réseau : Reset Winsock, Pile TCP/IP & Bail DHCP', en:'Network Stack: Reset Winsock, TCP/IP & DHCP'}, desc:{fr:'Purge le cache DNS, réinitialise le catalogue de sockets Windows (Winsock), la pile IP et renouvelle le bail DHCP.', en:'Flushes DNS, resets Winsock catalog, TCP/IP stack and renews DHCP lease.'}, code:'ipconfig /flushdns && netsh winsock reset && netsh int ip reset && ipconfig /release && ipconfig /renew', exec:'REPAIR_NETWORK' },
                        { id:'dev4', icon:'<i class=""fa-solid fa-radiation""></i>', type:'command', title:{fr:'Préfixe Noyau Win32 (\\\\?\\) : Supprimer un dossier fantôme', en:'Win32 Kernel Prefix (\\\\?\\): Delete Ghost Folder'}, desc:{fr:'Ordonne au noyau NT de contourner la vérification de syntaxe de l\'Explorateur pour détruire un dossier corrompu.', en:'Bypasses Win32 path parsing to force delete corrupted folders.'}, code:'rmdir /s /q ""\\\\?\\C:\\Chemin\\DossierCorrompu""', exec:'SSD_GHOST' },
                        { id:'dev5', icon:'<i class=""fa-solid fa-copy""></i>', type:'command', title:{fr:'Robocopy : Copie bas niveau tolérante aux pannes disque', en:'Robocopy: Fault-tolerant low-level copy'}, desc:{fr:'Copie une arborescence en ignorant les verrous du presse-papiers et en limitant les tentatives (/R:1 /W:1) sur disque abîmé.', en:'Copies directory trees resiliently on damaged drives.'}, code:'robocopy ""C:\\Source"" ""D:\\Destination"" /E /R:1 /W:1', exec:'SSD_ROBOCOPY' },
                        { id:'dev6', icon:'<i class=""fa-solid fa-hard-drive""></i>', type:'command', title:{fr:'CHKDSK : Démontage forcé et réparation de table d\'allocation', en:'CHKDSK: Force dismount & file table repair'}, desc:{fr:'Vérifie l\'intégrité d\'un système de fichiers NTFS/FAT32/exFAT (/f) en forçant le démontage préalable du volume (/x).', en:'Fixes filesystem errors and forces volume dismount.'}, code:'chkdsk X: /f /x', exec:'SSD_CHKDSK_F' },
                        { id:'dev7', icon:'<i class=""fa-solid fa-user-shield""></i>', type:'command', title:{fr:'Élévation UAC auto en Batch / PowerShell (Verb RunAs)', en:'Auto UAC Elevation in Batch / PowerShell'}, desc:{fr:'Vérifie les droits via net session et relance automatiquement le script courant en Administrateur sans fichier VBS.', en:'Checks admin rights and relaunches current script with RunAs verb.'}, code:'net session >nul 2>&1 || powershell -NoProfile -Command ""Start-Process \'%~f0\' -Verb RunAs""' },
                        { id:'dev8', icon:'<i class=""fa-solid fa-users-gear""></i>', type:'command', title:{fr:'Net User : Créer un compte Administrateur local en CLI', en:'Net User: Create Local Admin Account via CLI'}, desc:{fr:'Crée un utilisateur local Windows et l\'ajoute immédiatement au groupe local Administrateurs.', en:'Creates a local user and adds it to Administrators.'}, code:'net user DevAdmin MonMotDePasse /add && net localgroup Administrateurs DevAdmin /add', exec:'CMD_ADMIN:net user' },
                        { id:'dev9', icon:'<i class=""fa-solid fa-shield-cat""></i>', type:'command', title:{fr:'GPO & RSoP : Forcer l\'actualisation et auditer les stratégies', en:'GPO & RSoP: Force update & audit policies'}, desc:{fr:'Actualise les stratégies Active Directory (gpupdate) et ouvre la console du jeu de stratégies résultant (rsop.msc).', en:'Refreshes Group Policies and opens RSoP console.'}, code:'gpupdate /force && rsop.msc', exec:'RUN:rsop.msc' },
                        { id:'dev10', icon:'<i class=""fa-brands fa-microsoft""></i>', type:'command', title:{fr:'C# Win32 P/Invoke : Rendre une fenêtre Click-Through (Overlay)', en:'C# Win32 P/Invoke: Click-Through Transparent Window'}, desc:{fr:'Snippet C# utilisant user32.dll (WS_EX_LAYERED | WS_EX_TRANSPARENT) pour laisser les clics traverser une fenêtre.', en:'C# snippet using user32.dll to make a Form click-through.'}, code:'int style = GetWindowLong(this.Handle, -20);\nSetWindowLong(this.Handle, -20, style | 0x80000 | 0x20);' }
                    ]
                };

                const pageDevs = document.getElementById('page-devs');
                if (pageDevs) {
                    pageDevs.innerHTML = `
                        <button class='back-btn' onclick=""navigate('home',null)""><i class='fa-solid fa-arrow-left'></i> <span data-fr='Retour' data-en='Back'>Retour</span></button>
                        <div class='section-header'>
                            <div class='section-tag'>DEVS & SYSADMIN PRO</div>
                            <div class='section-title' data-fr='Scripts Système, PowerShell, Réseau & C# Win32' data-en='System Scripts, PowerShell, Network & C# Win32'>Scripts Système, PowerShell, Réseau & C# Win32</div>
                            <div class='section-sub' data-fr='Toutes nos commandes d\'administration, de dépannage matériel et d\'automatisation Windows testables en un clic.' data-en='All our admin, hardware troubleshooting and Windows automation commands.'>Toutes nos commandes d'administration, de dépannage matériel et d'automatisation Windows testables en un clic.</div>
                        </div>
                        <div class='hack-grid' id='devs-cmd-grid'></div>
                    `;
                }

                // 5. Ajout de l'onglet 'SSD & Nettoyage'
                const tabSsd = document.createElement('button');
                tabSsd.className = 'tab';
                tabSsd.innerHTML = '<i class=""fa-solid fa-hard-drive""></i> SSD & Nettoyage';
                tabSsd.onclick = function() { navigate('ssd', this); };
                navTabs.insertBefore(tabSsd, navTabs.children[3]);

                const pageSsd = document.createElement('div');
                pageSsd.className = 'page';
                pageSsd.id = 'page-ssd';
                pageSsd.innerHTML = `
                    <button class='back-btn' onclick=""navigate('home',null)""><i class='fa-solid fa-arrow-left'></i> Retour</button>
                    <div class='section-header'>
                        <div class='section-tag'>MAINTENANCE & DIAGNOSTIC</div>
                        <div class='section-title'>Nettoyage, Réseau & Disques SSD / USB</div>
                        <div class='section-sub'>Exécute directement les réparations sur Windows sans taper de commandes.</div>
                    </div>
                    <div class='hack-grid'>
                        <div class='hack-card'>
                            <span class='hack-type'>Nettoyage</span>
                            <div class='hack-title'><span style='margin-right:8px;color:var(--red)'><i class='fa-solid fa-broom'></i></span>Purger %TEMP% et Corbeille</div>
                            <div class='hack-desc'>Supprime automatiquement tous les fichiers temporaires inutiles pour libérer de l'espace disque.</div>
                            <button class='ext-btn' onclick=""window.chrome.webview.postMessage('CLEAN_TEMP|0')"">⚡ Nettoyer %TEMP%</button>
                            <button class='ext-btn' style='background:#111827;margin-left:6px' onclick=""window.chrome.webview.postMessage('CLEAN_TEMP|1')"">🗑️ + Corbeille</button>
                        </div>
                        <div class='hack-card'>
                            <span class='hack-type'>Réseau & Wi-Fi</span>
                            <div class='hack-title'><span style='margin-right:8px;color:var(--red)'><i class='fa-solid fa-wifi'></i></span>Réinitialiser Carte Réseau & DNS</div>
                            <div class='hack-desc'>Exécute flushdns, winsock reset, int ip reset, release et renew d'un seul coup.</div>
                            <button class='ext-btn' onclick=""window.chrome.webview.postMessage('REPAIR_NETWORK|')"">⚡ Réparer Réseau</button>
                            <button class='ext-btn' style='background:#111827;margin-left:6px' onclick=""window.chrome.webview.postMessage('RUN|ncpa.cpl')"">⚙️ Cartes Réseau</button>
                        </div>
                        <div class='hack-card'>
                            <span class='hack-type'>Système (.bat)</span>
                            <div class='hack-title'><span style='margin-right:8px;color:var(--red)'><i class='fa-solid fa-screwdriver-wrench'></i></span>Barre des tâches & Clavier</div>
                            <div class='hack-desc'>Relance proprement Explorer si la barre des tâches plante, ou réinitialise le pilote du clavier.</div>
                            <button class='ext-btn' onclick=""window.chrome.webview.postMessage('RESET_TASKBAR|')"">🔄 Reset Barre des tâches</button>
                            <button class='ext-btn' style='background:#111827;margin-left:6px' onclick=""window.chrome.webview.postMessage('RESET_KEYBOARD|')"">⌨️ Reset Clavier</button>
                        </div>
                        <div class='hack-card'>
                            <span class='hack-type'>Diagnostic SSD / USB</span>
                            <div class='hack-title'><span style='margin-right:8px;color:var(--red)'><i class='fa-solid fa-hard-drive'></i></span>Santé SMART des Disques</div>
                            <div class='hack-desc'>Vérifie l'état de santé matériel (Healthy / Warning) de tes SSD, NVMe et clés USB.</div>
                            <div class='code-block' id='ssd-smart-out' style='white-space:pre-wrap;'>Clique sur Analyser...</div>
                            <button class='ext-btn' onclick=""window.chrome.webview.postMessage('SSD_SMART|')"">🔍 Analyser mes disques</button>
                        </div>
                        <div class='hack-card'>
                            <span class='hack-type'>Réparation</span>
                            <div class='hack-title'><span style='margin-right:8px;color:var(--red)'><i class='fa-solid fa-kit-medical'></i></span>Réparer SSD / USB (CHKDSK /F /X)</div>
                            <div class='hack-desc'>Corrige les erreurs de système de fichiers et de table d'allocation sur le lecteur sélectionné.</div>
                            <div style='display:flex;align-items:center;margin-top:8px'>
                                <select id='chk-drv' class='spin-input' style='width:85px'>
                                    <option>C:</option><option>D:</option><option>E:</option><option selected>F:</option><option>G:</option>
                                </select>
                                <button class='ext-btn' style='margin-top:0' onclick=""window.chrome.webview.postMessage('SSD_CHKDSK|'+document.getElementById('chk-drv').value)"">⚡ Réparer</button>
                            </div>
                        </div>
                        <div class='hack-card'>
                            <span class='hack-type'>Noyau Windows</span>
                            <div class='hack-title'><span style='margin-right:8px;color:var(--red)'><i class='fa-solid fa-folder-minus'></i></span>Dossier Fantôme (\\\\?\\) & Robocopy</div>
                            <div class='hack-desc'>Force la suppression d'un dossier corrompu impossible à effacer ou copie un disque abîmé à bas niveau.</div>
                            <button class='ext-btn' onclick=""window.chrome.webview.postMessage('SSD_GHOST|')"">🗑️ Dossier fantôme</button>
                            <button class='ext-btn' style='background:#111827;margin-left:6px' onclick=""window.chrome.webview.postMessage('SSD_ROBOCOPY|')"">📂 Robocopy</button>
                        </div>
                    </div>
                `;
                document.querySelector('main').appendChild(pageSsd);

                // 6. BOUTONS D'OUVERTURE & DE SIMULATION SUR TOUS LES TABLEAUX ET CARTES WINDOWS + DEVS
                function enrichirWindows() {
                    const runRows = document.querySelectorAll('#win-run-table tr');
                    data.windows.run_commands.forEach((it, i) => {
                        if (runRows[i + 1] && !runRows[i + 1].querySelector('.exe-b')) {
                            const b = document.createElement('button');
                            b.className = 'ext-btn exe-b';
                            b.style.cssText = 'margin-left:10px;padding:3px 10px;';
                            b.innerHTML = '⚡ Ouvrir';
                            b.onclick = () => sendExe('RUN', it.cmdToType);
                            runRows[i + 1].cells[0].appendChild(b);
                        }
                    });

                    const appRows = document.querySelectorAll('#win-apps-table tr');
                    data.windows.shortcuts_apps.forEach((it, i) => {
                        if (appRows[i + 1] && !appRows[i + 1].querySelector('.exe-b')) {
                            const b = document.createElement('button');
                            b.className = 'ext-btn exe-b';
                            b.style.cssText = 'margin-left:10px;padding:3px 10px;';
                            b.innerHTML = (it.id === 'win4') ? '⚡ Activer & Ouvrir' : '⚡ Ouvrir';
                            b.onclick = () => sendExe('SIM_KEY', it.id);
                            appRows[i + 1].cells[0].appendChild(b);
                        }
                    });

                    const genRows = document.querySelectorAll('#win-general-table tr');
                    const simulablesGen = ['win7','win8','win15','win16','win17','win18','win19','win20','win27','win28'];
                    data.windows.shortcuts_general.forEach((it, i) => {
                        if (simulablesGen.includes(it.id) && genRows[i + 1] && !genRows[i + 1].querySelector('.exe-b')) {
                            const b = document.createElement('button');
                            b.className = 'ext-btn exe-b';
                            b.style.cssText = 'margin-left:10px;padding:3px 10px;';
                            b.innerHTML = (it.id === 'win7') ? '🔒 Verrouiller' : (it.id === 'win8') ? '🖥️ Projeter' : '⚡ Tester';
                            b.onclick = () => sendExe('SIM_KEY', it.id);
                            genRows[i + 1].cells[0].appendChild(b);
                        }
                    });

                    const god = document.querySelector('.hack-card[data-id=""win1""]');
                    if (god && !god.querySelector('.exe-b')) {
                        const b = document.createElement('button');
                        b.className = 'ext-btn exe-b';
                        b.innerHTML = '⚡ Ouvrir God Mode';
                        b.onclick = () => sendExe('GOD_MODE');
                        god.appendChild(b);
                    }
                    const startup = document.querySelector('.hack-card[data-id=""win3""]');
                    if (startup && !startup.querySelector('.exe-b')) {
                        const b = document.createElement('button');
                        b.className = 'ext-btn exe-b';
                        b.innerHTML = '⚡ Ouvrir Dossier Démarrage';
                        b.onclick = () => sendExe('RUN', 'shell:startup');
                        startup.appendChild(b);
                    }

                    data.windows.commands.forEach(c => {
                        const card = document.querySelector(`.hack-card[data-id=""${c.id}""]`);
                        if (card && !card.querySelector('.exe-b')) {
                            const b = document.createElement('button');
                            b.className = 'ext-btn exe-b';
                            b.innerHTML = '⚡ Exécuter sur le PC';
                            b.onclick = () => c.code === '%temp%' ? sendExe('RUN', '%temp%') : sendExe('CMD_ADMIN', c.code);
                            card.appendChild(b);
                        }
                    });
                }

                function enrichirDevs() {
                    const grid = document.getElementById('devs-cmd-grid');
                    if (!grid || !data.devs) return;
                    grid.innerHTML = data.devs.scripts.map(makeHackCard).join('');
                    data.devs.scripts.forEach(s => {
                        if (!s.exec) return;
                        const card = grid.querySelector(`.hack-card[data-id=""${s.id}""]`);
                        if (card && !card.querySelector('.exe-b')) {
                            const b = document.createElement('button');
                            b.className = 'ext-btn exe-b';
                            b.innerHTML = '⚡ Exécuter / Tester';
                            b.onclick = () => {
                                if (s.exec === 'SSD_CHKDSK_F') sendExe('SSD_CHKDSK', 'F:');
                                else if (s.exec.includes(':')) {
                                    const p = s.exec.split(':');
                                    sendExe(p[0], p.slice(1).join(':'));
                                } else {
                                    sendExe(s.exec);
                                }
                            };
                            card.appendChild(b);
                        }
                    });
                }

                const oldRender = renderPage;
                renderPage = function(p) {
                    oldRender(p);
                    if (p === 'windows') enrichirWindows();
                    if (p === 'devs') enrichirDevs();
                };
                renderPage('windows');
                renderPage('devs');

                // 7. Cartes Twin Breaker 3D + Mise à jour Vercel + Vraies Bulles Windows dans l'onglet Divers
                const pageDivers = document.getElementById('page-divers');
                const gridDivers = pageDivers?.querySelector('.hack-grid');
                if (gridDivers) {
                    const cardGame = document.createElement('div');
                    cardGame.className = 'hack-card';
                    cardGame.innerHTML = `
                        <span class='hack-type' style='background:#b5179e;'>Jeu 3D Intégré</span>
                        <div class='hack-title'><span style='margin-right:8px;color:var(--red);font-size:18px;'><i class='fa-solid fa-plane-up'></i></span><span>Twin Breaker — Jeu d'avion 3D</span></div>
                        <div class='hack-desc'>Lance ton vrai jeu d'avion 3D (Three.js, Affiches Base64, Vidéos, Tours Jumelles, Lasers) directement intégré dans l'application .EXE !</div>
                        <button class='ext-btn' onclick=""window.chrome.webview.postMessage('PLAY_GAME|')"">✈️ Jouer à Twin Breaker 3D</button>
                    `;
                    gridDivers.prepend(cardGame);

                    // Carte de Mise à jour de l'application dans l'onglet Divers
                    const cardUpdate = document.createElement('div');
                    cardUpdate.className = 'hack-card';
                    cardUpdate.innerHTML = `
                        <span class='hack-type' style='background:#16a34a;'>Mise à jour (.EXE)</span>
                        <div class='hack-title'><span style='margin-right:8px;color:var(--red);font-size:18px;'><i class='fa-solid fa-cloud-arrow-down'></i></span><span>Mettre à jour l'application (v1.1.1)</span></div>
                        <div class='hack-desc'>Vérifie sur le serveur officiel Vercel (app-portal.example) si une nouvelle version de HackMaster Pro est disponible et l'installe automatiquement.</div>
                        <button class='ext-btn' onclick=""window.chrome.webview.postMessage('CHECK_UPDATE|')"">🔄 Vérifier les mises à jour</button>
                    `;
                    gridDivers.prepend(cardUpdate);

                    const btnBub = document.getElementById('btn-bubbles');
                    if (btnBub) {
                        const bReal = document.createElement('button');
                        bReal.className = 'ext-btn';
                        bReal.style.cssText = 'margin-left:6px;background:#111827;';
                        bReal.innerHTML = '🫧 Veille Windows';
                        bReal.onclick = () => sendExe('FX_BUBBLES_REAL');
                        btnBub.parentNode.appendChild(bReal);
                    }
                }

                // 8. Connexion des effets sur tous les écrans Windows
                const oMat = toggleMatrix;
                toggleMatrix = function() { oMat(); sendExe('FX_MATRIX', matrixInterval ? 'ON' : 'OFF'); };

                const oBub = toggleBubbles;
                toggleBubbles = function() { oBub(); sendExe('FX_BUBBLES_CSS', bubblesRAF ? 'ON' : 'OFF'); };

                const oShk = toggleShake;
                toggleShake = function() { oShk(); sendExe('FX_SHAKE', isShaking ? 'ON' : 'OFF'); };

                const oCur = toggleCursor;
                toggleCursor = function() { oCur(); sendExe('FX_CURSOR', cursorInterval ? 'ON' : 'OFF'); };

                const oSpn = spinPage;
                spinPage = function() { oSpn(); sendExe('FX_SPIN', document.getElementById('spin-count')?.value || '1'); };

                calculateStats();
            })();";
        }

        /// <summary>
        /// Disposes the container built by InitializeComponent. The base Form then disposes its
        /// controls, including the browser.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets default window properties; ConfigurerFenetre, called later in the constructor,
        /// replaces the title and size.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Text = "Form1";
        }
    }
}
