/*
 * Holds one application's entry from the update metadata XML, along with static helpers that fetch
 * and check it. IsConnectedToInternet and IsXmlAvailable are checks run first. ParseXml then
 * downloads the document itself, picks the update element whose app_id matches, and builds an
 * instance from its version, description, minversion and internal location and MD5. IsNewer and
 * IsMandatory compare the parsed versions with the running one.
 */
using System;
using Galdalor.ToolUpdater.Utility;
using System.Net.NetworkInformation;
using System.Xml;
using System.Net;

namespace Galdalor.ToolUpdater
{
    class UpdaterXml
    {
        public Version LatestVersion 
        {
            get
            {
                return version;
            }
        }
        public Uri LatestVersionDownloadLocation 
        {
            get
            {
                return toolDownloadLocation;
            }
        }
        public string ServerMD5
        {
            get
            {
                return md5;
            }
        }
        public String ChangesDescription
        {
            get
            {
                return description;
            }
        }
        public Version MinVersion
        {
            get
            {
                return minVersion;
            }
        }

        private Version version;
        private Uri toolDownloadLocation;
        private string md5;
        private string description;
        private Version minVersion;

        internal UpdaterXml(Version version, Uri uri, string md5, string description, Version minVersion)
        {
            this.version = version;
            this.toolDownloadLocation = uri;
            this.md5 = md5;
            this.description = description;
            this.minVersion = minVersion;
        }

        /// <summary>
        /// Any exception gives false, including the WebException that HttpWebRequest throws for
        /// error status codes. The response is disposed after the status check.
        /// </summary>
        internal static bool IsXmlAvailable(Uri uri)
        {
            try
            {
                HttpWebRequest request = CreateWebRequest(uri);
                using (HttpWebResponse response = GetWebResponse(request))
                {
                    return IsResponseOK(response);
                }
            }
            catch
            {
                return false;
            }
        }

        internal static bool IsConnectedToInternet
        {
            get
            {
                // Reports only whether some network interface is up, not whether the server can be
                // reached.
                return NetworkInterface.GetIsNetworkAvailable();
            }
        }

        internal static UpdaterXml ParseXml(Uri uri,string appID)
        {
            // Any failure here is replaced by one ApplicationException with a fixed message, so
            // the inner exception's text is dropped. Examples are a missing element giving a null
            // node, an unparsable version or a non-web URI.
            try
            {
                XmlDocument doc = GetUpdateXmlAsDocumentObject(uri);
                XmlNode node = GetApplicationNodeFromUpdateMetaXml(appID, doc);

                Version latestVersion = GetLatestApplicationVersionFromUpdateMetaXml(node);
                string changeDescription = GetChangeDescriptionFromUpdateMetaXml(node);
                Version minVersion = GetMinimumRequiredVersionFromUpdateMetaXml(node);
                
                // The partner element must exist with location and md5 children and an absolute
                // URI, or parsing fails, though its values are not put into the result.
                XmlNode partnerNode = GetPartnerInfoFromUpdateMetaXml(node);
                Uri partnerDownloadUri = new Uri(partnerNode["location"].InnerText);
                string partnerMD5 = partnerNode["md5"].InnerText;

                XmlNode internalNode = node.SelectSingleNode("internal");
                Uri toolDownloadUri = new Uri(internalNode["location"].InnerText);
                if (!IsWebUri(toolDownloadUri))
                {
                    throw new FormatException("The download location must be an http or https address.");
                }
                string toolMD5 = internalNode["md5"].InnerText;

                return new UpdaterXml(latestVersion,toolDownloadUri,toolMD5,changeDescription,minVersion);
            }
            catch
            {
                throw new ApplicationException("The Update Meta XML is not in desired format ... Cannot continue with update");
            }

        }

        private static bool IsWebUri(Uri uri)
        {
            return uri.IsAbsoluteUri &&
                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private static XmlNode GetPartnerInfoFromUpdateMetaXml(XmlNode node)
        {
            XmlNode partnerNode = node.SelectSingleNode("partner");
            return partnerNode;
        }

        private static Version GetMinimumRequiredVersionFromUpdateMetaXml(XmlNode node)
        {
            Version minVersion = Version.Parse(node["minversion"].InnerText);
            return minVersion;
        }

        private static  string GetChangeDescriptionFromUpdateMetaXml(XmlNode node)
        {
            string changeDescription = node["description"].InnerText;
            return changeDescription;
        }

        private static Version GetLatestApplicationVersionFromUpdateMetaXml(XmlNode node)
        {
            Version latestVersion = Version.Parse(node["version"].InnerText);
            return latestVersion;
        }

        private static XmlNode GetApplicationNodeFromUpdateMetaXml(string appID, XmlDocument doc)
        {
            // Selects the first update element anywhere in the document whose app_id child text
            // equals appID. No match returns null, which makes the later element lookups throw.
            XmlNode node = doc.SelectSingleNode(@"//update[app_id=""" + appID + @"""]");
            return node;
        }

        private static XmlDocument GetUpdateXmlAsDocumentObject(Uri uri)
        {
            XmlDocument doc = new XmlDocument();
            XmlReaderSettings settings = new XmlReaderSettings();
            // With DTDs prohibited, a document containing a DOCTYPE throws XmlException on load
            // instead of being processed.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            // XmlReader fetches the absolute URI itself, so this is a download separate from the
            // IsXmlAvailable request.
            using (XmlReader reader = XmlReader.Create(uri.AbsoluteUri, settings))
            {
                doc.Load(reader);
            }
            return doc;
        }

        public bool IsNewer(Version currentVersion)
        {
            return (this.version > currentVersion);
        }

        public bool IsMandatory(Version currentVersion)
        {
            // Mandatory only when both the latest and the minimum version exceed the running one.
            // E.g. running 1.0 with latest 1.5 and minversion 1.2 is mandatory; with minversion
            // 1.0 it is a normal update.
            return this.version>currentVersion && minVersion>currentVersion;
        }

        private static bool IsResponseOK(HttpWebResponse response)
        {
            return response.StatusCode == HttpStatusCode.OK;
        }

        private static HttpWebResponse GetWebResponse(HttpWebRequest request)
        {
            return (HttpWebResponse)request.GetResponse();
        }

        private static HttpWebRequest CreateWebRequest(Uri uri)
        {
            return (HttpWebRequest)WebRequest.Create(uri.AbsoluteUri);
        }

    }
}
