using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Ozeki;
using Ozeki.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs of 001 Common: DI container, logging, SRTP suites, errors, file crypto, licence
    /// signature, timers and utilities.
    /// </summary>
    public class CommonTests
    {
        [Fact]
        public void ContainerCachesSingletonsAndBuildsOthersAnew()
        {
            var container = new DependencyContainer();
            container.AddDependency<StringBuilder>(() => new StringBuilder(), true);
            container.AddDependency<MemoryStream>(() => new MemoryStream(), false);

            Assert.Same(container.Resolve<StringBuilder>(), container.Resolve<StringBuilder>());
            Assert.NotSame(container.Resolve<MemoryStream>(), container.Resolve<MemoryStream>());
            Assert.Single(container.ResolveAll<Stream>());

            container.Clear();
            Assert.Throws<Exception>(() => container.Resolve<StringBuilder>());
        }

        [Fact]
        public void ContainerRefusesASecondRegistration()
        {
            var container = new DependencyContainer();
            container.AddDependency<StringBuilder>(() => new StringBuilder());
            Assert.Throws<Exception>(() => container.AddDependency<StringBuilder>(() => new StringBuilder()));
        }

        [Fact]
        public void DefaultLoggerFormatsIntoTheRotatedLogFile()
        {
            var dir = Path.Combine(Path.GetTempPath(), "log-" + Guid.NewGuid().ToString("N"));
            var rotator = new LogRotator(dir);
            new DefaultLogger(rotator).Append(new LogEvent("SDK", LogLevel.Warning, "VoIPSDK.Network.UDP", 10011, "Not expected operation."));
            rotator.Close();

            string line = File.ReadAllLines(Path.Combine(dir, "log1.txt")).Single();
            Assert.EndsWith("|      Warning|  10011|Network.UDP -- Not expected operation.", line);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SrtpFactorySupportsItsSuitesAndNotUnknownNames()
        {
            var factory = new SRTPCryptoSuiteFactory();
            var suite = factory.CreateCryptoSuite("aes_cm_128_hmac_sha1_32");
            Assert.True(suite.IsSupported);
            Assert.Equal(new[] { "AES_CM_128_HMAC_SHA1_80", "AES_CM_128_HMAC_SHA1_32" }, factory.PreferredCryptoSuites);

            Assert.False(factory.CreateCryptoSuite("F8_128_HMAC_SHA1_80").IsSupported);
            Assert.Null(factory.CreateCryptoSuite(""));
        }

        [Fact]
        public void ExceptionHelperThrowsWithTheErrorCode()
        {
            var e = Assert.Throws<VoIPException>(() => ExceptionHelper.ThrowVoIPException(VoIPExceptions.MinPortHigherThanMaxPort));
            Assert.Equal(10001, e.ErrorCode);
        }

        [Fact]
        public void FileCryptoRoundTrips()
        {
            var input = Path.GetTempFileName();
            var encrypted = input + ".enc";
            var output = input + ".dec";
            File.WriteAllText(input, "secret configuration");

            var method = new CryptoService().CreateCryptoMethod();
            Assert.True(method.Encryption(input, encrypted));
            Assert.NotEqual(File.ReadAllBytes(input), File.ReadAllBytes(encrypted));
            Assert.True(method.Decryption(encrypted, output));
            Assert.Equal("secret configuration", File.ReadAllText(output));
            foreach (var file in new[] { input, encrypted, output })
                File.Delete(file);
        }

        [Fact]
        public void LicenceSignatureCheckRejectsAForgedSignature()
        {
            Assert.False(new SecurityManager().VerifySignature(new byte[64], Encoding.ASCII.GetBytes("licence")));
        }

        [Fact]
        public void MediaTimerTicksUntilStopped()
        {
            int ticks = 0;
            using (var timer = new MediaTimer(10))
            {
                timer.Tick += (s, e) => Interlocked.Increment(ref ticks);
                timer.Start();
                Thread.Sleep(300);
                timer.Stop();
            }
            int stopped = Volatile.Read(ref ticks);
            Assert.InRange(stopped, 10, 40);
            Thread.Sleep(100);
            Assert.InRange(Volatile.Read(ref ticks), stopped, stopped + 1);
        }

        [Fact]
        public void TimerExTellsTheTimeLeft()
        {
            using (var timer = new TimerEx(1000))
            {
                Assert.Throws<InvalidOperationException>(() => timer.RemainingTime);
                timer.Start();
                Thread.Sleep(100);
                Assert.InRange(timer.RemainingTime, 500, 950);
            }
        }

        [Fact]
        public void TuplesConvertersAndHashesGiveTheirValues()
        {
            Assert.Equal(new OzTuple<int, string>(1, "a"), new OzTuple<int, string>(1, "a"));
            Assert.NotEqual(new OzTuple<int, string>(1, "a"), new OzTuple<int, string>(1, "b"));

            var samples = new short[] { 1, -2, short.MaxValue };
            Assert.Equal(samples, samples.ToByteArray().ToShortArray());
            Assert.Equal(new short[] { 0x0201 }, new byte[] { 1, 2, 3 }.ToShortArray());
            Assert.Equal(new[] { -1f, 0.5f }, new byte[] { 0x00, 0x80, 0x00, 0x40 }.ToFloatArray());

            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".MD5());
        }
    }
}
