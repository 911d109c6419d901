/*
 * Tests the player's start-up argument parsing, its XML settings file, its sound player's handling
 * of loaded streams and the removal of downloaded update files. The settings and update tests set
 * XDG_CONFIG_HOME to a fresh temp folder first, so each one starts without earlier saved state.
 */
using System;
using System.IO;
using System.Threading;
using GartaNix.ViewModels;
using VelmeRaPlayer.Model;
using VelmeRaPlayer.ViewModel;
using Xunit;

namespace VelmeRa.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// Each Read sleeps 20 ms, so the engine is still reading when the test closes the media.
        /// </summary>
        private class SlowStream : MemoryStream
        {
            public SlowStream(byte[] data) : base(data) { }

            public override int Read(byte[] buffer, int offset, int count)
            {
                Thread.Sleep(20);
                return base.Read(buffer, offset, count);
            }
        }

        [Fact]
        public void StartArgumentsGiveFlagsAndFileToOpen()
        {
            var lesson = Path.Combine(TbcFile.TempDir(), "lesson.TBO");
            File.WriteAllBytes(lesson, new byte[1]);

            // The lesson file exists and missing.TBO does not, so the start path must be the
            // existing file; -Preview does not turn on SeekPreview.
            var args = tbpArgsIdentify.GetArgsIdentify(new[] { "-force", "-fit", "-Preview", lesson, "missing.TBO" });

            Assert.True(args.Force && args.BackgroundFit);
            Assert.False(args.SeekPreview || args.UncheckUpdate);
            Assert.Equal(lesson, args.StartupPath);
        }

        [Fact]
        public void SettingsFileIsCreatedAndForcedArgumentsRewriteIt()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TbcFile.TempDir());

            var first = new XmlSettings(new tbpArgs { BackgroundFit = true, UncheckUpdate = true });
            Assert.Equal("True", first.GetSetting("View", "BGFit"));
            Assert.Equal("False", first.GetSetting("Main", "Update"));
            first.SetSetting("Main", "Volume", "40");
            Assert.Equal("7", first.GetSetting("Mouse", "Extra", "7"));
            first.SettingsSave();

            // A second instance keeps the saved volume and extra value, while SeekPreview without
            // Force leaves Seek at False.
            var kept = new XmlSettings(new tbpArgs { SeekPreview = true });
            Assert.Equal("40", kept.GetSetting("Main", "Volume"));
            Assert.Equal("7", kept.GetSetting("Mouse", "Extra"));
            Assert.Equal("False", kept.GetSetting("View", "Seek"));

            // With Force, the arguments are written over the file, so Seek becomes True. Update,
            // which the first instance wrote as False, now reads True in a fresh instance.
            var forced = new XmlSettings(new tbpArgs { Force = true, SeekPreview = true });
            Assert.Equal("True", forced.GetSetting("View", "Seek"));
            Assert.Equal("True", new XmlSettings().GetSetting("Main", "Update"));
        }

        [Fact]
        public void SoundPlayerClosesEachStreamItLoaded()
        {
            using (var player = new MFPlayer())
            {
                int failed = 0;
                player.MediaFailed += (s, e) => failed++;
                // Closed while the engine still reads the stream.
                player.LoadMedia(new SlowStream(TbcFile.Mp3(4)), "slow.mp3");
                player.CloseMedia();
                // Waits for any late engine events; closing mid-read must neither raise
                // MediaFailed nor leave audio loaded.
                Thread.Sleep(1000);
                Assert.False(player.HasAudio);
                Assert.Equal(0, failed);

                var first = new MemoryStream(TbcFile.Mp3(4));
                player.LoadMedia(first, "first.mp3");
                player.LoadMedia(new MemoryStream(TbcFile.Mp3(4)), "second.mp3");
                // Loading a second stream closes the first one, and a closed MemoryStream reports
                // CanRead as false.
                Assert.False(first.CanRead);
            }
        }

        [Fact]
        public void DownloadedUpdateFilesAreDeletedAtStart()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TbcFile.TempDir());
            var downloaded = Path.Combine(TbcFile.TempDir(), "update.exe");
            File.WriteAllText(downloaded, "");
            SettingManager.PutAppRoming(UpdateCommons.UPDATE_LOG, downloaded);

            // The update log entry names the downloaded file; DeleteUpdateLog removes that file
            // and clears the entry.
            PlayerUpdate.DeleteUpdateLog();

            Assert.False(File.Exists(downloaded));
            Assert.Null(SettingManager.GetAppRoming(UpdateCommons.UPDATE_LOG));
        }
    }
}
