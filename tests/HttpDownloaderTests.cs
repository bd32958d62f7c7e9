/*
 * Tests HttpDownloader against the server StandIn starts. Each test puts files into the shared
 * data folder, lists the bucket with Connect, and downloads by key or by folder into a fresh
 * temporary folder. It then checks the files that arrive and the downloader's log. Every test's
 * files share one bucket listing, so the assertions look for particular entries rather than exact
 * contents or counts.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using HardwareServicesUtils;
using Xunit;

namespace Tests
{
    public class HttpDownloaderTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own log file, and the
        /// retry message checked below comes only from that test.
        /// </summary>
        private readonly string log = Path.Combine(StandIn.NewFolder(), "log.txt");
        private readonly HttpDownloader downloader;

        public HttpDownloaderTests()
        {
            downloader = new HttpDownloader(StandIn.Prefix + "bucket", log);
        }

        [Fact]
        public void ConnectSplitsEachKeyIntoFolderAndFileName()
        {
            StandIn.Put("Listed/Sub/notes.txt", Encoding.UTF8.GetBytes("notes"));

            var contents = downloader.Connect();

            // The key "Listed/Sub/notes.txt" is expected back split at its last slash: the folder
            // part in Key and the last segment in fileName.
            Assert.Contains(contents, c => c.Key == "Listed/Sub" && c.fileName == "notes.txt");
        }

        [Fact]
        public void DownloadDirectoryContentsFetchesOnlyThatFolderAndExtractsZipsInside()
        {
            StandIn.Put("Docs/readme.txt", Encoding.UTF8.GetBytes("readme"));
            StandIn.Put("Other/skip.txt", Encoding.UTF8.GetBytes("skip"));
            var zip = StandIn.Put("Docs/Sub/pack.zip", new byte[0]);
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Update))
            {
                // The three entries are a plain name, a name with spaces and a name climbing out
                // with "../". The asserts expect only the first to be extracted, beside the kept
                // zip in Sub.
                foreach (var name in new[] { "inner.txt", "please dont extract me.txt", "../escape.txt" })
                {
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                    {
                        writer.Write(name);
                    }
                }
            }
            var local = StandIn.NewFolder();

            // The whole bucket listing is passed in, but only keys under Docs should arrive, with
            // Docs/Sub mapped to local/Sub.
            Assert.True(downloader.DownloadDirectoryContents(downloader.Connect(), "Docs", local));

            Assert.Equal("readme", File.ReadAllText(Path.Combine(local, "readme.txt")));
            Assert.True(File.Exists(Path.Combine(local, "Sub", "pack.zip")));
            Assert.Equal("inner.txt", File.ReadAllText(Path.Combine(local, "Sub", "inner.txt")));
            Assert.False(File.Exists(Path.Combine(local, "Sub", "please dont extract me.txt")));
            Assert.False(File.Exists(Path.Combine(local, "escape.txt")));
            Assert.Empty(Directory.GetFiles(local, "skip.txt", SearchOption.AllDirectories));
        }

        [Fact]
        public void AMissingKeyFailsAfterItsTriesAndFailsItsFolder()
        {
            var local = StandIn.NewFolder();

            Assert.False(downloader.DownloadFile("Missing", "Missing", "absent.txt", local));

            Assert.Contains("Download failed after 3 attempts.", File.ReadAllText(log));

            StandIn.Put("Partly/kept.txt", Encoding.UTF8.GetBytes("kept"));
            var listing = downloader.Connect();
            // An entry for a file that is absent from the bucket is added next to one that exists,
            // so one file of the Partly folder fails and the whole folder call must return false.
            listing.Add(new S3Contents.Contents { Key = "Partly", fileName = "absent.txt" });

            Assert.False(downloader.DownloadDirectoryContents(listing, "Partly", local));
        }

        [Fact]
        public void ConvertReturnToXmlStringIsNullWithoutABucketName()
        {
            // The body is an S3-style error with no Name element, and null is the expected result.
            Assert.Null(downloader.ConvertReturnToXmlString("<Error><Code>NoSuchBucket</Code></Error>"));
        }
    }
}
