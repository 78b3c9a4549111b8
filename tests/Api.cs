/*
 * Test helper that sends HTTP requests to the running API and reads the settings the API itself
 * uses. Post builds the request, adds Basic credentials taken from the appSettings in
 * src/Web.config unless told otherwise, and returns the status, the WWW-Authenticate header and
 * any JSON body as a Reply. The checkout root is found by walking up from the test binaries, so
 * tests can run from any build folder. Parallel runs are switched off for the whole assembly,
 * because all tests share one database and the same folders.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CylinderRegisterAPI.Tests;

/// <summary>
/// WwwAuthenticate is an empty string when the reply has no such header. Body is null unless the
/// reply was non-empty JSON.
/// </summary>
public record Reply(HttpStatusCode Status, string WwwAuthenticate, JsonNode? Body);

/// <summary>Calls the started API on 127.0.0.1:8080 as a client does, with the Basic credentials from src/Web.config.</summary>
public static class Api
{
    public static readonly string Root = FindRoot();

    /// <summary>Where start.sh keeps the stand-ins' files: the mail stand-in's Maildir, the SAP gateway stand-in's record.</summary>
    public const string RunFolder = "/var/tmp/CylinderRegisterAPI";

    public static readonly XDocument WebConfig = XDocument.Load(Path.Combine(Root, "src", "Web.config"));
    static readonly HttpClient Client = new() { BaseAddress = new Uri("http://127.0.0.1:8080/") };

    /// <summary>
    /// Throws if the key is absent or appears more than once, because Single demands exactly one
    /// match.
    /// </summary>
    public static string Setting(string key) =>
        WebConfig.Descendants("appSettings").Elements("add").Single(e => (string?)e.Attribute("key") == key).Attribute("value")!.Value;

    public static string Credentials => Setting("BasicAuthUserName") + ":" + Setting("BasicAuthPassword");

    /// <summary>POSTs body as JSON; authorization "" sends the API's own credentials, null sends no header.</summary>
    public static async Task<Reply> Post(string action, object body, string? authorization = "")
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "api/" + action);
        // A string body is sent as it stands, so a test can post malformed JSON. Any other object
        // is serialized.
        request.Content = new StringContent(body as string ?? JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");
        if (authorization == "")
            authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Credentials));
        if (authorization != null)
            request.Headers.TryAddWithoutValidation("Authorization", authorization);
        using var response = await Client.SendAsync(request);
        string text = await response.Content.ReadAsStringAsync();
        // Body parsing depends on the content type, so an HTML or plain-text error page gives a
        // null Body rather than a parse failure.
        return new Reply(response.StatusCode, response.Headers.WwwAuthenticate.ToString(),
            response.Content.Headers.ContentType?.MediaType == "application/json" && text.Length > 0 ? JsonNode.Parse(text) : null);
    }

    /// <summary>
    /// Starts in the test binary folder and climbs one parent at a time until src/Web.config is
    /// found. It throws once the file-system root is passed.
    /// </summary>
    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "src", "Web.config")))
            dir = dir.Parent ?? throw new InvalidOperationException("no checkout above " + AppContext.BaseDirectory);
        return dir.FullName;
    }
}
