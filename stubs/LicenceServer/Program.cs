// Stand-in for the licence server, which is not part of this program. It listens on 127.0.0.1 at the
// port given as the first argument (default 5088), answers POST /portal/licences/check and always
// refuses: it knows no licence. Every other path gets 404.
using System.Net;
using System.Text;
using System.Text.Json;

int port = args.Length > 0 ? int.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture) : 5088;
using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Lizenzserver-Stand-in auf http://127.0.0.1:{port} - kennt keine Lizenz.");

while (true)
{
    HttpListenerContext context = await listener.GetContextAsync();
    HttpListenerRequest anfrage = context.Request;
    using var antwort = context.Response;
    if (anfrage.HttpMethod != "POST" || !anfrage.Url!.AbsolutePath.EndsWith("/portal/licences/check", StringComparison.Ordinal))
    {
        antwort.StatusCode = 404;
        continue;
    }

    using var leser = new StreamReader(anfrage.InputStream, Encoding.UTF8);
    string fingerabdruck = JsonDocument.Parse(await leser.ReadToEndAsync()).RootElement.GetProperty("fingerprint").GetString() ?? "";
    Console.WriteLine($"{DateTimeOffset.UtcNow:O} Pruefung {fingerabdruck}: unbekannt, abgewiesen.");

    byte[] inhalt = JsonSerializer.SerializeToUtf8Bytes(new
    {
        known = false,
        state = "unknown",
        checkedAt = DateTimeOffset.UtcNow,
        description = "Diese Lizenz ist dem Lizenzserver nicht bekannt.",
    });
    antwort.ContentType = "application/json";
    await antwort.OutputStream.WriteAsync(inhalt);
}
