// A stand-in for the review server, which can't be had here. It does the real work of the two
// addresses that CodeCollaboratorClient uses, /services/json/v1 and /contentupload, and nothing else.
// Start: dotnet run --project stubs/ReviewServer -- --urls http://127.0.0.1:8080 --data <folder> --user ann:secret
// It keeps each review as <data>/review-N.json and each uploaded content as <data>/content/<md5>.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

Dictionary<string, string> passwords = new Dictionary<string, string>();
Dictionary<string, string> ticketOwners = new Dictionary<string, string>();
List<JsonObject> reviews = new List<JsonObject>();
string dataDir = ".";
for (int i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--data")
        dataDir = args[i + 1];
    string[] user = args[i + 1].Split(':', 2);
    if (args[i] == "--user")
        passwords[user[0]] = user[1];
}
string contentDir = Directory.CreateDirectory(Path.Combine(dataDir, "content")).FullName;

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
WebApplication app = builder.Build();

app.MapPost("/services/json/v1", async (HttpRequest request) =>
{
    JsonArray commands = (await JsonNode.ParseAsync(request.Body)).AsArray();
    JsonArray results = new JsonArray();
    bool authenticated = false;
    lock (reviews)
    {
        foreach (JsonNode command in commands)
        {
            string name = (string)command["command"];
            JsonNode cmdArgs = command["args"] ?? new JsonObject();
            JsonObject result = new JsonObject();
            string error = Execute(name, cmdArgs, result, ref authenticated);
            Console.WriteLine("{0}: {1}", name, error ?? "ok");
            results.Add(error == null
                ? new JsonObject() { ["result"] = result }
                : new JsonObject() { ["errors"] = new JsonArray(new JsonObject() { ["code"] = "1", ["message"] = error }) });
        }
    }
    return Results.Text(results.ToJsonString(), "application/json");
});

app.MapPost("/contentupload", async (HttpRequest request) =>
{
    string login = request.Cookies["CodeCollaboratorLogin"];
    string ticket = request.Cookies["CodeCollaboratorTicketId"] ?? string.Empty;
    if (login == null || ticketOwners.GetValueOrDefault(ticket) != login)
        return Results.StatusCode(401);

    IFormCollection form = await request.ReadFormAsync();
    using ZipArchive zip = new ZipArchive(form.Files[0].OpenReadStream());
    foreach (ZipArchiveEntry entry in zip.Entries)
    {
        string path = Path.Combine(contentDir, entry.Name);
        entry.ExtractToFile(path, true);
        if (Convert.ToHexStringLower(MD5.HashData(File.ReadAllBytes(path))) != entry.Name)
        {
            File.Delete(path);
            return Results.BadRequest(string.Format("{0} is not the MD5 of its content", entry.Name));
        }
    }
    Console.WriteLine("upload by {0}: {1} files", login, zip.Entries.Count);
    return Results.Ok();
});

app.Run();

// Runs one command; returns its error, or null after filling the result.
string Execute(string name, JsonNode cmdArgs, JsonObject result, ref bool authenticated)
{
    string login = (string)cmdArgs["login"];
    if (name == "SessionService.getLoginTicket")
    {
        if (login == null || passwords.GetValueOrDefault(login) != (string)cmdArgs["password"])
            return "Invalid login or password";

        string ticket = Guid.NewGuid().ToString("N");
        ticketOwners[ticket] = login;
        result["loginTicket"] = ticket;
        return null;
    }
    if (name == "SessionService.authenticate")
    {
        authenticated = login != null && ticketOwners.GetValueOrDefault((string)cmdArgs["ticket"] ?? string.Empty) == login;
        return authenticated ? null : "Invalid login ticket";
    }
    if (name != "ReviewService.addFiles" && name != "ReviewService.editReview")
        return string.Format("Unknown command {0}", name);
    if (!authenticated)
        return "Not authenticated";

    string reviewId = (string)cmdArgs["reviewId"];
    int id;
    if (reviewId == null && name == "ReviewService.addFiles")
        id = reviews.Count + 1;
    else if (!int.TryParse(reviewId, out id) || id < 1 || id > reviews.Count)
        return string.Format("Unknown review {0}", reviewId);

    if (name == "ReviewService.editReview")
    {
        reviews[id - 1]["title"] = (string)cmdArgs["title"];
    }
    else
    {
        JsonArray changelists = cmdArgs["changelists"].AsArray();
        foreach (JsonNode version in changelists.SelectMany(changelist => changelist["versions"].AsArray()))
        {
            foreach (string md5 in new[] { (string)version["md5"], (string)version["baseVersion"]?["md5"] })
            {
                if (!File.Exists(Path.Combine(contentDir, md5 ?? string.Empty)))
                    return string.Format("Content {0} was not uploaded", md5);
            }
        }
        if (id > reviews.Count)
            reviews.Add(new JsonObject() { ["title"] = string.Empty, ["changelists"] = new JsonArray() });
        foreach (JsonNode changelist in changelists)
            reviews[id - 1]["changelists"].AsArray().Add(changelist.DeepClone());
        result["reviewId"] = id.ToString();
    }
    File.WriteAllText(Path.Combine(dataDir, string.Format("review-{0}.json", id)), reviews[id - 1].ToJsonString());
    return null;
}
