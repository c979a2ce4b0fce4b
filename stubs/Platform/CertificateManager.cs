// Stands in for the CalnoTor platform's certificate manager, /certificate-manager/api/v2/: per application its
// certificates (uploaded PEM, category ca or own), its private keys (made by key-generation tasks: real RSA keys),
// the certificate signing requests made for a key (real CSRs), and the file mirror that the platform keeps for the
// owning package under $SNAP_COMMON/package-certificates/<package>/<application>/ (ca/, own/certs/, own/private/,
// own/private/<key>_csr/); what is deleted leaves the mirror too. Callers need a token with certificatemanager.all.rw.
// Test-only: POST /stand-in/certificate-manager/fail-tasks with a number N makes the next N tasks fail (direct port only).
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

namespace Platform;

public static class CertificateManager
{
    private const string Scope = "certificatemanager.all.rw";
    private const string Base = "/certificate-manager/api/v2";

    private static readonly object s_lock = new();
    private static readonly Dictionary<string, Application> s_applications = new();
    private static readonly Dictionary<string, KeyTask> s_tasks = new();
    private static int s_tasksToFail;

    public static void Map(WebApplication app, PlatformOptions options, AuthService auth)
    {
        foreach (var (id, package) in options.CertificateApplications)
        {
            s_applications[id] = Load(new Application(id, Path.Combine(options.SnapCommon, "package-certificates", package, id)));
        }

        var api = app.MapGroup(Base).AddEndpointFilter(async (context, next) =>
        {
            var scopes = auth.ValidScopes(context.HttpContext.Request.Headers.Authorization);
            return scopes is null ? Results.Unauthorized() : !scopes.Contains(Scope) ? Results.StatusCode(403) : await next(context);
        });

        api.MapGet("/applications", () => Results.Json(s_applications.Values.Select(a => new { id = a.Id, name = a.Id, description = a.Root })));

        api.MapGet("/applications/{appId}/certificates", (string appId) =>
            WithApplication(appId, a => Results.Json(a.Certificates.Values.Select(Describe))));

        api.MapPost("/applications/{appId}/certificates", async (HttpContext context, string appId) =>
        {
            var form = await context.Request.ReadFormAsync();
            var file = form.Files["file"];
            string category = form["category"].ToString();
            if (file is null || (category != "ca" && category != "own"))
            {
                return Results.BadRequest(new { error = "a file and a category (ca or own) are needed" });
            }
            using var reader = new StreamReader(file.OpenReadStream());
            string pem = await reader.ReadToEndAsync();
            X509Certificate2 certificate;
            try
            {
                certificate = X509Certificate2.CreateFromPem(pem);
            }
            catch (CryptographicException e)
            {
                return Results.BadRequest(new { error = e.Message });
            }
            return WithApplication(appId, a =>
            {
                var stored = new StoredCertificate(Guid.NewGuid().ToString("N"), category, file.FileName, pem, certificate);
                a.Certificates[stored.Id] = stored;
                Mirror(a.CertificatePath(stored), pem);
                return Results.Json(new[] { Describe(stored) });
            });
        });

        api.MapDelete("/applications/{appId}/certificates/{id}", (string appId, string id) => WithApplication(appId, a =>
        {
            if (!a.Certificates.Remove(id, out var stored))
            {
                return Results.NotFound();
            }
            File.Delete(a.CertificatePath(stored));
            return Results.NoContent();
        }));

        api.MapGet("/applications/{appId}/keys", (string appId) =>
            WithApplication(appId, a => Results.Json(a.Keys.Values.Select(k => new { id = k.Id, algorithm = "RSA", length = k.Length, name = k.Name, hsm = false }))));

        api.MapDelete("/applications/{appId}/keys/{id}", (string appId, string id) => WithApplication(appId, a =>
        {
            if (!a.Keys.Remove(id, out var key))
            {
                return Results.NotFound();
            }
            File.Delete(a.KeyPath(key.Name));
            if (Directory.Exists(a.CsrFolder(key.Name)))
            {
                Directory.Delete(a.CsrFolder(key.Name), recursive: true);
            }
            return Results.NoContent();
        }));

        api.MapGet("/applications/{appId}/keys/{id}/file", (string appId, string id, string? format) => WithApplication(appId, a =>
            !a.Keys.TryGetValue(id, out var key) ? Results.NotFound()
            : format is not null and not "PEM" ? Results.BadRequest(new { error = "format must be PEM" })
            : Results.Text(key.Pem, "application/x-pem-file")));

        api.MapGet("/applications/{appId}/keys/{id}/certificate-signing-requests", (string appId, string id) => WithApplication(appId, a =>
            !a.Keys.TryGetValue(id, out var key) ? Results.NotFound() : Results.Json(key.Requests.Values.Select(Describe))));

        api.MapPost("/applications/{appId}/keys/{id}/certificate-signing-requests", (string appId, string id, JsonObject subject) => WithApplication(appId, a =>
        {
            if (!a.Keys.TryGetValue(id, out var key))
            {
                return Results.NotFound();
            }
            using var rsa = RSA.Create();
            rsa.ImportFromPem(key.Pem);
            var request = new CertificateRequest(DistinguishedName(subject), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var csr = new SigningRequest(Guid.NewGuid().ToString("N"), $"{key.Name}_{DateTime.UtcNow:yyyyMMddHHmmssfff}.csr",
                DateTimeOffset.UtcNow.ToUnixTimeSeconds(), subject, request.CreateSigningRequestPem());
            key.Requests[csr.Id] = csr;
            Mirror(Path.Combine(a.CsrFolder(key.Name), csr.Name), csr.Pem);
            return Results.Json(Describe(csr));
        }));

        api.MapGet("/applications/{appId}/keys/{id}/certificate-signing-requests/{csrId}/file", (string appId, string id, string csrId) => WithApplication(appId, a =>
            a.Keys.TryGetValue(id, out var key) && key.Requests.TryGetValue(csrId, out var csr) ? Results.Text(csr.Pem, "application/pkcs10") : Results.NotFound()));

        api.MapDelete("/applications/{appId}/keys/{id}/certificate-signing-requests/{csrId}", (string appId, string id, string csrId) => WithApplication(appId, a =>
        {
            if (!a.Keys.TryGetValue(id, out var key) || !key.Requests.Remove(csrId, out var csr))
            {
                return Results.NotFound();
            }
            File.Delete(Path.Combine(a.CsrFolder(key.Name), csr.Name));
            return Results.NoContent();
        }));

        api.MapPost("/tasks", (JsonObject task) =>
        {
            var parameters = task["parameters"]?.AsObject();
            string? appId = parameters?["dstApplicationId"]?.GetValue<string>();
            string? name = parameters?["name"]?.GetValue<string>();
            int length = int.TryParse(parameters?["keyLength"]?.ToString(), out var l) ? l : 0;
            if (!string.Equals(task["action"]?.GetValue<string>(), "keygen", StringComparison.OrdinalIgnoreCase)
                || appId is null || !s_applications.ContainsKey(appId) || string.IsNullOrWhiteSpace(name)
                || length < 1024 || !string.Equals(parameters?["algorithm"]?.GetValue<string>(), "RSA", StringComparison.OrdinalIgnoreCase))
            {
                return Results.BadRequest(new { error = "only keygen tasks of RSA keys (1024 bits or more) for a known application" });
            }
            var keyTask = new KeyTask(Guid.NewGuid().ToString("N"), DateTime.UtcNow.AddSeconds(length / 512));
            lock (s_lock)
            {
                s_tasks[keyTask.Id] = keyTask;
                bool fail = s_tasksToFail > 0 || s_applications[appId].Keys.Values.Any(k => k.Name == name);
                s_tasksToFail = Math.Max(0, s_tasksToFail - 1);
                _ = Task.Run(() => Generate(keyTask, s_applications[appId], name, length, fail));
            }
            return Results.Json(Describe(keyTask));
        });

        api.MapGet("/tasks/{id}", (string id) =>
        {
            lock (s_lock)
            {
                return s_tasks.TryGetValue(id, out var keyTask) ? Results.Json(Describe(keyTask)) : Results.NotFound();
            }
        });

        app.MapPost("/stand-in/certificate-manager/fail-tasks", async (HttpRequest request) =>
        {
            using var reader = new StreamReader(request.Body);
            int count = int.Parse(await reader.ReadToEndAsync());
            lock (s_lock)
            {
                s_tasksToFail = count;
            }
            return Results.NoContent();
        });
    }

    /// <summary>The store as the mirror left it (the platform keeps its store across restarts); ids are given anew.</summary>
    private static Application Load(Application application)
    {
        foreach (var (folder, category) in new[] { ("ca", "ca"), (Path.Combine("own", "certs"), "own") })
        {
            foreach (var file in Files(Path.Combine(application.Root, folder)))
            {
                var pem = File.ReadAllText(file);
                var stored = new StoredCertificate(Guid.NewGuid().ToString("N"), category, Path.GetFileName(file), pem, X509Certificate2.CreateFromPem(pem));
                application.Certificates[stored.Id] = stored;
            }
        }
        foreach (var file in Files(Path.Combine(application.Root, "own", "private")))
        {
            using var rsa = RSA.Create();
            var pem = File.ReadAllText(file);
            rsa.ImportFromPem(pem);
            var key = new StoredKey(Guid.NewGuid().ToString("N"), Path.GetFileName(file), rsa.KeySize, pem);
            foreach (var csrFile in Files(application.CsrFolder(key.Name)))
            {
                var csrPem = File.ReadAllText(csrFile);
                var subject = DistinguishedName(CertificateRequest.LoadSigningRequestPem(csrPem, HashAlgorithmName.SHA256).SubjectName);
                var csr = new SigningRequest(Guid.NewGuid().ToString("N"), Path.GetFileName(csrFile), new DateTimeOffset(File.GetLastWriteTimeUtc(csrFile)).ToUnixTimeSeconds(), subject, csrPem);
                key.Requests[csr.Id] = csr;
            }
            application.Keys[key.Id] = key;
        }
        return application;
    }

    private static IEnumerable<string> Files(string folder)
    {
        return Directory.Exists(folder) ? Directory.GetFiles(folder).Where(f => !f.EndsWith(".tmp", StringComparison.Ordinal)) : Enumerable.Empty<string>();
    }

    private static void Generate(KeyTask task, Application application, string name, int length, bool fail)
    {
        lock (s_lock)
        {
            task.State = "TASK_EXECUTING";
        }
        string? pem = null;
        if (!fail)
        {
            using var rsa = RSA.Create(length);
            pem = rsa.ExportPkcs8PrivateKeyPem();
        }
        lock (s_lock)
        {
            if (pem is null)
            {
                task.State = "TASK_FAILED";
                return;
            }
            var key = new StoredKey(Guid.NewGuid().ToString("N"), name, length, pem);
            application.Keys[key.Id] = key;
            Mirror(application.KeyPath(name), pem);
            task.Progress = 100;
            task.State = "TASK_FINISHED";
        }
    }

    private static IResult WithApplication(string appId, Func<Application, IResult> action)
    {
        lock (s_lock)
        {
            return s_applications.TryGetValue(appId, out var application) ? action(application) : Results.NotFound();
        }
    }

    /// <summary>Writes a mirror file whole (through a temporary file), readable by its owner only.</summary>
    private static void Mirror(string path, string content)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        string temporary = path + ".tmp";
        File.WriteAllText(temporary, content);
        if (!OperatingSystem.IsWindows())
        {
            File.SetUnixFileMode(temporary, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
        File.Move(temporary, path, overwrite: true);
    }

    private static X500DistinguishedName DistinguishedName(JsonObject subject)
    {
        var builder = new X500DistinguishedNameBuilder();
        foreach (var (field, oid) in DnFields)
        {
            if (subject[field]?.GetValue<string>() is { Length: > 0 } value)
            {
                builder.Add(oid, value);
            }
        }
        return builder.Build();
    }

    private static JsonObject DistinguishedName(X500DistinguishedName name)
    {
        var result = new JsonObject();
        foreach (var rdn in name.EnumerateRelativeDistinguishedNames())
        {
            var field = DnFields.FirstOrDefault(f => f.Oid == rdn.GetSingleElementType()?.Value).Field;
            if (field is not null)
            {
                result[field] = rdn.GetSingleElementValue();
            }
        }
        return result;
    }

    private static readonly (string Field, string Oid)[] DnFields =
    {
        ("country", "2.5.4.6"), ("state", "2.5.4.8"), ("locality", "2.5.4.7"), ("organization", "2.5.4.10"),
        ("organizationalUnit", "2.5.4.11"), ("commonName", "2.5.4.3"), ("streetAddress", "2.5.4.9"), ("postalCode", "2.5.4.17"),
    };

    private static object Describe(StoredCertificate c) => new
    {
        id = c.Id,
        category = c.Category,
        name = c.Name,
        version = c.Certificate.Version.ToString(),
        serialnumber = c.Certificate.SerialNumber,
        signaturealgorithm = c.Certificate.SignatureAlgorithm.FriendlyName,
        hashalgorithm = c.Certificate.SignatureAlgorithm.FriendlyName?.Replace("RSA", string.Empty),
        issuer = DistinguishedName(c.Certificate.IssuerName),
        validfrom = new DateTimeOffset(c.Certificate.NotBefore).ToUnixTimeSeconds(),
        validto = new DateTimeOffset(c.Certificate.NotAfter).ToUnixTimeSeconds(),
        subject = DistinguishedName(c.Certificate.SubjectName),
        publickey = Convert.ToHexString(c.Certificate.PublicKey.EncodedKeyValue.RawData),
        publickeyparameters = Convert.ToHexString(c.Certificate.PublicKey.EncodedParameters.RawData),
        isCA = c.Certificate.Extensions.OfType<X509BasicConstraintsExtension>().Any(b => b.CertificateAuthority)
            || c.Certificate.Extensions.OfType<X509KeyUsageExtension>().Any(u => u.KeyUsages.HasFlag(X509KeyUsageFlags.KeyCertSign)),
    };

    private static object Describe(SigningRequest r) => new { id = r.Id, name = r.Name, creationDate = r.CreationDate, subject = r.Subject };

    private static object Describe(KeyTask t) => new { id = t.Id, state = t.State, progress = t.Progress, eta = t.Eta, action = "keygen" };

    private sealed record Application(string Id, string Root)
    {
        public Dictionary<string, StoredCertificate> Certificates { get; } = new();

        public Dictionary<string, StoredKey> Keys { get; } = new();

        public string KeyPath(string keyName) => Path.Combine(Root, "own", "private", keyName);

        public string CsrFolder(string keyName) => KeyPath(keyName) + "_csr";

        public string CertificatePath(StoredCertificate c) => c.Category == "ca" ? Path.Combine(Root, "ca", c.Name) : Path.Combine(Root, "own", "certs", c.Name);
    }

    private sealed record StoredCertificate(string Id, string Category, string Name, string Pem, X509Certificate2 Certificate);

    private sealed record StoredKey(string Id, string Name, int Length, string Pem)
    {
        public Dictionary<string, SigningRequest> Requests { get; } = new();
    }

    private sealed record SigningRequest(string Id, string Name, long CreationDate, JsonObject Subject, string Pem);

    private sealed class KeyTask(string id, DateTime eta)
    {
        public string Id { get; } = id;

        public DateTime Eta { get; } = eta;

        public string State { get; set; } = "TASK_CREATED";

        public int Progress { get; set; }
    }
}
