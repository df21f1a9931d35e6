/*
 * Fetches XML from REST URLs into DataSets and downloads files to disk with a console progress
 * bar. Both calls install a process-wide certificate callback that accepts a server certificate
 * only when there are no policy errors. GetRestData makes one attempt and throws on failure.
 * Download retries up to RetryCount, redraws progress each time the whole percentage rises, and
 * deletes a partial file when all tries fail.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Data;
using System.Diagnostics;
using Galdalor.CmDownload.Constants;

namespace Galdalor.CmDownload.Utilities
{
    public class RestUtil
    {
        private object syncObj = new object();
        private CmLogger logger;
        private string dirName;
        /// <summary>
        /// Started by Download but never reset, so speeds on a reused instance count all time since
        /// its first Download.
        /// </summary>
        private Stopwatch sw = new Stopwatch();
        private int line;

        public RestUtil(int line,CmLogger logger = null, string dirname = null)
        {
            this.logger = logger;
            dirName = dirname;
            this.line = line;
        }

        public DataSet GetRestData(string url)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream responseStream = null;
            DataSet restData = null;
            try
            {
                // ServicePointManager is global, so this callback applies to every request in the
                // process, not only this one.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                //Creates the request and gets the XML response for list
                request = CreateWebRequest(url, false);
                response = (HttpWebResponse)request.GetResponse();

                //Check for a response error of types other than 200 (OK).
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    string message = string.Format("Get request failed. Received HTTP {0}", response.StatusCode);
                    throw new ApplicationException(message);
                }

                //Get response stream.
                responseStream = response.GetResponseStream();
                restData = new DataSet();
                restData.ReadXml(responseStream);
                // A service-level error comes back as status_code "error" in any case; its text is
                // read from the message_text column of the DataSet's second table.
                if (restData.Tables["status"].Rows[0]["status_code"].ToString().ToLower().Equals("error"))
                    throw new ApplicationException(restData.Tables[1].Rows[0]["message_text"].ToString());

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Runs on success and failure alike, releasing the request, response and stream.
                if (request != null)
                    request.Abort();
                if(response !=null)
                    response.Close();
                if (responseStream != null)
                {
                    responseStream.Close();
                    responseStream.Dispose();
                }
            }
            return restData;
        }


        public bool Download(string url, string localPath)
        {
            sw.Start();
            int bytesProcessed = 0;
            long totalDataProcessed = 0;
            bool retryDownload = true;
            int retry = 0;
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            Stream responseStream = null;
            Stream localStream = null;
            while (retry < CmDownloadConst.RetryCount && retryDownload != false)
            {
                try
                {
                    // Reset on each try, because FileMode.Create below truncates the file and the
                    // download starts over.
                    totalDataProcessed = 0;
                    ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                    request = CreateWebRequest(url, true);
                    response = request.GetResponse() as HttpWebResponse;
                    responseStream = response.GetResponseStream();
                    // The expected size comes from the Content-Length header and drives both the
                    // percentage and the final size message.
                    double totalDataToProcess = Convert.ToDouble(response.Headers["Content-Length"]);

                    localStream = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None);
                    // Reads in 2,097,152-byte (2 MiB) chunks.
                    byte[] buffer = new byte[2097152];
                    int previousProg = 0;
                    while ((bytesProcessed = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        totalDataProcessed = totalDataProcessed + bytesProcessed;
                        localStream.Write(buffer, 0, bytesProcessed);
                        // E.g. 1,048,576 of 4,194,304 bytes gives 25; the bar is redrawn only when
                        // this value rises.
                        int progressPerc = (int)((totalDataProcessed / totalDataToProcess) * 100);
                        if (progressPerc > previousProg)
                        {
                            previousProg = progressPerc;
                            WebClientDownloadProgressChanged(totalDataProcessed, totalDataToProcess, previousProg);
                        }
                    }
                    retryDownload = false;
                    string downloaded = "Downloaded {0} MB of data to {1}";
                    // Reports the header size in MiB, e.g. 5,242,880 bytes gives "5.00".
                    double size = totalDataToProcess / 1024.00 / 1024.00;
                    string downloadmsg = string.Format(downloaded, size.ToString("0.00"), localPath);
                    ConsoleWriter.ConsoleWrite(downloadmsg, 0, line, logger, true);

                }
                catch (Exception e)
                {
                    retry++;
                    string failed = string.Format("Failed to Download File {0}: {1} .. Retrying", localPath, e.Message);
                    ConsoleWriter.ConsoleWrite(failed, 0, line, logger, true);
                }
                finally
                {
                    if (responseStream != null)
                    {
                        responseStream.Close();
                        responseStream.Dispose();
                    }
                    if (localStream != null)
                    {
                        localStream.Close();
                        localStream.Dispose();
                    }
                    if (request != null)
                        request.Abort();
                    if (response != null)
                        response.Close();
                }
            }
            // After RetryCount failed tries the partial file is deleted and false is returned.
            if (retryDownload )
            {
                string message = string.Format("Failed to Download File {0}", localPath);
                ConsoleWriter.ConsoleWrite(message, 0, line, logger, true);
                if (File.Exists(localPath))
                    File.Delete(localPath);
                return false;
            }
            else
                return true;
        }

        private bool ValidateServerCertificate(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// The format string is 41 characters long, so the bar is 84 - 41 - 11 = 32 cells wide; at
        /// half progress it draws 16 "=" and 16 spaces.
        /// </summary>
        private void DrawTextProgressBar(double progress, double total, string percentage, string speed)
        {
            double size = total / 1024.00 / 1024.00;
            string message = "Downloading [{0}{1}]{2}% of {3} MB at {4}";
            int consoleWidth = 84 - message.Length - 11;
            int totalProgress = (int)((progress * consoleWidth) / total);
            int totalEmptyProg = consoleWidth - totalProgress;
            string result = string.Format(message, new string('=', totalProgress), new string(' ', totalEmptyProg), percentage, size.ToString("00.00"), speed);
            // A null logger keeps progress redraws out of the log file.
            ConsoleWriter.ConsoleWrite(result, 0, line, null, true);
        }

        /// <summary>
        /// Creates a web request based on the URL provide.
        /// </summary>
        private HttpWebRequest CreateWebRequest(string url, bool addAccept)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.MediaType = "html";
            request.Accept = @"text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8" + "\r\n";
            // Compressed encodings are requested only for downloads; since no automatic
            // decompression is set, the bytes are saved exactly as the server sends them.
            if(addAccept)
                request.Headers.Add("Accept-Encoding", "gzip, x-gzip, deflate, x-bzip2");
            request.UserAgent = @"Mozilla/5.0 (Windows NT 6.1; WOW64; rv:17.0) Gecko/20100101 Firefox/17.0" + "\r\n";
            request.Timeout = CmDownloadConst.TimeOut;
            request.KeepAlive = false;
            request.UnsafeAuthenticatedConnectionSharing = true;
            request.MaximumAutomaticRedirections = 7;
            // With no proxy, keep-alive off and the timeout constant used for both the request and
            // its service point, each call opens a fresh direct connection.
            request.Proxy = null;
            request.ProtocolVersion = HttpVersion.Version11;
            request.ServicePoint.ConnectionLeaseTimeout = CmDownloadConst.TimeOut;
            request.ServicePoint.MaxIdleTime = CmDownloadConst.TimeOut;
            return request;
        }

        private void WebClientDownloadProgressChanged(double read, double size, int perc)
        {
            double readKb = read / 1024.00;
            var timeSpan = sw.Elapsed;
            // Speed is KB per second averaged over the stopwatch's whole running time.
            double speedkb = readKb / timeSpan.TotalSeconds;
            string speed = speedkb.ToString("0.00") + "kb/s";
            DrawTextProgressBar(read, size, perc.ToString(), speed);
        }

    }
}
