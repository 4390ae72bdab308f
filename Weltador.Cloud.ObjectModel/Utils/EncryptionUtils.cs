namespace Weltador.Cloud.Utils
{
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    public static class EncryptionUtils
    {
        private const string ITAS_SUBJECT = "ITAS";

        public static class Asymetric
        {
            /// <summary>
            /// Decrypts (RSA OAEP) with the key pair persisted in the machine key store under the given container name.
            /// </summary>
            public static byte[] Decrypt(string keyContainerName, byte[] data)
            {
                CspParameters cspParameters = new CspParameters();
                cspParameters.KeyContainerName = keyContainerName;
                // The key container is in the machine store, so it is shared by all accounts on
                // the machine rather than one user's profile.
                cspParameters.Flags = CspProviderFlags.UseMachineKeyStore;
                // Without UseExistingKey, a missing container gets a new key pair, and decryption
                // then fails with CryptographicException.
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cspParameters))
                {
                    // true selects OAEP padding, so data padded with PKCS#1 v1.5 will not decrypt.
                    return rsa.Decrypt(data, true);
                }
            }

            public static byte[] Decrypt(string keyContainerName, string base64Data)
            {
                // Invalid Base64 raises FormatException before any key is opened.
                return Decrypt(keyContainerName, Convert.FromBase64String(base64Data));
            }
        }

        /// <summary>
        /// The ITAS certificate (subject ITAS, with its private key) from the local machine's personal store, null when absent.
        /// </summary>
        public static X509Certificate2 GetITASCertificate()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // validOnly false also returns expired or untrusted certificates; the first one
                // holding a private key wins.
                foreach (X509Certificate2 certificate in store.Certificates.Find(X509FindType.FindBySubjectName, ITAS_SUBJECT, false))
                {
                    if (certificate.HasPrivateKey)
                    {
                        return certificate;
                    }
                }
                return null;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
