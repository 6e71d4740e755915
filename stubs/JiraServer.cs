// A small working stand-in for a Jira server, answering JiraRest's two calls.
using System;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

public static class JiraServer
{
    public static WebApplication Start(string url)
    {
        // Warnings only, so that nothing but the calls is printed.
        WebApplication app = WebApplication.CreateBuilder(["--urls=" + url, "--Logging:LogLevel:Default=Warning"]).Build();
        int count = 0;
        app.MapPost("/rest/api/2/issue", (JsonElement body) =>
        {
            JsonElement fields = body.GetProperty("fields");
            string key = fields.GetProperty("project").GetProperty("key") + "-" + Interlocked.Increment(ref count);
            Console.WriteLine(key + " created: " + JsonSerializer.Serialize(fields));
            // Only the key is returned, while Jira's create reply also gives the issue's id and
            // self link; JiraRest reads only key.
            return Results.Json(new { key }, statusCode: 201);
        });
        app.MapPost("/rest/api/2/issue/{key}/attachments", (string key, HttpRequest request) =>
        {
            if (request.Headers["X-Atlassian-Token"] != "no-check")
            {
                return Results.StatusCode(403);
            }
            foreach (IFormFile file in request.Form.Files)
            {
                Console.WriteLine(key + " attached: " + file.FileName + " (" + file.Length + " bytes)");
            }
            return Results.Ok();
        });
        app.StartAsync().Wait();
        return app;
    }
}
