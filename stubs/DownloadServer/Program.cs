// A stand-in for the maker's download server. It serves the files of stubs/site/ (the catalog,
// the placeholder installers and images) on http://localhost:5080/ to GET and HEAD, and takes
// the install data that the installer posts to /installdata, appending it to installdata.log
// next to this file.
using System.Text;
using Microsoft.Extensions.FileProviders;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls("http://localhost:5080");
var app = builder.Build();

string root = builder.Environment.ContentRootPath;
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.GetFullPath(Path.Combine(root, "..", "site"))),
    ServeUnknownFileTypes = true,
    DefaultContentType = "application/octet-stream"
});

// The form field "installdata" holds base64 text; a value that isn't base64 is answered with 400
// and a text containing "exception", which the installer takes as a failed send.
app.MapPost("/installdata", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    try
    {
        string text = Encoding.UTF8.GetString(Convert.FromBase64String(form["installdata"].ToString()));
        await File.AppendAllTextAsync(Path.Combine(root, "installdata.log"), text.ReplaceLineEndings(" ") + Environment.NewLine);
        return Results.Text("ok");
    }
    catch (FormatException ex)
    {
        return Results.Text("exception: " + ex.Message, statusCode: 400);
    }
});

app.Run();
