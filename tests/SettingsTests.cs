/*
 * Checks that systemSettings keeps its values in settings.xml under the common application data
 * folder, and that it rebuilds that file when it cannot use it. The constructor saves the bytes of
 * any existing file and deletes it, so each test starts with no file. Dispose writes those bytes
 * back, or deletes the file the test left when there was none before.
 */
using System;
using System.IO;
using CALVATO;
using Xunit;

namespace Client.Tests
{
    public class SettingsTests : IDisposable
    {
        private readonly string file = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/settings.xml";
        private readonly byte[] original;

        public SettingsTests()
        {
            original = File.Exists(file) ? File.ReadAllBytes(file) : null;
            File.Delete(file);
        }

        public void Dispose()
        {
            if (original != null)
                File.WriteAllBytes(file, original);
            else
                File.Delete(file);
        }

        /// <summary>
        /// The finalizer saves the file again; the tests keep it from writing after they restore it.
        /// </summary>
        private systemSettings create()
        {
            systemSettings settings = new systemSettings();
            GC.SuppressFinalize(settings);
            return settings;
        }

        [Fact]
        public void LanguageAndPasswordSurviveANewInstance()
        {
            systemSettings settings = create();
            settings.language = "german";
            settings.password = "secret";

            // The finalizer is suppressed, so the second instance can only see the values if the
            // setters save the file at once.
            systemSettings again = create();
            Assert.Equal("german", again.language);
            Assert.Equal("secret", again.password);
        }

        [Fact]
        public void AnUnreadableFileIsReplacedByTheDefaults()
        {
            // Text that is not XML is expected to yield the defaults and to be overwritten by a
            // file holding a SystemSettings element.
            File.WriteAllText(file, "not xml <<<");

            systemSettings settings = create();
            Assert.Equal(8005, settings.port);
            Assert.Equal(8000, settings.port1);
            Assert.Equal("", settings.password);
            Assert.Equal("en-us", settings.language);
            Assert.Contains("<SystemSettings>", File.ReadAllText(file));
        }

        [Fact]
        public void AMissingPasswordNodeRebuildsTheFile()
        {
            // This file parses but has no password nodes. Its ServerPort of 9000 is not kept: port
            // comes back as the default 8005, so the whole file is rebuilt.
            File.WriteAllText(file, "<root><SystemSettings><ServerPort>9000</ServerPort></SystemSettings></root>");

            systemSettings settings = create();
            Assert.Equal(8005, settings.port);
            Assert.Equal("", settings.password2);
        }
    }
}
