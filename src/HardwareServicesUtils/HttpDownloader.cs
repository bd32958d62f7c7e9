/*
 * Fetches a bucket-style XML listing from a base URL and downloads the listed files to disk,
 * unpacking any ZIP payload next to where it lands. Connect gets the listing through
 * DownloadFileOrDirectory with no local path, trims it with ConvertReturnToXmlString, deserializes
 * the Contents items and splits each Key into folder and file name. DownloadDirectoryContents
 * passes matching items to DownloadFile, which builds the URL and local path and retries
 * DownloadFileOrDirectory until it returns its success marker. All instances share one static
 * HttpClient, and each step reports through Log, which appends to the file at _logLocation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using static HardwareServicesUtils.S3Contents;

namespace HardwareServicesUtils
{
    public class HttpDownloader
    {

        /// <summary>
        /// Shared by every instance so repeated downloads reuse one client; its async calls are
        /// blocked on with GetAwaiter().GetResult().
        /// </summary>
        private static System.Net.Http.HttpClient _client = new System.Net.Http.HttpClient();

        /// <summary>
        /// Base URL: Connect requests it as it is, and DownloadFile puts it in front of every file
        /// path.
        /// </summary>
        public readonly string _host;

        /// <summary>
        /// Path of the append-only log file; a missing directory is created on the first write.
        /// </summary>
        public string _logLocation;


        public HttpDownloader(string host, string logLocation)
        {
            _host = host;
            _logLocation = logLocation;
        }

        public bool isUsingWebClient()
        {
            return false;
        }


        /// <summary>
        /// Returns null when _host is null, when the body has no usable &lt;Name&gt; element, or on
        /// any exception; otherwise one item per Contents element.
        /// </summary>
        public List<Contents> Connect()
        {
            List<Contents> returnObject = null;
            StringReader strReader = null;

            string xml = null;           

            if (_host == null)
            {
                return null;
            }

            try {
                xml = DownloadFileOrDirectory(_host, null);
                if ((xml = ConvertReturnToXmlString(xml)) != null)
                {
                    Log("create list of file names");
                    // The root name matches the wrapper rebuilt by ConvertReturnToXmlString, and
                    // the serializer ignores other children such as Name.
                    var deserializer = new System.Xml.Serialization.XmlSerializer(typeof(List<Contents>),
                            new System.Xml.Serialization.XmlRootAttribute("ListBucketResult"));
                    strReader = new StringReader(xml);

                    returnObject = (List<Contents>)deserializer.Deserialize(strReader);
                    returnObject.ForEach(content =>
                    {
                        // Splits the key at its last slash: 'dir/sub/file.zip' gives lastSlash 7
                        // and lastIndex 15, so fileName becomes 'file.zip' and Key becomes
                        // 'dir/sub'. Keys with no slash, with a slash only at position 0, or with
                        // a trailing slash keep a null fileName, and DownloadDirectoryContents
                        // skips them.
                        int lastSlash = content.Key.LastIndexOf("/");
                        int lastIndex = content.Key.Length - 1;
                        if (lastSlash > 0 && lastSlash < lastIndex)
                        {
                            content.fileName = content.Key.Substring(lastSlash + 1, lastIndex - lastSlash);
                            content.Key = content.Key.Substring(0, lastSlash);
                        }
                    });
                }

                return returnObject;
            }
            catch (Exception ex)
            {
                Log("Error downloading file: " + ex.Message);
                return null;
            }
        }


        public bool DownloadFile(string remoteDirectory, string contentKeyPath, string fileName, string localDirectory)
        {
            string path = this._host + "/" + contentKeyPath + "/" + fileName;
            var separatingProtocolAndHost = "//";
            var protocol = path.Substring(0, path.IndexOf(separatingProtocolAndHost) + separatingProtocolAndHost.Length);
            path = protocol + path.Substring(protocol.Length).Replace(separatingProtocolAndHost, "/");


            // Strips remoteDirectory from the key so that only the subfolder below it is rebuilt
            // locally. Key 'updates/v2' under 'updates' becomes 'v2', which gives
            // localDirectory\v2\fileName. When the two are equal, the file goes straight into
            // localDirectory.
            var adjustedContentPath = contentKeyPath.Replace(remoteDirectory, "");
            adjustedContentPath = adjustedContentPath.StartsWith("/") ? adjustedContentPath.Substring(1) : adjustedContentPath;
            var destination = Path.Combine(localDirectory, adjustedContentPath, fileName);

            // Up to three attempts with a one-second pause between them. Only a result that starts
            // with 'file downloaded' counts, so every 'exception' return is retried.
            int maxRetries = 3;
            int attempts = 0;
            bool success = false;

            while (!success)
            {
                if (DownloadFileOrDirectory(path, destination, fileName).StartsWith("file downloaded"))
                {
                    success = true;
                    break;
                }

                attempts++;
                if (attempts >= maxRetries)
                {
                    Log($"Download failed after {attempts} attempts.");
                    break;
                }

                Log($"Retrying download ({attempts}/{maxRetries})...");
                System.Threading.Thread.Sleep(1000); // Wait before retrying
            }

            if (success)
            {
                Log("Successfully downloaded file " + fileName);
            }
            return success;
        }


        /// <summary>
        /// Downloads each listed item that has a file name and whose Key starts with
        /// remoteTargetDirName, ignoring case. Returns false for a null or empty list. Otherwise
        /// returns true only if no attempted download failed, and also when nothing matched.
        /// </summary>
        public bool DownloadDirectoryContents(List<Contents> S3DirAndFileNames, string remoteTargetDirName
                    , string localTargetDirName)
        {

            if (S3DirAndFileNames != null
                    && S3DirAndFileNames.Count > 0)
            {
                var allDownloaded = true;
                S3DirAndFileNames.ForEach(content =>
                {
                    if (content.Key.ToLower().StartsWith(remoteTargetDirName.ToLower())
                      && content.fileName != null)
                    {
                        // &= keeps the loop going after a failure, so the remaining files are
                        // still tried.
                        allDownloaded &= DownloadFile(remoteTargetDirName, content.Key, content.fileName, localTargetDirName);
                    }
                });
                return allDownloaded;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// With a null localPath, returns the response body as text. Otherwise saves the bytes to
        /// localPath, extracts them when they form a ZIP archive and returns 'file downloaded'. Any
        /// exception is logged and returned as 'exception' rather than thrown.
        /// </summary>
        private string DownloadFileOrDirectory(string url, string localPath, string filename = null)
        {
            bool isZipFile = false;
            try {
                if (localPath == null)
                {
                   
                    using (var response = _client.GetAsync(new Uri(url)).GetAwaiter().GetResult())
                    {
                        string responseStr = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        return responseStr;
                    }

                }
                else {
                    var content = _client.GetByteArrayAsync(url).GetAwaiter().GetResult();

                    // Tests the ZIP local file header signature, hex 50 4B 03 04, in the first
                    // four bytes; shorter payloads are saved as plain files.
                    if (content.Length >= 4 && content[0] == 0x50 && content[1] == 0x4B
                        && content[2] == 0x03 && content[3] == 0x04)
                    {
                        isZipFile = true;
                    }

                    if (!Directory.Exists(Path.GetDirectoryName(localPath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                    }
                    File.WriteAllBytes(localPath, content);

                    if (isZipFile)
                    {
                        Log("Extracting : " + filename + " ");
                        if (filename != null
                            && filename.Length > 0)
                        {
                            // ExtractFiles reopens the archive from the folder of localPath plus
                            // filename, so filename has to be the saved file's own name.
                            ExtractFiles(filename, Path.GetDirectoryName(localPath));
                        }
                    }

                    return "file downloaded";
                }

            }
            catch (WebException ex)
            {

                Log("Error downloading file: " + ex.Message);
                return "exception";

            }
            catch (Exception e)
            {
                Log("Error: " + e.Message);
                return "exception";
            }
        }


        /// <summary>
        /// Unpacks folderName/ZipName into folderName and overwrites existing files. Returns false
        /// if opening or any extraction throws; entries written before the failure stay on disk.
        /// </summary>
        public bool ExtractFiles(string ZipName, string folderName)
        {
            Log("unzipping file " + ZipName);
            bool isSuccess = false;
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(Path.Combine(folderName, ZipName)))
                {
                    // Ends the full target path with a separator so the prefix test below cannot
                    // match a sibling such as 'out2' when the target is 'out'.
                    string basePath = Path.GetFullPath(string.IsNullOrEmpty(folderName) ? "." : folderName);
                    if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        basePath += Path.DirectorySeparatorChar;
                    }

                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string targetPath = Path.GetFullPath(Path.Combine(folderName, entry.FullName));
                        // Entries whose combined path resolves outside the target, such as '../x',
                        // are skipped and not written.
                        if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                        {
                            Log("Skipping entry outside of target folder: " + entry.FullName);
                            continue;
                        }
                        // An empty Name marks a directory entry, which is created instead of
                        // extracted.
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            Log("Creating : " + targetPath);
                            Directory.CreateDirectory(targetPath);
                        }
                        else
                        {
                            // An entry with exactly this name stays in the archive.
                            if (!entry.Name.Equals("please dont extract me.txt"))
                            {
                                entry.ExtractToFile(targetPath, true);
                            }
                        }
                    }
                }

                Log("Files extracted successfully.");
                isSuccess = true;
            }
            catch (Exception ex)
            {
                Log("An error occurred while extracting the files: " + ex.Message);
            }
            if (isSuccess)
            {
                Log("Successfully unzipped files");
            }
            return isSuccess;
        }


        /// <summary>
        /// Appends a timestamped line and swallows any failure, including a null _logLocation, so
        /// logging cannot interrupt a download.
        /// </summary>
        private void Log(string message)
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(_logLocation)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_logLocation));
                }

                using (StreamWriter sw = new StreamWriter(_logLocation, true))
                {
                    sw.WriteLine(string.Format("{0} {1}", DateTime.Now, message));
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Removes every double quote, then keeps the text from the first &lt;Name&gt; onward under
        /// a bare &lt;ListBucketResult&gt; opening tag, which drops the declaration and the root
        /// attributes. Returns null for null input, when &lt;Name&gt; is missing or sits at
        /// position 0, or on an error.
        /// </summary>
        public string ConvertReturnToXmlString(string inxml)
        {
            string xml = null;
            try
            {
                if (inxml != null)
                {
                    inxml = inxml.Replace("\"", "");
                    if (inxml.Length > 0 && inxml.IndexOf("<Name>") > 0)
                    {
                        xml = "<ListBucketResult>" + inxml.Substring(inxml.IndexOf("<Name>"));
                    }
                }
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
            }
            return xml;
        }



    }
}
