/*
 * Exercises the Android implementations of the kernel's platform services through their singleton
 * Instance objects, on a DevicePhone shared by the "Phone" test collection. The certificate, image
 * and file-watcher tests work on throwaway files, each in its own directory under the phone's data
 * directory. The log, exception and network tests drive the device or read its output after a
 * mark. Tests that change shared state, namely the SSL binding, the startup logging flag and the
 * file watcher, undo it in finally blocks.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Android.OS;
using Ozeki;
using Ozeki.Droid;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Android services the kernel's loader installs: certificates, keys, images, file
    /// watching, resources, logging and the network's addresses.
    /// </summary>
    [Collection("Phone")]
    public class PlatformTests
    {
        /// <summary>
        /// Shared device handle, given to the constructor by the "Phone" collection; it supplies
        /// DataDir, Mark, Type and WaitFor.
        /// </summary>
        readonly DevicePhone _phone;

        public PlatformTests(DevicePhone phone)
        {
            _phone = phone;
        }

        /// <summary>
        /// Each call makes a new directory named by a GUID without dashes, so cert.pfx and cert.cer
        /// in one test, or the same name in two tests, never collide.
        /// </summary>
        string tempFile(string name)
        {
            var dir = Path.Combine(_phone.DataDir, "test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// Creates a 2048-bit RSA certificate for CN=phone.test, signed with SHA-256 and PKCS#1,
        /// valid from one day before now to one day after, so it is current whenever the test runs.
        /// </summary>
        static X509Certificate2 selfSigned()
        {
            using (var rsa = RSA.Create(2048))
            {
                var request = new CertificateRequest("CN=phone.test", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
            }
        }

        [Fact]
        public void CertificateGoesOutAndBackAsPfxAndPem()
        {
            var cert = selfSigned();
            var pfx = tempFile("cert.pfx");
            var pem = tempFile("cert.cer");

            // A PFX export with a password must keep the private key, which the HasPrivateKey
            // check below confirms.
            OzCertProvider.Instance.ExportCert(cert, pfx, X509ContentType.Pfx, "secret");
            var fromPfx = OzCertProvider.Instance.ReadCertFromFile(pfx, "secret");
            Assert.Equal(cert.Thumbprint, fromPfx.Thumbprint);
            Assert.True(fromPfx.HasPrivateKey);

            // An export as X509ContentType.Cert with no password must produce PEM text that reads
            // back to the same thumbprint.
            OzCertProvider.Instance.ExportCert(cert, pem, X509ContentType.Cert);
            Assert.StartsWith("-----BEGIN CERTIFICATE-----", File.ReadAllText(pem));
            Assert.Equal(cert.Thumbprint, OzCertProvider.Instance.ReadCertFromFile(pem).Thumbprint);

            // The byte export and byte import must round-trip to the same thumbprint.
            Assert.Equal(cert.Thumbprint, OzCertProvider.Instance.ReadCertFromBytes(OzCertProvider.Instance.ExportCertToBytes(cert)).Thumbprint);
        }

        [Fact]
        public void CreateCertCopiesTheCertificate()
        {
            var cert = selfSigned();
            // CreateCert must give back a certificate with the same thumbprint as its input.
            Assert.Equal(cert.Thumbprint, OzCertProvider.Instance.CreateCert(cert).Thumbprint);
        }

        [Fact]
        public void PfxWithTheWrongPasswordIsRefused()
        {
            var pfx = tempFile("cert.pfx");
            OzCertProvider.Instance.ExportCert(selfSigned(), pfx, X509ContentType.Pfx, "secret");

            // ThrowsAny also accepts exception types derived from CryptographicException.
            Assert.ThrowsAny<CryptographicException>(() => OzCertProvider.Instance.ReadCertFromFile(pfx, "wrong"));
        }

        [Fact]
        public void SslBindingKeepsTheCertificateForItsPort()
        {
            var cert = selfSigned();
            // The binding is keyed by the endpoint, here any address on port 9443, and is also
            // looked up by its port alone.
            var endPoint = new IPEndPoint(IPAddress.Any, 9443);
            var manager = OzHttpSSLBindingManager.Instance;

            // The binding is deleted in finally, so port 9443 is free for the next run even if an
            // assertion fails.
            manager.BindSslCertToIPPort(cert, endPoint);
            try
            {
                Assert.Equal(cert.Thumbprint, manager.ListBindingByEndpoint(endPoint).ThumbPrint);
                Assert.Equal(cert.Thumbprint, manager.GetBoundCertByPort(9443).X509Cert.Thumbprint);
                // The binding is written to files named after the port: 9443.cer holds the
                // certificate's raw bytes, and 9443.pvk must exist next to it.
                var folder = Path.Combine(_phone.DataDir, "files", ".config", ".mono", "httplistener");
                Assert.Equal(cert.RawData, File.ReadAllBytes(Path.Combine(folder, "9443.cer")));
                Assert.True(File.Exists(Path.Combine(folder, "9443.pvk")));
            }
            finally
            {
                manager.DeleteBindings(endPoint);
            }
            // Once the bindings are deleted, the endpoint lookup returns null.
            Assert.Null(manager.ListBindingByEndpoint(endPoint));
        }

        [Fact]
        public void RsaKeysSignAndVerify()
        {
            // The imports below show the output format: the private key is PKCS#8 and the public
            // key is SubjectPublicKeyInfo.
            OzRSAKeyProvider.Instance.GenerateRSAKeys(1024, out var privateKey, out var publicKey);

            using (var signer = RSA.Create())
            using (var verifier = RSA.Create())
            {
                signer.ImportPkcs8PrivateKey(privateKey, out _);
                verifier.ImportSubjectPublicKeyInfo(publicKey, out _);
                var data = new byte[] { 1, 2, 3 };
                var signature = signer.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                Assert.True(verifier.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                // A signature made with the private key must verify with the public key, and the
                // key size must be the 1024 bits that were requested.
                Assert.Equal(1024, verifier.KeySize);
            }
        }

        [Fact]
        public void ImagesAreDrawnSavedAndLoaded()
        {
            var file = tempFile("red.png");
            // The blank image is 8 by 6, and its left half (x 0 to 3) is filled. Pixel (1,1) must
            // then read red 255. Pixel (6,1) lies outside the fill and must show the blank
            // background's alpha of 0.
            using (var image = OzImageWrapper.Instance.CreateBlankImage(8, 6))
            {
                image.FillRectangle(new OzColor(255, 255, 0, 0), new OzRectangle(0, 0, 4, 6));
                image.Save(file, OzImageFormat.Png);
            }

            using (var loaded = OzImageWrapper.Instance.CreateImageFromFile(file))
            {
                Assert.Equal(8, loaded.Width);
                Assert.Equal(255, loaded.GetPixel(1, 1).R);
                Assert.Equal(0, loaded.GetPixel(6, 1).A);
                // A thumbnail of 4 by 3 halves both sides of the 8 by 6 image.
                var thumbnail = loaded.GetThumbnailImage(4, 3);
                Assert.Equal(4, thumbnail.Width);
            }
        }

        [Fact]
        public void MarkerIconIsASquarePngOfTheImage()
        {
            var file = tempFile("marker.png");
            using (var image = OzImageWrapper.Instance.CreateBlankImage(20, 10))
                image.Save(file, OzImageFormat.Png);

            // A 20 by 10 image becomes a 20 by 20 icon, a square on its longer side, returned as
            // base64 PNG.
            var icon = OzImageWrapper.Instance.CreateImageFromByteArray(Convert.FromBase64String(OzLocationMarkerImage.Instance.GetIconBase64(file, "Car")));
            Assert.Equal(20, icon.Width);
            Assert.Equal(20, icon.Height);
            // A missing file yields an empty string rather than an exception.
            Assert.Equal(string.Empty, OzLocationMarkerImage.Instance.GetIconBase64(file + ".missing", "Car"));
        }

        [Fact]
        public void ChatIconIsACircleOfTheColour()
        {
            // The icon is 150 pixels wide. Pixel (75,20) lies inside the circle and must have blue
            // 255. The corner pixel (2,2) lies outside it and must be transparent.
            var uri = OzChatIconCreatorAndroid.CreateDefaultIcon('a', new OzColor(255, 0, 0, 255));

            Assert.StartsWith("data:image/png;base64,", uri);
            // The data URI prefix is cut off before the rest is decoded as base64.
            var icon = OzImageWrapper.Instance.CreateImageFromByteArray(Convert.FromBase64String(uri.Substring("data:image/png;base64,".Length)));
            Assert.Equal(150, icon.Width);
            Assert.Equal(255, icon.GetPixel(75, 20).B);
            Assert.Equal(0, icon.GetPixel(2, 2).A);
        }

        [Fact]
        public void FileWatcherReportsCreatedFiles()
        {
            var file = tempFile("new.txt");
            // The watcher event arrives on another thread, and BlockingCollection hands the path
            // over to the test thread. TryTake waits up to 20 seconds.
            var created = new BlockingCollection<string>();
            var watcher = OzFileWatcherFactory.Instance.CreateFileWatcher(Path.GetDirectoryName(file));
            watcher.OnCreated += (sender, e) => created.Add(e.FullPath);
            // Watching starts before the write, so the creation cannot happen unobserved;
            // StopWatcher runs in finally.
            watcher.StartWatcher();
            try
            {
                File.WriteAllText(file, "x");
                Assert.True(created.TryTake(out var path, 20000));
                Assert.Equal(file, path);
            }
            finally
            {
                watcher.StopWatcher();
            }
        }

        [Fact]
        public void AssetResourcesAreUnpackedAndFoundByName()
        {
            // The named resource is found and decompressed, and its first two bytes, 0x89 and 'P',
            // are the start of the PNG signature.
            Assert.True(OzEmbeddedResourceManager.Instance.GetResourceFromDirectory_SearchByName("OzTrayIconMessage.png", out var icon));
            var png = icon.Decompress();
            Assert.Equal(0x89, png[0]);
            Assert.Equal((byte)'P', png[1]);

            var packed = Path.Combine(OzFileManager.DataDir, "Resources", "packed.txt");
            // A gzip file placed in the Resources folder must be found by its name and decompress
            // back to 1, 2, 3.
            using (var gzip = new GZipStream(File.Create(packed), CompressionMode.Compress))
                gzip.Write(new byte[] { 1, 2, 3 });
            Assert.True(OzEmbeddedResourceManager.Instance.GetResourceFromDirectory_SearchByName("packed.txt", out var resource));
            Assert.Equal(new byte[] { 1, 2, 3 }, resource.Decompress());

            // An unknown name returns false.
            Assert.False(OzEmbeddedResourceManager.Instance.GetResourceFromDirectory_SearchByName("none.png", out _));
        }

        [Fact]
        public void LogGoesToFileWhenSaveLogToStorageIsSet()
        {
            // Select returns the startup configuration object itself, and SaveLogToStorage is set
            // before StartLogging so the new log session writes to a file.
            var startup = OzConfigManager.Instance.Select<OzConf_AndroidStartup>(OzConf_AndroidStartup.ConfigurationName, out _);
            startup.SaveLogToStorage = true;
            try
            {
                OzLog.StartLogging("LogTest");
                OzLog.Warn("Ozeki_Test", "written to storage");
            }
            finally
            {
                startup.SaveLogToStorage = false;
                // Restores the flag and restarts logging under the service's own session name for
                // the tests that follow.
                OzLog.StartLogging("AlarmKernelService");
            }

            // The file name is built from the session name and the current two-digit month; in
            // March, for example, it is Log_LogTest_03.txt.
            var file = Path.Combine(OzFileManager.DataDir, "Logs", "Android", "Log_LogTest_" + DateTime.Now.ToString("MM") + ".txt");
            Assert.Contains("WARN Ozeki_Test: written to storage", File.ReadAllText(file));
        }

        [Fact]
        public void UncaughtExceptionIsLoggedWithItsInnerExceptions()
        {
            // The mark is taken before the exception, so WaitFor matches only lines logged after
            // it.
            var mark = _phone.Mark;
            // The Handler throws while the message is being dispatched, so the exception escapes
            // unhandled. The expected log lines then follow in order: the kernel service's report,
            // the Java exception, then the outer and inner stack traces.
            new Messenger(new Handler(message => throw new InvalidOperationException("outer failure", new ArgumentException("inner failure"))))
                .Send(Message.Obtain(null, 1));

            _phone.WaitFor(@"^D/Ozeki_KernelService: Unhandled exception from AndroidEnvironment! handled: False$", mark);
            _phone.WaitFor(@"^E/OzekiAndroid_Service: Uncaught Java\.Lang\.Exception!$", mark);
            _phone.WaitFor(@"^E/OzekiAndroid_Service: outer failure stacktrace:", mark);
            _phone.WaitFor(@"^E/OzekiAndroid_Service: inner failure stacktrace:", mark);
        }

        [Fact]
        public void NetworkListsTheInterfaceAndAddressOfTheActiveNetwork()
        {
            // Typing "network wifi" switches the network, then the test waits until notification 2
            // shows an http address that does not start with 127.
            _phone.WaitFor(@"Notification 2: .* \| http://(?!127\.)", _phone.Type("network wifi"));

            var address = OzNetworkInfo.Instance.PlatformSpecificDefaultIP();
            Assert.False(IPAddress.IsLoopback(address));
            Assert.Contains(address, OzNetworkInfo.Instance.PlatformSpecificAddressList());

            // The first managed interface must be a connected Wi-Fi interface.
            var wifi = OzNetworkInterfaceManager.Instance.Select().Query().First();
            Assert.Equal(System.Net.NetworkInformation.NetworkInterfaceType.Wireless80211, wifi.NetworkInterfaceType);
            Assert.Equal(OzManagedNetworkInterface.ConnectionState.Connected, wifi.ConnectionStatus);
        }
    }
}
