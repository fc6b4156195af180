// Stand-in for the cloud learning platform's HTTP server: login against its own users file, experiment records
// and step scores kept in memory. Listens on 127.0.0.1 only and prints each request and what it stored.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

public class PlatformServer : IDisposable
{
    public class User
    {
        public string id { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        public string realName { get; set; }
    }

    public class Record
    {
        public string id;
        public string userId;
        public string itemId;
        public readonly List<Dictionary<string, string>> steps = new List<Dictionary<string, string>>();
    }

    private readonly HttpListener _listener = new HttpListener();
    private readonly List<User> _users;
    private readonly TextWriter _log;
    private int _lastRecordId;
    public readonly ConcurrentDictionary<string, Record> Records = new ConcurrentDictionary<string, Record>();

    public PlatformServer(int port, string usersFile, TextWriter log)
    {
        _users = JsonSerializer.Deserialize<List<User>>(File.ReadAllText(usersFile));
        _log = log;
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
    }

    public void Start()
    {
        _listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Dispose() => _listener.Close();

    private void Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            var (status, body) = Handle(context.Request);
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    private (int, string) Handle(HttpListenerRequest request)
    {
        var query = request.QueryString;
        _log.WriteLine("[platform] " + request.HttpMethod + " " + request.Url.AbsolutePath + request.Url.Query);
        switch (request.Url.AbsolutePath)
        {
            case "/login":
                var body = JsonNode.Parse(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
                var userName = (string)body?["userName"];
                var user = _users.FirstOrDefault(u => u.userName == userName && u.password == (string)body?["password"]);
                if (user == null)
                {
                    _log.WriteLine("[platform] login refused for " + userName);
                    return (200, Json(new { success = "false", message = "用户名或密码错误", code = 401 }));
                }
                _log.WriteLine("[platform] login of " + user.userName + " (id " + user.id + ")");
                return (200, Json(new
                {
                    success = "true", message = "登录成功", code = 200,
                    result = new { userInfo = new { user.id, user.userName, user.realName }, token = Guid.NewGuid().ToString("N") }
                }));
            case "/experiment/start":
                var record = new Record { id = Interlocked.Increment(ref _lastRecordId).ToString(), userId = query["userAutoid"], itemId = query["itemID"] };
                Records[record.id] = record;
                _log.WriteLine("[platform] record " + record.id + " created for user " + record.userId + ", item " + record.itemId);
                return (200, record.id);
            case "/experiment/step":
                if (!Records.TryGetValue(query["recordid"] ?? "", out var stepRecord))
                {
                    _log.WriteLine("[platform] step refused: no record " + query["recordid"]);
                    return (404, Json(new { success = "false", message = "实验记录不存在" }));
                }
                var step = query.AllKeys.ToDictionary(k => k, k => query[k]);
                lock (stepRecord.steps)
                {
                    stepRecord.steps.Add(step);
                }
                _log.WriteLine("[platform] record " + stepRecord.id + " step " + step["stepnum"] + " score " + step["stepscore"]
                    + " total " + step["totalScore"] + " (" + step["stepdesc"] + ")");
                return (200, Json(new { success = "true", message = "保存成功" }));
            default:
                return (404, Json(new { success = "false", message = "not found" }));
        }
    }

    private static string Json(object value) => JsonSerializer.Serialize(value, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

    public static void Main(string[] args)
    {
        var portAt = Array.IndexOf(args, "--port");
        var usersAt = Array.IndexOf(args, "--users");
        var port = portAt >= 0 ? int.Parse(args[portAt + 1]) : 5080;
        var users = usersAt >= 0 ? args[usersAt + 1] : Path.Combine(AppContext.BaseDirectory, "users.json");
        using var server = new PlatformServer(port, users, Console.Out);
        server.Start();
        Console.WriteLine("[platform] listening on http://127.0.0.1:" + port + "/ (users from " + users + ")");
        Thread.Sleep(Timeout.Infinite);
    }
}
