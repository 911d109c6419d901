/*
 * Drives VelmeRaFileReader against files that TbcFile builds in fresh temporary folders. The tests
 * cover a lesson's flags, passwords, period, chapters, blocks, resources and durations. They also
 * cover writing resources to folders, identifying kinds by extension, the error codes carried in
 * TBOReadException.HResult, and unpacking TBPK packages.
 */
using System;
using System.IO;
using System.Linq;
using VelmeRa.Decode;
using VelmeRa.Object;
using Xunit;

namespace VelmeRa.Tests
{
    public class VelmeRaFileReaderTests
    {
        /// <summary>
        /// Builds five line texts: number, three resource names and chapter. The background's
        /// single byte equals the frame count, which tells the blocks apart, and the drawing holds
        /// two records at times 0 and 90.
        /// </summary>
        private static TbcFile.Block Block(string number, string name, string chapter, int frames)
        {
            return new TbcFile.Block
            {
                Lines = new[] { number, name + ".png", name + ".pmd", name + ".mp3", chapter },
                Background = new byte[] { (byte)frames },
                Drawing = TbcFile.Pmd(new[] { 0, 1, 1, 0, 2, 2, 0, 0, 1 }, new[] { 90, 3, 3, 0, 2, 2, 0, 0, 3 }),
                Audio = TbcFile.Mp3(frames)
            };
        }

        /// <summary>
        /// Block number 301, with its empty chapter, is the block the tests expect to be a pause
        /// block. Flag 0x0D sets bits 0, 2 and 3, which the first test expects to turn on speed
        /// play, member-only and refer-URL but not loop play.
        /// </summary>
        private static string WriteLesson(string dir, string name = "lesson.TBO", byte flag = 0x0D)
        {
            var path = Path.Combine(dir, name);
            var blocks = new[] { Block("0", "a", "Start", 4), Block("301", "p", "", 2), Block("2", "c", "End", 4) };
            File.WriteAllBytes(path, TbcFile.Build(blocks, flag, "pw", "", "2026010120261231", null, "Home\r\nhttp://example.invalid/\r\n#FF0000FF\r\n"));
            return path;
        }

        [Fact]
        public void ReadsLessonFile()
        {
            var reader = new VelmeRaFileReader();
            reader.Read(WriteLesson(TbcFile.TempDir()), true);

            Assert.Equal(TBOCategory.Global, reader.Category);
            Assert.True(reader.IsSpeedPlay && reader.IsMemberOnly && reader.IsReferURL);
            Assert.False(reader.IsLoopPlay);
            Assert.Equal("pw", reader.GetPasswords());
            // The period's first eight digits give the start date expected in Item1.
            Assert.Equal(new DateTime(2026, 1, 1), reader.GetViewablePeriod().Item1);
            Assert.Equal(3, reader.BlockCount);
            var chapters = reader.GetChapters(true);
            // GetChapters(true) is expected to put the -Chapter- head first and to skip the middle
            // block, whose chapter line is empty; the last chapter comes from block number 2.
            Assert.Equal(new[] { "-Chapter-", "Start", "End" }, chapters.Select(c => c.Name));
            Assert.Equal(2, chapters[2].Number % 100);
            Assert.Equal(new[] { false, true, false }, Enumerable.Range(0, 3).Select(reader.CheckPauseBlock));
            Assert.Equal(BlockCategory.Pause, reader.GetBlockCategory(1));
            Assert.Equal("c.mp3", reader.GetResourceName(2).Audio);
            Assert.Equal(new byte[] { 2 }, reader.GetBackgroundData(1));
            Assert.Equal(new[] { 0, 90 }, reader.GetDrawingResource(2).Select(d => d.Time));
            Assert.Equal(417 * 2, reader.GetAudioResource(1).Length);
            var soundPath = reader.GetSoundPathResource(0);
            Assert.Equal(".mp3", Path.GetExtension(soundPath));
            Assert.Equal(reader.GetAudioData(0), File.ReadAllBytes(soundPath));
            // Four, two and four frames are expected to give 104, 52 and 104 ms, which is 26 ms
            // per frame.
            Assert.Equal(new[] { 104.0, 52.0, 104.0 }, reader.GetDuration().Select(d => d.TotalMilliseconds));
            // Index 3 is past the three blocks, so no sound path is expected.
            Assert.Null(reader.GetSoundPathResource(3));
        }

        [Fact]
        public void ChaptersWithoutHeadAndLessonWithoutFlags()
        {
            // The .TBO-L extension makes the lesson Local, and flag 0 clears all three checked
            // flags.
            var reader = new VelmeRaFileReader(WriteLesson(TbcFile.TempDir(), "lesson.TBO-L", 0));
            reader.Read();

            Assert.Equal(TBOCategory.Local, reader.Category);
            Assert.False(reader.IsMemberOnly || reader.IsReferURL || reader.IsSpeedPlay);
            Assert.Equal("Start", reader.GetChapters(false)[0].Name);
        }

