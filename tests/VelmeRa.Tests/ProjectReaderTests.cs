/*
 * Tests the readers for unpacked projects: the TBC project file with its block files, the TBO
 * sequence file or, when that is absent, file matching by name. It also tests the helpers that
 * pick a project category and build open-file filters. Each test works in its own folder from
 * TbcFile.TempDir.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VelmeRa.Contents;
using VelmeRa.Contents.Decode;
using VelmeRa.Object;
using VelmeRa.Object.Decode;
using Xunit;

namespace VelmeRa.Tests
{
    public class ProjectReaderTests
    {
        /// <summary>
        /// Writes a block file as an Int32 length and Shift-JIS header text. Four parts follow in
        /// the order background, control, drawing, audio, each as an Int32 length and its bytes.
        /// The drawing part can be replaced, and an empty array gives a block without a drawing.
        /// </summary>
        private static string WriteBlock(string dir, string name, string header, byte[] drawing = null)
        {
            var path = Path.Combine(dir, name + TBCCommons.TBC_BLOCKEXT);
            var w = new BinaryWriter(File.Create(path));
            var head = TbcFile.Sjis.GetBytes(header);
            w.Write(head.Length);
            w.Write(head);
            foreach (var part in new[] { new byte[] { 1, 2 }, TbcFile.Bcd(new[] { 0, 1, 0, 0, 1, 0 }), drawing ?? TbcFile.Pmd(new[] { 10, 0, 0, 0, 1, 1, 0, 0, 1 }, new[] { 750, 0, 0, 0, 1, 1, 0, 0, 3 }), TbcFile.Mp3(1) })
            {
                w.Write(part.Length);
                w.Write(part);
            }
            w.Close();
            return path;
        }

        [Fact]
        public void ProjectFileListsBlocks()
        {
            var dir = TbcFile.TempDir();
            // After the block count, each block takes seven lines: name, type code, chapter, link
            // title, link URL, answer rectangles and answer groups. Type code 2 reads as Chapter,
            // an empty rectangle line gives null, and 1-2,3 splits on the comma into the groups
            // {1,2} and {3}.
            File.WriteAllText(Path.Combine(dir, "p" + TBCCommons.TBC_PROJECTEXT), "2\nb1\n2\nCh1\n\n\n\n\nb2\n16\n\nL\nhttp://x.invalid/\n1-2-3-4\n1-2,3\n", Encoding.UTF8);
            var project = new TBCProjectReader(dir);

            Assert.True(project.Read());
            Assert.Equal(2, project.Count);
            Assert.Equal(BlockCategory.Chapter, project.DataCollection[0].Type);
            Assert.Equal("Ch1", project.DataCollection[0].ChapterName);
            Assert.Null(project.DataCollection[0].AnswerRects);
            Assert.Equal(new[] { 1, 2 }, project.DataCollection[1].AnswerGroups[0]);
            Assert.Equal(Path.Combine(dir, "b2.blk"), project.GetBlockPath(1));
            // Index 2 is past the two blocks, so the path is null; a folder that does not exist
            // reads as false.
            Assert.Null(project.GetBlockPath(2));
            Assert.False(new TBCProjectReader(Path.Combine(dir, "none")).Read());
        }

        [Fact]
        public void WithoutProjectFileEachBlockFileIsPlainBlock()
        {
            var dir = TbcFile.TempDir();
            WriteBlock(dir, "only", "bg:a.png\n");

            // With no project file, each block file becomes a Common block named after its file.
            var frame = TBCProjectReader.ReadProject(dir);

            Assert.Equal("only", frame.DataCollection.Single().BlockName);
            Assert.Equal(BlockCategory.Common, frame.DataCollection[0].Type);
        }

        [Fact]
        public void BlockReaderReadsAndExpandsParts()
        {
            var dir = TbcFile.TempDir();
            // Header lines are key:value pairs; ds gives the display size as width-height and dt
            // gives the display time.
            var path = WriteBlock(dir, "blk", "bg:a.png\nct:a.bcd\ndw:a.pmd\nau:a.mp3\nds:640-480\ndt:5\n");
            var block = new TBCBlockReader(path);

            Assert.True(block.Read());
            Assert.Equal(new System.Windows.Size(640, 480), block.Header.DisplaySize);
            Assert.Equal(5, block.Header.DisplayTime);
            Assert.Equal(new byte[] { 1, 2 }, block.GetBackgroundData());
            Assert.Equal(BCE_TYPE_PLAY, block.GetControlResource().Single().Event);
            Assert.Equal(750, block.GetDrawingTime());
            // An empty drawing part gives a drawing time of 0.
            var undrawn = new TBCBlockReader(WriteBlock(dir, "undrawn", "bg:a.png\n", new byte[0]));
            Assert.True(undrawn.Read());
            Assert.Equal(0, undrawn.GetDrawingTime());
            // One MP3 frame from TbcFile.Mp3 is 417 bytes long.
            Assert.Equal(417, block.GetAudioResource().Length);
            Assert.Equal("a.mp3", TBCBlockReader.ReadHeader(path).AudioName);

            // Expand writes each part into a folder named after the block, inside the output
            // folder.
            Assert.True(block.Expand(Path.Combine(dir, "out")));
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(dir, "out", "blk", "a.png")));
            Assert.False(new TBCBlockReader(Path.Combine(dir, "none.blk")).Read());
        }

        private const byte BCE_TYPE_PLAY = 1;

        [Fact]
        public void ExpandRejectsPartNameOutsideBlockFolder()
        {
            var dir = TbcFile.TempDir();
            // A part name starting with ../ would land outside the block folder, so Expand throws
            // InvalidDataException and nothing is written there.
            var path = WriteBlock(dir, "blk", "bg:../escape.png\nct:a.bcd\ndw:a.pmd\nau:a.mp3\n");

            Assert.Throws<InvalidDataException>(() => new TBCBlockReader(path).Expand(Path.Combine(dir, "out")));
            Assert.False(File.Exists(Path.Combine(dir, "out", "escape.png")));
        }

        [Fact]
        public void TboProjectReadsSequenceFile()
        {
            var dir = TbcFile.TempDir();
            // The sequence file gives four lines per block: number, background, drawing, audio.
            // The number 301 makes the second block a pause block.
            File.WriteAllText(Path.Combine(dir, TBOCommons.TBO_SEQUENCE), "1\n1.png\n1.pmd\n1.mp3\n301\np.png\np.pmd\np.mp3\n", TBOCommons.TBO_ENCODE);
            var project = new TBOProjectReader(dir);

            Assert.True(project.Read());
            Assert.Equal(2, project.Count);
            Assert.True(project.DataCollection[1].IsPause());
            Assert.Equal(Path.Combine(dir, "1.mp3"), project.GetAudioPath(0));
            // Index 2 is past the two blocks, so null.
            Assert.Null(project.GetDrawingPath(2));
            Assert.Equal(TBCategory.TBO, TBCommons.GetTBCategoryFromProject(dir));

            // An empty sequence file gives no blocks.
            File.WriteAllText(Path.Combine(dir, TBOCommons.TBO_SEQUENCE), "");
            Assert.Equal(0, TBOProjectReader.ReadProject(dir).Count);
        }

        [Fact]
        public void TboProjectByNamesKeepsOnlyCompleteSets()
        {
            var dir = TbcFile.TempDir();
            foreach (var name in new[] { "a.pmd", "a.png", "a.mp3", "b.pmd", "b.png" })
                File.WriteAllBytes(Path.Combine(dir, name), new byte[1]);

            // Without a sequence file, files are grouped by base name. Only a, which has a
            // drawing, a background and an audio file, forms a block; b has no audio file and is
            // dropped. Such a folder is not reported as a TBO project.
            var frame = TBOProjectReader.ReadProject(dir);

            Assert.Equal("a.png", frame.DataCollection.Single().BackgroundName);
            Assert.Equal(TBCategory.None, TBCommons.GetTBCategoryFromProject(dir));
        }

        [Fact]
        public void CategoryFromProjectSeesProjectFile()
        {
            var dir = TbcFile.TempDir();
            // A .pdata file in the folder is enough for it to count as a TBC project.
            File.WriteAllText(Path.Combine(dir, "x.pdata"), "0\n");

            Assert.Equal(TBCategory.TBC, TBCommons.GetTBCategoryFromProject(dir));
        }

        [Fact]
        public void FiltersListExtensionsOfTheKindsAsked()
        {
            // The filter ends with the package extension only when packages are asked for; the
            // list overload builds one filter from exactly the categories it is given.
            Assert.EndsWith(";*.TBO-MN;*.TBPK", TBCommons.GetTBFilter(true));
            Assert.DoesNotContain("TBPK", TBCommons.GetTBFilter(false));
            Assert.Equal("(*.TBPK;*.TBM)|*.TBPK;*.TBM", TBCommons.GetTBFilter(new List<TBOCategory> { TBOCategory.Package }, new List<TBCCategory> { TBCCategory.Movie }));
        }
    }
}
