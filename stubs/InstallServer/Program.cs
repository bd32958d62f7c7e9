// Stand-in for the maker's installation server and its S3-style bucket, serving a local data folder:
//   GET  <prefix>bucket        every file below the folder as a ListBucketResult
//   GET  <prefix>bucket/<key>  that file's bytes
//   POST <prefix>install       the newest script in <folder>/<serviceName>/<version>/ (Basic auth)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace InstallServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(args[0], args[1], args[2], args[3]);
            Console.WriteLine("Serving " + args[1] + " at " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string prefix, string dataFolder, string user, string password)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            var credentials = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            var root = Path.GetFullPath(dataFolder);
            var thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    try
                    {
                        Serve(context, root, credentials);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                        context.Response.StatusCode = 500;
                    }
                    context.Response.Close();
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static void Serve(HttpListenerContext context, string dataFolder, string credentials)
        {
            var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
            byte[] body;
            if (context.Request.HttpMethod == "POST" && path.EndsWith("/install"))
            {
                if (context.Request.Headers["Authorization"] != credentials)
                {
                    context.Response.StatusCode = 401;
                    return;
                }
                body = Encoding.UTF8.GetBytes(Answer(context, dataFolder));
                context.Response.ContentType = "application/json";
            }
            else if (path.EndsWith("/bucket"))
            {
                body = Encoding.UTF8.GetBytes(List(dataFolder));
                context.Response.ContentType = "application/xml";
            }
            else
            {
                var file = Path.Combine(dataFolder, path.Substring(path.IndexOf("/bucket/") + "/bucket/".Length));
                if (!File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                body = File.ReadAllBytes(file);
            }
            context.Response.OutputStream.Write(body, 0, body.Length);
        }

        private static string List(string dataFolder)
        {
            var xml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<ListBucketResult><Name>bucket</Name>");
            // Every file is listed in one response with only Key and LastModified. Amazon S3
            // instead returns at most 1000 keys per response, marks further pages with
            // IsTruncated, and also gives each entry Size, ETag and StorageClass.
            foreach (var file in Directory.GetFiles(dataFolder, "*", SearchOption.AllDirectories))
            {
                var key = file.Substring(dataFolder.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
                xml.Append("<Contents><Key>" + System.Security.SecurityElement.Escape(key) + "</Key><LastModified>"
                    + File.GetLastWriteTimeUtc(file).ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "</LastModified></Contents>");
            }
            return xml.Append("</ListBucketResult>").ToString();
        }

        private static string Answer(HttpListenerContext context, string dataFolder)
        {
            var serializer = new JavaScriptSerializer();
            var request = serializer.Deserialize<Dictionary<string, object>>(
                new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd());
            var serviceName = request["serviceName"] as string;
            var installedVersion = request.ContainsKey("installedVersion") ? request["installedVersion"] as string : null;
            var serviceFolder = Path.Combine(dataFolder, serviceName);
            if (!Directory.Exists(serviceFolder))
            {
                return serializer.Serialize(new { Status = 0 });
            }
            var newest = Directory.GetDirectories(serviceFolder).Select(Path.GetFileName).OrderBy(ParseVersion).LastOrDefault();
            if (newest == null || ParseVersion(newest) <= ParseVersion(installedVersion))
            {
                return serializer.Serialize(new { Status = 2, SourceVersion = installedVersion });
            }
            var script = Path.GetFileName(Directory.GetFiles(Path.Combine(serviceFolder, newest)).First());
            return serializer.Serialize(new
            {
                Status = 1,
                SourceVersion = installedVersion,
                TargetVersion = newest,
                Script = new { Name = script, Url = serviceName + "/" + newest + "/" + script }
            });
        }

        private static Version ParseVersion(string version)
        {
            return string.IsNullOrEmpty(version) ? new Version(0, 0) : Version.Parse(version.Contains(".") ? version : version + ".0");
        }
    }
}
