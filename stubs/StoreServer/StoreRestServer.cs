// Stands in for the store's REST server: the OAuth login address and the account, product and
// common addresses the store client (sybelio.api) calls, served over HTTP on 127.0.0.1 at a free
// port. It answers from the users, products, tokens and images it holds (seeded by a test), checks
// each call's OAuth 1 HMAC-SHA1 signature, and pages lists by their limit and cursor parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StoreServer
{
    public class StoreRestServer : IDisposable
    {
        readonly HttpListener mListener = new HttpListener();
        readonly Thread mThread;
        readonly object mLock = new object();
        readonly string mConsumerKey;
        readonly string mConsumerSecret;

        public readonly List<StoreUser> Users = new List<StoreUser>();
        public readonly List<StoreProduct> Products = new List<StoreProduct>();
        public readonly List<StoreCategory> Categories = new List<StoreCategory>();
        public readonly List<StoreResourcePackage> ResourcePackages = new List<StoreResourcePackage>();
        public readonly Dictionary<string, byte[]> Images = new Dictionary<string, byte[]>();
        /// <summary>Issued tokens: token to (user, secret).</summary>
        public readonly Dictionary<string, Tuple<StoreUser, string>> Tokens = new Dictionary<string, Tuple<StoreUser, string>>();
        /// <summary>Every call received, as "METHOD path?query".</summary>
        public readonly List<string> Calls = new List<string>();

        public StoreRestServer(string consumerKey, string consumerSecret)
        {
            mConsumerKey = consumerKey;
            mConsumerSecret = consumerSecret;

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
        public string RestUrl { get { return BaseUrl + "rest/"; } }
        public string OAuthUrl { get { return BaseUrl + "oauth/"; } }
        public string ImagesUrl { get { return BaseUrl + "images/"; } }

        public void Dispose()
        {
            try { mListener.Stop(); mListener.Close(); } catch (Exception) { }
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
                    byte[] body;
                    lock (mLock)
                    {
                        body = Answer(context.Request, out status);
                    }
                    context.Response.StatusCode = status;
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.OutputStream.Close();
                }
                catch (Exception)
                {
                    try { context.Response.Abort(); } catch (Exception) { }
                }
            }
        }

        byte[] Answer(HttpListenerRequest request, out int status)
        {
            string path = request.Url.AbsolutePath.Substring(1);
            Calls.Add(request.HttpMethod + " " + path + request.Url.Query);
            var query = ParseQuery(request.Url.Query);
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            if (path.StartsWith("images/", StringComparison.Ordinal))
            {
                byte[] image;
                status = Images.TryGetValue(path.Substring("images/".Length), out image) ? 200 : 404;
                return image ?? new byte[0];
            }

            StoreUser caller;
            if (!CheckSignature(request, query, out caller))
            {
                status = 401;
                return Text("invalid signature or token");
            }

            object reply = null;
            status = 200;
            string[] parts = path.Split('/');
            if (path == "oauth/authorize_connecter" && request.HttpMethod == "POST")
            {
                var credentials = JObject.Parse(body);
                var user = Users.FirstOrDefault(u => u.username == (string)credentials["username"] && u.password == (string)credentials["password"]);
                if (user == null)
                {
                    status = 401;
                    return Text("wrong username or password");
                }
                string token = Guid.NewGuid().ToString("N");
                string secret = Guid.NewGuid().ToString("N");
                Tokens[token] = Tuple.Create(user, secret);
                return Text("oauth_token=" + token + "&oauth_token_secret=" + secret);
            }
            else if (caller == null)
            {
                status = 401;
                return Text("token required");
            }
            else if (parts.Length == 4 && parts[0] == "rest" && parts[1] == "account")
            {
                // account/{userID}/...: the account of the signed token's caller; the path holds
                // the client's own key of its user (the program's local user row ID), not the store's
                switch (parts[3])
                {
                    case "info": reply = new { caller.userID, caller.name }; break;
                    case "products":
                        reply = Page(caller.purchased.Select(id => Products.First(p => p.productID == id))
                                                       .Select(p => new { p.productID, p.productGUID, p.timestamp }), query);
                        break;
                    case "files": reply = Page(caller.downloaded, query); break;
                    case "notifications":
                        int since = query.ContainsKey("timestamp") ? int.Parse(query["timestamp"], CultureInfo.InvariantCulture) : int.MinValue;
                        reply = caller.notifications.Where(n => n.created > since).ToList();
                        break;
                    case "unlink":
                        foreach (var token in Tokens.Where(t => t.Value.Item1 == caller).Select(t => t.Key).ToList())
                            Tokens.Remove(token);
                        return Text(string.Empty);
                }
            }
            else if (parts.Length == 4 && parts[0] == "rest" && parts[1] == "product")
            {
                var product = Products.FirstOrDefault(p => p.productID.ToString(CultureInfo.InvariantCulture) == parts[2]);
                if (product != null)
                    reply = ProductPart(product, parts[3], query);
            }
            else if (parts.Length == 3 && parts[0] == "rest" && parts[1] == "products" && request.HttpMethod == "POST")
            {
                if (parts[2] == "changes")
                {
                    var known = JArray.Parse(body);
                    reply = known.Select(k => new { product = Products.FirstOrDefault(p => p.productID == (long)k["productID"]), since = (int)k["timestamp"] })
                                 .Where(k => k.product != null && caller.purchased.Contains(k.product.productID) && k.product.timestamp > k.since)
                                 .Select(k => new
                                 {
                                     k.product.productID,
                                     k.product.productGUID,
                                     k.product.timestamp,
                                     changes = k.product.changes.Where(c => c.Key > k.since).Select(c => c.Value).ToList(),
                                     messages = new object[0]
                                 }).ToList();
                }
                else
                {
                    var ids = JArray.Parse(body).Select(t => (long)t).ToList();
                    var parts2 = Products.Where(p => ids.Contains(p.productID)).Select(p => ProductPart(p, parts[2], query)).ToList();
                    reply = parts[2] == "files" ? parts2.SelectMany(f => (IEnumerable<StoreFile>)f).ToList() : parts2;
                }
            }
            else if (parts.Length == 3 && parts[0] == "rest" && parts[1] == "common")
            {
                string locale = query.ContainsKey("locale") ? query["locale"] : null;
                if (parts[2] == "categories") reply = Categories.Where(c => string.Equals(c.locale, locale, StringComparison.OrdinalIgnoreCase)).ToList();
                if (parts[2] == "resourcePackages") reply = ResourcePackages.Where(c => string.Equals(c.locale, locale, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            if (reply == null)
            {
                status = 404;
                return Text("not found");
            }
            return Text(JsonConvert.SerializeObject(reply));
        }

        object ProductPart(StoreProduct product, string part, Dictionary<string, string> query)
        {
            switch (part)
            {
                case "files": return product.files;
                case "gallery": return new { locale = "en", product.productID, product.productGUID, previewID = 0, product.gallery };
                case "metadata":
                    string locale = query.ContainsKey("locale") ? query["locale"] : "en";
                    string[] text;
                    if (!product.texts.TryGetValue(locale, out text))
                        return null;
                    return new
                    {
                        locale, product.productID, product.productGUID, name = text[0], description = text[1],
                        link = BaseUrl + "product/" + product.productID, product.dimensions, product.categoryIDs,
                        resourcePackages = product.files.Select(f => f.resourcePackageID).Distinct()
                                                  .Select(id => new { resourcePackageID = id, size = product.files.Where(f => f.resourcePackageID == id).Sum(f => f.fileSize).ToString(CultureInfo.InvariantCulture) })
                    };
            }
            return null;
        }

        static object Page<T>(IEnumerable<T> items, Dictionary<string, string> query)
        {
            int cursor = query.ContainsKey("cursor") ? int.Parse(query["cursor"], CultureInfo.InvariantCulture) : 0;
            int limit = query.ContainsKey("limit") ? int.Parse(query["limit"], CultureInfo.InvariantCulture) : int.MaxValue;
            return items.Skip(cursor).Take(limit).ToList();
        }

        /// <summary>
        /// OAuth 1 (RFC 5849) HMAC-SHA1 check of the Authorization header. A header without a
        /// consumer key or token is checked with empty secrets. caller is the token's user, if any.
        /// </summary>
        bool CheckSignature(HttpListenerRequest request, Dictionary<string, string> query, out StoreUser caller)
        {
            caller = null;
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("OAuth ", StringComparison.Ordinal))
                return false;

            var oauth = new Dictionary<string, string>();
            foreach (string item in header.Substring(6).Split(','))
            {
                string[] kv = item.Trim().Split(new[] { '=' }, 2);
                if (kv.Length == 2)
                    oauth[Decode(kv[0])] = Decode(kv[1].Trim('"'));
            }

            string consumerSecret = string.Empty, tokenSecret = string.Empty, value;
            if (oauth.TryGetValue("oauth_consumer_key", out value))
            {
                if (value != mConsumerKey) return false;
                consumerSecret = mConsumerSecret;
            }
            if (oauth.TryGetValue("oauth_token", out value))
            {
                Tuple<StoreUser, string> token;
                if (!Tokens.TryGetValue(value, out token)) return false;
                caller = token.Item1;
                tokenSecret = token.Item2;
            }
            string signature;
            if (!oauth.TryGetValue("oauth_signature", out signature) || oauth["oauth_signature_method"] != "HMAC-SHA1")
                return false;

            var signed = oauth.Where(p => p.Key != "oauth_signature" && p.Key != "realm").Concat(query)
                              .Select(p => Encode(p.Key) + "=" + Encode(p.Value))
                              .OrderBy(s => s, StringComparer.Ordinal);
            string url = "http://" + request.Url.Host + ":" + request.Url.Port + request.Url.AbsolutePath;
            string baseString = request.HttpMethod + "&" + Encode(url) + "&" + Encode(string.Join("&", signed));
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(Encode(consumerSecret) + "&" + Encode(tokenSecret))))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))) == signature;
            }
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (string item in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = item.Split(new[] { '=' }, 2);
                result[Decode(kv[0])] = kv.Length > 1 ? Decode(kv[1]) : string.Empty;
            }
            return result;
        }

        static string Decode(string value)
        {
            return Uri.UnescapeDataString(value.Replace('+', ' '));
        }

        static string Encode(string value)
        {
            var builder = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                if (char.IsLetterOrDigit((char)b) && b < 128 || b == '-' || b == '.' || b == '_' || b == '~')
                    builder.Append((char)b);
                else
                    builder.Append('%').Append(b.ToString("X2"));
            }
            return builder.ToString();
        }

        static byte[] Text(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }
    }
}
