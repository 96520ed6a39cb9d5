// Stands in for the hosted workspace service the program signs in to (its host is a setting of
// the program): sign-in by email/password or by Microsoft tokens, the workspaces of the signed-in
// account with their PostgreSQL connection details, the account's status in a workspace, the
// workspace's messages, workflows, web catalog and version control data stores and their token
// refresh. Served over HTTP on 127.0.0.1 at a free port; it answers from the accounts and
// workspaces it holds (seeded by a test), and every call but the sign-in must carry a bearer token
// it issued.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ConnecterAppServer
{
    public class ConnecterAppRestServer : IDisposable
    {
        /// <summary>Sign-in error codes of the service.</summary>
        public const int InvalidUsernameOrPassword = 121;
        public const int InvalidToken = 124;

        readonly HttpListener mListener = new HttpListener();
        readonly Thread mThread;
        readonly object mLock = new object();
        int mNextToken;

        public readonly List<AppAccount> Accounts = new List<AppAccount>();
        public readonly List<AppWorkspace> Workspaces = new List<AppWorkspace>();
        /// <summary>Issued access tokens and the account each belongs to.</summary>
        public readonly Dictionary<string, AppAccount> Tokens = new Dictionary<string, AppAccount>();
        /// <summary>Every call received, as "METHOD path".</summary>
        public readonly List<string> Calls = new List<string>();

        public ConnecterAppRestServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUrl = string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", port);
            mListener.Prefixes.Add(BaseUrl);
            mListener.Start();
            mThread = new Thread(Serve) { IsBackground = true };
            mThread.Start();
        }

        public string BaseUrl { get; private set; }

        public void Dispose()
        {
            try { mListener.Stop(); mListener.Close(); } catch (Exception) { }
        }

        /// <summary>Forgets every issued token, as when they expire.</summary>
        public void ExpireTokens()
        {
            lock (mLock) { Tokens.Clear(); }
        }

        void Serve()
        {
            while (mListener.IsListening)
            {
                HttpListenerContext context;
                try { context = mListener.GetContext(); }
                catch (Exception) { return; }

                try
                {
                    int status;
                    string body;
                    lock (mLock)
                    {
                        body = Answer(context.Request, out status);
                    }
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    try { context.Response.Abort(); } catch (Exception) { }
                }
            }
        }

        string Answer(HttpListenerRequest request, out int status)
        {
            string path = request.Url.AbsolutePath.TrimEnd('/');
            Calls.Add(request.HttpMethod + " " + path);
            status = 200;

            string requestBody;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                requestBody = reader.ReadToEnd();
            }

            if (request.HttpMethod == "POST" && path == "/authentication")
            {
                return Authenticate(string.IsNullOrEmpty(requestBody) ? new JObject() : JObject.Parse(requestBody));
            }

            AppAccount account;
            string authorization = request.Headers["Authorization"] ?? string.Empty;
            if (!authorization.StartsWith("Bearer ", StringComparison.Ordinal) || !Tokens.TryGetValue(authorization.Substring(7), out account))
            {
                status = 401;
                return "{\"message\":\"Unauthorized\"}";
            }

            if (request.HttpMethod == "GET" && path == "/v1/workspaces")
            {
                return JsonConvert.SerializeObject(Workspaces.Where(w => w.members.ContainsKey(account.id)).Select(WorkspaceInfo).ToArray());
            }

            var match = Regex.Match(path, @"^/v1/workspaces/(\d+)/(.+)$");
            AppWorkspace workspace = match.Success ? Workspaces.FirstOrDefault(w => w.id == long.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture)) : null;
            if (workspace == null || !workspace.members.ContainsKey(account.id))
            {
                status = 404;
                return "{\"message\":\"Not found\"}";
            }

            string rest = match.Groups[2].Value;
            var member = workspace.members[account.id];
            switch (request.HttpMethod + " " + (rest.StartsWith("messages/", StringComparison.Ordinal) ? "messages/*" : rest))
            {
                case "GET status":
                    return new JObject
                    {
                        ["Status"] = member.status,
                        ["Permissions"] = member.permissions,
                        ["CustomPermissions"] = new JArray(member.custom_permissions.Select(g => new JObject { ["Guid"] = g })),
                        ["max_accounts"] = workspace.max_accounts,
                        ["Workspace"] = WorkspaceInfo(workspace),
                        ["account_info"] = new JObject { ["id"] = account.id, ["guid"] = account.guid, ["name"] = account.name }
                    }.ToString(Formatting.None);
                case "GET messages":
                    return JsonConvert.SerializeObject(workspace.messages);
                case "DELETE messages/*":
                    string id = Uri.UnescapeDataString(rest.Substring("messages/".Length));
                    int removed = workspace.messages.RemoveAll(m => m.id == id);
                    status = removed > 0 ? 200 : 404;
                    return string.Empty;
                case "GET workflows":
                    return JsonConvert.SerializeObject(workspace.workflows);
                case "GET webcatalog/data_store":
                    return JsonConvert.SerializeObject(workspace.web_catalog_data_store ?? new AppDataStore());
                case "GET version_control":
                    return new JObject
                    {
                        ["error"] = workspace.version_control_guid == null ? 129 : member.permissions == "None" ? 128 : 0,
                        ["guid"] = workspace.version_control_guid,
                        ["data_store"] = member.permissions == "None" || workspace.version_control_data_store == null ? null : JObject.FromObject(workspace.version_control_data_store)
                    }.ToString(Formatting.None);
                case "POST webcatalog/data_store/token":
                case "POST version_control/data_store/token":
                    if (workspace.refresh_error != 0)
                    {
                        return new JObject { ["error"] = workspace.refresh_error, ["message"] = "refresh refused" }.ToString(Formatting.None);
                    }
                    return new JObject { ["error"] = 0, ["access_token"] = workspace.next_access_token }.ToString(Formatting.None);
                default:
                    status = 404;
                    return "{\"message\":\"Not found\"}";
            }
        }

        string Authenticate(JObject body)
        {
            AppAccount account;
            string email = (string)body["email"];
            string accessToken = (string)body["accessToken"];
            if (email != null)
            {
                account = Accounts.FirstOrDefault(a => string.Equals(a.email, email, StringComparison.OrdinalIgnoreCase) && a.password == (string)body["password"]);
                if (account == null)
                {
                    return new JObject { ["error"] = InvalidUsernameOrPassword, ["message"] = "Invalid email or password" }.ToString(Formatting.None);
                }
            }
            else
            {
                account = accessToken == null ? null : Accounts.FirstOrDefault(a => a.msAccessToken == accessToken);
                if (account == null)
                {
                    return new JObject { ["error"] = InvalidToken, ["message"] = "Invalid token" }.ToString(Formatting.None);
                }
            }

            string token = "token-" + (++mNextToken).ToString(CultureInfo.InvariantCulture);
            Tokens[token] = account;
            return new JObject
            {
                ["error"] = 0,
                ["id"] = account.id,
                ["guid"] = account.guid,
                ["name"] = account.name,
                ["access_token"] = token
            }.ToString(Formatting.None);
        }

        static JObject WorkspaceInfo(AppWorkspace w)
        {
            return new JObject
            {
                ["id"] = w.id,
                ["guid"] = w.guid,
                ["workspace_name"] = w.workspace_name,
                ["server"] = w.server,
                ["port"] = w.port,
                ["database_user"] = w.database_user,
                ["password"] = w.password,
                ["use_ssl"] = w.use_ssl,
                ["database_name"] = w.database_name
            };
        }
    }
}
