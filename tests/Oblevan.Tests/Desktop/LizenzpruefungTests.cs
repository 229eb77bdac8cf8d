/*
 * Runs the licence check at start-up against a fake server: an answer that does not know the
 * licence, or a failed request, changes nothing, while a suspension is stored in the data folder
 * and keeps the window locked across restarts. The Solo licence file allows one active employee,
 * and the last test covers how the server address is read from the environment.
 */
namespace Oblevan.Tests.Desktop;

using System.Net;
using System.Text;
using Oblevan.Desktop.Data;

/// <summary>
/// Die Lizenzpruefung beim Start, ueber LicenceActivation mit einem Handler des Tests, der antwortet
/// wie der Server. Die Lizenzdatei nennt Solo.
/// </summary>
public class LizenzpruefungTests
{
    /// <summary>
    /// Answers every request with the fixed status and body and records the method and address of
    /// each.
    /// </summary>
    private sealed class Server(HttpStatusCode code, string antwort) : HttpMessageHandler
    {
        public List<string> Anfragen { get; } = [];

        /// <summary>
        /// Settable so that a later restart meets a different answer.
        /// </summary>
        public HttpStatusCode Code { get; set; } = code;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Requests are listed under a lock because the handler can be called from more than
            // one thread.
            lock (Anfragen)
            {
                Anfragen.Add($"{request.Method} {request.RequestUri}");
            }

            return Task.FromResult(new HttpResponseMessage(Code) { Content = new StringContent(antwort, Encoding.UTF8, "application/json") });
        }
    }

    /// <summary>
    /// The licence file naming Solo is written into the data folder before the host starts, so the
    /// start already reads it.
    /// </summary>
    private static Rechner MitSoloLizenz(Server server) => new(aktivierung: new LicenceActivation("http://lizenz.test/api", server),
        vorDemStart: ordner =>
        {
            Directory.CreateDirectory(ordner);
            File.WriteAllText(Path.Combine(ordner, "lizenz.json"), "{ \"edition\": \"Solo\" }");
        });

    [Theory]
    [InlineData(HttpStatusCode.OK, "{\"known\":false,\"state\":\"unknown\",\"checkedAt\":\"2026-12-13T10:00:00Z\",\"description\":\"unbekannt\"}")]
    [InlineData(HttpStatusCode.NotFound, "")]
    public async Task Eine_Abweisung_laesst_den_Stand_wie_er_war(HttpStatusCode code, string antwort)
    {
        var server = new Server(code, antwort);
        using var rechner = MitSoloLizenz(server);

        Assert.False(await rechner.Host.CheckLicenceAsync());
        Assert.Contains("POST http://lizenz.test/api/portal/licences/check", server.Anfragen);
        Assert.Equal(LicenceStand.Unknown, rechner.Host.LicenceStand);
        Assert.False(File.Exists(Path.Combine(rechner.Host.Folder, "lizenz-status.json")));
        Assert.False(rechner.Fenster.IsSperre);
    }

    [Fact]
    public async Task Eine_Sperre_wird_gespeichert_und_das_Fenster_zeigt_sie_statt_der_Seiten()
    {
        var server = new Server(HttpStatusCode.OK,
            "{\"known\":true,\"state\":\"suspended\",\"checkedAt\":\"2026-12-13T10:00:00Z\",\"description\":\"gesperrt\"}");
        using var rechner = MitSoloLizenz(server);

        Assert.True(await rechner.Host.CheckLicenceAsync());
        // The stored status is indented JSON holding the suspended state.
        Assert.Contains("\"state\": \"suspended\"", File.ReadAllText(Path.Combine(rechner.Host.Folder, "lizenz-status.json")));
        Assert.True(rechner.Fenster.IsSperre);
        Assert.False(rechner.Fenster.ZeigeSeiten);
        Assert.Contains("gesperrt", rechner.Fenster.LicenceAnzeige);

        // Auch nach einem Neustart ohne Antwort des Servers bleibt die Sperre stehen.
        server.Code = HttpStatusCode.ServiceUnavailable;
        // The server now fails, so the lock after the restart can only come from the stored status
        // file.
        rechner.Neustart();
        Assert.True(rechner.Fenster.IsSperre);
    }

    [Fact]
    public async Task Die_einfache_Lizenzdatei_gibt_den_einen_Platz_von_Solo()
    {
        using var rechner = MitSoloLizenz(new Server(HttpStatusCode.NotFound, ""));
        Assert.DoesNotContain("unbegrenzt", rechner.Fenster.LicenceAnzeige);
        var seite = rechner.Geladen<Oblevan.Desktop.ViewModels.EmployeesViewModel>();

        // The owner already holds the one Solo seat, so saving a second employee fails and the
        // list keeps one entry.
        seite.NeuCommand.Execute(null);
        seite.Name = "Ben Berger";
        await seite.SpeichernCommand.ExecuteAsync(null);
        Assert.Contains("Ihre Lizenz umfasst", seite.Error);
        Assert.Single(seite.Items);
    }

    [Fact]
    public void Ohne_Adresse_wird_nicht_gefragt()
    {
        Environment.SetEnvironmentVariable(LicenceActivation.UrlVariable, "");
        Assert.Null(LicenceActivation.FromEnvironment());
        Environment.SetEnvironmentVariable(LicenceActivation.UrlVariable, "http://localhost:5088/");
        // A trailing slash is dropped from the address.
        Assert.Equal("http://localhost:5088", LicenceActivation.FromEnvironment()!.Url);
        // Clearing the process-wide variable keeps later tests from seeing it.
        Environment.SetEnvironmentVariable(LicenceActivation.UrlVariable, null);
    }
}
