#!/usr/bin/env bash
# Makes the key material the customer's side and the WELTADOR Cloud stand-in (stubs/CloudStandIn) need here:
#  - the customer's key pair in the key container KEY_CONTAINER (Mono's user and machine key stores), its
#    certificate (CN=SYSTEM_ID, public part) as KEYS_DIR/SYSTEM_ID.cer: the system certificate the Cloud hands out;
#  - the ITAS certificate (CN=ITAS) with its private key in the machine store (LocalMachine\My; the key in the
#    machine key store under the name Mono's store looks for and under the thumbprint, the container
#    EncryptionUtils.GetITASCertificate names), made once and kept; its public part as KEYS_DIR/itas.cer.
# The Cloud stand-in gets KEYS_DIR only: public parts. Needs openssl and Mono's csharp (mono-complete).
# Usage: stubs/make-cloud-keys.sh [SYSTEM_ID=DEMO] [KEY_CONTAINER=WeltadorUplinkKey] [KEYS_DIR=/tmp/weltador-cloud-keys]
set -e
SYSTEM_ID="${1:-DEMO}"
KEY_CONTAINER="${2:-WeltadorUplinkKey}"
KEYS_DIR="${3:-/tmp/weltador-cloud-keys}"
mkdir -p "$KEYS_DIR"
KEYS_DIR="$(cd "$KEYS_DIR" && pwd)"
WORK="$(mktemp -d)"
trap 'rm -rf "$WORK"' EXIT
cd "$WORK"
for name in customer itas; do
    cn="$SYSTEM_ID"; [ "$name" = itas ] && cn=ITAS
    openssl req -x509 -newkey rsa:2048 -nodes -keyout "$name.key" -out "$name.pem" -days 3650 -subj "/CN=$cn" 2>/dev/null
    openssl pkcs12 -export -in "$name.pem" -inkey "$name.key" -out "$name.pfx" -passout pass:key \
        -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
done
cat > keys.cs <<EOF
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
var customer = new X509Certificate2("customer.pfx", "key", X509KeyStorageFlags.Exportable);
var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
store.Open(OpenFlags.ReadWrite);
X509Certificate2 itas = null;
foreach (X509Certificate2 c in store.Certificates.Find(X509FindType.FindBySubjectName, "ITAS", false)) {
    // kept when its private key sits in the machine key store under its thumbprint too
    RSACryptoServiceProvider kept = null;
    try { kept = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = c.Thumbprint, Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseExistingKey }); } catch (CryptographicException) { }
    if (itas == null && c.HasPrivateKey && kept != null && kept.ToXmlString(false) == c.PublicKey.Key.ToXmlString(false)) itas = c; else store.Remove(c);
}
var keys = new List<Tuple<X509Certificate2, string>> { Tuple.Create(customer, "$KEY_CONTAINER") };
if (itas == null) {
    itas = new X509Certificate2("itas.pfx", "key", X509KeyStorageFlags.Exportable);
    keys.Add(Tuple.Create(itas, itas.Thumbprint));
    // Mono's store finds a certificate's key under the hex of its Mono.Security hash
    keys.Add(Tuple.Create(itas, BitConverter.ToString(new Mono.Security.X509.X509Certificate(itas.RawData).Hash).Replace("-", "")));
    store.Add(new X509Certificate2(itas.RawData));
}
store.Close();
foreach (var key in keys) {
    RSAParameters parameters = ((RSA)key.Item1.PrivateKey).ExportParameters(true);
    foreach (var flags in new[] { CspProviderFlags.NoFlags, CspProviderFlags.UseMachineKeyStore }) {
        var old = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = key.Item2, Flags = flags });
        old.PersistKeyInCsp = false; old.Clear(); // removes the key kept there before
        var csp = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = key.Item2, Flags = flags });
        csp.ImportParameters(parameters);
        csp.PersistKeyInCsp = true; // Mono saves the key it holds now
    }
}
File.WriteAllBytes("$KEYS_DIR/$SYSTEM_ID.cer", customer.RawData);
File.WriteAllBytes("$KEYS_DIR/itas.cer", itas.RawData);
Console.WriteLine("key container $KEY_CONTAINER, system certificate $KEYS_DIR/$SYSTEM_ID.cer, ITAS " + itas.Thumbprint + " (LocalMachine/My), $KEYS_DIR/itas.cer");
EOF
csharp -r:Mono.Security keys.cs 2>&1 | grep -v "warning CS"
