using System;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace HackMasterProApp.Tests
{
    /// <summary>Les actions Windows d'ActionsSysteme, postées par la page comme le fait le site.</summary>
    public class ActionsSystemeTests
    {
        [Fact]
        public void RUN_ouvre_le_dossier_demarrage_le_terminal_admin_et_les_commandes_Win_R() => Ui.AvecFenetre(async fenetre =>
        {
            Ui.Poster(fenetre, "RUN|shell:startup");
            Ui.Poster(fenetre, "RUN|wt-admin");
            Ui.Poster(fenetre, "RUN|ncpa.cpl");
            await Ui.Attendre(() => new[] { "explorer.exe shell:startup", "wt.exe", "ncpa.cpl" }.All(Ui.Journal.Contains), "les trois programmes");
            // A known RUN target must never open a dialog.
            Assert.Empty(Ui.Dialogues);
        });

        [Fact]
        public void SIM_KEY_appuie_les_touches_de_la_carte_puis_les_relache_a_l_envers() => Ui.AvecFenetre(async fenetre =>
        {
            Ui.Poster(fenetre, "SIM_KEY|win5");
            Ui.Poster(fenetre, "SIM_KEY|win9");
            Ui.Poster(fenetre, "SIM_KEY|win7");
            Ui.Poster(fenetre, "SIM_KEY|win99");
            // Substring(11) drops the "user32.dll " prefix, which is 10 characters plus a space.
            var touches = Ui.Journal.Split('\n').Where(l => l.StartsWith("user32.dll")).Select(l => l.Substring(11));
            // Each chord is pressed in order and released in reverse. LockWorkStation comes last
            // and is the only entry after the second chord, so win99 adds nothing.
            Assert.Equal(new[]
            {
                "keybd_event 0x5B down", "keybd_event 0x10 down", "keybd_event 0x53 down",
                "keybd_event 0x53 up", "keybd_event 0x10 up", "keybd_event 0x5B up",
                "keybd_event 0x11 down", "keybd_event 0x10 down", "keybd_event 0x1B down",
                "keybd_event 0x1B up", "keybd_event 0x10 up", "keybd_event 0x11 up",
                "LockWorkStation"
            }, touches);
            Assert.Empty(Ui.Dialogues);
            // This await exists only because the lambda is async.
            await Task.CompletedTask;
        });

        [Theory]
        [InlineData("SIM_KEY|win4")]
        [InlineData("CLIPBOARD_WINV|")]
        public void Le_presse_papiers_active_son_historique_puis_appuie_Win_V(string message) => Ui.AvecFenetre(async fenetre =>
        {
            // The value is removed first so the assertion proves the action writes it. Passing
            // false keeps DeleteValue from throwing when the value is absent.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Clipboard")!.DeleteValue("EnableClipboardHistory", false);
            Ui.Poster(fenetre, message);
            Assert.Equal(1, Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Clipboard")!.GetValue("EnableClipboardHistory"));
            Assert.Contains("keybd_event 0x5B down\nuser32.dll keybd_event 0x56 down\nuser32.dll keybd_event 0x56 up\nuser32.dll keybd_event 0x5B up", Ui.Journal);
            await Task.CompletedTask;
        });

        [Fact]
        public void GOD_MODE_ouvre_le_dossier_God_Mode_ou_dit_pourquoi_il_ne_peut_pas() => Ui.AvecFenetre(async fenetre =>
        {
            Ui.Poster(fenetre, "GOD_MODE|");
            await Ui.Attendre(() => Ui.Journal.Contains("explorer.exe shell:::{ED7BA470-8E54-465E-825C-99712043E01C}"), "explorer.exe et le God Mode");

            // With the stubs folder gone from PATH, explorer.exe cannot be found and the failure
            // dialog must appear.
            string path = Environment.GetEnvironmentVariable("PATH")!;
            Environment.SetEnvironmentVariable("PATH", path.Replace(Ui.DossierStubs, "/nulle-part"));
            try { ActionsSysteme.OuvrirGodMode(); }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
            // Single() also proves that the earlier successful launch showed no dialog.
            Assert.StartsWith("Impossible d'ouvrir le God Mode", Ui.Dialogues.Single());
        });

        [Theory]
        [InlineData("RESET_TASKBAR|", "powershell.exe -NoProfile -ExecutionPolicy Bypass -Command Stop-Process -Name explorer -Force; Start-Process explorer")]
        [InlineData("RESET_KEYBOARD|", "powershell.exe -NoProfile -ExecutionPolicy Bypass -Command Get-PnpDevice -Class Keyboard | Disable-PnpDevice")]
        [InlineData("REPAIR_NETWORK|", "cmd.exe /k echo === REPARATION RESEAU HACKMASTER PRO === & ipconfig /flushdns & netsh winsock reset")]
        public void Les_scripts_de_maintenance_partent_en_administrateur(string message, string ligne) => Ui.AvecFenetre(async fenetre =>
        {
            Ui.Poster(fenetre, message);
            await Ui.Attendre(() => Ui.Journal.Contains(ligne), ligne);
        });

        [Fact]
        public void CLEAN_TEMP_purge_le_dossier_temporaire_vide_la_corbeille_et_compte_ce_qui_est_parti() => Ui.AvecFenetre(async fenetre =>
        {
            // This first cleanup empties the temp folder, so only the files written below are
            // counted.
            ActionsSysteme.NettoyerFichiersTemporaires(false);
            string temp = Path.GetTempPath();
            // 1048576 + 524288 bytes is 1.5 MiB, which gives the "1.5 Mo" expected below.
            File.WriteAllBytes(Path.Combine(temp, "a.tmp"), new byte[1048576]);
            Directory.CreateDirectory(Path.Combine(temp, "dossier", "sous"));
            File.WriteAllBytes(Path.Combine(temp, "dossier", "sous", "b.tmp"), new byte[524288]);

            Ui.Poster(fenetre, "CLEAN_TEMP|1");
            Assert.Empty(Directory.GetFileSystemEntries(temp));
            // Commas become dots so the check holds whatever decimal separator the culture uses.
            Assert.Equal("Nettoyage terminé :\n• 2 éléments temporaires purgés\n• 1.5 Mo d'espace libéré immédiatement.", Ui.Dialogues.Single().Replace(',', '.'));
            Assert.Contains("Shell32.dll SHEmptyRecycleBin 0x7", Ui.Journal);
            await Task.CompletedTask;
        });

        [Fact]
        public void CLEAN_TEMP_ne_compte_ni_le_fichier_ni_le_dossier_qui_restent() => Ui.Executer(async () =>
        {
            ActionsSysteme.NettoyerFichiersTemporaires(false);
            string verrou = Path.Combine(Path.GetTempPath(), "bloque", "verrou");
            Directory.CreateDirectory(verrou);
            File.WriteAllBytes(Path.Combine(verrou, "gros.bin"), new byte[2097152]);
            // Only petit.bin can go. Its 1 Mo counts, but "bloque" survives, so the element count
            // stays 0.
            File.WriteAllBytes(Path.Combine(Path.GetTempPath(), "bloque", "petit.bin"), new byte[1048576]);
            // Même root ne peut effacer un fichier d'un dossier immuable (chattr +i, ext4).
            Process.Start("chattr", $"+i \"{verrou}\"")!.WaitForExit();
            try
            {
                Assert.Equal("Nettoyage terminé :\n• 0 éléments temporaires purgés\n• 1 Mo d'espace libéré immédiatement.", ActionsSysteme.NettoyerFichiersTemporaires(false));
                Assert.True(File.Exists(Path.Combine(verrou, "gros.bin")));
            }
            finally { Process.Start("chattr", $"-i \"{verrou}\"")!.WaitForExit(); }
            await Task.CompletedTask;
        });

        [Fact]
        public void SSD_CHKDSK_demande_puis_repare_un_lecteur_et_ignore_le_reste() => Ui.AvecFenetre(async fenetre =>
        {
            // "12", an empty value and a bare "F" must raise no question. Only a letter followed
            // by a colon is accepted.
            Ui.Poster(fenetre, "SSD_CHKDSK|12");
            Ui.Poster(fenetre, "SSD_CHKDSK|");
            ActionsSysteme.ReparerLecteurChkdsk("F");
            Assert.Empty(Ui.Dialogues);

            // The Yes answer is queued before posting and consumed by the confirmation.
            Ui.Reponses.Enqueue(System.Windows.Forms.DialogResult.Yes);
            Ui.Poster(fenetre, "SSD_CHKDSK|F:");
            Assert.StartsWith("Lancer la réparation système (chkdsk F: /f /x) ?", Ui.Dialogues.Single());
            await Ui.Attendre(() => Ui.Journal.Contains("cmd.exe /k chkdsk F: /f /x"), "cmd.exe /k chkdsk F: /f /x");
            // Exactly one cmd.exe line proves the rejected inputs launched nothing.
            Assert.Single(Ui.Journal.Split('\n'), l => l.StartsWith("cmd.exe"));
        });

        [Fact]
        public void SSD_GHOST_detruit_le_dossier_choisi_par_le_prefixe_noyau() => Ui.AvecFenetre(async fenetre =>
        {
            // Answers are consumed in order: first the folder prompt, then the confirmation. The
            // trailing dot and space must reach the command unchanged.
            Ui.Reponses.Enqueue("/media/fantome. ");
            Ui.Reponses.Enqueue(System.Windows.Forms.DialogResult.Yes);
            Ui.Poster(fenetre, "SSD_GHOST|");
            await Ui.Attendre(() => Ui.Journal.Contains(@"cmd.exe /c rmdir /s /q \?\/media/fantome. "), "rmdir du dossier choisi");
            Assert.Equal("Commande de destruction envoyée au noyau Windows.", Ui.Dialogues.Last());
        });

        [Fact]
        public void SSD_ROBOCOPY_copie_la_source_choisie_vers_la_destination_choisie() => Ui.AvecFenetre(async fenetre =>
        {
            // La racine d'une clé : sa barre finale ne doit pas avaler le guillemet qui la suit.
            Ui.Reponses.Enqueue(@"E:\");
            // The second answer is the destination.
            Ui.Reponses.Enqueue("/srv/sauvegarde");
            Ui.Poster(fenetre, "SSD_ROBOCOPY|");
            await Ui.Attendre(() => Ui.Journal.Contains(@"cmd.exe /k robocopy E:\ /srv/sauvegarde /E /R:1 /W:1"), "robocopy");
        });
    }
}
