// Stand-in for the app's back-office server (which can't be had here). It serves the api/<Controller>/<Action>
// paths the app calls, on 127.0.0.1 and the port given on the command line, from a store filled from
// a JSON seed file (see Store.cs). Start: dotnet run --project stubs/BackOffice -- --port 5080 --seed stubs/BackOffice/seed.sample.json
// It holds no subscription or licence service and no device-registration authentication.
using System.Text.Json;
using System.Text.Json.Nodes;
using BackOffice;

string Arg(string name, string fallback)
{
	var i = Array.IndexOf(args, name);
	return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback;
}

var port = Arg("--port", "5080");
Store.Load(Arg("--seed", Path.Combine(AppContext.BaseDirectory, "seed.sample.json")));

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var routes = Routes.Map();
var gate = new object();
var json = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

app.Run(async context =>
{
	// Paths are matched case-insensitively and a trailing slash is ignored, as the app mixes both.
	var parts = (context.Request.Path.Value ?? "").Trim('/').Split('/');
	if (parts.Length < 3 || !parts[0].Equals("api", StringComparison.OrdinalIgnoreCase) || !routes.TryGetValue(parts[1] + "/" + parts[2], out var handler))
	{
		context.Response.StatusCode = 404;
		return;
	}
	var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
	var request = new Req { Context = context, Body = text.Length > 0 ? JsonNode.Parse(text) : null };
	object result;
	lock (gate)
	{
		result = handler(request);
		if (result is IEnumerable<JsonObject> rows)
			result = rows.ToList();
	}
	if (result is byte[] bytes)
	{
		context.Response.ContentType = "application/octet-stream";
		await context.Response.Body.WriteAsync(bytes);
		return;
	}
	context.Response.ContentType = "application/json";
	await context.Response.WriteAsync(JsonSerializer.Serialize(result, result?.GetType() ?? typeof(object), json));
});

// One line when it is ready, with the port it took (port 0 picks a free one), for a caller that waits on it.
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("BackOffice listening on " + string.Join(" ", app.Urls)));
// Started with its input piped (by the tests), it stops when that pipe closes: its starter is gone.
if (Console.IsInputRedirected)
	Task.Run(() => { Console.In.ReadToEnd(); app.StopAsync(); });
app.Run();

namespace BackOffice
{
	/// <summary>One call: its query (names matched case-insensitively), headers and JSON body.</summary>
	public class Req
	{
		public HttpContext Context;
		public JsonNode Body;
		public string Q(string name) => Store.Norm(Context.Request.Query[name].ToString());
		public string H(string name) => Store.Norm(Context.Request.Headers[name].ToString());
		public string B(string field) => Store.S(Body, field);
	}
}
