// Stand-in for a certificate authority's online services, which cannot be had here: the CA
// certificates bundle, the update note, CMP certificate search by key id, OCSP, time stamps and the
// CRL. It listens on 127.0.0.1 only and keeps its CA in the data folder given on the command line.
//
//   dotnet run --project stubs/CaServer -- serve DATA [PORT]     make the CA on first start, then serve
//   dotnet run --project stubs/CaServer -- issue DATA REQ.p10 OUT.cer   issue a certificate for a request
//   dotnet run --project stubs/CaServer -- revoke DATA SERIAL    revoke an issued certificate (hex serial)
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Org.BouncyCastle.Math;

namespace CaServer;

public static class Server
{
    /// <summary>Starts serving the CA of this folder on 127.0.0.1:port; stop it with StopAsync.</summary>
    public static async Task<WebApplication> StartAsync(string dir, int port)
    {
        var ca = Ca.Open(dir, $"http://127.0.0.1:{port}");
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        var app = builder.Build();

        static async Task<byte[]> Body(HttpRequest request)
        {
            using var memory = new MemoryStream();
            await request.Body.CopyToAsync(memory);
            return memory.ToArray();
        }

        app.MapPost("/ocsp", async (HttpRequest r) => Results.Bytes(ca.Ocsp(await Body(r)), "application/ocsp-response"));
        app.MapPost("/tsp", async (HttpRequest r) => Results.Bytes(ca.TimeStamp(await Body(r)), "application/timestamp-reply"));
        app.MapPost("/cmp", async (HttpRequest r) => Results.Bytes(ca.CmpSearch(await Body(r)), "application/pkixcmp"));
        app.MapGet("/ca.crl", () => Results.Bytes(ca.Crl().GetEncoded(), "application/pkix-crl"));
        // The data folder's files, with an ETag so that clients can skip an unchanged download.
        app.MapMethods("/{file}", ["GET", "HEAD"], (string file, HttpContext context) =>
        {
            string path = Path.Combine(dir, Path.GetFileName(file));
            if (!File.Exists(path) || file.EndsWith(".key"))
                return Results.NotFound();
            byte[] data = File.ReadAllBytes(path);
            context.Response.Headers.ETag = "\"" + Convert.ToHexString(SHA256.HashData(data))[..16] + "\"";
            return HttpMethods.IsHead(context.Request.Method) ? Results.Ok() : Results.Bytes(data, "application/octet-stream");
        });
        await app.StartAsync();
        return app;
    }

    public static async Task<int> Main(string[] args)
    {
        switch (args.FirstOrDefault())
        {
            case "serve" when args.Length >= 2:
                var app = await StartAsync(args[1], args.Length > 2 ? int.Parse(args[2]) : 8790);
                Console.WriteLine($"Serving the stand-in CA of {args[1]} at {app.Urls.First()}");
                await app.WaitForShutdownAsync();
                return 0;
            case "issue" when args.Length == 4:
                var cert = Ca.Open(args[1], File.ReadAllText(Path.Combine(args[1], "base-url.txt"))).Issue(File.ReadAllBytes(args[2]));
                File.WriteAllBytes(args[3], cert.GetEncoded());
                Console.WriteLine($"Issued {cert.SerialNumber.ToString(16)} to {cert.SubjectDN}");
                return 0;
            case "revoke" when args.Length == 3:
                Ca.Open(args[1], File.ReadAllText(Path.Combine(args[1], "base-url.txt"))).Revoke(new BigInteger(args[2], 16));
                Console.WriteLine($"Revoked {args[2]}");
                return 0;
            default:
                Console.Error.WriteLine("usage: serve DATA [PORT] | issue DATA REQ.p10 OUT.cer | revoke DATA SERIAL");
                return 2;
        }
    }
}
