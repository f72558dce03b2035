using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace HackMasterProApp.Tests
{
    /// <summary>Les effets d'écran d'EffetsWindows, postés par la page comme le fait le site.</summary>
    public class EffetsWindowsTests
    {
        /// <summary>
        /// Only visible windows other than the main one count, which means those opened by an
        /// effect.
        /// </summary>
        private static Form[] Autres(Form fenetre) => Application.OpenForms.Cast<Form>().Where(f => f != fenetre && f.Visible).ToArray();

        [Fact]
        public void FX_SHAKE_fait_trembler_la_fenetre_puis_la_remet_en_place() => Ui.AvecFenetre(async fenetre =>
        {
            Point origine = fenetre.Location;
            Ui.Poster(fenetre, "FX_SHAKE|ON");
            await Ui.Attendre(() => fenetre.Location != origine, "la fenêtre qui bouge");
            Ui.Poster(fenetre, "FX_SHAKE|OFF");
            // The location must be restored as soon as OFF is handled.
            Assert.Equal(origine, fenetre.Location);
            // After the delay the location is checked again, so no leftover tick may move the
            // window.
            await Task.Delay(100);
            Assert.Equal(origine, fenetre.Location);
        });

        [Fact]
        public void FX_CURSOR_promene_le_curseur_jusqu_a_l_arret() => Ui.AvecFenetre(async fenetre =>
        {
            Cursor.Position = new Point(500, 500);
            Ui.Poster(fenetre, "FX_CURSOR|ON");
            await Ui.Attendre(() => Cursor.Position != new Point(500, 500), "le curseur qui bouge");
            Ui.Poster(fenetre, "FX_CURSOR|OFF");
            // Once stopped, the cursor must stay where it was 150 ms later.
            Point arret = Cursor.Position;
            await Task.Delay(150);
            Assert.Equal(arret, Cursor.Position);
        });

        [Fact]
        public void FX_SPIN_fait_tourner_une_capture_du_bureau_puis_la_ferme() => Ui.AvecFenetre(async fenetre =>
        {
            Ui.Poster(fenetre, "FX_SPIN|1");
            // The spin window exists right after posting and covers every monitor.
            Assert.Equal(SystemInformation.VirtualScreen, Autres(fenetre).Single().Bounds);
            await Ui.Attendre(() => Autres(fenetre).Length == 0, "la fin du tourbillon");
        });

        [Fact]
        public void FX_MATRIX_et_FX_BUBBLES_CSS_partagent_un_calque_ferme_quand_les_deux_sont_eteints() => Ui.AvecFenetre(async fenetre =>
        {
            // Les bulles arrivent quand le calque de la matrice attend encore son moteur.
            Ui.Poster(fenetre, "FX_MATRIX|ON");
            Ui.Poster(fenetre, "FX_BUBBLES_CSS|ON");
            await Ui.Attendre(() => Ui.Sortie.Contains("setMatrix(true);") && Ui.Sortie.Contains("setBubbles(true);"), "setMatrix(true); et setBubbles(true);");
            // Single() proves both effects share one overlay.
            Form calque = Autres(fenetre).Single();
            Assert.True(calque.TopMost);
            Assert.Equal(SystemInformation.VirtualScreen, calque.Bounds);
            Assert.Contains("SetWindowLong", Ui.Journal);
            // The extended-style call is checked only as text in the journal.
            Assert.Contains(" -20 0x80020", Ui.Journal);

            Ui.Poster(fenetre, "FX_MATRIX|OFF");
            await Ui.Attendre(() => Ui.Sortie.Contains("setMatrix(false);"), "setMatrix(false);");
            // Bubbles are still on, so turning off the matrix must keep the overlay.
            Assert.False(calque.IsDisposed);
            Ui.Poster(fenetre, "FX_BUBBLES_CSS|OFF");
            await Ui.Attendre(() => Ui.Sortie.Contains("setBubbles(false);"), "setBubbles(false);");
            // Le calque est fermé et oublié. (Mono, lui, ignore Close() sur une fenêtre désactivée.)
            object effets = typeof(Form1).GetField("effets", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(fenetre);
            Assert.Null(typeof(EffetsWindows).GetField("overlayBureau", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(effets));

            // Éteinte avant que son nouveau calque soit prêt, la matrice ne se rallume pas.
            Ui.Poster(fenetre, "FX_MATRIX|ON");
            Ui.Poster(fenetre, "FX_MATRIX|OFF");
            // Three parts means two about:blank navigations, one for each overlay.
            await Ui.Attendre(() => Ui.Sortie.Split(new[] { "Navigate about:blank" }, StringSplitOptions.None).Length == 3, "le second calque chargé");
            // The extra delay gives a late setMatrix(true) time to appear before exactly one is
            // required.
            await Task.Delay(100);
            Assert.Single(Ui.Sortie.Split('\n'), l => l.Contains("setMatrix(true);"));
            Assert.Empty(Ui.Erreurs);
        });

        [Fact]
        public void FX_BUBBLES_REAL_lance_l_ecran_de_veille_Bulles() => Ui.AvecFenetre(async fenetre =>
        {
            // Sous Mono, le dossier système est vide : Bubbles.scr est cherché dans le dossier courant.
            string courant = Environment.CurrentDirectory;
            // The directory is restored even if posting throws.
            Environment.CurrentDirectory = Ui.DossierStubs;
            try { Ui.Poster(fenetre, "FX_BUBBLES_REAL|"); }
            finally { Environment.CurrentDirectory = courant; }
            await Ui.Attendre(() => Ui.Journal.Contains("Bubbles.scr /s"), "Bubbles.scr /s");
        });

        [Fact]
        public void GAME_IMPACT_secoue_la_fenetre_et_la_remet_en_place() => Ui.AvecFenetre(async fenetre =>
        {
            Point origine = fenetre.Location;
            bool bouge = false;
            // The shake is brief and ends back at the origin, so a 5 ms timer records any move in
            // between.
            var espion = new Timer { Interval = 5 };
            espion.Tick += (s, e) => bouge |= fenetre.Location != origine;
            espion.Start();
            Ui.Poster(fenetre, "GAME_IMPACT|");
            await Ui.Attendre(() => bouge, "la secousse");
            // The shake gets time to finish before the origin is checked.
            await Task.Delay(400);
            espion.Dispose();
            Assert.Equal(origine, fenetre.Location);
        });

        [Fact]
        public void GAME_CRASH_flashe_puis_ouvre_huit_alertes_avec_le_motif_qui_se_ferment() => Ui.AvecFenetre(async fenetre =>
        {
            Ui.Poster(fenetre, "GAME_CRASH|Percuté par une tour");
            await Ui.Attendre(() => Autres(fenetre).Length == 8, "les huit alertes");
            // Each alert shows the fixed header followed by the text after the pipe.
            Assert.All(Autres(fenetre), f => Assert.Equal("💥 AVION DÉTRUIT 💥\nPercuté par une tour", f.Controls[0].Text));
            await Ui.Attendre(() => Autres(fenetre).Length == 0, "la fermeture des alertes");
        });
    }
}
