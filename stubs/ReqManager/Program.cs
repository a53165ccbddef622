// Stands in for the ReqManager server that 047's ORM client (ORMService, the sign-in window) talks to
// over HTTP; this machine has none. Listens at the address given as first argument
// (http://127.0.0.1:5060 when none is given) and keeps what it is sent in reqmanager.json beside
// this program: accounts, the tokens it handed out, requirement documents (each one a ReqIF file
// uploaded to it), uploaded files, client sessions and the model views submitted for documents.
//   dotnet run --project stubs/ReqManager [-- http://127.0.0.1:5060]
// Replies are JSON in the form the client reads: {"code","success","message","data"}; a refused
// sign-in or a call without a valid token is answered {"error","error_description"}.
using System.Text.Json;
using MelveRel.ReqManager;

string address = args.Length > 0 ? args[0] : "http://127.0.0.1:5060";
var store = ReqManagerStore.Load(Path.Combine(AppContext.BaseDirectory, "reqmanager.json"));
var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls(address);
var app = builder.Build();

IResult Ok(object data, string message = "操作成功") => Results.Json(new { code = 200, success = true, message, data });
IResult Fail(string message) => Results.Json(new { code = 500, success = false, message, data = (object)null });
IResult Error(string error, string description) => Results.Json(new { error, error_description = description });
bool SignedIn(HttpRequest request)
{
    string header = request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && store.HasToken(header["Bearer ".Length..].Trim());
}
IResult NotSignedIn() => Error("invalid_token", "未登录或登录已失效，请重新登录");

// OAuth password grant: form fields grant_type, username, password.
app.MapPost("/oauth/token", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    if (form["grant_type"] != "password")
    {
        return Error("unsupported_grant_type", "不支持的授权方式");
    }
    string token = store.SignIn(form["username"], form["password"]);
    return token == null
        ? Error("invalid_grant", "用户名或密码错误")
        : Results.Json(new { access_token = token, token_type = "bearer", expires_in = 43199, scope = "all" });
});

// The document list.
app.MapGet("/api/qualera/getData", (HttpRequest request) =>
    !SignedIn(request) ? NotSignedIn() : Ok(store.Documents.Select(o => new { id = o.Id, name = o.Name }).ToList()));

// A document's ReqIF as Base64, the document a specification of it (ReqifItems.Export): docId in a JSON body (POST) or in the query (GET).
async Task<IResult> ExportReqif(HttpRequest request)
{
    if (!SignedIn(request)) return NotSignedIn();
    string docId = request.Query["docId"];
    if (string.IsNullOrEmpty(docId) && request.ContentLength > 0)
    {
        using var body = await JsonDocument.ParseAsync(request.Body);
        docId = body.RootElement.TryGetProperty("docId", out var id) ? id.GetString() : null;
    }
    var document = store.FindDocument(docId);
    return document == null ? Fail($"文档{docId}不存在") : Ok(Convert.ToBase64String(ReqifItems.Export(document.Id, document.Name, Convert.FromBase64String(document.Content))));
}
app.MapPost("/api/item/exportLineReqif", ExportReqif);
app.MapGet("/api/item/exportLineReqif", ExportReqif);

// A document's items and the relations between them, read from its ReqIF.
app.MapGet("/api/item/getLineItemJson", (HttpRequest request, string docId) =>
{
    if (!SignedIn(request)) return NotSignedIn();
    var document = store.FindDocument(docId);
    return document == null ? Fail($"文档{docId}不存在") : Ok(ReqifItems.Read(Convert.FromBase64String(document.Content)));
});

// A file by id: an uploaded file, or a document's ReqIF. The client sends no token here.
app.MapGet("/api/filesSys/downloadFile", (string file_id) =>
{
    var file = store.FindFile(file_id);
    if (file != null) return Results.Bytes(Convert.FromBase64String(file.Content), "application/octet-stream", file.Name);
    var document = store.FindDocument(file_id);
    return document == null
        ? Results.NotFound()
        : Results.Bytes(Convert.FromBase64String(document.Content), "application/octet-stream", document.Name + ".reqif");
});

// A ReqIF file becomes a document named after its form field; a document of that name gets the new content.
app.MapPost("/api/item/importLineReqif", async (HttpRequest request) =>
{
    if (!SignedIn(request)) return NotSignedIn();
    if (!request.HasFormContentType) return Fail("没有上传文件");
    var form = await request.ReadFormAsync();
    var file = form.Files.FirstOrDefault();
    if (file == null) return Fail("没有上传文件");
    using var content = new MemoryStream();
    await file.CopyToAsync(content);
    byte[] bytes = content.ToArray();
    try
    {
        ReqifItems.Read(bytes);
    }
    catch (Exception ex)
    {
        return Fail("不是有效的ReqIF文件：" + ex.Message);
    }
    string name = string.IsNullOrEmpty(file.Name) ? Path.GetFileNameWithoutExtension(file.FileName) : file.Name;
    return Ok(store.SaveDocument(name, bytes).Id, "导入成功");
});

// A client session: uuid, token, objectid, ip, port and mac as form fields; data is "true" once recorded.
app.MapPost("/api/qualera/start", async (HttpRequest request) =>
{
    if (!SignedIn(request)) return NotSignedIn();
    var form = await request.ReadFormAsync();
    string uuid = form["uuid"];
    if (string.IsNullOrEmpty(uuid)) return Ok("false");
    store.StartSession(new ClientSession { Uuid = uuid, ObjectId = form["objectid"], Ip = form["ip"], Port = form["port"], Mac = form["mac"] });
    return Ok("true");
});

// The studio's model view submitted for the documents it imported (documentId: comma-separated ids).
app.MapPost("/api/qualera/batchUpdateQualeraItem", async (HttpRequest request) =>
{
    if (!SignedIn(request)) return NotSignedIn();
    using var body = await JsonDocument.ParseAsync(request.Body);
    var root = body.RootElement;
    string ids = root.TryGetProperty("documentId", out var idsValue) ? idsValue.GetString() : null;
    var documentIds = (ids ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    if (documentIds.Length == 0) return Fail("没有要提交的文档");
    string missing = documentIds.FirstOrDefault(o => store.FindDocument(o) == null);
    if (missing != null) return Fail($"文档{missing}不存在");
    var models = root.TryGetProperty("qualeraData", out var data) && data.TryGetProperty("DataModels", out var list) ? list.Clone() : (JsonElement?)null;
    string uuid = root.TryGetProperty("uuid", out var uuidValue) ? uuidValue.GetString() : null;
    store.Submit(documentIds, uuid, models);
    return Ok("true", "提交成功");
});

// A file (a diagram's picture) kept under a new id. The client sends no token here.
app.MapPost("/api/filesSys/uploadQualeraFile", async (HttpRequest request) =>
{
    if (!request.HasFormContentType) return Fail("没有上传文件");
    var form = await request.ReadFormAsync();
    var uploaded = new List<object>();
    foreach (var file in form.Files)
    {
        using var content = new MemoryStream();
        await file.CopyToAsync(content);
        uploaded.Add(new { id = store.SaveFile(file.FileName, content.ToArray()).Id, name = file.FileName });
    }
    return uploaded.Count == 0 ? Fail("没有上传文件") : Ok(uploaded);
});

app.Lifetime.ApplicationStarted.Register(() =>
    Console.WriteLine($"ReqManager stand-in listening at {address}; data in {store.FileName}. Ctrl+C stops it."));
app.Run();
