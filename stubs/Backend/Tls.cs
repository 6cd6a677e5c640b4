// Backend stand-in: HTTPS for the app's hosts. The app reaches the servers through https_proxy,
// which asks this port to CONNECT to a host; the request is answered, then the connection is read
// as TLS with a certificate made here for those hosts (its PEM is written where --pem says, for
// the app's SSL_CERT_FILE) and served as any other request. Anything but a CONNECT is closed.
using System;
using System.Buffers;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace Backend
{
    static class Tls
    {
        static readonly string[] Hosts = { "api.example", "legacy.example", "receipts.example" };

        public static void Use(KestrelServerOptions kestrel, string pemPath)
        {
            var request = new CertificateRequest("CN=DraviMex backend stand-in", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            foreach (var host in Hosts)
            {
                names.AddDnsName(host);
            }
            request.CertificateExtensions.Add(names.Build());
            var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            File.WriteAllText(pemPath, certificate.ExportCertificatePem());
            kestrel.ConfigureEndpointDefaults(listen =>
            {
                listen.Use(next => async connection =>
                {
                    // The proxy's request: "CONNECT host:443 HTTP/1.1", its headers, an empty line.
                    var input = connection.Transport.Input;
                    while (true)
                    {
                        var read = await input.ReadAsync();
                        var head = Encoding.ASCII.GetString(read.Buffer.ToArray());
                        var end = head.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                        if (end >= 0)
                        {
                            input.AdvanceTo(read.Buffer.GetPosition(end + 4));
                            if (!head.StartsWith("CONNECT ", StringComparison.Ordinal))
                            {
                                return;
                            }
                            break;
                        }
                        if (read.IsCompleted)
                        {
                            return;
                        }
                        input.AdvanceTo(read.Buffer.Start, read.Buffer.End);
                    }
                    await connection.Transport.Output.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n"));
                    await next(connection);
                });
                listen.UseHttps(certificate);
            });
        }
    }
}
