/*
 * Uploads a single local file to one of four target kinds (local folder, WebDAV, FTPS, SFTP)
 * chosen by the target's Kind, and tests whether a target can be reached. UploadAsync and
 * TestAsync dispatch to per-kind helpers that build their own HTTP, FTP or SSH client from the
 * same UploadTarget settings. Each uploader builds its remote name the same way and adds " (n)"
 * suffixes when overwriting is off. SFTP host keys are checked against fingerprints pinned in the
 * shared settings, and the two public callbacks let the caller decide on new keys and be told
 * about changed ones.
 */
using System.IO;
using System.Net.Http;
using Renci.SshNet;

namespace ElroTro.Services;

/// <summary>
/// Copies one converted file to a configured upload target
///   • Folder  — a local/mapped drive: plain copy, creates the folder
///   • WebDAV  — PUT over HTTP(S) with Basic auth
///   • FTPS    — explicit TLS via FluentFTP (port 21) or implicit TLS (port 990)
///   • SFTP    — SSH file transfer via SSH.NET (port 22)
/// Unless overwriting is allowed, every target picks a uniquified name if a file with that name already exists.
/// </summary>
public static class TransferService
{
    public static async Task UploadAsync(UploadTarget t, string localFile, IProgress<double>? progress, CancellationToken ct)
    {
        // The source is checked once here, so every uploader can assume the file existed at the
        // start; a Kind matching no case returns without doing anything.
        if (!File.Exists(localFile)) throw new FileNotFoundException(Loc.T("Quelldatei nicht gefunden."), localFile);
        switch (t.Kind)
        {
            case UploadKind.Folder: await CopyToFolderAsync(t, localFile, progress, ct); break;
            case UploadKind.WebDav: await WebDavAsync(t, localFile, progress, ct); break;
            case UploadKind.Ftps:   await FtpsAsync(t, localFile, progress, ct); break;
            // The SFTP path is synchronous, so it runs on the thread pool; the token can only stop
            // it before it starts, because Sftp itself never sees it.
            case UploadKind.Sftp:   await Task.Run(() => Sftp(t, localFile, progress), ct); break;
        }
    }

    /// <summary>Connection check for the settings → upload tab. Returns a display string.</summary>
    public static async Task<string> TestAsync(UploadTarget t, CancellationToken ct)
    {
        // Every failure, including a refused host key or a bad login, is turned into the returned
        // message instead of being thrown.
        try
        {
            switch (t.Kind)
            {
                case UploadKind.Folder:
                    return Directory.Exists(t.Location) ? Loc.T("OK – Ordner erreichbar.") : Loc.T("Ordner nicht gefunden oder nicht erreichbar.");
                case UploadKind.WebDav:
                    using (var http = CreateHttp(t))
                    {
                        var req = new HttpRequestMessage(new HttpMethod("PROPFIND"), t.Location.TrimEnd('/') + "/");
                        req.Headers.Add("Depth", "0");
                        var resp = await http.SendAsync(req, ct);
                        // The request counts as reachable on any 2xx status or 207 Multi-Status,
                        // which is the usual PROPFIND answer.
                        return resp.IsSuccessStatusCode || resp.StatusCode == System.Net.HttpStatusCode.MultiStatus
                            ? Loc.T("OK – WebDAV erreichbar.") : $"Fehler: HTTP {(int)resp.StatusCode} {resp.ReasonPhrase}";
                    }
                case UploadKind.Ftps:
                    using (var c = MakeFtp(t)) { await c.Connect(ct); await c.Disconnect(ct); return Loc.T("OK – FTPS-Verbindung hergestellt."); }
                case UploadKind.Sftp:
                    // Connect triggers the same host-key check as an upload, so a test can pin a
                    // new fingerprint.
                    await Task.Run(() => { using (var c = MakeSftp(t)) { c.Connect(); c.Disconnect(); } }, ct);
                    return Loc.T("OK – SFTP-Verbindung hergestellt.");
            }
        }
        catch (Exception ex) { return Loc.T("Fehler: ") + ex.Message; }
        // Reached only when Kind matches no case above.
        return "";
    }

    static async Task CopyToFolderAsync(UploadTarget t, string src, IProgress<double>? progress, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(t.Location)) throw new InvalidOperationException(Loc.T("Kein Zielordner angegeben."));
        Directory.CreateDirectory(t.Location);
        string dst = Path.Combine(t.Location, Path.GetFileName(src));
        // With Overwrite on, FileMode.Create below truncates any existing file of that name.
        if (!t.Overwrite) dst = UniquePath(dst);

