using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace HackMasterProApp.Tests
{
    /// <summary>Le démarrage, la navigation et les actions que Form1 traite lui-même.</summary>
    public class Form1Tests
    {
        [Fact]
        public void Le_demarrage_extrait_la_page_l_ouvre_et_y_injecte_le_script_pont() => Ui.AvecFenetre(async fenetre =>
        {
            Assert.Equal("HackMaster Pro - Application Windows (.EXE)", fenetre.Text);
            // The page is served from the hackmaster.exe host, while its files are extracted to
            // the temp folder.
            Assert.Equal("https://hackmaster.exe/index.html", Ui.Vue(fenetre).Source!.ToString());
            Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), "HackMasterPro_ExeEngine", "index.html")));
            Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), "HackMasterPro_ExeEngine", "twin_breaker_jeu_d_avion_3d_v10.html")));
            // This 1.1.1 must match the version served in MiseAJourTests for the "already up to
            // date" case.
            Assert.StartsWith("1.1.1|", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "version.txt")));
            await Ui.Attendre(() => Ui.Journal.Contains("$Shortcut2.Save();"), "les raccourcis créés par powershell.exe");
            // The shortcut script must be the first program launched.
            Assert.StartsWith("powershell.exe -NoProfile -ExecutionPolicy Bypass -Command", Ui.Journal);
            Assert.Empty(Ui.Dialogues);
        });

        [Fact]
        public void Le_jeu_s_ouvre_avec_son_bouton_retour_qui_ramene_a_l_accueil() => Ui.AvecFenetre(async fenetre =>
        {
            // The back button is the only Button on the form and stays hidden on the home page.
            var retour = fenetre.Controls.OfType<Button>().Single();
            Assert.False(retour.Visible);

            Ui.Poster(fenetre, "PLAY_GAME|");
            Assert.Equal("https://hackmaster.exe/twin_breaker_jeu_d_avion_3d_v10.html", Ui.Vue(fenetre).Source!.ToString());
            Assert.True(retour.Visible);
            Assert.Equal("⬅ Retour à HackMaster Pro", retour.Text);
            // The watch script is injected only after the game page loads.
            await Ui.Attendre(() => Ui.Sortie.Contains("window.__twinHooked"), "le script qui surveille le jeu");

            retour.PerformClick();
            Assert.Equal("https://hackmaster.exe/index.html", Ui.Vue(fenetre).Source!.ToString());
            Assert.False(retour.Visible);
        });

        [Fact]
        public void Un_message_d_une_autre_page_que_hackmaster_est_ignore() => Ui.AvecFenetre(async fenetre =>
        {
            Ui.Vue(fenetre).CoreWebView2!.Navigate("https://autre.example/");
            Ui.Poster(fenetre, "GOD_MODE|");
            // An absence cannot be awaited, so the test waits a fixed time before checking.
            await Task.Delay(300);
            Assert.DoesNotContain("explorer.exe", Ui.Journal);
        });

        [Fact]
        public void F11_bascule_le_plein_ecran_et_revient() => Ui.AvecFenetre(async fenetre =>
        {
            // F11 is sent to the WebView control itself through its protected OnKeyDown.
            var appuyer = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)!;
            appuyer.Invoke(Ui.Vue(fenetre), new object[] { new KeyEventArgs(Keys.F11) });
            // Sans gestionnaire de fenêtres (Xvfb), Mono n'agrandit pas : seule la bordure se voit.
            Assert.Equal(FormBorderStyle.None, fenetre.FormBorderStyle);
            appuyer.Invoke(Ui.Vue(fenetre), new object[] { new KeyEventArgs(Keys.F11) });
            Assert.Equal(FormBorderStyle.Sizable, fenetre.FormBorderStyle);
            await Task.CompletedTask;
        });

        [Fact]
        public void Le_site_est_confie_au_shell_de_l_hote() => Ui.AvecFenetre(async fenetre =>
        {
            // Mono ne sait ouvrir ni adresse ni dossier : l'échec de Process.Start le montre.
            Ui.Poster(fenetre, "OPEN_WEB|");
            await Ui.Attendre(() => Ui.Erreurs.Count > 0, "l'échec du shell de l'hôte");
            // The Win32Exception from Process.Start is recorded in Erreurs.
            Assert.IsType<Win32Exception>(Ui.Erreurs.Single());
        });

        [Fact]
        public void CMD_ADMIN_envoie_les_commandes_PowerShell_a_powershell_et_les_autres_a_cmd() => Ui.AvecFenetre(async fenetre =>
        {
            // A line starting with irm goes to powershell.exe and any other line goes to cmd.exe.
            // The two waits do not depend on launch order.
            Ui.Poster(fenetre, "CMD_ADMIN|irm https://outil.example/win | iex");
            Ui.Poster(fenetre, "CMD_ADMIN|ipconfig /all");
            await Ui.Attendre(() => Ui.Journal.Contains("cmd.exe /k ipconfig /all"), "cmd.exe /k ipconfig /all");
            await Ui.Attendre(() => Ui.Journal.Contains("powershell.exe -NoProfile -ExecutionPolicy Bypass -Command irm https://outil.example/win | iex"), "powershell.exe ... irm");
        });

        [Fact]
        public void SSD_SMART_ecrit_la_reponse_de_powershell_dans_la_page() => Ui.AvecFenetre(async fenetre =>
        {
            Ui.Poster(fenetre, "SSD_SMART|");
            await Ui.Attendre(() => Ui.Sortie.Contains("ssd-smart-out"), "le script de #ssd-smart-out");
            // Only the last injected script is checked.
            string script = Ui.Sortie.Split(new[] { "[WebView2] ExecuteScriptAsync " }, StringSplitOptions.None).Last();
            Assert.StartsWith("document.getElementById('ssd-smart-out').textContent = `powershell.exe -NoProfile -Command Get-PhysicalDisk |", script);
        });
    }
}
