/*
 * Drives visual effects over the desktop and the main form. Matrix rain and bubbles share one
 * topmost overlay window hosting a WebView2 page. AssurerOverlayMultiEcrans builds it and waits
 * for the page to load. The two Basculer toggles then call the page's JavaScript, and
 * VerifierFermetureOverlay closes the overlay once both flags are off. The other effects stand
 * alone: WinForms timers that shake the main form or jitter the cursor, a rotating screenshot of
 * the desktop, and a flash followed by popups. Everything touches forms, so calls belong on the UI
 * thread.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;
using Timer = System.Windows.Forms.Timer;

namespace HackMasterProApp
{
    public class EffetsWindows
    {
        /// <summary>
        /// One Random is shared by the shake, cursor and popup effects.
        /// </summary>
        private Random rng = new Random();
        private Form fenetrePrincipale;

        /// <summary>
        /// overlayBureau is null until an overlay effect starts, and is set back to null when it
        /// closes. overlayCharge completes when the page has loaded, so any number of callers can
        /// await the same load.
        /// </summary>
        private Form? overlayBureau;
        private WebView2? webViewOverlay;
        private TaskCompletionSource<bool>? overlayCharge;

        /// <summary>
        /// Timers are created on first use and then reused by later toggles.
        /// </summary>
        private Timer? timerSeisme;
        private Timer? timerCurseur;
        /// <summary>
        /// Location of the main form when the shake started, restored when it stops.
        /// </summary>
        private Point posOrigine;
        /// <summary>
        /// The last state each caller asked for. These flags are read again after awaits to detect
        /// a toggle-off that came in the meantime.
        /// </summary>
        private bool matrixActif = false;
        private bool bullesActives = false;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public EffetsWindows(Form mainForm)
        {
            this.fenetrePrincipale = mainForm;
        }

        /// <summary>
        /// Creates the shared overlay once, sized to the whole virtual desktop across all monitors.
        /// Later calls resize it to follow monitor changes, and wait until its page has loaded.
        /// </summary>
        private async Task AssurerOverlayMultiEcrans()
        {
            // The virtual screen covers all monitors, and its Left or Top can be negative.
            Rectangle bounds = SystemInformation.VirtualScreen;

            if (overlayBureau != null && !overlayBureau.IsDisposed)
            {
                overlayBureau.Bounds = bounds;
                // A second caller that arrives while the first load is still running awaits the
                // same task.
                await overlayCharge!.Task;
                return;
            }

            // Enabled = false makes the form ignore input. The 0.78 opacity is the matrix level,
            // which BasculerMatrixWindows sets again.
            overlayBureau = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                WindowState = FormWindowState.Normal,
                Bounds = bounds,
                TopMost = true,
                ShowInTaskbar = false,
                BackColor = Color.Black,
                Opacity = 0.78,
                Enabled = false
            };
            // The handler captures this local, so it completes this overlay's task even if the
            // field is replaced later.
            TaskCompletionSource<bool> charge = overlayCharge = new TaskCompletionSource<bool>();

            webViewOverlay = new WebView2 { Dock = DockStyle.Fill, DefaultBackgroundColor = Color.Transparent };
            overlayBureau.Controls.Add(webViewOverlay);
            overlayBureau.Show();

            // Reads the window's extended style and ORs two more bits into it, keeping the bits
            // already set.
            int exStyle = GetWindowLong(overlayBureau.Handle, -20);
            SetWindowLong(overlayBureau.Handle, -20, exStyle | 0x00080000 | 0x00000020);

            // CoreWebView2 stays null until this await finishes, and the code below uses it.
            await webViewOverlay.EnsureCoreWebView2Async();

            // Matrix: the canvas takes the window size at start. Each 16 px column drops one row
            // every 33 ms, and a translucent black fill leaves fading trails. For example, a 1920
            // px width gives ceil(1920/16) = 120 columns. Bubbles: 20 divs of 40–120 px, with
            // speeds from -3 to 3 px per frame, bounce off the edges. setBubbles(true) does
            // nothing while an animation is already running.
            const string htmlOverlay = @"<!DOCTYPE html>
<html>
<head>
<meta charset='UTF-8'>
<style>
  * { margin:0; padding:0; box-sizing:border-box; }
  html, body { width:100vw; height:100vh; overflow:hidden; background:transparent; }
  #matrix-canvas { position:fixed; top:0; left:0; width:100vw; height:100vh; display:none; }
  #matrix-canvas.active { display:block; }
  .bubble-win {
    position: fixed; top: 0; left: 0; border-radius: 50%;
    background: radial-gradient(circle at 30% 30%, rgba(255,255,255,0.9) 0%, rgba(255,255,255,0.2) 20%, rgba(150,200,255,0.3) 60%, rgba(255,255,255,0.6) 100%);
    box-shadow: inset -5px -5px 15px rgba(0,0,0,0.2), inset 5px 5px 15px rgba(255,255,255,0.8), 0 5px 15px rgba(0,0,0,0.3);
    border: 1px solid rgba(255,255,255,0.6); pointer-events: none; z-index: 9998;
    backdrop-filter: blur(3px); -webkit-backdrop-filter: blur(3px);
  }
</style>
</head>
<body>
<canvas id='matrix-canvas'></canvas>
<script>
  var matrixInterval = null;
  function setMatrix(on) {
    var canvas = document.getElementById('matrix-canvas');
    if (!on) {
      if (matrixInterval) { clearInterval(matrixInterval); matrixInterval = null; }
      canvas.classList.remove('active');
      var ctx = canvas.getContext('2d');
      ctx.clearRect(0, 0, canvas.width, canvas.height);
    } else {
      canvas.classList.add('active');
      startMatrix(canvas);
    }
  }

  function startMatrix(canvas) {
    if (matrixInterval) clearInterval(matrixInterval);
    var ctx = canvas.getContext('2d');
    var fontSize = 16;
    canvas.width = window.innerWidth;
    canvas.height = window.innerHeight;
    var columns = Math.ceil(canvas.width / fontSize);
    var drops = [];
    for (var x = 0; x < columns; x++) drops[x] = 1;

    matrixInterval = setInterval(function() {
      ctx.fillStyle = 'rgba(0, 0, 0, 0.1)';
      ctx.fillRect(0, 0, canvas.width, canvas.height);
      ctx.fillStyle = '#0f0';
      ctx.font = fontSize + 'px monospace';
      for (var i = 0; i < drops.length; i++) {
        var text = String.fromCharCode(0x30A0 + Math.random() * 96);
        ctx.fillText(text, i * fontSize, drops[i] * fontSize);
        if (drops[i] * fontSize > canvas.height && Math.random() > 0.975) drops[i] = 0;
        drops[i]++;
      }
    }, 33);
  }

  var bubblesArray = [];
  var bubblesRAF = null;
  function setBubbles(on) {
    if (!on) {
      if (bubblesRAF) { cancelAnimationFrame(bubblesRAF); bubblesRAF = null; }
      bubblesArray.forEach(function(b) { b.el.remove(); });
      bubblesArray = [];
    } else if (!bubblesRAF) {
      for (var i = 0; i < 20; i++) createWinBubble();
      updateBubbles();
    }
  }

  function createWinBubble() {
    var el = document.createElement('div');
    el.className = 'bubble-win';
    var size = Math.random() * 80 + 40;
    el.style.width = size + 'px';
    el.style.height = size + 'px';
    document.body.appendChild(el);
    bubblesArray.push({
      el: el,
      x: Math.random() * (window.innerWidth - size),
      y: Math.random() * (window.innerHeight - size),
      vx: (Math.random() - 0.5) * 6,
      vy: (Math.random() - 0.5) * 6,
      size: size
    });
  }

  function updateBubbles() {
    bubblesArray.forEach(function(b) {
      b.x += b.vx; b.y += b.vy;
      if (b.x <= 0) { b.x = 0; b.vx *= -1; }
      if (b.x + b.size >= window.innerWidth) { b.x = window.innerWidth - b.size; b.vx *= -1; }
      if (b.y <= 0) { b.y = 0; b.vy *= -1; }
      if (b.y + b.size >= window.innerHeight) { b.y = window.innerHeight - b.size; b.vy *= -1; }
      b.el.style.transform = 'translate(' + b.x + 'px, ' + b.y + 'px)';
    });
    bubblesRAF = requestAnimationFrame(updateBubbles);
  }
</script>
</body>
</html>";
            // Callers run their scripts once the page has loaded and defined setMatrix and
            // setBubbles.
            webViewOverlay.CoreWebView2.NavigationCompleted += (s, e) => charge.TrySetResult(true);
            // The handler is attached before navigation starts, so the completion event cannot be
            // missed.
            webViewOverlay.NavigateToString(htmlOverlay);
            await charge.Task;
        }

        /// <summary>
        /// The overlay closes only when neither effect is on. Nulling the field makes the next
        /// activation build a new overlay and WebView.
        /// </summary>
        private void VerifierFermetureOverlay()
        {
            if (!matrixActif && !bullesActives && overlayBureau != null && !overlayBureau.IsDisposed)
            {
                overlayBureau.Close();
                overlayBureau = null;
            }
        }

        /// <summary>
        /// This is async void, so exceptions are not returned to the caller. Turning the effect off
        /// stops the script first and then tries to close the overlay.
        /// </summary>
        public async void BasculerMatrixWindows(bool activer)
        {
            matrixActif = activer;
            if (!activer)
            {
                if (webViewOverlay?.CoreWebView2 != null)
                    await webViewOverlay.CoreWebView2.ExecuteScriptAsync("setMatrix(false);");
                VerifierFermetureOverlay();
                return;
            }

            await AssurerOverlayMultiEcrans();
            // A toggle-off during the wait wins, and may have closed the overlay.
            if (!matrixActif) return;
            // The opacity goes back to 0.78, since bubbles alone may have raised it to 0.92.
            overlayBureau.Opacity = 0.78;
            await webViewOverlay.CoreWebView2.ExecuteScriptAsync("setMatrix(true);");
        }

        public async void BasculerBullesCssWindows(bool activer)
        {
            bullesActives = activer;
            if (!activer)
            {
                if (webViewOverlay?.CoreWebView2 != null)
                    await webViewOverlay.CoreWebView2.ExecuteScriptAsync("setBubbles(false);");
                VerifierFermetureOverlay();
                return;
            }

            await AssurerOverlayMultiEcrans();
            if (!bullesActives) return;
            // Bubbles alone use 0.92. With matrix on, the matrix opacity is kept.
            if (!matrixActif) overlayBureau.Opacity = 0.92;
            await webViewOverlay.CoreWebView2.ExecuteScriptAsync("setBubbles(true);");
        }

        /// <summary>
        /// Starts the system Bubbles screensaver with "/s" only if the file exists. Otherwise the
        /// call does nothing.
        /// </summary>
        public void LancerVraiesBullesWindows()
        {
            string screenSaverPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "Bubbles.scr");
            if (File.Exists(screenSaverPath))
                Process.Start(new ProcessStartInfo(screenSaverPath, "/s") { UseShellExecute = true });
        }

        /// <summary>
        /// While on, every 25 ms the form moves to a random offset of -14 to 14 px around
        /// posOrigine, because Next's upper bound is exclusive. This only happens while the form is
        /// in the Normal state. Turning it off puts the form back at posOrigine.
        /// </summary>
        public void BasculerSeisme(bool activer)
        {
            if (!activer)
            {
                timerSeisme?.Stop();
                if (fenetrePrincipale.WindowState == FormWindowState.Normal) fenetrePrincipale.Location = posOrigine;
                return;
            }
            // The origin is taken again on every start.
            posOrigine = fenetrePrincipale.Location;
            if (timerSeisme == null)
            {
                timerSeisme = new Timer { Interval = 25 };
                timerSeisme.Tick += (s, e) => {
                    if (fenetrePrincipale.WindowState == FormWindowState.Normal)
                        fenetrePrincipale.Location = new Point(posOrigine.X + rng.Next(-14, 15), posOrigine.Y + rng.Next(-14, 15));
                };
            }
            timerSeisme.Start();
        }

        /// <summary>
        /// Every 35 ms the cursor moves -9 to 9 px from wherever it is now, so it drifts in a
        /// random walk instead of returning to a fixed point.
        /// </summary>
        public void BasculerBugCurseur(bool activer)
        {
            if (!activer) { timerCurseur?.Stop(); return; }
            if (timerCurseur == null)
            {
                timerCurseur = new Timer { Interval = 35 };
                timerCurseur.Tick += (s, e) => {
                    Point p = Cursor.Position;
                    Cursor.Position = new Point(p.X + rng.Next(-9, 10), p.Y + rng.Next(-9, 10));
                };
            }
            timerCurseur.Start();
        }

        /// <summary>
        /// tours is clamped to 1–25. The desktop is captured once into a bitmap, which is spun on a
        /// borderless topmost form. steps = min(tours × 40, 220). For example, tours = 3 gives 120
        /// steps of 9° each, about 2 s at 16 ms per step, while tours = 10 hits the 220 cap at
        /// about 16.4° per step.
        /// </summary>
        public async void TourbillonBureau(int tours)
        {
            if (tours < 1) tours = 1;
            if (tours > 25) tours = 25;

            Rectangle vScreen = SystemInformation.VirtualScreen;

            using (Bitmap bmp = new Bitmap(vScreen.Width, vScreen.Height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.CopyFromScreen(vScreen.Left, vScreen.Top, 0, 0, vScreen.Size);
                }

                using (Form fSpin = new Form
                {
                    FormBorderStyle = FormBorderStyle.None,
                    StartPosition = FormStartPosition.Manual,
                    Bounds = vScreen,
                    TopMost = true,
                    BackColor = Color.Black
                })
                {
                    // DoubleBuffered is protected, so it is set through reflection to avoid
                    // flicker on each Invalidate.
                    typeof(Form).InvokeMember("DoubleBuffered", BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null, fSpin, new object[] { true });
                    float angle = 0f;
                    fSpin.Paint += (s, e) => {
                        // Moving the origin to the centre before rotating spins the image around
                        // the middle of the screen. Form coordinates start at 0 whatever
                        // vScreen.Left is.
                        e.Graphics.TranslateTransform(vScreen.Width / 2f, vScreen.Height / 2f);
                        e.Graphics.RotateTransform(angle);
                        e.Graphics.DrawImage(bmp, -vScreen.Width / 2f, -vScreen.Height / 2f, vScreen.Width, vScreen.Height);
                    };
                    fSpin.Show();

                    int steps = Math.Min(tours * 40, 220);
                    for (int i = 1; i <= steps; i++)
                    {
                        // On the last step angle equals tours × 360, so the final frame is
                        // upright.
                        angle = (float)i / steps * (tours * 360f);
                        fSpin.Invalidate();
                        await Task.Delay(16);
                    }
                    fSpin.Close();
                }
            }
        }

        /// <summary>
        /// Shakes the form 12 times, 15 ms apart, within -16 to 16 px, then restores it. It returns
        /// a Task so the caller can await the end. A maximized or minimized form is left alone.
        /// </summary>
        public async Task SecouerImpactAvion()
        {
            if (fenetrePrincipale.WindowState != FormWindowState.Normal) return;
            Point orig = fenetrePrincipale.Location;
            for (int i = 0; i < 12; i++)
            {
                fenetrePrincipale.Location = new Point(orig.X + rng.Next(-16, 17), orig.Y + rng.Next(-16, 17));
                await Task.Delay(15);
            }
            fenetrePrincipale.Location = orig;
        }

        /// <summary>
        /// Flashes six frames alternating red and white, about 65 ms each. Then eight popups appear
        /// 50 ms apart at random places inside the virtual screen, stay for 2.5 s, and are closed.
        /// </summary>
        public async void DeclencherCrashAvion(string motif)
        {
            Rectangle vScreen = SystemInformation.VirtualScreen;

            using (Form flash = new Form())
            {
                flash.FormBorderStyle = FormBorderStyle.None;
                flash.StartPosition = FormStartPosition.Manual;
                flash.Bounds = vScreen;
                flash.TopMost = true;
                flash.ShowInTaskbar = false;
                flash.Show();

                for (int i = 0; i < 6; i++)
                {
                    flash.BackColor = (i % 2 == 0) ? Color.Red : Color.White;
                    flash.Opacity = 0.75;
                    await Task.Delay(65);
                }
                flash.Close();
            }

            Form[] popups = new Form[8];
            // One font for the eight labels, disposed at the end: closing a label keeps its font.
            Font police = new Font("Impact", 15f);
            for (int i = 0; i < 8; i++)
            {
                Form f = new Form
                {
                    Text = "ERREUR SYSTÈME - TWIN BREAKER",
                    Size = new Size(340, 170),
                    StartPosition = FormStartPosition.Manual,
                    Location = new Point(rng.Next(vScreen.Left, Math.Max(vScreen.Left + 1, vScreen.Right - 340)), rng.Next(vScreen.Top, Math.Max(vScreen.Top + 1, vScreen.Bottom - 170))),
                    BackColor = Color.White,
                    TopMost = true
                };
                f.Controls.Add(new Label
                {
                    Text = "💥 AVION DÉTRUIT 💥\n" + motif,
                    Dock = DockStyle.Fill,
                    TextAlign = ContentAlignment.MiddleCenter,
                    Font = police,
                    ForeColor = Color.DarkRed
                });
                f.Show();
                popups[i] = f;
                await Task.Delay(50);
            }

            await Task.Delay(2500);
            foreach (Form f in popups)
            {
                // A popup the user already closed is disposed, so it is skipped.
                if (!f.IsDisposed) f.Close();
            }
            police.Dispose();
        }
    }
}
