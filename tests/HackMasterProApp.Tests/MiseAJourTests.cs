using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace HackMasterProApp.Tests
{
    /// <summary>La mise à jour, contre un serveur de version sur cette machine (HACKMASTER_URL_MAJ).</summary>
    public class MiseAJourTests
    {
        /// <summary>
        /// The bytes start with MZ and are compared byte for byte with the downloaded file.
        /// </summary>
        private static readonly byte[] nouvelExe = Encoding.ASCII.GetBytes("MZ nouvelle version");

        private static HttpListener Servir(string version)
        {
            var serveur = new HttpListener();
            // The loopback address on Ui.PortMaj is the update server the app is pointed at.
            serveur.Prefixes.Add($"http://127.0.0.1:{Ui.PortMaj}/");
            serveur.Start();
            Task.Run(async () =>
            {
                while (serveur.IsListening)
                {
                    var ctx = await serveur.GetContextAsync();
                    bool estVersion = ctx.Request.Url.AbsolutePath == "/version.txt";
                    // L'exe met plus que les 6 s permises à la vérification de version.
                    if (!estVersion) await Task.Delay(6500);
                    // Version lines use the format "version|download URL".
                    byte[] corps = estVersion
                        ? Encoding.UTF8.GetBytes($"{version}|http://127.0.0.1:{Ui.PortMaj}/HackMasterProApp.exe\n") : nouvelExe;
                    ctx.Response.OutputStream.Write(corps, 0, corps.Length);
                    ctx.Response.Close();
                }
            });
            return serveur;
        }

        [Fact]
        public void La_meme_version_est_deja_a_jour() => Ui.AvecFenetre(async fenetre =>
        {
            // Disposing the server releases the prefix, so the next test can bind it again.
            using (Servir("1.1.1"))
            {
                Ui.Poster(fenetre, "CHECK_UPDATE|");
                await Ui.Attendre(() => Ui.Dialogues.Count > 0, "la réponse");
                Assert.StartsWith("✅ Ton application HackMaster Pro est déjà à jour", Ui.Dialogues[0]);
            }
        });

        [Fact]
        public void Une_autre_version_acceptee_est_telechargee_et_son_script_ecrit() => Ui.AvecFenetre(async fenetre =>
        {
            using (Servir("9.9.9"))
            {
                Ui.Reponses.Enqueue(DialogResult.Yes);
                Ui.Poster(fenetre, "CHECK_UPDATE|");
                // The download is delayed by 6.5 s, so the default timeout is raised to 15 s.
                await Ui.Attendre(() => Ui.Dialogues.Count == 2, "la question puis la fin", 15000);
            }
            Assert.Contains("• Nouvelle version : v9.9.9", Ui.Dialogues[0]);
            string exeNouveau = Path.Combine(Path.GetTempPath(), "HackMasterPro_New.exe");
            Assert.Equal(nouvelExe, File.ReadAllBytes(exeNouveau));
            string bat = File.ReadAllText(Path.Combine(Path.GetTempPath(), "maj_hackmaster.bat"));
            // The script moves the new exe over the running one, then restarts it.
            Assert.Contains($"move /y \"{exeNouveau}\" \"{Application.ExecutablePath}\" >nul", bat);
            Assert.Contains($"start \"\" \"{Application.ExecutablePath}\"", bat);
            // Lancer un .bat est l'affaire de Windows : ailleurs, le code finit dans son catch.
            Assert.StartsWith("Impossible de vérifier la mise à jour", Ui.Dialogues[1]);
            // The failure path must leave the main window open.
            Assert.False(fenetre.IsDisposed);
        });

        [Fact]
        public void Un_serveur_injoignable_ne_se_signale_que_sur_demande() => Ui.AvecFenetre(async fenetre =>
        {
            // La vérification silencieuse du chargement de l'accueil a déjà échoué, sans rien dire.
            await Task.Delay(300);
            Assert.Empty(Ui.Dialogues);
            Ui.Poster(fenetre, "CHECK_UPDATE|");
            await Ui.Attendre(() => Ui.Dialogues.Count > 0, "la réponse");
            Assert.StartsWith("Impossible de vérifier la mise à jour pour le moment.", Ui.Dialogues[0]);
        });
    }
}
