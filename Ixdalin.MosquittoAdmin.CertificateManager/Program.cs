/*
 * Makes sure the broker has a CA certificate, a server certificate and a server private key,
 * creating them through the local certificate manager service and then exporting the server key
 * for the broker. Main runs four phases in order. First it waits until a leftover CA key file from
 * an unfinished run disappears. Next it loops until all three files exist under
 * LocalCertificateDirectory, each round deleting stale service entries and then creating keys, a
 * locally built self-signed CA certificate and a CA-signed server certificate from a service-made
 * CSR. It then writes the server key as PEM into the data directory, and finally deletes the CA
 * key and the server CSRs from the service. Each phase depends on service-side keys and
 * certificates appearing as local files, which it rechecks every 500 ms.
 */
using Ixdalin.CalnoTor;
using Ixdalin.CalnoTor.Utilities;
using Ixdalin.CalnoTor.Utilities.Json;
using Ixdalin.CalnoTor.Utilities.PlatformProxies;
using Ixdalin.MosquittoAdmin.MosquittoAdminLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Formats.Asn1;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace Ixdalin.MosquittoAdmin.CertificateManager
{
    /// <summary>
    /// All members are static. CertificateSubject is shared mutable state: its commonName is
    /// overwritten with the host name before the CA certificate, the CSR and the server
    /// certificate's issuer name are built from it.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Scope requested for every authorization token used against the certificate manager
        /// service.
        /// </summary>
        protected const string CertificateManagerAuthorizationScope = "certificatemanager.all.rw";
        /// <summary>
        /// Passed unchanged as the validity argument of each token request, so a fresh token is
        /// fetched for every loop round instead of reusing one.
        /// </summary>
        protected const int CertificateManagerTokenValidity = 1;

        /// <summary>
        /// Looked up first in the data directory, then in the binary directory as a fallback.
        /// </summary>
        private const string Log4NETConfig = @"log4netLin.config";
        /// <summary>
        /// Application id under which every key, certificate and signing request is created, listed
        /// and deleted in the service.
        /// </summary>
        private const string CertificateApplicationId = @"ixdalin-mqtt-broker";
        /// <summary>
        /// Appended to the server key name to form the directory where the CSR file is expected,
        /// e.g. "mqttbroker_server_private.key_csr".
        /// </summary>
        private const string CsrDirectoryPostfix = @"_csr";
        /// <summary>
        /// Each of these names serves both as the entry name in the service and as the local file
        /// name that the existence checks look for.
        /// </summary>
        private const string CaKeyName = @"mqttbroker_ca.key";
        private const string CaCertificateName = @"mqttbroker_ca.crt";
        private const string ServerKeyName = @"mqttbroker_server_private.key";
        private const string ServerCertificateName = @"mqttbroker_server.crt";

        /// <summary>
        /// RSA modulus size in bits for both the CA key and the server key.
        /// </summary>
        private const int KeyLength = 3072;
        /// <summary>
        /// Years, used with AddYears: both certificates are valid from generation time for 50
        /// years.
        /// </summary>
        private const int CertificateValidity = 50;

        /// <summary>
        /// Files of an earlier layout in the data directory, removed at every start.
        /// </summary>
        private static readonly IReadOnlyCollection<string> OldCertificatesAndKeys = new List<string>() { @"ca.crt", @"server.crt", @"server.key" }.AsReadOnly();
        /// <summary>
        /// Root of the local mirror of the service's entries: CA certificates in "ca", own
        /// certificates in "own/certs", private keys in "own/private".
        /// </summary>
        private static readonly string LocalCertificateDirectory = Path.Combine(MosquittoEnvironment.DataDirectory, @"package-certificates", @"calnotor-ixdalin-st-mqttbroker", @"ixdalin-mqtt-broker");
        private static readonly string CaCertificateDirectory = Path.Combine(LocalCertificateDirectory, @"ca");
        private static readonly string OwnCertificateDirectory = Path.Combine(LocalCertificateDirectory, @"own", @"certs");
        private static readonly string OwnKeyDirectory = Path.Combine(LocalCertificateDirectory, @"own", @"private");
        /// <summary>
        /// commonName is left unset here and filled from the host name once system info is
        /// available; if that info never arrives, no common name is set.
        /// </summary>
        private static readonly CertificateDistinguishedName CertificateSubject = new CertificateDistinguishedName(
            @"NL", @"NB", @"Exampletown", @"Example Company", @"Example Department", null, @"Example Street 1", @"0000 AA");

        private static void Main(string[] args)
        {
            // The data directory copy of the logging configuration wins over the one shipped with
            // the binaries.
            string logConfigPath = Path.Combine(MosquittoEnvironment.DataDirectory, Log4NETConfig);
            if (!File.Exists(logConfigPath))
            {
                logConfigPath = Path.Combine(MosquittoEnvironment.SnapBinaryDirectory, Log4NETConfig);
            }
            // The logger lives for the whole run and is disposed before Environment.Exit.
            using (UdpLogger logger = new UdpLogger(MosquittoEnvironment.CertificateManagerName, logConfigPath, MosquittoEnvironment.DataDirectory))
            {
                // Every service proxy talks to services on the local host over HTTPS.
                Uri baseAddress = new Uri("https://localhost/");

                // Remove files that are not used by the component
                foreach (string oldCertificateOrKey in OldCertificatesAndKeys)
                {
                    // File.Delete does not throw when the file is absent, so repeated starts are
                    // harmless.
                    File.Delete(Path.Combine(MosquittoEnvironment.DataDirectory, oldCertificateOrKey));
                }

                // A local CA key file here means an earlier run stopped before its final cleanup.
                // The loop keeps asking the service to delete that key until the file vanishes,
                // and never ends if the file stays.
                while (File.Exists(Path.Combine(OwnKeyDirectory, CaKeyName)))
                {
                    // A new token and proxy are made each round, so a short-lived token never goes
                    // stale inside the loop.
                    AuthorizationToken authorizationToken = GetAuthorizationToken();
                    CertificateManagerProxy proxy = new(logger, baseAddress, authorizationToken);
                    IList<KeyInformation> keys = proxy.GetKeys(CertificateApplicationId);

                    if (keys != null)
                    {
                        // Names are matched ordinally and exactly; FirstOrDefault takes the first
                        // match if the service lists duplicates.
                        KeyInformation? oldCaKey = keys.Where(ki => string.Equals(ki.name, CaKeyName, StringComparison.Ordinal)).FirstOrDefault();
                        if (oldCaKey != null)
                        {
                            // Try to remove the CA key from a generation process that did not complete
                            logger.LogInfo(@"Removing previous CA generation key");
                            proxy.DeleteKey(CertificateApplicationId, oldCaKey.id);
                        }
                    }

                    Thread.Sleep(500);
                }

                // Runs until the CA certificate, server certificate and server key all exist
                // locally; a failed round just sleeps and starts over from cleanup.
                while (!File.Exists(Path.Combine(CaCertificateDirectory, CaCertificateName)) ||
                    !File.Exists(Path.Combine(OwnCertificateDirectory, ServerCertificateName)) ||
                    !File.Exists(Path.Combine(OwnKeyDirectory, ServerKeyName)))
                {
                    logger.LogWarning(@"Not all required certificates and keys are present");

                    AuthorizationToken authorizationToken = GetAuthorizationToken();
                    CertificateManagerProxy proxy = new(logger, baseAddress, authorizationToken);

                    // When system info is null, the subject keeps whatever common name it had and
                    // no certificates are removed this round, although keys still are.
                    SystemInfo systemInfo = new SystemServiceProxy(logger, baseAddress).GetSystemInfo();
                    if (systemInfo != null)
                    {
                        // Use actual device related information
                        CertificateSubject.commonName = systemInfo.hostname;

                        // Both leftover certificates are removed when found, whichever local file
                        // is missing, so the following steps can recreate them under the same
                        // names.
                        IList<CertificateInformation> certificates = proxy.GetCertificates(CertificateApplicationId);
                        if (certificates != null)
                        {
                            CertificateInformation? oldCaCertificate = certificates.Where(ci => string.Equals(ci.name, CaCertificateName, StringComparison.Ordinal)).FirstOrDefault();
                            if (oldCaCertificate != null)
                            {
                                // Try to remove any certificate from a generation process that did not complete
                                logger.LogWarning(@"Removing CA certificate");
                                proxy.DeleteCertificate(CertificateApplicationId, oldCaCertificate.id);
                            }
                            oldCaCertificate = certificates.Where(ci => string.Equals(ci.name, ServerCertificateName, StringComparison.Ordinal)).FirstOrDefault();
                            if (oldCaCertificate != null)
                            {
                                // Try to remove any certificate from a generation process that did not complete
                                logger.LogWarning(@"Removing server certificate");
                                proxy.DeleteCertificate(CertificateApplicationId, oldCaCertificate.id);
                            }
                        }
                    }

                    // Keys are cleaned up regardless of the system info result, so a CA or server
                    // key from a half-finished round is regenerated instead of reused.
                    IList<KeyInformation> keys = proxy.GetKeys(CertificateApplicationId);
                    if (keys != null)
                    {
                        KeyInformation? oldCaKey = keys.Where(ki => string.Equals(ki.name, CaKeyName, StringComparison.Ordinal)).FirstOrDefault();
                        if (oldCaKey != null)
                        {
                            // Try to remove the CA key from a generation process that did not complete
                            logger.LogWarning(@"Removing CA key");
                            proxy.DeleteKey(CertificateApplicationId, oldCaKey.id);
                        }
                        oldCaKey = keys.Where(ki => string.Equals(ki.name, ServerKeyName, StringComparison.Ordinal)).FirstOrDefault();
                        if (oldCaKey != null)
                        {
                            // Try to remove the server key from a generation process that did not complete
                            logger.LogWarning(@"Removing server key");
                            proxy.DeleteKey(CertificateApplicationId, oldCaKey.id);
                        }
                    }
                    // result chains the steps of this round: once one fails, the later creation
                    // steps are skipped and the round ends with the pause.
                    bool result = true;

                    if (result)
                    {
                        // The CA pair is only created when the local CA certificate file is
                        // missing.
                        if (!File.Exists(Path.Combine(CaCertificateDirectory, CaCertificateName)))
                        {
                            // Create new CA key and certificate
                            logger.LogInfo(@"Create new CA certificate");

                            // Create CA key
                            result = CreateKey(logger, proxy, new CertificateKeyGenParameters(
                                CertificateApplicationId, KeyLength, CaKeyName, @"RSA", false));

                            // Create CA certificate
                            string caKeySystemPath = Path.Combine(OwnKeyDirectory, CaKeyName);
                            // The CA certificate is built locally from the private key file, so
                            // the key must have been mirrored to disk by the time the task reports
                            // success.
                            if (result && File.Exists(caKeySystemPath))
                            {
                                // Disposed once its DER bytes have been wrapped as PEM and
                                // uploaded.
                                using (X509Certificate2 caCertificate = CreateCaCertificate(logger, caKeySystemPath))
                                {
                                    if (caCertificate != null)
                                    {
                                        string certificatePem = CreatePem(@"CERTIFICATE", caCertificate.RawData);

                                        logger.LogDebug("Uploading CA certificate to certificate store");
                                        // The upload counts as failed when the service returns
                                        // null or an empty list.
                                        IList<CertificateInformation> addCaCertificateResult = proxy.AddCertificate(
                                            CertificateApplicationId, CertificateCategory.CA, CaCertificateName, Encoding.UTF8.GetBytes(certificatePem));
                                        if (addCaCertificateResult == null || addCaCertificateResult.Count == 0)
                                        {
                                            logger.LogError(@"Adding CA certificate to the certificate store failed");
                                            result = false;
                                        }
                                    }
                                    else
                                    {
                                        logger.LogError(@"Generating CA certificate failed");
                                        result = false;
                                    }
                                }
                            }
                            else
                            {
                                logger.LogError(@"Generating key for CA certificate failed");
                                result = false;
                            }
                        }

                        // The server key is created only when the CA step succeeded or was not
                        // needed, and only when no server key file exists yet.
                        if (result && !File.Exists(Path.Combine(OwnKeyDirectory, ServerKeyName)))
                        {
                            // Create new server key
                            logger.LogInfo(@"Create new server key");

                            // Create server key
                            result = CreateKey(logger, proxy, new CertificateKeyGenParameters(
                                CertificateApplicationId, KeyLength, ServerKeyName, @"RSA", false));
                        }
                    }

                    // Sits outside the result block but still needs result, so it runs only when
                    // every earlier step in this round succeeded.
                    if (result && !File.Exists(Path.Combine(OwnCertificateDirectory, ServerCertificateName)))
                    {
                        // Create new server certificate
                        logger.LogInfo(@"Create new server certificate");

                        // Create a certificate signing request (CSR) for the server certificate
                        logger.LogDebug(@"Create certificate signing request for server certificate");
                        // Keys are listed again because the server key may have been created
                        // moments ago in this same round.
                        keys = proxy.GetKeys(CertificateApplicationId);
                        if (keys != null)
                        {
                            KeyInformation? serverKeyInformation = keys.Where(ki => string.Equals(ki.name, ServerKeyName, StringComparison.Ordinal)).FirstOrDefault();
                            // The service builds the CSR for the server key with
                            // CertificateSubject, which at this point carries the host name as its
                            // common name.
                            CertificateCsrResult csrResult = proxy.CreateSigningRequest(CertificateApplicationId, serverKeyInformation.id, CertificateSubject);

                            // Create the server certificate using the CSR
                            if (csrResult != null)
                            {
                                // The CSR file is expected under OwnKeyDirectory in "<server key
                                // name>_csr/<csr name>", e.g.
                                // "mqttbroker_server_private.key_csr/<csr name>".
                                string csrSystemPath = Path.Combine(Path.Combine(OwnKeyDirectory, ServerKeyName + CsrDirectoryPostfix), csrResult.name);
                                // The server certificate is signed with the CA private key read
                                // from its local file.
                                using (X509Certificate2 serverCertificate = CreateServerCertificate(logger,
                                    Path.Combine(OwnKeyDirectory, CaKeyName), Path.Combine(CaCertificateDirectory, CaCertificateName), csrSystemPath))
                                {
                                    if (serverCertificate != null)
                                    {
                                        string certificatePem = CreatePem(@"CERTIFICATE", serverCertificate.RawData);

                                        logger.LogDebug("Uploading server certificate to certificate store");
                                        // Uploaded in the OWN category; a null or empty reply
                                        // counts as failure, like the CA upload.
                                        IList<CertificateInformation> addServerCertificateResult = proxy.AddCertificate(
                                            CertificateApplicationId, CertificateCategory.OWN, ServerCertificateName, Encoding.UTF8.GetBytes(certificatePem));
                                        if (addServerCertificateResult == null || addServerCertificateResult.Count == 0)
                                        {
                                            logger.LogError(@"Adding server certificate to the certificate store failed");
                                            result = false;
                                        }
                                    }
                                    else
                                    {
                                        logger.LogError(@"Generating server certificate failed");
                                        result = false;
                                    }
                                }
                            }
                            else
                            {
                                logger.LogError(@"Creating server signing request for server certificate failed.");
                                result = false;
                            }
                        }
                    }

                    // Pause before the file checks are repeated.
                    Thread.Sleep(500);
                }

                // Declared outside the loop so the cleanup after it can reuse the last proxy and
                // key list.
                CertificateManagerProxy? proxyInstance = null;
                IList<KeyInformation>? finalKeys = null;
                bool allDone = false;

                // Repeats until the server key has been written to the data directory and read
                // back unchanged.
                while (!allDone)
                {
                    {
                        AuthorizationToken authorizationToken = GetAuthorizationToken();
                        proxyInstance = new(logger, baseAddress, authorizationToken);
                        // The block limits the token to this round; a new token and proxy replace
                        // the previous ones each time.
                        finalKeys = proxyInstance.GetKeys(CertificateApplicationId);
                    }

                    if (finalKeys != null)
                    {
                        KeyInformation? serverKeyInformation = finalKeys.Where(ki => string.Equals(ki.name, ServerKeyName, StringComparison.Ordinal)).FirstOrDefault();
                        if (serverKeyInformation != null)
                        {
                            // The service returns the private key as PEM text, which becomes the
                            // server key file in the data directory.
                            string keyPem = proxyInstance.GetPrivateKeyFile(
                                CertificateApplicationId, serverKeyInformation.id, CertificateKeyFileFormat.PEM);
                            string serverKeyPath = Path.Combine(MosquittoEnvironment.DataDirectory, ServerKeyName);
                            File.WriteAllText(serverKeyPath, keyPem);

                            // Restricts the key file to owner read and write; WaitForExit makes
                            // sure the mode change is done before the read-back.
                            Process.Start(@"chmod", new string[] { @"600", serverKeyPath }).WaitForExit();

                            // The content written is compared ordinally with the key text; any
                            // difference repeats the whole export.
                            string writtenFileContents = File.ReadAllText(serverKeyPath);
                            allDone = string.Equals(keyPem, writtenFileContents, StringComparison.Ordinal);
                        }
                    }

                    // The pause also runs after success, adding 500 ms before cleanup.
                    Thread.Sleep(500);
                }

                // finalKeys comes from the round that set allDone, which required it to be
                // non-null.
                KeyInformation? caKey = finalKeys.Where(ki => string.Equals(ki.name, CaKeyName, StringComparison.Ordinal)).FirstOrDefault();
                KeyInformation? serverKey = finalKeys.Where(ki => string.Equals(ki.name, ServerKeyName, StringComparison.Ordinal)).FirstOrDefault();

                // Clean up unused keys, certificates and signing requests
                if (caKey != null)
                {
                    // The CA private key is deleted from the service once the server certificate
                    // exists, so only the certificates remain; its local file vanishing is what
                    // the first loop waits for on the next run.
                    logger.LogInfo(@"Removing CA generation key");
                    proxyInstance.DeleteKey(CertificateApplicationId, caKey.id);
                }

                if (serverKey != null)
                {
                    // Every signing request still attached to the server key is deleted, since the
                    // CSR is no longer needed once the certificate exists.
                    IList<CertificateCsrResult> signingRequests = proxyInstance.GetSigningRequests(CertificateApplicationId, serverKey.id);
                    if (signingRequests != null)
                    {
                        foreach (CertificateCsrResult signingRequest in signingRequests)
                        {
                            logger.LogInfo(@"Removing signing request {0}", signingRequest.name);
                            proxyInstance.DeleteSigningRequest(CertificateApplicationId, serverKey.id, signingRequest.id);
                        }
                    }
                }
            }

            // Exits with code 0 whatever the cleanup calls returned.
            Environment.Exit(0);
        }

        /// <summary>
        /// Blocks until the authorization service returns a token, retrying every 500 ms with no
        /// limit. The sleep comes before each attempt, so every call takes at least half a second.
        /// No logger is passed to that proxy.
        /// </summary>
        private static AuthorizationToken GetAuthorizationToken()
        {
            AuthorizationToken authorizationToken = null;
            while (authorizationToken == null)
            {
                Thread.Sleep(500);
                authorizationToken = new AuthorizationServiceProxy(null, MosquittoEnvironment.SnapSystemDataDirectory).GetAuthorizationToken(
                    MosquittoEnvironment.ApplicationServiceName, CertificateManagerTokenValidity, CertificateManagerAuthorizationScope);
            }
            return authorizationToken;
        }

        /// <summary>
        /// Submits a key generation task and polls it every 500 ms while it is created or
        /// executing. It returns true only when the final state is finished. A null reply, either
        /// on creation or while polling, or any other final state, is logged and yields false.
        /// </summary>
        private static bool CreateKey(ILogging logger, CertificateManagerProxy proxy, CertificateKeyGenParameters parameters)
        {
            bool result = false;
            CertificateTaskResult taskResult = proxy.CreateTask(new CertificateTask<CertificateKeyGenParameters>(
                CertificateTaskType.KeyGen, parameters));
            logger.LogDebug(@"Created key generation task {0}", taskResult != null ? taskResult.id : @"<nil>");
            while (taskResult != null && (taskResult.state == CertificateTaskState.TASK_CREATED || taskResult.state == CertificateTaskState.TASK_EXECUTING))
            {
                logger.LogDebug(@"Key generation task: state = {0}, progress = {1}, eta = {2}", taskResult.state, taskResult.progress, taskResult.eta);
                Thread.Sleep(500);
                taskResult = proxy.GetTask(taskResult.id);
            }
            if (taskResult != null)
            {
                if (taskResult.state == CertificateTaskState.TASK_FINISHED)
                {
                    result = true;
                }
                else
                {
                    logger.LogWarning(@"Final key generation result: {0}", taskResult.state);
                }
            }
            else
            {
                logger.LogWarning(@"No result for key generationn task");
            }
            return result;
        }

        /// <summary>
        /// Loads the CA private key from its PEM file and builds a self-signed certificate whose
        /// subject comes from CertificateSubject, signed with SHA-512 and PKCS#1 v1.5 padding and
        /// valid from now for CertificateValidity years. Exceptions from reading or signing are not
        /// caught here.
        /// </summary>
        private static X509Certificate2? CreateCaCertificate(ILogging logger, string keyPath)
        {
            X509Certificate2? result = null;
            using (RSA rsaKey = RSA.Create())
            {
                ReadKeyFile(logger, keyPath, rsaKey);

                CertificateRequest request = new(
                    new X500DistinguishedName(CertificateSubject.ToEncodedString(), X500DistinguishedNameFlags.UseSemicolons),
                    rsaKey,
                    HashAlgorithmName.SHA512,
                    RSASignaturePadding.Pkcs1);
                // The key usage extension allows certificate signing and is marked critical.
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));

                logger.LogDebug(@"Creating self signed CA certificate");
                // DateTime.Now is local time; CreateSelfSigned stores it as UTC in the
                // certificate.
                result = request.CreateSelfSigned(DateTime.Now, DateTime.Now.AddYears(CertificateValidity));
            }
            return result;
        }

        /// <summary>
        /// Parses the CSR, then issues a certificate for its public key and extensions, signed with
        /// the CA key. Returns null when the CSR could not be parsed or the CA key file is absent.
        /// </summary>
        private static X509Certificate2? CreateServerCertificate(ILogging logger, string caKeyPath, string caCertificatePath, string serverCsrPath)
        {
            X509Certificate2? result = null;
            CertificateRequest? request = ReadCsrFile(logger, serverCsrPath);
            if (request != null && File.Exists(caKeyPath))
            {
                logger.LogDebug(@"Creating server certificate");

                // Used as the issuer name: it is rebuilt from CertificateSubject, so it matches
                // the CA certificate's subject as long as commonName is the same as when the CA
                // certificate was made.
                X500DistinguishedName requestSubject = new X500DistinguishedName(CertificateSubject.ToEncodedString(), X500DistinguishedNameFlags.UseSemicolons);
                using (RSA caKey = RSA.Create())
                {
                    ReadKeyFile(logger, caKeyPath, caKey);

                    X509SignatureGenerator generator = X509SignatureGenerator.CreateForRSA(caKey, RSASignaturePadding.Pkcs1);
                    // A 20-byte random serial number.
                    byte[] serial = new byte[20];
                    using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                    {
                        rng.GetBytes(serial);
                        // The hash used for this signature is the one set on the request by
                        // ReadCsrFile, not the hash named in the CSR.
                        result = request.Create(requestSubject, generator, DateTime.Now, DateTime.Now.AddYears(CertificateValidity), serial);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the whole key file and imports it into the given RSA instance; ImportFromPem
        /// throws when the text holds no key or more than one.
        /// </summary>
        private static void ReadKeyFile(ILogging logger, string keyPath, RSA rsa)
        {
            logger.LogDebug(@"Load key file {0}", keyPath);
            string keyFileContent = File.ReadAllText(keyPath);
            // Modern openssl writes keys in PKCS format no matter what: ImportFromPem reads that ("PRIVATE KEY") as it is
            logger.LogDebug(@"Parse the contents of {0}", keyPath);
            rsa.ImportFromPem(keyFileContent.AsSpan());
        }

        /// <summary>
        /// Parses a PEM PKCS#10 CertificationRequest by hand with AsnReader. It accepts only an RSA
        /// PKCS#1 v1.5 signature with SHA-1, SHA-256, SHA-384 or SHA-512, throwing for any other
        /// algorithm, and a version 0 request info without trailing data. It returns null when the
        /// structure does not fit. The signature bits are read but not verified.
        /// </summary>
        private static CertificateRequest? ReadCsrFile(ILogging logger, string csrPath)
        {
            // C5 does not have a certificate's signature algorithm available at the service level, only the hash algorithm
            // However, C5's signature algorithm is not just the hash algorithm, some decoding is necessary to create the CertificateRequest
            CertificateRequest? result = null;
            logger.LogDebug(@"Load CSR file {0}", csrPath);
            string csrFileContent = File.ReadAllText(csrPath);
            // Points just past the header marker; the text up to the footer, line breaks included,
            // is decoded, and Convert.FromBase64String skips that whitespace.
            int base64Begin = csrFileContent.IndexOf(@"-----BEGIN CERTIFICATE REQUEST-----", StringComparison.Ordinal) + @"-----BEGIN CERTIFICATE REQUEST-----".Length;
            int base64End = csrFileContent.IndexOf(@"-----END CERTIFICATE REQUEST-----", StringComparison.Ordinal);
            logger.LogDebug(@"BASE74 decode CSR file {0}", csrPath);
            byte[] csrBytes = Convert.FromBase64String(csrFileContent.Substring(base64Begin, base64End - base64Begin));

            logger.LogDebug(@"Create the certificate signing request");
            // DER is required, so a BER-only encoding fails to parse here.
            AsnReader reader = new(csrBytes, AsnEncodingRules.DER);
            AsnReader certReqInfo = reader.ReadSequence();
            // Nothing may follow the outer CertificationRequest sequence.
            if (!reader.HasData)
            {
                // infoData holds the CertificationRequestInfo: version, subject, public key info
                // and attributes.
                AsnReader infoData = certReqInfo.ReadSequence();

                AsnReader signatureAlgorithm = certReqInfo.ReadSequence();
                // The signature bits are read only to check that they fill whole bytes and that
                // nothing follows.
                certReqInfo.ReadBitString(out int unusedBits);
                if (unusedBits == 0 && !certReqInfo.HasData)
                {
                    string signatureAlgorithmOid = signatureAlgorithm.ReadObjectIdentifier();
                    RSASignaturePadding padding = RSASignaturePadding.Pkcs1;
                    HashAlgorithmName hashAlgorithm;
                    // Maps the standard PKCS#1 RSA signature OIDs to their hash algorithms, e.g.
                    // "1.2.840.113549.1.1.11" to SHA-256.
                    switch (signatureAlgorithmOid)
                    {
                        case @"1.2.840.113549.1.1.5":
                            hashAlgorithm = HashAlgorithmName.SHA1;
                            break;
                        case @"1.2.840.113549.1.1.11":
                            hashAlgorithm = HashAlgorithmName.SHA256;
                            break;
                        case @"1.2.840.113549.1.1.12":
                            hashAlgorithm = HashAlgorithmName.SHA384;
                            break;
                        case @"1.2.840.113549.1.1.13":
                            hashAlgorithm = HashAlgorithmName.SHA512;
                            break;
                        default:
                            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                                "No support for signature algorithm '{0}'", signatureAlgorithmOid));
                    }
                    // An optional NULL parameter is consumed; any other parameter leaves data
                    // behind, and the request is then rejected with a null result.
                    if (signatureAlgorithm.HasData)
                    {
                        signatureAlgorithm.ReadNull();
                    }

                    if (!signatureAlgorithm.HasData)
                    {
                        // Only version 0 (v1) requests are accepted; a non-integer or another
                        // value gives null.
                        if (infoData.TryReadInt32(out int version) && version == 0)
                        {
                            // The subject is taken as its raw encoded Name, keeping the exact RDN
                            // encoding from the CSR.
                            X500DistinguishedName subject = new(infoData.ReadEncodedValue().ToArray());

                            AsnReader subjectPKInfo = infoData.ReadSequence();
                            // The attributes are the context-specific [0] set that follows the
                            // public key info.
                            AsnReader attributes = infoData.ReadSetOf(new Asn1Tag(TagClass.ContextSpecific, 0));

                            if (!infoData.HasData)
                            {
                                AsnReader subjectPublicKeyAlgorithm = subjectPKInfo.ReadSequence();
                                string subjectPublicKeyAlgorithmOid = subjectPublicKeyAlgorithm.ReadObjectIdentifier();
                                byte[] subjectPublicKeyAlgorithmParameters;
                                // When the algorithm parameters are absent, a DER NULL (05 00) is
                                // used so that PublicKey always gets a parameters value.
                                if (subjectPublicKeyAlgorithm.HasData)
                                {
                                    subjectPublicKeyAlgorithmParameters = subjectPublicKeyAlgorithm.ReadEncodedValue().ToArray();
                                }
                                else
                                {
                                    subjectPublicKeyAlgorithmParameters = new byte[] { 0x05, 0x00 };
                                }
                                // The BIT STRING content is the encoded public key itself, e.g.
                                // the RSAPublicKey structure for RSA.
                                byte[] subjectPublicKeyAlgorithmKeyValue = subjectPKInfo.ReadBitString(out unusedBits);

                                if (unusedBits == 0)
                                {
                                    PublicKey publicKey = new PublicKey(
                                        new Oid(subjectPublicKeyAlgorithmOid, null),
                                        new AsnEncodedData(subjectPublicKeyAlgorithmParameters),
                                        new AsnEncodedData(subjectPublicKeyAlgorithmKeyValue));
                                    // The certificate request always uses SHA-512 for signing,
                                    // whatever hash the CSR named.
                                    result = new CertificateRequest(subject, publicKey, HashAlgorithmName.SHA512);

                                    // C5 uses standard .NET attribute encoding, so attribute decoding is also standard .NET
                                    if (attributes.HasData)
                                    {
                                        AsnReader attribute = attributes.ReadSequence();
                                        string attributeOid = attribute.ReadObjectIdentifier();
                                        AsnReader value = attribute.ReadSetOf();
                                        // The attribute must be the PKCS#9 extensionRequest with a
                                        // single value; any other attribute type makes the whole
                                        // result null.
                                        if (!attribute.HasData && attributeOid == @"1.2.840.113549.1.9.14")
                                        {
                                            // Only the first value of the attribute's set is read
                                            // as the Extensions sequence.
                                            AsnReader extensions = value.ReadSequence();
                                            while (extensions.HasData)
                                            {
                                                AsnReader extension = extensions.ReadSequence();
                                                string oidValue = extension.ReadObjectIdentifier();
                                                bool critical = false;
                                                // The critical flag is an optional BOOLEAN that
                                                // defaults to false when absent.
                                                if (extension.PeekTag().HasSameClassAndValue(Asn1Tag.Boolean))
                                                {
                                                    critical = extension.ReadBoolean();
                                                }
                                                byte[] extensionValue = extension.ReadOctetString();

                                                X509Extension rawExtension = new(oidValue, extensionValue, critical);
                                                // When CryptoConfig knows the OID (for example key
                                                // usage), the extension is turned into its typed
                                                // class; otherwise the raw extension is kept.
                                                if (CryptoConfig.CreateFromName(oidValue) is X509Extension typedExtension)
                                                {
                                                    typedExtension.CopyFrom(rawExtension);
                                                    rawExtension = typedExtension;
                                                }

                                                // Copied onto the request so the issued server
                                                // certificate carries the extensions the CSR asked
                                                // for.
                                                result.CertificateExtensions.Add(rawExtension);
                                            }
                                        }
                                        else
                                        {
                                            logger.LogDebug(@"Invalid attribute type {0}", attributeOid);
                                            result = null;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Wraps the DER bytes in base64 between BEGIN and END lines with the given label, using
        /// PemEncoding's 64-character lines.
        /// </summary>
        private static string CreatePem(string type, byte[] rawData)
        {
            return new string(PemEncoding.Write(type.AsSpan(), rawData.AsSpan()));
        }
    }
}
