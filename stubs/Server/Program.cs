// Stand-in for the game's web server and the channel's login check: serves www/ on 127.0.0.1 (the
// server list, Android/files.txt and its files) and answers /login/check.html with "0" when app, sdk,
// uin and sess are all given, else "1". "{base}" in a served .xml becomes this server's own URL.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

public static class WebServer
{
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
        string root = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "www");
        Start(port, root);
        Console.WriteLine("Serving " + root + " on http://127.0.0.1:" + port + "/");
        Task.Delay(-1).Wait();
    }

    public static HttpListener Start(int port, string root)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                Answer(context, root, "http://127.0.0.1:" + port + "/");
            }
        });
        return listener;
    }

    static void Answer(HttpListenerContext context, string root, string baseUrl)
    {
        HttpListenerRequest request = context.Request;
        string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
        string file = Path.GetFullPath(Path.Combine(root, path));
        byte[] body;
        if (path == "login/check.html")
        {
            bool given = new[] { "app", "sdk", "uin", "sess" }.All(k => !string.IsNullOrEmpty(request.QueryString[k]));
            body = Encoding.UTF8.GetBytes(given ? "0" : "1");
        }
        else if (file.StartsWith(Path.GetFullPath(root)) && File.Exists(file))
        {
            body = File.ReadAllBytes(file);
            if (file.EndsWith(".xml")) body = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(body).Replace("{base}", baseUrl));
        }
        else
        {
            context.Response.StatusCode = 404;
            body = Encoding.UTF8.GetBytes("not found");
        }
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }
}
