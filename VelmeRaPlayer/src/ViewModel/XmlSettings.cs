/*
 * Keeps the player's settings in an XML document that is either loaded from settings.xml, found
 * through SettingManager, or built from defaults and command-line arguments. It is saved back
 * through tbpSettings. Values are read and written by element name across the whole document, and
 * the section name is used only when a missing element must be added. Changes stay in memory until
 * SettingsSave is called.
 */
using System;
using System.Xml.Linq;
using VelmeRaPlayer.Model;
using VelmeRaPlayer.Properties;

namespace VelmeRaPlayer.ViewModel
{
    /// <summary>
    /// 設定情報のXML管理
    /// </summary>
    public class XmlSettings : ViewModelBase
    {
        /// <summary>
        /// XMLドキュメント
        /// </summary>
        XDocument xmlDoc = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public XmlSettings(tbpArgs args = default)
        {
            // Any exception while loading, such as malformed XML, replaces the settings with
            // defaults and saves them at once, overwriting the old file.
            try
            {
                //変数情報をxmlファイルから探して読み込む
                SettingsLoad(args);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                //作成できない場合はデフォルトで作る
                CreateXDoc(args);
                //直ちに保存する
                SettingsSave();
            }
        }

        /// <summary>
        /// xmlファイルを作り上げる
        /// </summary>
        void CreateXDoc(tbpArgs args)
        {
            // Command-line flags become the strings True or False. UncheckUpdate is inverted, so
            // passing it writes False into Main/Update.
            string backfit = args.BackgroundFit ? bool.TrueString : bool.FalseString;
            string seeking = args.SeekPreview ? bool.TrueString : bool.FalseString;
            string checkUpdate = args.UncheckUpdate ? bool.FalseString : bool.TrueString;
            //ドキュメントを追加
            xmlDoc = new XDocument
            {
                Declaration = new XDeclaration("1.0", "utf-8", "true")
            };
            //フォーマット化
            xmlDoc.Add(
                new XElement("VelmeRaPlayer",
                    new XElement("Main",
                        new XElement("Volume", 100),
                        new XElement("Update", checkUpdate)
                    ),
                    new XElement("View",
                        new XElement("BGFit", backfit),
                        new XElement("Seek", seeking)
                    ),
                    new XElement("Mouse",
                        new XElement("LeftS", MouseSetting.GES_PLAYPAUSE),
                        new XElement("LeftD", MouseSetting.GES_FULLWIN),
                        new XElement("Wheel", MouseSetting.GES_NOTHING),
                        new XElement("Side4Th", MouseSetting.GES_PREBLOCK),
                        new XElement("Side5Th", MouseSetting.GES_NEXTBLOCK)
                )));
        }

        /// <summary>
        /// 設定値を読み込みる
        /// </summary>
        /// <returns>設定値が読込完了した場合はtrue</returns>
        public bool SettingsLoad(tbpArgs args)
        {
            //設定ファイルを探す
            string settingsFile = SettingManager.GetAppRomingFile("settings.xml");
            // When no file is found, the defaults are built and saved at once so the next start
            // finds a file.
            if (string.IsNullOrEmpty(settingsFile)) {
                //ファイルが見つからない場合、プログラムに内蔵されてる設定を使う
                CreateXDoc(args);
                //直ちに保存する
                SettingsSave();
            }
            else {
                //指定コマンドライン引数をXDocに反映させる設定
                xmlDoc = XDocument.Load(settingsFile);
                // Only with Force do the command-line values overwrite the three stored settings,
                // which are then saved at once; otherwise the file's values win.
                if (args.Force)
                {
                    string backfit = args.BackgroundFit ? bool.TrueString : bool.FalseString;
                    string seeking = args.SeekPreview ? bool.TrueString : bool.FalseString;
                    string checkUpdate = args.UncheckUpdate ? bool.FalseString : bool.TrueString;
                    SetSetting("View", "BGFit", backfit);
                    SetSetting("View", "Seek", seeking);
                    SetSetting("Main", "Update", checkUpdate);
                    SettingsSave();
                }
            }
            //終了
            return true;
        }

        /// <summary>
        /// 設定値を取得する
        /// </summary>
        /// <param name="type">取得する設定の分類</param>
        /// <param name="key">取得する設定のキー</param>
        /// <param name="defvalue">設定が見つからない場合に使うデフォルト値</param>
        /// <returns></returns>
        public string GetSetting(string type, string key, string defvalue = "")
        {
            //設定値を取得してみる
            string settingStr = string.Empty;
            // Takes the first element named key anywhere in the document, whatever section it sits
            // in; type is not used for reading.
            foreach (var item in xmlDoc.Descendants(key)) { settingStr = item.Value; break; }

            //デフォルト指定がない場合は取得値をそのまま返す
            if (string.IsNullOrEmpty(defvalue)) { return settingStr; }

            //設定値がない場合はデフォルト設定で返す
            if (string.IsNullOrEmpty(settingStr))
            {
                // When the value is missing or empty and a default is given, the default is
                // appended under the first element named type. It reaches the file only with a
                // later SettingsSave. With no such section nothing is added, but the default is
                // still returned.
                foreach (var item in xmlDoc.Descendants(type)) { item.Add(new XElement(key, defvalue)); break; }
                settingStr = defvalue;
            }

            if (string.IsNullOrEmpty(settingStr)) { settingStr = defvalue; }
            return settingStr;
        }

        /// <summary>
        /// 設定値を更新する
        /// </summary>
        /// <param name="type">取得する設定の分類</param>
        /// <param name="key">取得する設定のキー</param>
        /// <param name="value">変更する設定の値</param>
        public void SetSetting(string type, string key, string value)
        {
            var settingStr = string.Empty;
            // Updates the first element named key anywhere in the document and returns; only when
            // none exists does it go on to add one.
            foreach (var item in xmlDoc.Descendants(key)) { item.Value = value; return; }

            //設定値がない場合は追加する
            if (string.IsNullOrEmpty(settingStr))
            {
                // The new element goes under the first section named type; with no such section
                // the call changes nothing.
                foreach (var item in xmlDoc.Descendants(type)) { item.Add(new XElement(key, value)); return; }
            }
        }

        /// <summary>
        /// 設定値をファイルに保存する
        /// </summary>
        /// <returns></returns>
        public bool SettingsSave()
        {
            //XDocumentを保存したい
            if (xmlDoc != null)
            {
                //ファイルアウトフォルダを優先して保存する
                tbpSettings.RomingOutput_XML("settings.xml", xmlDoc);
                return true;
            }
            // False only when no document has been built or loaded.
            return false;
        }
    }
}
