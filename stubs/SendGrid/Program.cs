// Stand-in for SendGrid's Web API v3 mail/send endpoint, for tests and tries on a machine that
// can't reach the service. It checks the API key and the fields this program sends, answers as
// the service does, and keeps each accepted message, as the JSON it received, in the outbox.
// Usage: SendGridStub URL API_KEY OUTBOX_FOLDER
using System.Text.Json.Nodes;

string apiKey = args[1], outbox = args[2];
Directory.CreateDirectory(outbox);
var app = WebApplication.Create();
app.MapPost("/v3/mail/send", async (HttpRequest request) =>
{
    if (request.Headers.Authorization != "Bearer " + apiKey)
        return Results.StatusCode(401);
    string body = await new StreamReader(request.Body).ReadToEndAsync();
    var message = JsonNode.Parse(body);
    var personalizations = message["personalizations"]?.AsArray();
    if (message["from"]?["email"] == null || message["template_id"] == null || personalizations == null
        || personalizations.Any(p => p["to"] == null || p["to"].AsArray().Any(to => to["email"] == null)))
        return Results.BadRequest();
    File.WriteAllText(Path.Combine(outbox, Guid.NewGuid() + ".json"), body);
    return Results.StatusCode(202);
});
app.Run(args[0]);
