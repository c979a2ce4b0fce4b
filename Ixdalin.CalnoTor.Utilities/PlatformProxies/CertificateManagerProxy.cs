/*
 * Wraps a certificate manager REST API through the base class's HTTPS helpers. Each method appends
 * a resource path under BASE_URL, filling in application, key, certificate, signing request or
 * task identifiers, and parses the returned string with the matching JSON type. The constructors
 * differ only in host and default token; without a token, requests carry no Authorization header.
 * Methods return whatever the parser makes of a null body when the request fails, while the delete
 * methods discard the response entirely.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text.Json;
using Ixdalin.CalnoTor.Utilities.Json;

namespace Ixdalin.CalnoTor.Utilities.PlatformProxies
{
    public class CertificateManagerProxy : BaseServiceProxy
    {
        /// <summary>
        /// Leading slash is stripped by the base class before joining with the host.
        /// </summary>
        private const string BASE_URL = "/certificate-manager/api/v2/";

        public CertificateManagerProxy(ILogging logger)
            : base(logger)
        {
        }

        public CertificateManagerProxy(ILogging logger, AuthorizationToken authorizationToken)
            : base(logger, authorizationToken)
        {
        }

        public CertificateManagerProxy(ILogging logger, System.Uri remoteHost, AuthorizationToken authorizationToken)
            : base(logger, remoteHost, authorizationToken)
        {
        }

        public IList<CertificateApplication> GetApplications()
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, "applications");

            return CertificateApplication.ParseList(GetRemoteHost(url), Logger);
        }

        /// <summary>
        /// For example applicationId "a1" gives
        /// "/certificate-manager/api/v2/applications/a1/certificates"; identifiers are inserted as
        /// given.
        /// </summary>
        public IList<CertificateInformation> GetCertificates(string applicationId)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL,
                string.Format(CultureInfo.InvariantCulture, "applications/{0}/certificates", applicationId));

            return CertificateInformation.ParseList(GetRemoteHost(url), Logger);
        }

        /// <summary>
        /// Posts a two-part form to the same path GetCertificates reads: the certificate bytes as
        /// field "file" with the given file name, and the category as field "category". The reply
        /// is parsed as a certificate list.
        /// </summary>
        public IList<CertificateInformation> AddCertificate(string applicationId, CertificateCategory category, string fileName, byte[] certificateData)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL,
                string.Format(CultureInfo.InvariantCulture, "applications/{0}/certificates", applicationId));

            List<MultipartFormDataInformation> multipartFormDataInformation = new List<MultipartFormDataInformation>()
            {
                new MultipartFormDataInformation("file", fileName, new ByteArrayContent(certificateData ?? System.Array.Empty<byte>())),
                new MultipartFormDataInformation("category", new StringContent(category.ToString().ToLowerInvariant()))
            };

            return CertificateInformation.ParseList(PostMultipartFormDataRemoteHost(url, multipartFormDataInformation), Logger);
        }

        /// <summary>
        /// Fire and forget: a failed delete is only logged by the base class and nothing is
        /// returned.
        /// </summary>
        public void DeleteCertificate(string applicationId, string certificateId)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL,
                string.Format(CultureInfo.InvariantCulture, "applications/{0}/certificates/{1}", applicationId, certificateId));

            DeleteRemoteHost(url);
        }

        #region Certificate Keys

        public IList<KeyInformation> GetKeys(string applicationId)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL,
                string.Format(CultureInfo.InvariantCulture, "applications/{0}/keys", applicationId));

            return KeyInformation.ParseList(GetRemoteHost(url), Logger);
        }

        public void DeleteKey(string applicationId, string keyId)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL,
                string.Format(CultureInfo.InvariantCulture, "applications/{0}/keys/{1}", applicationId, keyId));

            DeleteRemoteHost(url);
        }

        /// <summary>
        /// Returns the raw response text unparsed; the format enum's member name becomes the query
        /// value, for example "file?format=Pem".
        /// </summary>
        public string GetPrivateKeyFile(string applicationId, string keyId, CertificateKeyFileFormat format)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL,
                string.Format(CultureInfo.InvariantCulture, "applications/{0}/keys/{1}/file?format={2}", applicationId, keyId, format.ToString()));

            return GetRemoteHost(url);
        }
        #endregion

        #region Certificate Tasks

        /// <summary>
        /// The task object is serialized with JsonContent, so its public properties and TParam
        /// define the request body.
        /// </summary>
        public CertificateTaskResult CreateTask<TParam>(CertificateTask<TParam> task) where TParam : class
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL, "tasks");

            return CertificateTaskResult.Parse(PostJsonRemoteHost(url, task), Logger);
        }

        public CertificateTaskResult GetTask(string taskId)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL,
                string.Format(CultureInfo.InvariantCulture, "tasks/{0}", taskId));

            return CertificateTaskResult.Parse(GetRemoteHost(url), Logger);
        }
        #endregion

        #region Certificate Signing Requests

        public IList<CertificateCsrResult> GetSigningRequests(string applicationId, string keyId)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL,
                string.Format(CultureInfo.InvariantCulture, "applications/{0}/keys/{1}/certificate-signing-requests", applicationId, keyId));

            return CertificateCsrResult.ParseList(GetRemoteHost(url), Logger);
        }

        /// <summary>
        /// The distinguished name object is posted as the JSON body and the single created request
        /// is parsed from the reply.
        /// </summary>
        public CertificateCsrResult CreateSigningRequest(string applicationId, string keyId, CertificateDistinguishedName subject)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL,
                string.Format(CultureInfo.InvariantCulture, "applications/{0}/keys/{1}/certificate-signing-requests", applicationId, keyId));

            return CertificateCsrResult.Parse(PostJsonRemoteHost(url, subject), Logger);
        }

        public void DeleteSigningRequest(string applicationId, string keyId, string csrId)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL,
                string.Format(CultureInfo.InvariantCulture, "applications/{0}/keys/{1}/certificate-signing-requests/{2}", applicationId, keyId, csrId));

            DeleteRemoteHost(url);
        }

        /// <summary>
        /// Like GetPrivateKeyFile, returns the raw text, or null when the request fails.
        /// </summary>
        public string GetSigningRequestFile(string applicationId, string keyId, string csrId, CertificateKeyFileFormat format)
        {
            string url = string.Format(CultureInfo.InvariantCulture, "{0}{1}", BASE_URL,
                string.Format(CultureInfo.InvariantCulture, "applications/{0}/keys/{1}/certificate-signing-requests/{2}/file?format={3}",
                    applicationId, keyId, csrId, format.ToString()));

            return GetRemoteHost(url);
        }
        #endregion
    }
}
