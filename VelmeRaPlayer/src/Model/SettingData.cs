/*
 * Names for the settings XML and keys for player options: capture modes, bar and component
 * targets, state names, XML element and attribute names, and seek step sizes. It also holds two
 * per-user folder paths. The class is abstract and holds no instance state; tbpSettings inherits
 * from it, so these constants can be used there without qualification. The seek times are in
 * milliseconds: 5000 is 5 seconds, 300000 is 5 minutes and 1800000 is 30 minutes. The two static
 * paths join LocalApplicationData or ApplicationData with the Windows Forms
 * Application.CompanyName and ProductName values. They are computed once, when the class is first
 * used.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// SettingDataクラス
    /// 設定に関するデータを定義する
    /// </summary>
    public abstract class SettingData
    {
        // アプリケーション名
        public const string AdminOption = "AdminOption";
        // メディアのモード名
        public const string MediaMode = "ModeMedia";

        // フェードイン切り替えの模倣処理のサイクル（複数秒）
        public const int TBP_BLOCK_TRANS = 30;
        // フレーム送り/戻し[短] ※1ミリ秒単位による
        public const int TBP_SEEK_SHORTTIME = 5000;
        // フレーム送り/戻し[中] ※1ミリ秒単位による
        public const int TBP_SEEK_MIDDLETIME = 300000;
        // フレーム送り/戻し[長] ※1ミリ秒単位による
        public const int TBP_SEEK_LONGTIME = 1800000;
        // プレビューしない場合のスキップ量
        public const int TBP_SEEK_NONE = 0;
        // プレビューしない場合のスキップ量
        public const int TBP_SEEK_SHORT = 60;
        // プレビューしない場合のスキップ量
        public const int TBP_SEEK_MIDDLE = 120;
        // プレビューしない場合のスキップ量
        public const int TBP_SEEK_LONG = 180;

        // キャプチャ・描画部分のみという指定
        public const string CAP_IMG = "view";
        // ウィンドウキャプチャという指定
        public const string CAP_WIN = "full";
        // 矩形選択キャプチャという指定
        public const string CAP_RNG = "rect";
        // フレキシブルバーのメニュー関連という指定
        public const string BAR_MENU = "menu";
        // フレキシブルバーのシーク関連という指定
        public const string BAR_SEEK = "seek";
        // フレキシブルバーのコントロール関連という指定
        public const string BAR_CONT = "control";
        // フレキシブルバーのステータス関連という指定
        public const string BAR_STTS = "status";
        // 背景という指定
        public const string COMP_IMG = "back";
        // コントローラという指定
        public const string COMP_CTL = "ctrl";
        // 描画レイヤという指定
        public const string COMP_DRW = "draw";
        // サウンドという指定
        public const string COMP_SND = "sound";
        // 全体という指定
        public const string COMP_ALL = "all";
        // 進挙動状態という指定
        public const string STATE_PR = "PROGRESS";
        // 画像挙動状態という指定
        public const string STATE_SP = "SPECIAL";

        // VelmeRaサーバーキー
        public const string TBP_SVKEY = "VELMERA";

        // 設定用XMLファイル
        public const string SETTINGS_XML = "settings.xml";
        // 設定XMLの基点要素
        public const string ROOTELEM_TBP = "VelmeRaPlayer";

        // 設定XML要素
        public const string MAINELEM_PLAYER = "Main";
        /// <summary>
        /// Names for the Volume and Update entries, listed with the Main element name. Any change
        /// to these strings changes which names are read from and written to settings.xml.
        /// </summary>
        public const string PLAYELEM_VOLUME = "Volume";
        /// <summary>
        /// Kept alongside Volume under the same group comment.
        /// </summary>
        public const string PLAYELEM_UPDATE = "Update";

        // 設定XML要素
        public const string OPTELEM_VIEW = "View";
        // 拡大設定
        public const string VIEWELEM_BGFIT = "BGFit";
        // 重撮設定
        public const string VIEWELEM_SEEK = "Seek";

        // 設定XML要素
        public const string OPTELEM_MOUSE = "Mouse";
        // マウスボタン（左シングル）
        public const string MOUSEELEM_LEFTS = "LeftS";
        // マウスボタン（左ダブル）
        public const string MOUSEELEM_LEFTD = "LeftD";
        // マウスボタン（ホイール）
        public const string MOUSEELEM_WHEEL = "Wheel";
        // マウスボタン4th
        public const string MOUSEELEM_4TH = "Side4Th";
        // マウスボタン5th
        public const string MOUSEELEM_5TH = "Side5Th";

        // LocalApplicationDataのパス
        public static readonly string tbp_LocalPath =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Application.CompanyName,
                Application.ProductName);
        // ApplicationDataのパス
        public static readonly string tbp_RoamingPath =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Application.CompanyName,
                Application.ProductName);
    }
}
