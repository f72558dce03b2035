// REMPLAÇANT (stand-in) du contrôle Edge WebView2 de Microsoft, compilé seulement hors de Windows.
// Edge est un moteur de rendu : il n'est pas refait ici. Ce contrôle affiche l'adresse de la page
// ouverte, écrit sur la sortie standard les scripts qu'on lui donne (il n'y a pas de moteur
// JavaScript) et lit sur l'entrée standard, une ligne chacun, les messages `ACTION|valeur` que la
// page posterait avec window.chrome.webview.postMessage.
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private static int lecteurDemarre = 0;
        private TaskCompletionSource<bool>? coeurPret;

        public Color DefaultBackgroundColor { get; set; }
        public CoreWebView2? CoreWebView2 { get; private set; }
        public Uri? Source { get; internal set; }

        public Task EnsureCoreWebView2Async()
        {
            if (coeurPret == null)
            {
                coeurPret = new TaskCompletionSource<bool>();
                // Comme le vrai moteur, le cœur n'est prêt qu'après coup, jamais pendant l'appel.
                if (IsHandleCreated) BeginInvoke(new Action(CreerCoeur));
                else HandleCreated += (s, e) => BeginInvoke(new Action(CreerCoeur));
            }
            return coeurPret.Task;
        }

        private void CreerCoeur()
        {
            if (CoreWebView2 != null) return;
            CoreWebView2 = new CoreWebView2(this);
            // Un seul lecteur de l'entrée standard par processus : il nourrit le premier WebView2.
            if (Interlocked.Exchange(ref lecteurDemarre, 1) == 0)
                new Thread(LireEntreeStandard) { IsBackground = true }.Start();
            coeurPret!.TrySetResult(true);
        }

        private void LireEntreeStandard()
        {
            string? ligne;
            while ((ligne = Console.In.ReadLine()) != null)
            {
                string message = ligne.Trim();
                if (message.Length == 0 || IsDisposed) continue;
                try { BeginInvoke(new Action(() => CoreWebView2?.RecevoirMessageDeLaPage(message))); }
                catch (InvalidOperationException) { return; }
            }
        }

        public void NavigateToString(string html) => CoreWebView2?.NavigateToString(html);

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(DefaultBackgroundColor.A == 0 ? Color.Black : DefaultBackgroundColor);
            using (var police = new Font(FontFamily.GenericSansSerif, 14f))
                e.Graphics.DrawString("[WebView2] " + (Source?.ToString() ?? "about:blank"), police, Brushes.DarkSlateGray, 20, 60);
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2HostResourceAccessKind { Deny, Allow, DenyCors }

    public class CoreWebView2
    {
        private readonly WinForms.WebView2 controle;

        internal CoreWebView2(WinForms.WebView2 controle) { this.controle = controle; }

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;

        public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind) { }

        public void Navigate(string uri)
        {
            controle.Source = new Uri(uri);
            Console.WriteLine("[WebView2] Navigate " + uri);
            controle.Invalidate();
            controle.BeginInvoke(new Action(() => NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs())));
        }

        public void NavigateToString(string htmlContent) => Navigate("about:blank");

        public Task<string> ExecuteScriptAsync(string javaScript)
        {
            Console.WriteLine("[WebView2] ExecuteScriptAsync " + javaScript);
            return Task.FromResult("null");
        }

        /// <summary>Ce que la page ferait avec window.chrome.webview.postMessage(message).</summary>
        public void RecevoirMessageDeLaPage(string message) =>
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(controle.Source?.ToString() ?? "about:blank", message));
    }

    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string message;

        internal CoreWebView2WebMessageReceivedEventArgs(string source, string message) { Source = source; this.message = message; }

        public string Source { get; }
        public string TryGetWebMessageAsString() => message;
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs { }
}
