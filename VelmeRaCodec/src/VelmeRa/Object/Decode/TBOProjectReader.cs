/*
 * Loads the block list of a TBO project folder in one of two ways. If the folder holds the
 * sequence file, each record is read from it as four lines. Otherwise records are built by pairing
 * each drawing file with a background image and an audio file that share its base name. Read
 * copies the resulting Count and DataCollection into this object. The path getters then join the
 * folder path with each record's names, so Read must succeed before the getters return anything
 * but null.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace VelmeRa.Object.Decode
{
    /// <summary>
    /// TBOプロジェクトを読み込むクラス
    /// </summary>
    public class TBOProjectReader : ProjectFrame
    {
        /// <summary>
        /// プロジェクトのパス
        /// </summary>
        public string ProjectPath { get; private set; }

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public TBOProjectReader()
        {
            ProjectPath = string.Empty;
        }

        /// <summary>
        /// プロジェクトパスを指定したコンストラクタ
        /// </summary>
        public TBOProjectReader(string projpath)
        {
            ProjectPath = projpath;
        }

        /// <summary>
        /// プロジェクト開始
        /// </summary>
        public bool Read()
        {
            // A missing folder gives false, and Count and DataCollection keep their previous
            // values.
            if (!Directory.Exists(ProjectPath))
            {
                return false;
            }
            // The static ReadProject builds a separate frame. Only its two values are copied onto
            // this instance.
            ProjectFrame frame = ReadProject(ProjectPath);
            Count = frame.Count;
            DataCollection = frame.DataCollection;
            return true;
        }

        /// <summary>
        /// プロジェクトパスを上書きして開始
        /// </summary>
        public bool Read(string projpath)
        {
            // Replaces the stored path before reading, so a failed read still leaves the new path
            // in place.
            ProjectPath = projpath;
            return Read();
        }

        /// <summary>
        /// 背景データのパスを返すメソッド
        /// </summary>
        public string GetBackgroundPath(int index)
        {
            // Checks against Count, not the list's size. Before a successful Read, Count is 0, so
            // every index gives null.
            if (index < 0 || index >= Count)
            {
                return null;
            }
            // Path.Combine throws ArgumentNullException if the name is null. That can happen for a
            // sequence-file record cut short at the end of the file.
            return Path.Combine(ProjectPath, DataCollection[index].BackgroundName);
        }

        /// <summary>
        /// 描画データのパスを返すメソッド
        /// </summary>
        public string GetDrawingPath(int index)
        {
            if (index < 0 || index >= Count)
            {
                return null;
            }
            return Path.Combine(ProjectPath, DataCollection[index].DrawingName);
        }

        /// <summary>
        /// 音声データのパスを返すメソッド
        /// </summary>
        public string GetAudioPath(int index)
        {
            if (index < 0 || index >= Count)
            {
                return null;
            }
            return Path.Combine(ProjectPath, DataCollection[index].AudioName);
        }

        /// <summary>
        /// プロジェクト内の要素を判別するメソッド
        /// </summary>
        public static ProjectFrame ReadProject(string projpath)
        {
            // Looks for the sequence file directly inside projpath. Its presence alone selects the
            // sequence path, even if drawing files are also present.
            string seqpath = Path.Combine(projpath, TBOCommons.TBO_SEQUENCE);
            if (File.Exists(seqpath))
            {
                return ReadProjectFromSequence(seqpath);
            }
            return ReadProjectFromName(projpath);
        }

        /// <summary>
        /// 構成ファイルから判別するメソッド
        /// </summary>
        private static ProjectFrame ReadProjectFromSequence(string seqpath)
        {
            // The whole file is read into memory and decoded as Shift-JIS, the TBO encoding.
            using (MemoryStream mstream = new MemoryStream(File.ReadAllBytes(seqpath)))
            using (StreamReader sreader = new StreamReader(mstream, TBOCommons.TBO_ENCODE))
            {
                List<ProjectData> datalist = new List<ProjectData>();
                // do/while runs the body at least once, so an empty file still reaches the parse.
                do
                {
                    ProjectData data = new ProjectData();
                    try
                    {
                        // A record is four lines in order: number, background name, drawing name,
                        // audio name. A non-numeric number line ends the whole read and keeps only
                        // the records before it.
                        data.Number = int.Parse(sreader.ReadLine());
                        data.BackgroundName = sreader.ReadLine();
                        data.DrawingName = sreader.ReadLine();
                        data.AudioName = sreader.ReadLine();
                        // Added even if the file ended partway through, in which case the missing
                        // names are null. Such a record fails IsCompleted.
                        datalist.Add(data);
                    }
                    // An empty file gives no number line at all (null).
                    catch (Exception ex) when (ex is FormatException || ex is ArgumentNullException)
                    {
                        break;
                    }
                }
                while (!sreader.EndOfStream);
                // Count always equals the number of records actually added.
                return new ProjectFrame
                {
                    Count = datalist.Count,
                    DataCollection = datalist,
                };
            }
        }

        /// <summary>
        /// ファイル名から判別するメソッド
        /// </summary>
        private static ProjectFrame ReadProjectFromName(string projpath)
        {
            // Records built here never set Number, so it stays 0 and IsPause returns false for
            // them (0 is below TBO_PAUSE, 300).
            List<ProjectData> datalist = new List<ProjectData>();
            // Each top-level drawing file starts one candidate record.
            foreach (string dpath in Directory.EnumerateFiles(projpath, '*' + TBCommons.TB_DEXTENSION, SearchOption.TopDirectoryOnly))
            {
                ProjectData data = new ProjectData();
                data.DrawingName = Path.GetFileName(dpath);
                // Matches every top-level file with the drawing's base name and any extension,
                // including the drawing file itself, whose extension fits neither list and is
                // ignored.
                foreach (var mpath in Directory.EnumerateFiles(projpath, Path.GetFileNameWithoutExtension(dpath) + ".*", SearchOption.TopDirectoryOnly))
                {
                    string ext = Path.GetExtension(mpath);
                    // Contains compares strings exactly, so extension case matters: ".JPG" or
                    // ".MP3" match neither list.
                    if (TBCommons.TB_IEXTENSIONS.Contains(ext))
                    {
                        data.BackgroundName = Path.GetFileName(mpath);
                    }
                    else if (TBCommons.TB_AEXTENSIONS.Contains(ext))
                    {
                        data.AudioName = Path.GetFileName(mpath);
                    }

                    // Stops once both a background and an audio file are found. Files seen after
                    // that are ignored, and a later match in the same list overwrites an earlier
                    // one only before completion.
                    if (data.IsCompleted())
                    {
                        break;
                    }
                }
                // A drawing without both a matching image and a matching audio file is left out,
                // so the order of records follows the enumeration of drawing files, minus the
                // skipped ones.
                if (data.IsCompleted())
                {
                    datalist.Add(data);
                }
            }
            return new ProjectFrame
            {
                Count = datalist.Count,
                DataCollection = datalist,
            };
        }

    }
}
