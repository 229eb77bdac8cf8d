/*
 * Asks a remote licence service whether a licence is still in good standing. FromEnvironment picks
 * the base address from an environment variable or a built-in default, and AskAsync posts the
 * licence's fingerprint to a check path under that address. A network failure, a timeout or a
 * non-success reply comes back as null instead of an exception.
 */
using System.Net.Http.Json;
using Oblevan.Contracts.Requests;
using Oblevan.Contracts.Responses;
using Oblevan.Core.Licensing;

namespace Oblevan.Desktop.Data;

public sealed record LicenceActivation(
    string Url,
    HttpMessageHandler? Handler = null
)
{
    public const string DefaultUrl = "https://api.licence-portal.example/api/v1";

    public const string UrlVariable = "OBLEVAN_ACTIVATION_URL";

    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// An empty variable switches the check off and returns null, while an unset one uses
    /// DefaultUrl. Any other value loses its trailing slashes, so the appended path has exactly one
    /// separator.
    /// </summary>
    public static LicenceActivation? FromEnvironment() =>
        Environment.GetEnvironmentVariable(UrlVariable) switch
        {
            "" => null,
            null => new LicenceActivation(DefaultUrl),
            var url => new LicenceActivation(url.TrimEnd('/'))
        };

    public async Task<LicenceCheckResponse?> AskAsync(
        Licence licence,
        HttpClient? client = null,
        CancellationToken cancellationToken = default
    )
    {
        ArgumentNullException.ThrowIfNull(licence);

        // Only a client built here is disposed in finally. A client passed in by the caller stays
        // open and keeps its own timeout.
        bool eigener = client is null;
        HttpClient aufrufer =
            client
            ?? new HttpClient(Handler ?? new HttpClientHandler(), disposeHandler: true)
            {
                Timeout = Timeout
            };

        try
        {
            string url = $"{Url}/portal/licences/check";
            var antwort = await aufrufer
                .PostAsJsonAsync(
                    url,
                    new LicenceCheckRequest(LicenceCodec.Fingerprint(licence)),
                    ActivationJsonContext.Default.LicenceCheckRequest,
                    cancellationToken
                );

            return antwort.IsSuccessStatusCode
                ? await antwort
                    .Content.ReadFromJsonAsync(
                        ActivationJsonContext.Default.LicenceCheckResponse,
                        cancellationToken
                    )
                : null;
        }
        catch (HttpRequestException)
        {
            return null;
        }
        catch (TaskCanceledException)
        {
            return null;
        }
        finally
        {
            if (eigener)
                aufrufer.Dispose();
        }
    }
}
