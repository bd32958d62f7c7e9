/*
 * Talks to the install server. It builds a request describing the service, installed version, club
 * and this machine, posts it as JSON with Basic authentication to the configured URL and
 * deserializes the JSON reply into the caller's type. Errors never escape; the caller gets a
 * default-constructed result instead.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using SOLMEREN.Modules.Configuration;


namespace SOLMEREN.AutoUpdater.UpdateTriggers.WebService
{
    public class InstallServerComm
    {

        /// <summary>
        /// Its public property names become the JSON field names, so renaming one changes what the
        /// server receives.
        /// </summary>
        private class UpdateServerRequest
        {
            /// <summary>
            /// Fills the machine fields; mode is sent as the enum member name, for example
            /// 'GetUpdateScript', not as its number.
            /// </summary>
            public UpdateServerRequest(string clubId, RequestType mode, string installedVersion, string serviceName, string installId)
            {
                this.clubId = clubId;
                this.mode = mode.ToString();
                this.installedVersion = installedVersion;
                this.serviceName = serviceName;
                this.installId = installId;

                GetComputerInfo();

            }

            public UpdateServerRequest()
            {
            }

            /// <summary>
            /// These defaults survive only through the parameterless constructor, because the other
            /// constructor overwrites clubId and installedVersion with its arguments.
            /// </summary>
            public string clubId { get; set; } = "9003";
            public string mode { get; set; }
            public string installedVersion { get; set; } = "0.0";
            public string serviceName { get; set; }
            public int retries { get; set; } = 1;
            public string computerOSVersion { get; set; }
            public bool computer64Bit { get; set; }
            public string hostName { get; set; }
            public string macAddress { get; set; }
            public string installId { get; set; }

            private void GetComputerInfo()
            {
                computerOSVersion = ComputerInfo.GetWinOSInfo();
                computer64Bit = ComputerInfo.IsOS64Bit();
                // Cut to at most 15 characters, so a 20-character machine name sends only its
                // first 15.
                hostName = System.Environment.MachineName.Substring(0, Math.Min(System.Environment.MachineName.Length, 15));
                macAddress = ComputerInfo.GetMacAddress();

            }
        }



        //The mode is kept in the business logic of the communication class in case we need to TalkToS3 or something else later.
        public static T MakeWebServiceRequest<T>(RequestType requestType, string serviceName, Action<string> log, string installedVersion = "0.0", string clubId = "9003") where T : new()
        {
            // Returned unchanged if anything fails; for UpdateResponse that means Status Failure
            // and a null Script.
            T parsedResult = new T();
            var jsSerializer = new JavaScriptSerializer();

            // The install id is sent in the requests to the installation server.
            string installId = UpdaterConfigManager.Settings.InstallId;

            var request = new UpdateServerRequest(clubId, requestType, installedVersion, serviceName, installId);

            try
            {
                var json = jsSerializer.Serialize(request);

                string result = string.Empty;
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(UpdaterConfigManager.Settings.SolmerenInstallSvcUrl);
                httpWebRequest.Method = "POST";
                httpWebRequest.Accept = "application/json";
                httpWebRequest.ContentType = "application/json";

                //Add basic authentication credentials
                string authInfo = UpdaterConfigManager.Settings.SolmerenInstallSvcUser + ":" + UpdaterConfigManager.Settings.SolmerenInstallSvcPassword;
                // The header value is the Base64 of 'user:password' encoded with the system
                // default code page.
                authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                httpWebRequest.Headers["Authorization"] = "Basic " + authInfo;

                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(json);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                // GetResponse throws WebException for error status codes, so those also end in the
                // catch block.
                using (var httpResponse = httpWebRequest.GetResponse())
                {
                    var stream = httpResponse.GetResponseStream();

                    if (stream != null)
                    {
                        var streamReader = new StreamReader(stream, Encoding.Default);
                        result = streamReader.ReadToEnd();
                        streamReader.Close();
                        stream.Close();
                    }
                }

                // JavaScriptSerializer matches JSON fields to the public members of T by name.
                parsedResult = jsSerializer.Deserialize<T>(result);              

            }
            catch (Exception ex)
            {
                (ex as WebException)?.Response?.Close();
                // The message names the service so the caller's log shows which trigger failed.
                if (log != null)
                    log(ex.Message + " encountered while executing InstallServerComm.MakeWebServiceRequest to retrieve " + serviceName + " scripts from installation server. \n");
            }
            return parsedResult;

        }

    }
}
