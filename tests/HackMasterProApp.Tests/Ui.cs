using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace HackMasterProApp.Tests
{
    /// <summary>
    /// Le fil d'interface unique des tests WinForms. Il répond aux boîtes de dialogue (depuis un
    /// minuteur, comme un utilisateur), garde leurs textes, les erreurs non rattrapées, ce que le
    /// remplaçant WebView2 écrit et le journal des remplaçants de Windows ($STUBS_LOG).
    /// </summary>
    public static class Ui
    {
        public static readonly string Racine = TrouverRacine(AppDomain.CurrentDomain.BaseDirectory);
        public static readonly string DossierStubs = Path.Combine(Racine, "stubs", "windows");
        public static readonly int PortMaj;
        public static readonly List<string> Dialogues = new List<string>();
        public static readonly Queue<object> Reponses = new Queue<object>();
        public static readonly List<Exception> Erreurs = new List<Exception>();
        private static readonly StringWriter sortie = new StringWriter();
        private static readonly string journal = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs.log");
        private static readonly HashSet<Form> dialoguesVus = new HashSet<Form>();
        private static readonly Lazy<Control> invocateur = new Lazy<Control>(DemarrerFilInterface);

        static Ui()
        {
            // « Nettoyer %TEMP% » vide le dossier temporaire du processus : jamais celui de la machine.
            if (Path.GetFullPath(Path.GetTempPath()).TrimEnd('/') == "/tmp")
                throw new InvalidOperationException("Lance les tests avec un TMPDIR à eux (voir README).");
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            PortMaj = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Environment.SetEnvironmentVariable("HACKMASTER_URL_MAJ", $"http://127.0.0.1:{PortMaj}/version.txt");
            Environment.SetEnvironmentVariable("STUBS_LOG", journal);
            Environment.SetEnvironmentVariable("PATH", DossierStubs + ":" + Environment.GetEnvironmentVariable("PATH"));
            Console.SetOut(sortie);
        }

        private static Control DemarrerFilInterface()
        {
            Control controle = null!;
            var pret = new ManualResetEventSlim();
            var fil = new Thread(() =>
            {
                controle = new Control();
                controle.CreateControl();
                var minuteur = new System.Windows.Forms.Timer { Interval = 40 };
                minuteur.Tick += (s, e) => RepondreAuxDialogues();
                minuteur.Start();
                pret.Set();
                Application.Run();
            }) { IsBackground = true };
            fil.SetApartmentState(ApartmentState.STA);
            fil.Start();
            if (!pret.Wait(TimeSpan.FromSeconds(30))) throw new TimeoutException("Le fil d'interface n'a pas démarré en 30 s (affichage X ?).");
            return controle;
        }

        private static string TrouverRacine(string dossier) =>
            Directory.Exists(Path.Combine(dossier, "stubs")) ? dossier : TrouverRacine(Path.GetDirectoryName(dossier.TrimEnd('/'))!);

        public static string Journal => File.Exists(journal) ? File.ReadAllText(journal) : "";
        public static string Sortie => sortie.ToString();

        /// <summary>Lance le test sur le fil d'interface, après avoir vidé les traces du précédent.</summary>
        public static void Executer(Func<Task> test)
        {
            Task tache = null!;
            invocateur.Value.Invoke(new Action(() =>
            {
                Dialogues.Clear(); Reponses.Clear(); Erreurs.Clear(); File.Delete(journal);
                sortie.GetStringBuilder().Clear();
                tache = test();
            }));
            if (!tache.Wait(TimeSpan.FromSeconds(60))) throw new TimeoutException("Le test n'a pas fini en 60 s.");
            tache.GetAwaiter().GetResult();
        }

        /// <summary>Une fenêtre principale montrée, sa page d'accueil chargée, fermée après le test.</summary>
        public static void AvecFenetre(Func<Form1, Task> test) => Executer(async () =>
        {
            var fenetre = new Form1();
            // Après la création des contrôles, qui installent le contexte de WinForms.
            SynchronizationContext.SetSynchronizationContext(new ContexteQuiGardeLesErreurs());
            try
            {
                fenetre.Show();
                await Attendre(() => Sortie.Contains("window.__hmReady"), "la page d'accueil et son script pont");
                await Task.Delay(100);
                await test(fenetre);
            }
            finally
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    f.Enabled = true;
                    f.Close();
                }
            }
        });

        public static WebView2 Vue(Form fenetre) => fenetre.Controls.OfType<WebView2>().First();

        /// <summary>Ce que la page poste avec window.chrome.webview.postMessage.</summary>
        public static void Poster(Form fenetre, string message) => Vue(fenetre).CoreWebView2!.RecevoirMessageDeLaPage(message);

        public static async Task Attendre(Func<bool> condition, string quoi, int ms = 8000)
        {
            var fin = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                if (DateTime.Now > fin) throw new TimeoutException($"Attendu : {quoi}\nJournal :\n{Journal}");
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// Mono avale l'exception d'une méthode async void renvoyée au fil d'interface : ce
        /// contexte la garde dans Erreurs.
        /// </summary>
        private class ContexteQuiGardeLesErreurs : SynchronizationContext
        {
            private readonly SynchronizationContext formulaires = new WindowsFormsSynchronizationContext();

            public override void Send(SendOrPostCallback d, object state) => formulaires.Send(d, state);
            public override void Post(SendOrPostCallback d, object state) =>
                formulaires.Post(s =>
                {
                    SetSynchronizationContext(this);
                    try { d(s); } catch (Exception ex) { Erreurs.Add(ex); }
                }, state);
        }

        /// <summary>
        /// Répond à chaque boîte modale nouvelle avec la réponse suivante : un DialogResult, ou le
        /// chemin choisi dans un sélecteur de dossier ; Cancel quand il n'y en a plus.
        /// </summary>
        private static void RepondreAuxDialogues()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!f.Modal || !f.Visible || !dialoguesVus.Add(f)) continue;
                const BindingFlags prive = BindingFlags.Instance | BindingFlags.NonPublic;
                object reponse = Reponses.Count > 0 ? Reponses.Dequeue() : DialogResult.Cancel;
                var selecteur = f.GetType().GetField("owner", prive)?.GetValue(f) as FolderBrowserDialog;
                Dialogues.Add(f.GetType().GetField("msgbox_text", prive)?.GetValue(f) as string ?? selecteur?.Description ?? f.Text);
                if (selecteur != null && reponse is string chemin)
                {
                    selecteur.SelectedPath = chemin;
                    reponse = DialogResult.OK;
                }
                f.DialogResult = (DialogResult)reponse;
            }
        }
    }
}