        const int bufferSize = 1 << 20;
        // The sharing flags let other processes keep writing to or deleting the source while it is
        // being read.
        await using var input = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, bufferSize, true);
        await using var output = new FileStream(dst, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize, true);
        var buffer = new byte[bufferSize];
        long total = input.Length, done = 0;
        int n;
        while ((n = await input.ReadAsync(buffer, ct)) > 0)
        {
            await output.WriteAsync(buffer.AsMemory(0, n), ct);
            done += n;
            // Progress is the fraction of the length measured at open; a zero length reports 1
            // instead of dividing by zero.
            progress?.Report(total == 0 ? 1 : (double)done / total);
        }
    }

    /// <summary>
    /// Returns the path unchanged if it is free, otherwise the first free "stem (i)ext" for i from
    /// 2 to 999; for example, with "report.pdf" taken it tries "report (2).pdf", then "report
    /// (3).pdf".
    /// </summary>
    static string UniquePath(string path)
    {
        if (!File.Exists(path)) return path;
        var dir = Path.GetDirectoryName(path)!;
        var stem = Path.GetFileNameWithoutExtension(path);
        var ext = Path.GetExtension(path);
        for (int i = 2; i < 1000; i++)
        {
            var c = Path.Combine(dir, $"{stem} ({i}){ext}");
            if (!File.Exists(c)) return c;
        }
        // After all 998 candidates are taken, the original path is returned.
        return path;
    }

    /// <summary>
    /// The caller owns and disposes the returned client.
    /// </summary>
    static HttpClient CreateHttp(UploadTarget t)
    {
        var handler = new HttpClientHandler();
        // When the flag is set, every server certificate is accepted without checks.
        if (t.AcceptAnyCertificate)
            handler.ServerCertificateCustomValidationCallback = (_, _, _, _) => true;
        // A 30-minute timeout leaves room for a large PUT, which would fail at the default
        // timeout.
        var http = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(30) };
        if (!string.IsNullOrEmpty(t.User))
        {
            // Basic credentials are the UTF-8 bytes of "user:password" in Base64; user "a" with
            // password "b" gives "YTpi".
            var token = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(t.User + ":" + t.Password));
            http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", token);
        }
        return http;
    }

    static async Task WebDavAsync(UploadTarget t, string src, IProgress<double>? progress, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(t.Location)) throw new InvalidOperationException(Loc.T("Keine WebDAV-URL angegeben."));
        using var http = CreateHttp(t);
        string baseUrl = t.Location.TrimEnd('/');
        // ensure the remote directory exists (MKCOL each segment, response status ignored)
        foreach (var seg in (t.RemoteDir ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            // Segments are escaped one at a time, so RemoteDir "a/b" sends MKCOL to base/a and
            // then to base/a/b, parent before child.
            baseUrl += "/" + Uri.EscapeDataString(seg);
            await http.SendAsync(new HttpRequestMessage(new HttpMethod("MKCOL"), baseUrl), ct);
        }
        string name = Path.GetFileName(src);
        string url = baseUrl + "/" + Uri.EscapeDataString(name);
        if (!t.Overwrite)
        {
            // simple uniquification via HEAD probe
            var stem = Path.GetFileNameWithoutExtension(src); var ext = Path.GetExtension(src);
            for (int i = 2; i < 100; i++)
            {
                var probe = await http.SendAsync(new HttpRequestMessage(HttpMethod.Head, url), ct);
                // Only a 404 counts as free; any other answer, errors included, moves on to the
                // next "stem (i)ext" name.
                if (probe.StatusCode == System.Net.HttpStatusCode.NotFound) break;
                url = baseUrl + "/" + Uri.EscapeDataString($"{stem} ({i}){ext}");
            }
        }

        // StreamContent reports no progress of its own, so only a fixed start mark and the final 1
        // are sent.
        progress?.Report(0.05);
        await using var fs = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
        using var content = new StreamContent(fs);
        content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
        var resp = await http.PutAsync(url, content, ct);
        if (!resp.IsSuccessStatusCode) throw new IOException($"WebDAV-Upload fehlgeschlagen: HTTP {(int)resp.StatusCode} {resp.ReasonPhrase}");
        progress?.Report(1);
    }

    static FluentFTP.AsyncFtpClient MakeFtp(UploadTarget t)
    {
        // A port of zero or less falls back to 990 for implicit TLS or 21 for explicit TLS.
        int port = t.Port > 0 ? t.Port : (t.ImplicitFtps ? 990 : 21);
        var c = new FluentFTP.AsyncFtpClient(t.Location, t.User, t.Password, port);
        c.Config.EncryptionMode = t.ImplicitFtps
            ? FluentFTP.FtpEncryptionMode.Implicit
            : FluentFTP.FtpEncryptionMode.Explicit;   // explicit FTPS (AUTH TLS)
        // Data connections are encrypted too, not only the control channel.
        c.Config.DataConnectionEncryption = true;
        if (t.AcceptAnyCertificate) c.Config.ValidateAnyCertificate = true;
        return c;
    }

    static async Task FtpsAsync(UploadTarget t, string src, IProgress<double>? progress, CancellationToken ct)
    {
        using var c = MakeFtp(t);
        await c.Connect(ct);
        // RemoteDir "" gives dir "/" and remote "/name"; "/x/y/" gives "/x/y" and "/x/y/name".
        string dir = "/" + (t.RemoteDir ?? "").Trim('/');
        string remote = (dir == "/" ? "" : dir) + "/" + Path.GetFileName(src);
        if (!t.Overwrite)
        {
            var stem = Path.GetFileNameWithoutExtension(src); var ext = Path.GetExtension(src);
            for (int i = 2; i < 100 && await c.FileExists(remote, ct); i++)
                remote = (dir == "/" ? "" : dir) + $"/{stem} ({i}){ext}";
        }
        // FluentFTP reports percent, so it is divided by 100 and clamped to keep reported values
        // within 0..1.
        var prog = new Progress<FluentFTP.FtpProgress>(p => progress?.Report(Math.Clamp(p.Progress / 100.0, 0, 1)));
        // The name has already been made unique when needed, so the library overwrites;
        // createRemoteDir makes missing folders on the server.
        var status = await c.UploadFile(src, remote, FluentFTP.FtpRemoteExists.Overwrite, createRemoteDir: true,
            FluentFTP.FtpVerify.None, prog, ct);
        // Disconnecting comes before the status check, so a failed upload still closes the session
        // before the exception.
        await c.Disconnect(ct);
        if (status == FluentFTP.FtpStatus.Failed) throw new IOException(Loc.T("FTPS-Upload fehlgeschlagen."));
        progress?.Report(1);
    }

    /// <summary>Host-key verification for SFTP: callback asking whether an UNKNOWN host key
    /// should be trusted (host, type, fingerprint).</summary>
    public static Func<string, string, string, bool>? ConfirmNewHostKey { get; set; }
    /// <summary>Called when the host key CHANGED vs. the pinned one — likely a MITM (host, type, fingerprint).</summary>
    public static Action<string, string, string>? HostKeyChanged { get; set; }

    static SftpClient MakeSftp(UploadTarget t)
    {
        int port = t.Port > 0 ? t.Port : 22;
        var auth = new List<Renci.SshNet.AuthenticationMethod>();
        // A key file that is set but missing falls back to password login; with a key file,
        // Password is used as its passphrase.
        if (!string.IsNullOrWhiteSpace(t.KeyFile) && File.Exists(t.KeyFile))
        {
            PrivateKeyFile key = string.IsNullOrEmpty(t.Password)
                ? new PrivateKeyFile(t.KeyFile)
                : new PrivateKeyFile(t.KeyFile, t.Password);
            auth.Add(new PrivateKeyAuthenticationMethod(t.User, key));
        }
        else
            auth.Add(new PasswordAuthenticationMethod(t.User, t.Password));

        var ci = new ConnectionInfo(t.Location, port, t.User, auth.ToArray());
        var c = new SftpClient(ci);
        // Known-hosts pinning: trust a previously pinned fingerprint silently; on a CHANGE warn +
        // refuse; on a NEW host ask (and remember if accepted).
        c.HostKeyReceived += (_, e) =>
        {
            // Pins are keyed by host and port, such as "host:22", so different ports on one host
            // are pinned separately.
            string key = $"{t.Location}:{port}";
            string fp = e.FingerPrintSHA256;
            var pins = SettingsStore.Current.PinnedHostKeys;
            if (pins.TryGetValue(key, out var known))
            {
                // A pinned key must match exactly; any difference rejects the connection and
                // raises HostKeyChanged.
                e.CanTrust = string.Equals(known, fp, StringComparison.Ordinal);
                if (!e.CanTrust) HostKeyChanged?.Invoke(key, e.HostKeyName, fp);
            }
            else
            {
                // With no callback set, a new host is rejected.
                bool ok = ConfirmNewHostKey?.Invoke(key, e.HostKeyName, fp) ?? false;
                e.CanTrust = ok;
                // An accepted fingerprint is saved right away, so later connections trust it
                // without asking.
                if (ok) { pins[key] = fp; SettingsStore.Save(); }
            }
        };
        return c;
    }

    static void Sftp(UploadTarget t, string src, IProgress<double>? progress)
    {
        using var c = MakeSftp(t);
        c.Connect();
        // The folder chain is checked and created one level at a time from the root down, so
        // "/a/b" creates "/a" first.
        string dir = "/" + (t.RemoteDir ?? "").Trim('/');
        var parts = dir.Split('/', StringSplitOptions.RemoveEmptyEntries);
        string cur = "";
        foreach (var p in parts)
        {
            cur += "/" + p;
            if (!c.Exists(cur)) c.CreateDirectory(cur);
        }
        string remote = (dir == "/" ? "" : dir) + "/" + Path.GetFileName(src);
        if (!t.Overwrite)
        {
            var stem = Path.GetFileNameWithoutExtension(src); var ext = Path.GetExtension(src);
            // As with FTPS, at most 98 suffixed names are tried before uploading.
            for (int i = 2; i < 100 && c.Exists(remote); i++)
                remote = (dir == "/" ? "" : dir) + $"/{stem} ({i}){ext}";
        }
        using var fs = File.OpenRead(src);
        long total = fs.Length;
        // The callback receives the bytes sent so far, and the ratio uses the length read at open;
        // the true argument allows replacing an existing remote file.
        c.UploadFile(fs, remote, true, done => progress?.Report(total == 0 ? 1 : (double)done / total));
        c.Disconnect();
    }
}
