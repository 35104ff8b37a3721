/*
 * UpdateServer: a stand-in for DuplicateSearcher's update and error-report server, which cannot be reached
 * from here. It answers the five requests UpdateManager makes, from the files of one folder (the "site"):
 *   history   POST -> changelog.txt as it is (newest version first, in the form the program parses)
 *   manifest  POST -> XML with a <file> for every file in files/: name, byte size, SHA-1, write time
 *   file      POST -> the bytes of files/<Filename>, its name in the file-name header
 *   package   GET  -> the file in the highest version folder of packages/ (packages/<version>/<file>)
 *   report    POST -> the posted fields stored as reports/<time>-<n>.txt; the reply names that file
 * Anything else gets 404. The request paths and the file-name header are the program's hidden strings;
 * site/server.conf names them. Licences: no key file is ever listed or served (names ending in the
 * key-suffix of server.conf are left out), so the stand-in refuses every licence.
 * Start:  mono UpdateServer.exe [--port 8765] [--root stubs/site]    (listens on 127.0.0.1 only)
 * The program asks it once its settings.xml holds <UpdateServer>http://127.0.0.1:8765/</UpdateServer>.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

public sealed class UpdateServer : IDisposable
{
    private static readonly string[] Roles = { "history", "manifest", "file", "report", "package" };

    private readonly HttpListener listener = new HttpListener();

    private readonly Dictionary<string, string> names;

    private int reportCount;

    public UpdateServer(string root, int port)
    {
        Root = Path.GetFullPath(root);
        names = ReadConf(Path.Combine(Root, "server.conf"));
        listener.Prefixes.Add(string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port));
    }

    public string Root { get; }

    public string ReportsFolder => Path.Combine(Root, "reports");

    public static void Main(string[] args)
    {
        int port = 8765;
        string root = Path.Combine("stubs", "site");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port")
            {
                port = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
            }
            else if (args[i] == "--root")
            {
                root = args[i + 1];
            }
        }

        using (UpdateServer server = new UpdateServer(root, port))
        {
            server.Start();
            Console.WriteLine("update server stand-in on http://127.0.0.1:{0}/ serving {1}", port, server.Root);
            new ManualResetEvent(false).WaitOne();
        }
    }

    public void Start()
    {
        listener.Start();
        Task.Run(Listen);
    }

    public void Dispose()
    {
        listener.Close();
    }

    private async Task Listen()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }

            _ = Task.Run(() => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        HttpListenerResponse response = context.Response;
        try
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimStart('/');
            Dictionary<string, string> form = ReadForm(request);
            string role = Roles.FirstOrDefault(r => names.TryGetValue(r, out string p)
                && (r == "package" ? request.HttpMethod == "GET" && path.StartsWith(p, StringComparison.Ordinal) : request.HttpMethod == "POST" && path == p));
            Console.WriteLine("{0:HH:mm:ss} {1} /{2} [{3}] -> {4}", DateTime.Now, request.HttpMethod, path, string.Join(",", form.Keys), role ?? "404");
            switch (role)
            {
                case "history":
                    Send(response, File.ReadAllBytes(Path.Combine(Root, "changelog.txt")), null);
                    break;
                case "manifest":
                    Send(response, Encoding.UTF8.GetBytes(Manifest()), null);
                    break;
                case "file":
                    ServeFile(response, form.TryGetValue("Filename", out string name) ? name : string.Empty);
                    break;
                case "package":
                    ServePackage(response);
                    break;
                case "report":
                    StoreReport(response, form);
                    break;
                default:
                    response.StatusCode = 404;
                    break;
            }
        }
        catch (FileNotFoundException)
        {
            response.StatusCode = 404;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            response.StatusCode = 500;
        }
        finally
        {
            response.Close();
        }
    }

    private string Manifest()
    {
        XElement files = new XElement("files");
        foreach (string file in ServedFiles())
        {
            byte[] data = File.ReadAllBytes(file);
            // PackageRecord.FromXml reads the name from "p", the length from "size", the SHA-1 from "date"
            // and the time from "mt".
            files.Add(new XElement("file",
                new XAttribute("p", Path.GetFileName(file)),
                new XAttribute("size", data.Length),
                new XAttribute("date", Sha1(data)),
                new XAttribute("mt", File.GetLastWriteTimeUtc(file).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture))));
        }

        return new XDocument(files).ToString();
    }

    private IEnumerable<string> ServedFiles()
    {
        string folder = Path.Combine(Root, "files");
        if (!Directory.Exists(folder))
        {
            return Enumerable.Empty<string>();
        }

        return Directory.GetFiles(folder).Where(f => !IsKeyFile(Path.GetFileName(f))).OrderBy(f => f, StringComparer.Ordinal);
    }

    private void ServeFile(HttpListenerResponse response, string name)
    {
        string file = ServedFiles().FirstOrDefault(f => Path.GetFileName(f) == name);
        if (file == null)
        {
            response.StatusCode = 404;
            return;
        }

        Send(response, File.ReadAllBytes(file), name);
    }

    private void ServePackage(HttpListenerResponse response)
    {
        string folder = Path.Combine(Root, "packages");
        string newest = !Directory.Exists(folder) ? null : Directory.GetDirectories(folder)
            .Where(d => Version.TryParse(Path.GetFileName(d), out _) && Directory.GetFiles(d).Length > 0)
            .OrderByDescending(d => Version.Parse(Path.GetFileName(d)))
            .FirstOrDefault();
        if (newest == null)
        {
            response.StatusCode = 404;
            return;
        }

        string file = Directory.GetFiles(newest).OrderBy(f => f, StringComparer.Ordinal).First();
        Send(response, File.ReadAllBytes(file), Path.GetFileName(file));
    }

    private void StoreReport(HttpListenerResponse response, Dictionary<string, string> form)
    {
        Directory.CreateDirectory(ReportsFolder);
        string name = string.Format(CultureInfo.InvariantCulture, "{0:yyyyMMdd-HHmmss}-{1}.txt", DateTime.Now, Interlocked.Increment(ref reportCount));
        StringBuilder text = new StringBuilder();
        foreach (KeyValuePair<string, string> field in form)
        {
            text.Append("[").Append(field.Key).AppendLine("]").AppendLine(field.Value);
        }

        File.WriteAllText(Path.Combine(ReportsFolder, name), text.ToString(), new UTF8Encoding(false));
        Send(response, Encoding.UTF8.GetBytes("Report received: " + name), null);
    }

    private void Send(HttpListenerResponse response, byte[] data, string fileName)
    {
        if (fileName != null && names.TryGetValue("filename-header", out string header))
        {
            response.AddHeader(header, fileName);
        }

        response.ContentType = fileName == null ? "text/plain; charset=utf-8" : "application/octet-stream";
        response.ContentLength64 = data.Length;
        response.OutputStream.Write(data, 0, data.Length);
    }

    private bool IsKeyFile(string name)
    {
        return names.TryGetValue("key-suffix", out string suffix) && name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
    }

    private static string Sha1(byte[] data)
    {
        using (SHA1 sha1 = SHA1.Create())
        {
            return BitConverter.ToString(sha1.ComputeHash(data)).Replace("-", string.Empty);
        }
    }

    private static Dictionary<string, string> ReadForm(HttpListenerRequest request)
    {
        Dictionary<string, string> form = new Dictionary<string, string>(StringComparer.Ordinal);
        if (!request.HasEntityBody)
        {
            return form;
        }

        string body;
        using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }

        foreach (string pair in body.Split('&').Where(p => p.Length > 0))
        {
            int eq = pair.IndexOf('=');
            form[Decode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? string.Empty : Decode(pair.Substring(eq + 1));
        }

        return form;
    }

    private static string Decode(string text)
    {
        return Uri.UnescapeDataString(text.Replace('+', ' '));
    }

    private static Dictionary<string, string> ReadConf(string path)
    {
        Dictionary<string, string> conf = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#", StringComparison.Ordinal)))
        {
            string[] parts = line.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 2)
            {
                conf[parts[0]] = parts[1].Trim();
            }
        }

        return conf;
    }
}
