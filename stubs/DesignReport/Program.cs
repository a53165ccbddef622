// Stands in for the document service that 030's 工具 > 自动生成视图 (MenuViewModel.UploadDocumentAsync) calls
// over HTTP to turn a design report into a model; this machine has none. Listens at the address given as
// first argument (http://127.0.0.1:5070 when none is given, the DesignReportURL of appsettings.config):
//   dotnet run --project stubs/DesignReport [-- http://127.0.0.1:5070]
// POST /parse/design-report, multipart/form-data with the Word document in the part named "file", is answered
// {"code","message","data","nonRecursivePackageList"} (032's ApiResponseClass): code 0 with the model read from
// the document as XMI text in data (ReportModel: one package per heading, one requirement per body paragraph),
// or a non-zero code with a message for a request without a file or a file that is not a Word document.
using MelveRel.DesignReport;

string address = args.Length > 0 ? args[0] : "http://127.0.0.1:5070";
var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls(address);
var app = builder.Build();

IResult Fail(string message) => Results.Json(new { code = 1, message, data = (string)null, nonRecursivePackageList = new string[0] });

app.MapPost("/parse/design-report", async (HttpRequest request) =>
{
    if (!request.HasFormContentType) return Fail("没有上传文件");
    var file = (await request.ReadFormAsync()).Files["file"];
    if (file == null) return Fail("没有上传文件");
    using var content = new MemoryStream();
    await file.CopyToAsync(content);
    string xmi;
    try
    {
        xmi = ReportModel.ToXmi(Path.GetFileNameWithoutExtension(file.FileName), ReportModel.Read(content));
    }
    catch (Exception e)
    {
        return Fail($"{file.FileName}不是Word文档: {e.Message}");
    }
    return Results.Json(new { code = 0, message = "解析成功", data = xmi, nonRecursivePackageList = new string[0] });
});

app.Lifetime.ApplicationStarted.Register(() =>
    Console.WriteLine($"Design report stand-in listening at {address}. Ctrl+C stops it."));
app.Run();
