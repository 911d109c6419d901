/*
 * Loads a project's list of blocks from a directory into this ProjectFrame. If the directory's top
 * level holds any project-data file, the first one enumerated is parsed as text; otherwise one
 * entry is made per block file found there, with type Common and no answer data. GetBlockPath
 * returns null for a number outside 0 to Count − 1, so it yields paths only once Read has filled
 * Count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;

using VelmeRaCodec.VelmeRa.Contents.Data;


namespace VelmeRa.Contents.Decode
{
    public class TBCProjectReader : ProjectFrame
    {
        public string ProjectPath { get; private set; }

        public TBCProjectReader()
        {
            this.ProjectPath = string.Empty;
        }
        public TBCProjectReader(string projpath)
        {
            this.ProjectPath = projpath;
        }


        /// <summary>
        /// Returns false without changing Count or DataCollection when the directory is missing.
        /// </summary>
        public bool Read()
        {
            if (!Directory.Exists(ProjectPath))
            {
                return false;
            }

            ProjectFrame pfrm = ReadProject(ProjectPath);
            this.Count = pfrm.Count;
            this.DataCollection = pfrm.DataCollection;

            return true;
        }

        public bool Read(string projpath)
        {
            this.ProjectPath = projpath;
            return Read();
        }

        public string GetBlockPath(int num)
        {
            if (num < 0 || num >= Count)
            {
                return null;
            }

            return Path.Combine(ProjectPath, this.DataCollection[num].BlockName + TBCCommons.TBC_BLOCKEXT);
        }

        /// <summary>
        /// Directory enumeration order is not defined, so with several project-data files which one
        /// is read is not fixed.
        /// </summary>
        public static ProjectFrame ReadProject(string projpath)
        {
            List<string> fpathlist = Directory.EnumerateFiles(projpath, "*" + TBCCommons.TBC_PROJECTEXT, SearchOption.TopDirectoryOnly).ToList();
            if (fpathlist.Count > 0)
            {
                return ReadProjectFromPdata(fpathlist[0]);
            }

            return ReadProjectFromBlock(projpath);
        }

        /// <summary>
        /// Layout: a count line, then seven lines per entry: block name, type as a decimal byte,
        /// chapter name, link name, link address, answer rectangles and answer groups. int.Parse
        /// throws on a missing or non-numeric count line.
        /// </summary>
        private static ProjectFrame ReadProjectFromPdata(string pdatapath)
        {
            ProjectFrame pfrm = new ProjectFrame();

            using (var stream = new MemoryStream(File.ReadAllBytes(pdatapath)))
            using (var reader = new StreamReader(stream, TBCCommons.PDATA_ENCODE))
            {
                pfrm.Count = int.Parse(reader.ReadLine());

                var list = new List<ProjectData>(pfrm.Count);
                for (int i = 0; i < pfrm.Count; i++)
                {
                    ProjectData pdata = default(ProjectData);

                    pdata.BlockName = reader.ReadLine();
                    pdata.Type = (BlockCategory)Convert.ToByte(reader.ReadLine());
                    pdata.ChapterName = reader.ReadLine();
                    pdata.LinkName = reader.ReadLine();
                    pdata.LinkAddress = reader.ReadLine();
                    pdata.AnswerRects = GetAnswerRects(reader.ReadLine());
                    pdata.AnswerGroups = GetAnswerGroups(reader.ReadLine());

                    list.Add(pdata);
                }
                pfrm.DataCollection = list;

                return pfrm;
            }
        }

        private static ProjectFrame ReadProjectFromBlock(string projpath)
        {
            var list = new List<ProjectData>();
            foreach (var item in Directory.EnumerateFiles(projpath, "*" + TBCCommons.TBC_BLOCKEXT, SearchOption.TopDirectoryOnly))
            {
                ProjectData pdata = default(ProjectData);

                pdata.BlockName = Path.GetFileNameWithoutExtension(item);
                pdata.Type = BlockCategory.Common;
                pdata.ChapterName = string.Empty;
                pdata.LinkName = string.Empty;
                pdata.LinkAddress = string.Empty;
                pdata.AnswerRects = null;
                pdata.AnswerGroups = null;

                list.Add(pdata);
            }

            return new ProjectFrame()
            {
                Count = list.Count,
                DataCollection = list
            };
        }

        /// <summary>
        /// Rectangles are comma-separated, each x-y-width-height, e.g. "10-20-30-40,0-0-5-5" gives
        /// two. The '-' separator rules out negative values, and double.Parse uses the current
        /// culture's decimal separator. An empty line gives null.
        /// </summary>
        private static IList<Rect> GetAnswerRects(string areacsv)
        {
            if (!string.IsNullOrEmpty(areacsv))
            {
                List<Rect> list = new List<Rect>();

                string[] sarea = areacsv.Split(',');
                for (int i = 0; i < sarea.Length; i++)
                {
                    string[] splts = sarea[i].Split('-');
                    list.Add(new Rect(double.Parse(splts[0]), double.Parse(splts[1]), double.Parse(splts[2]), double.Parse(splts[3])));
                }

                return list;
            }

            return null;
        }

        /// <summary>
        /// Groups are comma-separated lists of '-'-separated ints, e.g. "1-2-3,4-5" gives
        /// [[1,2,3],[4,5]]; an empty line gives null.
        /// </summary>
        private static IList<IList<int>> GetAnswerGroups(string bgrpcsv)
        {
            if (!string.IsNullOrEmpty(bgrpcsv))
            {
                List<IList<int>> list = new List<IList<int>>();

                string[] groupvs = bgrpcsv.Split(',');
                for (int i = 0; i < groupvs.Length; i++)
                {
                    string[] sblk = groupvs[i].Split('-');
                    list.Add(sblk.Select(blk => int.Parse(blk)).ToList());
                }

                return list;
            }

            return null;
        }
    }
}
