/*
 * Tests TBCFileReader on lesson files built by TbcFile.Build: reading from a path, a stream or a
 * byte array, the values each block header yields, the part resources, the end screen and MP3
 * durations. It also covers error codes, extension handling, and the static part-file readers with
 * their serializers.
 */
using System;
using System.IO;
using System.Linq;
using VelmeRa.Contents;
using VelmeRa.Contents.Decode;
using Xunit;

namespace VelmeRa.Tests
{
    public class TBCFileReaderTests
    {
        /// <summary>
        /// Two blocks: the first changes only its chapter line and adds control and drawing data;
        /// the second sets all thirteen header lines and carries two MP3 frames of audio.
        /// </summary>
        private static TbcFile.Block[] Lesson()
        {
            var first = new TbcFile.Block();
            first.Lines[8] = "Intro";
            first.Control = TbcFile.Bcd(new[] { 0, 1, 10, 20, 1, 500 });
            first.Drawing = TbcFile.Pmd(new[] { 0, 5, 6, -65536, 2, 2, 0, 0, 1 }, new[] { 40, 7, 8, -65536, 2, 2, 0, 0, 3 });
            var second = new TbcFile.Block { Audio = TbcFile.Mp3(2) };
            // By the asserts below, index 4 is the audio name, 5 the display size, 6 the show
            // time, 7 the block type (16 reads as Test), 10 the link URL, 11 the answer rectangles
            // and 12 the answer groups; the first block's index 8 holds its chapter.
            second.Lines = new[] { "1", "q.png", "q.bcd", "q.pmd", "q.mp3", "800-600", "3000", "16", "", "Site", "http://example.invalid/", "10-20-30-40,50-60-70-80", "1-2,3" };
            return new[] { first, second };
        }

        [Fact]
        public void ReadsLessonFileFromPath()
        {
            var path = Path.Combine(TbcFile.TempDir(), "lesson.TBC");
            // Flag value 3 sets speed control (0x01) and loop (0x02); the two passwords, the
            // viewable period and the end-screen bytes follow.
            File.WriteAllBytes(path, TbcFile.Build(Lesson(), 3, "abc", "root", "2026010120261231", new byte[] { 9, 9 }));

            var reader = new TBCFileReader(path);
            reader.Read();

            Assert.Equal(FileCategory.Content, reader.Category);
            Assert.True(reader.IsSpeedPlay && reader.IsLoopPlay);
            Assert.Equal("abc", reader.GetPasswords());
            Assert.Equal("root", reader.GetAdminPasswords());
            // The second half of the period string is read back as the end of the viewable period.
            Assert.Equal(new DateTime(2026, 12, 31), reader.GetViewablePeriod().Item2);
            Assert.Equal(2, reader.BlockCount);
            Assert.Equal("Intro", reader.GetChapter().Single().Name);
            Assert.Equal("q.mp3", reader.GetResourceName(1).Audio);
            Assert.Equal(BlockCategory.Test, reader.GetBlockCategory(1));
            Assert.Equal(new System.Windows.Size(800, 600), reader.GetDisplaySize(1));
            Assert.Equal(3000, reader.GetShowTime(1));
            Assert.Equal("http://example.invalid/", reader.GetLinkData(1).Item2);
            var answers = reader.GetAnswerData(1);
            // The rectangles split on the comma, so the second is 50,60,70,80; the groups 1-2,3
            // give {3} as the second group.
            Assert.Equal(new System.Windows.Rect(50, 60, 70, 80), answers.Item1[1]);
            Assert.Equal(new[] { 3 }, answers.Item2[1]);
            Assert.Equal(new byte[] { 1, 2, 3 }, reader.GetBackgroundData(0));
            Assert.Equal(500, reader.GetControlResource(0).Single().PlayTime);
            Assert.Equal(20, reader.GetControlResource(0).Single().Top);
            var drawing = reader.GetDrawingResource(0);
            Assert.Equal(new[] { 0, 40 }, drawing.Select(d => d.Time));
            Assert.Equal(PenMoveDataFrame.StateWrite, drawing[0].State);
            // The second block has no drawing, so the result is null.
            Assert.Null(reader.GetDrawingResource(1));
            Assert.Equal(417 * 2, reader.GetAudioResource(1).Length);
            Assert.True(reader.IsFinalScreen);
            // Index BlockCount addresses the end screen, here the two bytes passed to Build.
            Assert.Equal(new byte[] { 9, 9 }, ((MemoryStream)reader.GetBackgroundResource(2)).ToArray());
            Assert.Equal(new[] { 104.0, 52.0 }, reader.GetDuration().Select(d => d.TotalMilliseconds));
        }