        [Fact]
        public void PutsResourcesIntoFolderKeepingExistingFiles()
        {
            var dir = TbcFile.TempDir();
            var reader = new VelmeRaFileReader(WriteLesson(dir));
            reader.Read();
            var outdir = Path.Combine(dir, "out");

            // File names take a four-digit one-based block position, not the block number, so
            // block 301 at position 2 writes 0002_p.png. A second background pass with false adds
            // a _1 copy instead of replacing the file.
            Assert.True(reader.PutBackgroundResources(outdir, false));
            Assert.True(reader.PutDrawingResources(outdir, false));
            Assert.True(reader.PutSoundResources(outdir, false));
            Assert.True(reader.PutBackgroundResources(outdir, false));

            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(outdir, "0002_p.png")));
            Assert.Equal(new byte[] { 2 }, File.ReadAllBytes(Path.Combine(outdir, "0002_p_1.png")));
            Assert.Equal(reader.GetDrawingData(0), File.ReadAllBytes(Path.Combine(outdir, "0001_a.pmd")));
            Assert.True(File.Exists(Path.Combine(outdir, "0003_c.mp3")));
            File.WriteAllText(Path.Combine(dir, "file"), "");
            // An existing file given as the folder makes the call return false instead of
            // throwing.
            Assert.False(reader.PutSoundResources(Path.Combine(dir, "file"), true));
        }

        [Theory]
        [InlineData("lesson.TBON", TBOCategory.Global)]
        [InlineData("lesson.tbo-mn", TBOCategory.Local)]
        [InlineData("media.TBCD", TBOCategory.Media)]
        [InlineData("set.TBPK", TBOCategory.Package)]
        [InlineData("lesson.TBC", TBOCategory.None)]
        public void IdentifiesKindByExtension(string name, TBOCategory kind)
        {
            // Matching ignores case, so tbo-mn maps to Local, and .TBC is not a recognised kind.
            Assert.Equal(kind, VelmeRaFileReader.FileIdentify(name));
        }

        [Theory]
        [InlineData("missing", 0)]
        [InlineData("package", 1)]
        [InlineData("id", 100)]
        [InlineData("damaged", 200)]
        public void ErrorsCarryTheirCode(string fault, int code)
        {
            var dir = TbcFile.TempDir();
            // Each fault maps to a code: an absent file gives 0, a package passed to Read gives 1,
            // a changed id byte gives 100, and a file cut to 80 bytes gives 200.
            var path = WriteLesson(dir, fault == "package" ? "set.TBPK" : "lesson.TBO");
            var data = File.ReadAllBytes(path);
            if (fault == "id") data[1] = 0;
            if (fault == "damaged") Array.Resize(ref data, 80);
            File.WriteAllBytes(path, data);
            if (fault == "missing") File.Delete(path);

            var error = Assert.Throws<TBOReadException>(() => new VelmeRaFileReader().Read(path));

            Assert.Equal(code, error.HResult);
        }

        [Fact]
        public void UnpacksPackageIntoFolderAndBesideIt()
        {
            var dir = TbcFile.TempDir();
            var package = Path.Combine(dir, "set.TBPK");
            File.WriteAllBytes(package, TbcFile.Pack(("one.TBO", new byte[] { 1 }), ("sub/two.TBO", new byte[] { 2, 2 })));

            using (var reader = new VelmeRaFileReader())
            {
                // An empty target is expected to unpack beside the package, and a name with a
                // subfolder creates that folder.
                Assert.True(reader.ReadPack(package, Path.Combine(dir, "out")));
                Assert.True(reader.ReadPack(package, ""));
            }

            Assert.Equal(new byte[] { 2, 2 }, File.ReadAllBytes(Path.Combine(dir, "out", "sub", "two.TBO")));
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(Path.Combine(dir, "one.TBO")));
        }

        [Fact]
        public void PackageErrors()
        {
            var dir = TbcFile.TempDir();
            var escape = Path.Combine(dir, "escape.TBPK");
            File.WriteAllBytes(escape, TbcFile.Pack(("../up.TBO", new byte[] { 1 })));
            var damaged = Path.Combine(dir, "damaged.TBPK");
            File.WriteAllBytes(damaged, TbcFile.Pack(("one.TBO", new byte[] { 1, 2, 3 })).Take(20).ToArray());
            var lesson = WriteLesson(dir);
            var reader = new VelmeRaFileReader();

            // An entry naming ../ must throw and leave no file above the target.
            Assert.Throws<TBOReadException>(() => reader.ReadPack(escape, Path.Combine(dir, "out")));
            Assert.False(File.Exists(Path.Combine(dir, "up.TBO")));
            // A package cut to 20 bytes gives code 300, while an absent file or a lesson given as
            // a package gives false.
            Assert.Equal(300, Assert.Throws<TBOReadException>(() => reader.ReadPack(damaged, "")).HResult);
            Assert.False(reader.ReadPack(Path.Combine(dir, "none.TBPK"), ""));
            Assert.False(reader.ReadPack(lesson, ""));
        }
    }
}
