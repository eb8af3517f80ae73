/*
 * Keeps one certificate per port in a static concurrent dictionary that all instances share. Each
 * binding is mirrored as <port>.cer and <port>.pvk files in .mono/httplistener under
 * ApplicationData. The dictionary decides what exists, and the files are written or deleted only
 * when a dictionary add or remove succeeds.
 */
using Mono.Security.Authenticode;

namespace Ozeki
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;


	internal class OzHttpSSLBindingManager_Android : IOzHttpSSLBindingManager
    {
	    private readonly string _path;

        /// <summary>
        /// Keyed by port alone, so endpoints that differ only in IP address share one entry.
        /// </summary>
        static ConcurrentDictionary<int, OzCertificate> _bindings;
        static OzHttpSSLBindingManager_Android()
        {
            _bindings = new ConcurrentDictionary<int, OzCertificate>();
        }

		public OzHttpSSLBindingManager_Android()
		{
			string assemblyDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Combines ApplicationData with ".mono" and "httplistener". The constructor creates
            // the folder if needed, so it exists before any file is written.
            this._path = Path.Combine(assemblyDirectoryPath, ".mono", "httplistener");
            OzFileManager.CreateDirIfNe(this._path);
        }

		public void BindSslCertToIPPort(X509Certificate2 cert, IPEndPoint endPoint)
		{
            // If the port is already bound, TryAdd fails and nothing changes. The old certificate
            // and files stay, so rebinding needs DeleteBindings first.
            if (_bindings.TryAdd(endPoint.Port, new OzCertificate(cert)))
            {
                this.BintSslCertToIpPortFile(cert, endPoint.Port);
            }
        }

		private void BintSslCertToIpPortFile(X509Certificate2 cert, int port)
		{
            string certFile = this.getCertFile(port);
            string pvkFile = this.getPvkFile(port);
            WriteCertificate(certFile, cert.GetRawCertData());
            PrivateKey pkey = new PrivateKey();
            // The cast requires an RSA private key on the certificate.
            pkey.RSA = (RSA)cert.PrivateKey;
            pkey.Save(pvkFile);
        }

		public void DeleteBindings(params IPEndPoint[] ipEndpoints)
		{
            foreach (IPEndPoint ipEndpoint in ipEndpoints)
            {
                OzCertificate oldCert;
                // Files are deleted only for ports that had an entry. Unknown endpoints are
                // skipped without error.
                if (_bindings.TryRemove(ipEndpoint.Port, out oldCert))
                {
                    OzFileManager.DeleteFile(this.getCertFile(ipEndpoint.Port));
                    OzFileManager.DeleteFile(this.getPvkFile(ipEndpoint.Port));
                }
            }
        }

		public OzSSLBindingInformation ListBindingByEndpoint(IPEndPoint ipPort)
		{
            // Searches the list built by ListBindings and matches on port only. It returns null
            // when no binding has that port.
            var allBindings = ListBindings().AsQueryable();
            if (allBindings.Any(binding => binding.IpPort.Port == ipPort.Port))
            {
                return allBindings.First(binding => binding.IpPort.Port == ipPort.Port);
            }

            return null;
        }

		public OzCertificate GetBoundCertByPort(int port)
		{
            // The dictionary indexer throws KeyNotFoundException for a port that is not bound.
            return _bindings[port];
        }

		public OzSSLBindingInformation[] ListBindings()
		{
            List<OzSSLBindingInformation> result = new List<OzSSLBindingInformation>();
            foreach (var port in _bindings.Keys)
            {
                result.Add(new OzSSLBindingInformation()
                {
                    IpPort = new IPEndPoint(IPAddress.Any, port),
                    ThumbPrint = _bindings[port].X509Cert.Thumbprint
                });
            }

            return result.ToArray();
        }

		private string getCertFile(int port)
		{
            return Path.Combine(_path, $"{port}.cer");
        }

		private string getPvkFile(int port)
		{
            return Path.Combine(_path, $"{port}.pvk");
        }

		static void WriteCertificate(string filename, byte[] rawcert)
		{
            // FileMode.Create overwrites an existing certificate file for the port.
            using (FileStream output = File.Open(filename, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                output.Write(rawcert, 0, rawcert.Length);
            }
        }
	}
}