        [Fact]
        public void ReadsFromStreamFromItsStart()
        {
            var reader = new TBCFileReader();
            // Built without flags, passwords or a period, so all those checks are off.
            reader.Read(new MemoryStream(TbcFile.Build(Lesson())));

            Assert.Equal(2, reader.BlockCount);
            Assert.False(reader.IsPassword || reader.IsPeriod || reader.IsSpeedPlay);
        }

        [Fact]
        public void Mp3DurationLeavesOutId3Tag()
        {
            // The ID3v2 header's synchsafe size bytes 0,0,1,0 give 1 × 128 = 128, matching the 128
            // tag bytes that follow, so only the four MP3 frames may count towards the 104.25
            // result.
            var tag = new byte[] { (byte)'I', (byte)'D', (byte)'3', 3, 0, 0, 0, 0, 1, 0 };

            Assert.Equal(104.25, GartaNix.Models.AudioManager.GetMp3DurationTime(tag.Concat(new byte[128]).Concat(TbcFile.Mp3(4)).ToArray()));
        }

        [Fact]
        public void EndScreenFallsBackToDefaultImage()
        {
            var reader = new TBCFileReader();
            reader.Read(TbcFile.Build(Lesson()));

            // With no end screen stored, the end-screen index yields a default image that begins
            // with the PNG signature, and one index past it yields null.
            var png = ((MemoryStream)reader.GetBackgroundResource(reader.BlockCount)).ToArray();

            Assert.False(reader.IsFinalScreen);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
            Assert.Null(reader.GetBackgroundResource(reader.BlockCount + 1));
        }

        [Theory]
        [InlineData("missing", 0)]
        [InlineData("extension", 1)]
        [InlineData("id", 100)]
        [InlineData("header", 200)]
        [InlineData("resource", 300)]
        public void ErrorsCarryTheirCode(string fault, int code)
        {
            var dir = TbcFile.TempDir();
            var data = TbcFile.Build(Lesson());
            // Each fault spoils the built file in one way: no file at all (0), an extension that
            // is not a lesson one (1), a changed first identifier byte (100), one byte overwritten
            // past the fixed header fields (200), or the last ten bytes cut off (300).
            var path = Path.Combine(dir, fault == "extension" ? "lesson.txt" : "lesson.TBT");
            if (fault == "id") data[0] = (byte)'X';
            if (fault == "header") data[7 + 1 + 48 + 3] = 0x7F;
            if (fault == "resource") Array.Resize(ref data, data.Length - 10);
            if (fault != "missing") File.WriteAllBytes(path, data);

            var error = Assert.Throws<TBCReadException>(() => new TBCFileReader().Read(path));

            Assert.Equal(code, error.HResult);
        }

        [Fact]
        public void CategoryAndFilterFollowTheExtensions()
        {
            // Extension matching ignores case, and a TBO extension gives no TBC category.
            Assert.Equal(FileCategory.TestMovie, TBCFileReader.GetCategory(@"c:\a\b.tbmt"));
            Assert.Equal(FileCategory.None, TBCFileReader.GetCategory("b.TBO"));
            Assert.Equal("(*.TBC;*.TBM;*.TBT;*.TBMT)|*.TBC;*.TBM;*.TBT;*.TBMT", TBCFileReader.GetFiler());
        }

        [Fact]
        public void StaticResourceReadersReadPartFiles()
        {
            var dir = TbcFile.TempDir();
            File.WriteAllBytes(Path.Combine(dir, "a.bcd"), TbcFile.Bcd(new[] { 70000, 16, 1, 2, 1, 0 }));
            File.WriteAllBytes(Path.Combine(dir, "a.pmd"), TbcFile.Pmd(new[] { 5, 1, 2, 255, 1, 1, 0x11, 0, 1 }));

            Assert.Equal(70000, TBCFileReader.GetControlResource(Path.Combine(dir, "a.bcd")).Single().RecordTime);
            Assert.Equal(PenMoveDataFrame.ShapeRect, TBCFileReader.GetDrawingResource(Path.Combine(dir, "a.pmd")).Single().Shape);
            Assert.Null(TBCFileReader.GetDrawingResource(Path.Combine(dir, "none.pmd")));

            // Each part file is read and then serialized again, and the bytes must match the file.
            foreach (var (name, data) in new[] {
                ("a.bcd", TBCFileReader.SerializeBCD(TBCFileReader.GetControlResource(Path.Combine(dir, "a.bcd")))),
                ("a.pmd", TBCFileReader.SerializePMD(TBCFileReader.GetDrawingResource(Path.Combine(dir, "a.pmd")))) })
            {
                data.Position = 0;
                // ReadBytes(100) returns at most 100 bytes, so the comparison holds only while the
                // part files stay below that size.
                Assert.Equal(File.ReadAllBytes(Path.Combine(dir, name)), new BinaryReader(data).ReadBytes(100));
            }
        }
    }
}
