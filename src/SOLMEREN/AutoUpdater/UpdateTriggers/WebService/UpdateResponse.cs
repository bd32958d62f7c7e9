/*
 * Shape of the install server's JSON reply: Status drives the workflow, and Script.Url names the
 * file to download.
 */
namespace SOLMEREN.AutoUpdater.UpdateTriggers.WebService
{
    public class UpdateResponse
    {
        public string SourceVersion;
        public string TargetVersion;
        public DownloadDefinition Script;
        public ResponseStatus Status;

    }

    public class DownloadDefinition
    {
        public string Name;
        public string Url;
        public string Checksum;
        public bool Compressed;
    }
}
