/*
 * Adds a process-wide certificate check for web requests: a server certificate with any policy
 * error is rejected and a warning printed, and one with none is accepted.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace DtwsDownloader
{
    public static class Util
    {
        public static void SetCertificatePolicy()
        {
            // Uses +=, so each call adds the handler once more.
            ServicePointManager.ServerCertificateValidationCallback += RemoteCertificateValidate;
        }

        private static bool RemoteCertificateValidate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            if (error != SslPolicyErrors.None)
            {
                Console.WriteLine("Warning, certificate rejected");
                return false;
            }
            return true;
        }
    }
}
