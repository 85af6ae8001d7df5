// Stand-in for the program's back end: start-up, the users it knows and where it listens.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    /// <summary>
    /// dotnet run --project stubs/Server -- --urls http://127.0.0.1:5000 --user alice:secret [--user bob:pw]
    /// Users come from each --user name:password and from the setting "users" (name:password
    /// pairs separated by commas or semicolons; e.g. --users a:1,b:2 or the variable users).
    /// Each --member owner:member:permissions (and the setting "members", split the same way)
    /// makes every share the owner creates have the member user too, with those permission bits.
    /// The service's update check gets the version of the setting "serviceVersion" (default
    /// 1.1.20231010) at GET /service/version, and a zip of that version at GET /service/latest.zip.
    /// It listens where --urls says, http://127.0.0.1:5000 if nothing does, and prints one line
    /// when it is listening.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            List<string> users = new List<string>();
            List<string> members = new List<string>();
            List<string> rest = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--user" && i + 1 < args.Length)
                {
                    users.Add(args[++i]);
                }
                else if (args[i].StartsWith("--user="))
                {
                    users.Add(args[i].Substring("--user=".Length));
                }
                else if (args[i] == "--member" && i + 1 < args.Length)
                {
                    members.Add(args[++i]);
                }
                else if (args[i].StartsWith("--member="))
                {
                    members.Add(args[i].Substring("--member=".Length));
                }
                else
                {
                    rest.Add(args[i]);
                }
            }

            WebApplicationBuilder builder = WebApplication.CreateBuilder(rest.ToArray());
            string setting = builder.Configuration["users"];
            if (!string.IsNullOrEmpty(setting))
            {
                users.AddRange(setting.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            }
            string memberSetting = builder.Configuration["members"];
            if (!string.IsNullOrEmpty(memberSetting))
            {
                members.AddRange(memberSetting.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
            }
            List<Tuple<string, string>> namesAndPasswords = new List<Tuple<string, string>>();
            foreach (string user in users)
            {
                int colon = user.IndexOf(':');
                if (colon <= 0)
                {
                    Console.Error.WriteLine("a user is given as name:password, not: " + user);
                    return 2;
                }
                namesAndPasswords.Add(Tuple.Create(user.Substring(0, colon), user.Substring(colon + 1)));
            }
            List<Tuple<string, string, long>> memberships = new List<Tuple<string, string, long>>();
            foreach (string member in members)
            {
                string[] parts = member.Split(':');
                if (parts.Length != 3 || !long.TryParse(parts[2], out long permissions))
                {
                    Console.Error.WriteLine("a member is given as owner:member:permissions, not: " + member);
                    return 2;
                }
                memberships.Add(Tuple.Create(parts[0], parts[1], permissions));
            }
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5000");
            }
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            Store store = new Store(namesAndPasswords, memberships);
            builder.Services.AddSingleton(store);
            builder.Services.AddSingleton(new Bridge(store));
            builder.Services.AddSignalR();

            WebApplication app = builder.Build();
            app.MapPost("/api/API/{method}", (string method, HttpRequest request) => Api.Handle(method, request, store));
            app.MapHub<BridgeHub>("/socket/bridge");
            string serviceVersion = builder.Configuration["serviceVersion"] ?? "1.1.20231010";
            app.MapGet("/service/version", () => Results.Json(serviceVersion));
            app.MapGet("/service/latest.zip", () => Results.File(ServiceZip(serviceVersion), "application/zip", "latest.zip"));
            app.Lifetime.ApplicationStarted.Register(() =>
                Console.WriteLine("Server listening on " + string.Join(" ", app.Urls) + " with users: " + string.Join(", ", store.UserNames)));
            app.Run();
            return 0;
        }

        /// <summary>The zip the update check downloads: one file, version.txt, holding the version.</summary>
        static byte[] ServiceZip(string version)
        {
            MemoryStream zip = new MemoryStream();
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            using (StreamWriter writer = new StreamWriter(archive.CreateEntry("version.txt").Open()))
            {
                writer.Write(version);
            }
            return zip.ToArray();
        }
    }
}
