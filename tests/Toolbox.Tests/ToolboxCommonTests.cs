/*
 * Tests for the shared toolbox library. They cover the agent Server and Client exchanging packets,
 * packet and stream string encoding, licence date parsing and string encryption. They also cover
 * smaller helpers: plural suffixes, size text, binary list serialization, argument parsing, the
 * updater's domain and version choice, theme detection, mutex recovery, log locking and registry
 * preferences. Classes that need a window or WPF are reached through their private members by
 * reflection, or built without running their constructors. Tests that change shared machine state
 * clean up in finally or using blocks: the agent server, the registry and a named mutex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using ToolboxCommon;
using ToolboxCommon.Communication;
using ToolboxCommon.License;
using Xunit;

namespace Toolbox.Tests
{
    /// <summary>
    /// xUnit never runs tests of one collection in parallel, so the two server tests do not compete
    /// for the same agent endpoint.
    /// </summary>
    [Collection("Agent pipe")]
    public class CommunicationTests
    {
        [Fact]
        public void ClientPacketIsReadAndAnsweredByServer()
        {
            var server = new Server();
            ChangeStatePacket received = null;
            // The handler keeps the packet it was given, and its return value is what the client's
            // sendCommand gets back.
            server.DataReceived += p => { received = p as ChangeStatePacket; return new ActivatePacket(false); };
            server.run();
            try
            {
                // The tool name travels inside the packet, and the second constructor argument
                // arrives as Forced.
                var answer = new Client(new ToolIdentity("VerifyChecksum")).sendCommand(new ChangeStatePacket(ToolStates.Permanent, true));
                Assert.False(Assert.IsType<ActivatePacket>(answer).IsActivated);
                Assert.Equal("VerifyChecksum", received.ToolId.toolName);
                Assert.Equal(ToolStates.Permanent, received.State);
                Assert.True(received.Forced);
            }
            finally
            {
                // Stopping in finally frees the endpoint for the next test even when an assertion
                // fails.
                SyreVexTests.StopAndWait(server);
            }
        }

        [Fact]
        public void ServerAnswersAgainAfterItsOnlyInstanceWasBusy()
        {
            // The argument allows one server instance, so a client holding it blocks the server
            // from opening another.
            var server = new Server(1);
            var release = new ManualResetEventSlim();
            // The handler holds that single instance busy for up to five seconds, until release is
            // set.
            server.DataReceived += p => { release.Wait(5000); return new ActivatePacket(true); };
            server.run();
            try
            {
                // sendCommand blocks until it gets an answer, so the first request runs on a pool
                // thread while this thread releases it.
                var first = System.Threading.Tasks.Task.Run(() => new Client(new ToolIdentity("VerifyChecksum")).sendCommand(new ChangeStatePacket(ToolStates.Permanent)));
                // Meanwhile the server's loop tries to open its next instance, which the one in use blocks.
                Thread.Sleep(500);
                release.Set();
                Assert.IsType<ActivatePacket>(first.Result);
                // A second request, made after the busy period, must still be answered, which
                // shows the server loop recovered.
                Assert.IsType<ActivatePacket>(new Client(new ToolIdentity("VerifyChecksum")).sendCommand(new ChangeStatePacket(ToolStates.Permanent)));
            }
            finally
            {
                SyreVexTests.StopAndWait(server);
            }
        }

        [Fact]
        public void ReadPacketEndsOnEmptyStreamAndUnknownCommand()
        {
            // An empty stream and an unknown command both give null. A two-byte stream throws
            // instead, so a truncated packet is not mistaken for the end of data.
            Assert.Null(PacketBase.readPacket(new MemoryStream()));
            Assert.Null(PacketBase.readPacket(new MemoryStream(BitConverter.GetBytes(0xDEADu))));
            Assert.Throws<EndOfStreamException>(() => PacketBase.readPacket(new MemoryStream(new byte[] { 1, 0 })));
        }

        [Fact]
        public void StreamStringsRoundTripAndBadArraysReadEmpty()
        {
            var ms = new MemoryStream();
            // A non-ASCII character and an empty array entry must both survive the write and read.
            ms.writeString("é");
            ms.writeStringArray(new[] { "a", "" });
            ms.Position = 0;
            Assert.Equal("é", ms.readString());
            Assert.Equal(new[] { "a", "" }, ms.readStringArray());
            // A negative element count reads as an empty array rather than throwing.
            Assert.Empty(new MemoryStream(BitConverter.GetBytes(-1)).readStringArray());
            // A length prefix of 5 with no bytes after it throws instead of returning a short
            // string.
            Assert.Throws<EndOfStreamException>(() => new MemoryStream(BitConverter.GetBytes(5)).readString());
        }
    }

    public class LicenseTests
    {
        [Theory]
        [InlineData("2026-12-14 06:55:09", true)]
        [InlineData("2026-12-14T06:55:09", false)]
        [InlineData("", false)]
        public void PbxDatesAreReadAsUtc(string text, bool parsed)
        {
            // Only the space-separated form parses; the "T" form and the empty string give null.
            // The result is compared in UTC, so the outcome does not depend on the machine's time
            // zone.
            var date = PbxUtils.parseDateFromJson(text);
            Assert.Equal(parsed, date.HasValue);
            if (parsed)
                Assert.Equal(new DateTime(2026, 12, 14, 6, 55, 9, DateTimeKind.Utc), date.Value.ToUniversalTime());
        }

        [Fact]
        public void CryptoRoundTripsAndRejectsGarbage()
        {
            var enc = Crypto.encrypt("key-1234");
            Assert.NotEqual("key-1234", enc);
            Assert.Equal("key-1234", Crypto.decrypt(enc));
            // Input that is not base64 must come back as some other string rather than throw,
            // since no exception is expected here.
            Assert.NotEqual("key-1234", Crypto.decrypt("not base64!"));
        }
    }

    public class ToolboxCommonRulesTests
    {
        [Theory]
        [InlineData(1, "en-US", "_one")]
        [InlineData(0, "fr-FR", "_one")]
        [InlineData(22, "ru-RU", "_few")]
        [InlineData(11, "ru-RU", "_many")]
        [InlineData(5, "pl-PL", "_many")]
        [InlineData(3, "cs-CZ", "_few")]
        [InlineData("2.5", "en-US", "_other")]
        public void PluralSuffixFollowsLocaleRules(object value, string locale, string suffix)
        {
            // Traced cases: Russian 22 ends in 2 but not 12, giving few, while 11 is a teen and
            // gives many. French puts 0 in one. A fractional value such as 2.5 falls to other in
            // English.
            Assert.Equal(suffix, Pluralize.PluralSuffixForLocale(value, locale));
        }

        [Theory]
        [InlineData(1536L, "1.50 KB")]
        [InlineData(1024L * 1024 * 1024, "1024.00 MB")]
        [InlineData(3L * 1024 * 1024 * 1024, "3.00 GB")]
        public void SizeNominationThresholdsAreStrict(long size, string text)
        {
            // Thresholds are strict: exactly 1024³ bytes stays "1024.00 MB", and 1536 = 1.5 × 1024
            // gives "1.50 KB". The comma replacement keeps the comparison independent of the
            // culture's decimal separator.
            Assert.Equal(text, SizeNomination.makeString(size, "{0:0.00} {1}", "GB", "MB", "KB").Replace(',', '.'));
        }

        [Fact]
        public void BinarySerializerRoundTripsListAndRefusesOtherData()
        {
            // Here DeSerialize takes the list and yields bytes, and Serialize reads the bytes back
            // into a list.
            var bytes = BinarySerializer<int>.DeSerialize(new List<int> { 3, 1, 2 });
            Assert.Equal(new[] { 3, 1, 2 }, BinarySerializer<int>.Serialize(bytes));
            Assert.Empty(BinarySerializer<int>.Serialize(null));
            // Bytes holding a list of another element type read back as empty rather than
            // throwing, and so does null.
            Assert.Empty(BinarySerializer<int>.Serialize(BinarySerializer<Version>.DeSerialize(new List<Version> { new Version(1, 0) })));
        }

        [Theory]
        [InlineData(new[] { "--from-agent", "--mouse-pos", "120x-45" }, true, 120, -45)]
        [InlineData(new[] { "--mouse-pos" }, false, 0, 0)]
        [InlineData(new[] { "--mouse-pos", "12,45" }, false, 0, 0)]
        public void MousePosArgumentIsParsed(string[] args, bool found, int x, int y)
        {
            // The "--from-agent" flag before it is passed over. The value after "--mouse-pos" must
            // be two integers joined by "x", and negatives are allowed. A missing value or a comma
            // separator gives no action.
            var res = CustomRunActions.checkArguments(args);
            Assert.Equal(found ? CustomRunActions.RunAction.MousePos : CustomRunActions.RunAction.None, res.Action);
            if (found)
            {
                var pos = (Win32Api.POINT)res.Params[0];
                Assert.Equal(x, pos.x);
                Assert.Equal(y, pos.y);
            }
        }

        [Theory]
        [InlineData("elratix.com", true)]
        [InlineData("Download.ELRATIX.com", true)]
        [InlineData("evilelratix.com", false)]
        [InlineData("elratix.com.evil.net", false)]
        public void UpdaterTrustsOnlyItsDomains(string host, bool trusted)
        {
            // Case is ignored. A host is trusted only if it is the domain itself or ends in a dot
            // plus the domain, so a prefix glued onto the name fails, and so does the domain used
            // as the start of a longer host.
            Assert.Equal(trusted, UpdaterCore.isTrustedDomain(host));
        }

        // UpdaterLogic holds a window, so the product node is read the way chooseDownloadVersion reads it.
        [Fact]
        public void UpdaterChoosesTheVersionWhoseAncestorIsInstalled()
        {
            // One version with two updates, each listing the installed version it upgrades from;
            // only the second carries a checksum.
            const string xml = @"<Product><ProductName>P</ProductName><UpdateEnabled>1</UpdateEnabled>
<Version><Major>2</Major><Minor>0</Minor><SubMinor>0</SubMinor><SubSubMinor>7</SubSubMinor>
<Update><Ancestry><Ancestor>1.0.0.0</Ancestor></Ancestry><FilePath>old.exe</FilePath></Update>
<Update><Ancestry><Ancestor>1.5.0.0</Ancestor></Ancestry><FilePath>new.exe</FilePath><Checksum>abc</Checksum></Update></Version></Product>";
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            // GetUninitializedObject gives an UpdaterCore without running its constructor, and
            // dynamic reads the properties of whatever the private method returns.
            var core = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(UpdaterCore));
            var read = typeof(UpdaterCore).GetMethod("getXmlNodeToUpdateInfo", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<Version, dynamic> choose = v => read.Invoke(core, new object[] { doc.DocumentElement, v, false });

            var info = choose(new Version(1, 5, 0, 0));
            Assert.True((bool)info.ContainUpdate);
            Assert.Equal(new Version(2, 0, 0, 7), (Version)info.Version);
            Assert.Equal("new.exe", (string)info.FilePath);
            Assert.Equal("abc", (string)info.Checksum);
            // An installed version that matches no ancestor yields an entry whose ContainUpdate is
            // false.
            Assert.False((bool)choose(new Version(1, 2, 0, 0)).ContainUpdate);
            doc.DocumentElement["UpdateEnabled"].InnerText = "0";
            // With updates disabled for the product, the method returns null instead of an entry.
            Assert.Null(choose(new Version(1, 5, 0, 0)));
        }

        // Without the theme key, as on Windows before 10, the system theme counts as dark.
        [Fact]
        public void SystemThemeWithoutItsRegistryKeyIsDark()
        {
            // The key's absence is checked first, so a machine that has it fails here rather than
            // in the theme assertion.
            Assert.Null(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize"));
            Assert.False(DetectSystemTheme.IsLightTheme);
        }

        // A thread that dies holding a mutex abandons it: one safeLock and one safeRelease must free it again.
        [Fact]
        public void AbandonedMutexIsFreedByOneRelease()
        {
            using (var mutex = new Mutex())
            {
                // The thread exits still owning the mutex, which abandons it; a plain WaitOne
                // would then throw AbandonedMutexException.
                var owner = new Thread(() => mutex.WaitOne());
                owner.Start();
                owner.Join();
                Assert.True(mutex.safeLock());
                Assert.True(mutex.safeRelease());
                bool free = false;
                // WaitOne(0) from another thread succeeds only if no thread owns the mutex any
                // longer.
                var other = new Thread(() => { free = mutex.WaitOne(0); if (free) mutex.ReleaseMutex(); });
                other.Start();
                other.Join();
                Assert.True(free);
            }
        }

        // The log mutex is shared by all tools: logging after an abandon and a failed log copy must leave it free.
        [Fact]
        public void LogMutexIsFreeAfterAbandonAndFailedCopy()
        {
            // Joining makes each action's thread exit before going on, so a mutex it still holds
            // becomes abandoned.
            Action<ThreadStart> onThread = f => { var t = new Thread(f); t.Start(); t.Join(); };
            Func<bool> leftOwned = () =>
            {
                // Returns true if the named mutex had been left abandoned. Ownership is taken even
                // when the wait throws, so the release below is needed in both cases.
                using (var m = new Mutex(false, "Elratix-Toolbox-Log-Mutex"))
                {
                    bool abandoned = false;
                    try { Assert.True(m.WaitOne(10000)); }
                    catch (AbandonedMutexException) { abandoned = true; }
                    m.ReleaseMutex();
                    return abandoned;
                }
            };
            onThread(() => new Mutex(false, "Elratix-Toolbox-Log-Mutex").WaitOne());
            // Logging on a new thread must absorb the abandoned mutex and release it before its
            // thread ends.
            onThread(() => Logging.PTLog("after an abandoned log mutex"));
            Assert.False(leftOwned());

            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                Assert.NotEmpty(Logging.PTLogFilesCopy(dir));
                Exception copyError = null;
                // Copying again into the same folder is expected to fail with an IOException, and
                // the log mutex must still be released afterwards.
                onThread(() => { try { Logging.PTLogFilesCopy(dir); } catch (IOException e) { copyError = e; } });
                Assert.NotNull(copyError);
                Assert.False(leftOwned());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // ToolPreferences is a WPF object: its savers and converters are the rules save and load run through.
        [Fact]
        public void BytePreferencesAreSavedAndReadBack()
        {
            var t = typeof(ToolPreferences);
            // Both are static dictionaries keyed by value type. A saver writes a value under a
            // name in a registry key, and a converter turns the stored value back into that type.
            var savers = (System.Collections.IDictionary)t.GetField("_valueSavers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var converters = (System.Collections.IDictionary)t.GetField("_typeConverters", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\ToolboxTests"))
            {
                ((Delegate)savers[typeof(byte)]).DynamicInvoke(key, "b", (byte)7);
                Assert.Equal((byte)7, ((Delegate)converters[typeof(byte)]).DynamicInvoke(key.GetValue("b")));
            }
            // The key is deleted only after the using block has closed it.
            Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\ToolboxTests");
        }
    }
}
