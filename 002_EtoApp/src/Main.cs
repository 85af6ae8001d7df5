using Eto.Forms;
using Eto.Drawing;
using EtoApp;

// -d runs the background service instead (until App.runApp, which parses the arguments, is built).
if (System.Array.IndexOf(args, "-d") >= 0) return Service.Daemon.daemon(args);
// Platform.Detect picks the platform backend at runtime; Run blocks until the application quits.
new Application(Eto.Platform.Detect).Run(new MainForm());
return 0;
