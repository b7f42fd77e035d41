// Stand-in for the game's PHP web backend (request.php, request_profile.php, podarki.php, ls.php, findplayers.php,
// victorina2.php, english.php and the donate page index.php): an ASP.NET minimal API that keeps accounts, rooms,
// skins, subscriptions, gifts and messages in memory (BackendState) and answers in the PHP pages' plain-text formats.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;

namespace Backend
{
    public static class BackendServer
    {
        public const string DefaultUrl = "http://127.0.0.1:5077";

        // Builds the app on `url` (e.g. http://127.0.0.1:5077, or port 0 for a free one), maps the pages and starts it.
        // Each call has its own fresh state. `clock` gives "now" for dates and the daily reward (default DateTime.Now).
        // The caller stops it with StopAsync / DisposeAsync.
        public static WebApplication Start(string url, Func<DateTime> clock = null)
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.WebHost.UseUrls(url);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            WebApplication app = builder.Build();

            BackendState state = new BackendState(clock ?? (() => DateTime.Now));
            MapPage(app, state, "/request.php", state.Request);
            MapPage(app, state, "/request_profile.php", state.RequestProfile);
            MapPage(app, state, "/podarki.php", state.Podarki);
            MapPage(app, state, "/ls.php", state.Ls);
            MapPage(app, state, "/findplayers.php", state.FindPlayers);
            MapPage(app, state, "/victorina2.php", state.Victorina, "GET");
            MapPage(app, state, "/english.php", state.English, "GET");
            app.MapGet("/index.php", async context =>
            {
                string page;
                lock (state) page = state.DonatePage();
                context.Response.ContentType = "text/html; charset=utf-8";
                await context.Response.WriteAsync(page);
            });

            try
            {
                app.StartAsync().GetAwaiter().GetResult();
            }
            catch
            {
                ((IDisposable)app).Dispose();
                throw;
            }
            return app;
        }

        // The address the started app listens on (the real port when it was started on port 0).
        public static string Address(WebApplication app)
        {
            foreach (string address in app.Urls) return address.TrimEnd('/');
            return null;
        }

        // A page answers POST (and the extra methods given); the form fields come url-encoded or multipart (or none).
        static void MapPage(WebApplication app, BackendState state, string path, Func<Form, string> page, params string[] moreMethods)
        {
            List<string> methods = new List<string> { "POST" };
            methods.AddRange(moreMethods);
            app.MapMethods(path, methods, async context =>
            {
                IFormCollection fields = FormCollection.Empty;
                if (context.Request.HasFormContentType)
                {
                    try { fields = await context.Request.ReadFormAsync(); }
                    catch (System.IO.InvalidDataException) { }   // e.g. an empty multipart body: no fields
                }
                string answer;
                lock (state) answer = page(new Form(fields));
                context.Response.ContentType = "text/plain; charset=utf-8";
                await context.Response.WriteAsync(answer);
            });
        }

        // dotnet run --project stubs/Backend -- --urls http://127.0.0.1:PORT   (or the address as the first argument)
        public static void Main(string[] args)
        {
            string url = DefaultUrl;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length) url = args[++i];
                else if (args[i].StartsWith("--urls=", StringComparison.Ordinal)) url = args[i].Substring("--urls=".Length);
                else if (!args[i].StartsWith("-", StringComparison.Ordinal)) url = args[i];
            }
            WebApplication app = Start(url);
            Console.WriteLine("Backend stand-in listening on " + Address(app) + " (Ctrl+C stops it)");
            app.WaitForShutdown();
        }
    }

    // The form fields of one request: null for a field that was not sent.
    internal sealed class Form
    {
        readonly IFormCollection fields;

        public Form(IFormCollection fields) { this.fields = fields; }

        public bool Has(string key) => fields.ContainsKey(key);

        public string this[string key] => fields.TryGetValue(key, out StringValues value) ? value.ToString() : null;
    }
}
