// Stand-in for the Q6 web API server (not to be had here): starting and stopping it, the login check, and the GET/POST plumbing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Q6Api
{
    public sealed partial class ApiServer : IAsyncDisposable
    {
        readonly WebApplication app;
        public string Url { get; }
        public Store Data { get; }

        ApiServer(string url)
        {
            Data = Store.Load();
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(url);
            app = builder.Build();
            MapCalls();
            app.StartAsync().GetAwaiter().GetResult();
            var bound = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Url = bound.TrimEnd('/') + "/";
        }

        /// <summary>Starts the server on <paramref name="url"/> ("http://127.0.0.1:0" picks a free port) with fresh data from seed.json.</summary>
        public static ApiServer Start(string url = "http://localhost:5080/") => new ApiServer(url);

        /// <summary>Completes when the server stops (Ctrl+C or SIGTERM when run as a program).</summary>
        public Task WaitAsync() => app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }

        // The LoginDetail {CompanyID, Email, Password, WebApiTOKEN} every call but login carries.
        bool LoginOk(JsonNode login)
        {
            if (login is not JsonObject l) return false;
            var u = Data.User;
            return Guid.TryParse(l["WebApiTOKEN"]?.ToString(), out var t) && t == Guid.Parse(Data.WebApiTOKEN)
                && string.Equals(l["Email"]?.ToString(), u["Email"]?.ToString(), StringComparison.OrdinalIgnoreCase)
                && l["Password"]?.ToString() == u["Password"]?.ToString()
                && Guid.TryParse(l["CompanyID"]?.ToString(), out var c) && c == Guid.Parse(u["CompanyID"].ToString());
        }

        static IResult Reply(JsonObject body, int status = 200) => Results.Text(body.ToJsonString(), "application/json", Encoding.UTF8, status);

        internal static JsonObject Fail(string message) => new JsonObject { ["ActionCode"] = null, ["Message"] = message, ["IsSuccessed"] = false, ["ReturnValue"] = null };
        internal static JsonObject Ok(string message, JsonNode value) => new JsonObject { ["ActionCode"] = null, ["Message"] = message, ["IsSuccessed"] = true, ["ReturnValue"] = value };

        /// <summary>A GET: the query's Jsonlogin must match the user (else 401); an answer with IsSuccessed=false (unknown id) goes out as 404.</summary>
        void Get(string route, Func<IQueryCollection, JsonObject> answer) => app.MapGet(route, (HttpRequest req) =>
        {
            JsonNode login = null;
            try { login = JsonNode.Parse(req.Query["Jsonlogin"].ToString()); } catch (Exception) { }
            lock (Data.Gate)
            {
                if (!LoginOk(login)) return Reply(Fail("Invalid login details"), 401);
                var body = answer(req.Query);
                return Reply(body, body["IsSuccessed"] is JsonValue v && !v.GetValue<bool>() ? 404 : 200);
            }
        });

        /// <summary>A POST: the body is the app's parameter object; the answer is a ReturnMessage. All but login must carry a matching LoginDetail.</summary>
        void Post(string route, Func<JsonObject, JsonObject> answer, bool checkLogin = true) => app.MapPost(route, async (HttpRequest req) =>
        {
            JsonObject p = null;
            try { p = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync()) as JsonObject; } catch (Exception) { }
            lock (Data.Gate)
            {
                if (p == null) return Reply(Fail("The request body is not a JSON object"));
                if (checkLogin && !LoginOk(p["LoginDetail"])) return Reply(Fail("Invalid login details"));
                return Reply(answer(p));
            }
        });

        /// <summary>One page of rows: { listKey: [...], PageCount }, pages of PageSize (default 15) counted from PageIndex 1.</summary>
        static JsonObject Page(IEnumerable<JsonObject> rows, IQueryCollection q, string listKey)
        {
            var all = rows.ToList();
            int size = int.TryParse(q["PageSize"], out var s) && s > 0 ? s : 15, index = int.TryParse(q["PageIndex"], out var i) && i > 0 ? i : 1;
            return new JsonObject
            {
                [listKey] = new JsonArray(all.Skip((index - 1) * size).Take(size).Select(o => (JsonNode)o.DeepClone()).ToArray()),
                ["PageCount"] = (all.Count + size - 1) / size,
            };
        }
    }
}
