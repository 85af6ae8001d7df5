using Eto.Forms;
using Eto.Drawing;
using EtoApp;

// Platform.Detect picks the platform backend at runtime; Run blocks until the application quits.
new Application(Eto.Platform.Detect).Run(new MainForm());
