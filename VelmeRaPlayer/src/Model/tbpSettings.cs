/*
 * Reads and writes settings files in the per-user roaming and local folders found through
 * SettingManager. Each method first tries to create its folder if it is missing, and ignores
 * whether that worked. Roaming writes replace the file, either as text or as a saved XDocument,
 * while local writes append. Failures come back as null or false instead of exceptions.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// 設定用のXMLのハンドリング
    /// </summary>
    internal class tbpSettings : SettingData
    {
        /// <summary>
        /// カレントユーザーの情報
        /// </summary>
        public static string RomingInput(string filename)
        {
            // The creation result is ignored; when creation fails, the later checks or the try
            // block turn this into null or false.
            if (!SettingManager.CheckAppRoming(out string roming))
            {
                tbpFileManager.CreateDirectory(roming);
            }

            string filepath = Path.Combine(roming, filename);

            // 設定ファイルがある場合
            if (File.Exists(filepath))
            {
                return filepath;
            }
            // Null also when the folder was only just created, since it cannot yet hold the file.
            return null;
        }

        /// <summary>
        /// カレントユーザーの情報に書き込む
        /// </summary>
        public static bool RomingOutput(string filename, string content)
        {
            if (!SettingManager.CheckAppRoming(out string roming))
            {
                tbpFileManager.CreateDirectory(roming);
            }

            try
            {
                // Replaces any existing content and always adds a trailing newline.
                File.WriteAllText(Path.Combine(roming, filename), content + Environment.NewLine);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// カレントユーザーの情報に書き込む（XML用）
        /// </summary>
        public static bool RomingOutput_XML(string filename, XDocument xDoc)
        {
            if (!SettingManager.CheckAppRoming(out string roming))
            {
                tbpFileManager.CreateDirectory(roming);
            }

            try
            {
                // xDoc.Save overwrites an existing file; exceptions such as a missing folder give
                // false.
                string filepath = Path.Combine(roming, filename);

                // 引数のXML要素の書き込みにて既に存在する場合は该当情報に対して上書き保存を行う
                xDoc.Save(filepath);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /* ☆Local階層☆ *********************************************** */

        /// <summary>
        /// 共通設定の情報
        /// </summary>
        public static string LocalInput(string filename)
        {
            if (!SettingManager.CheckAppLocal(out string local))
            {
                tbpFileManager.CreateDirectory(local);
            }

            // Checked again because the creation above may have failed silently.
            if (!Directory.Exists(local))
            {
                return null;
            }

            try
            {
                // Returns the whole file as one string; a missing file or read error gives null.
                return File.ReadAllText(Path.Combine(local, filename));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 共通設定の情報に書き込む
        /// </summary>
        public static bool LocalOutput(string filename, string content)
        {
            if (!SettingManager.CheckAppLocal(out string local))
            {
                tbpFileManager.CreateDirectory(local);
            }

            try
            {
                // Appends one entry per call with a trailing newline, unlike RomingOutput, which
                // replaces the file.
                File.AppendAllText(Path.Combine(local, filename), content + Environment.NewLine);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
