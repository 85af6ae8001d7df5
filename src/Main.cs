using Microsoft.FSharp.Core;

// runApp parses the arguments: "-d" runs the background service, anything else the UI.
return EtoApp.App.runApp(args, FuncConvert.FromFunc<string[], int>(Service.Daemon.daemon), EtoApp.App.AppProgram.Instance);
