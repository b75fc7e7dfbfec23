/*
 * Tests AttachWave and SafeRemoveFile on real files. Each test makes a fresh random folder under
 * the temp path its working folder, since AttachWave writes attach/K and attach/N relative to
 * Environment.CurrentDirectory; Dispose switches back and deletes the folder. Constructing
 * MainForm also reads the saved login file if one exists in the user's application data folder.
 */
using System;
using System.IO;
using SipUploader.Util;
using Xunit;

namespace SipUploader.Tests
{
    public class AttachTests : IDisposable
    {
        private readonly string m_oldDir = Environment.CurrentDirectory;
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// xUnit builds a new instance for each test, so no test sees another's files.
        /// </summary>
        public AttachTests()
        {
            Directory.CreateDirectory(m_dir);
            Environment.CurrentDirectory = m_dir;
        }

        public void Dispose()
        {
            // Restoring first means the folder is no longer the working directory when it is
            // deleted.
            Environment.CurrentDirectory = m_oldDir;
            Directory.Delete(m_dir, true);
        }

        private string NewFile(string name)
        {
            var path = Path.Combine(m_dir, name);
            // The content equals the name, so a test can tell which file was copied.
            File.WriteAllText(path, name);
            return path;
        }

        [Fact]
        public void AttachCopiesFileAndReplacesEarlierOne()
        {
            using (var form = new MainForm())
            {
                Assert.Equal(DrawFile.EattachFile.Attached, form.AttachWave("K", NewFile("first.wav")));
                Assert.Equal(DrawFile.EattachFile.Attached, form.AttachWave("K", NewFile("second.wav")));
            }
            var attached = Directory.GetFiles(Path.Combine(m_dir, "attach", "K"));
            Assert.Equal(new[] { Path.Combine(m_dir, "attach", "K", "second.wav") }, attached);
            Assert.Equal("second.wav", File.ReadAllText(attached[0]));
        }

        [Fact]
        public void AttachReportsCopyErrorWhenFolderCannotBeMade()
        {
            Directory.CreateDirectory(Path.Combine(m_dir, "attach"));
            // A plain file named N inside attach makes creating the attach/N folder throw, so
            // AttachWave returns Copy.
            NewFile(Path.Combine("attach", "N"));
            using (var form = new MainForm())
            {
                Assert.Equal(DrawFile.EattachFile.Copy, form.AttachWave("N", NewFile("wave.wav")));
            }
        }

        [Fact]
        public void SafeRemoveFileDeletesReadOnlyFileAndSkipsMissingOne()
        {
            var path = NewFile("readonly.wav");
            File.SetAttributes(path, FileAttributes.ReadOnly);
            new FileInfo(path).SafeRemoveFile();
            Assert.False(File.Exists(path));
            // The second call targets a file that is already gone and must not throw.
            new FileInfo(path).SafeRemoveFile(true);
            Assert.False(File.Exists(path));
        }
    }
}
