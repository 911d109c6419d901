/*
 * Parses command-line arguments into a tbpArgs value. The four switches must match exactly and are
 * case-sensitive; for example "-FIT" is treated as a possible file path instead. Any other
 * argument that names an existing file becomes StartupPath. Unknown arguments that are not
 * existing files are ignored.
 */
using System.IO;

namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// 起動引数のリスト構造体
    /// </summary>
    public struct tbpArgs
    {
        /// <summary>
        /// 強制起動かどうか
        /// </summary>
        public bool Force { get; set; }

        /// <summary>
        /// 背景マテリアルフィット
        /// </summary>
        public bool BackgroundFit { get; set; }

        /// <summary>
        /// シーク/タイムラインマーカーを操作時にプレビュー
        /// </summary>
        public bool SeekPreview { get; set; }

        /// <summary>
        /// アップデート確認を行わない
        /// </summary>
        public bool UncheckUpdate { get; set; }

        /// <summary>
        /// 起動と同時にVelmeRaファイルを開く
        /// </summary>
        public string StartupPath { get; set; }
    }

    /// <summary>
    /// 起動引数比較クラス
    /// </summary>
    public class tbpArgsIdentify
    {
        private const string ForceCommand = "-force";
        private const string FitCommand = "-fit";
        private const string PreviewCommand = "-preview";
        private const string UncheckCommand = "-uncheck";

        public static tbpArgs GetArgsIdentify(string[] args)
        {
            var argSet = new tbpArgs();
            // A null array gives all flags false and StartupPath null.
            if (args == null)
            {
                return argSet;
            }

            // Order does not matter for the flags; for {"-fit", "a.tbp"} with a.tbp present,
            // BackgroundFit is true and StartupPath is "a.tbp".
            foreach (var s in args)
            {
                switch (s)
                {
                    case ForceCommand:
                        argSet.Force = true;
                        continue;
                    case FitCommand:
                        argSet.BackgroundFit = true;
                        continue;
                    case PreviewCommand:
                        argSet.SeekPreview = true;
                        continue;
                    case UncheckCommand:
                        argSet.UncheckUpdate = true;
                        continue;
                    default:
                        // When several existing files are passed, the last one wins.
                        if (File.Exists(s))
                        {
                            argSet.StartupPath = s;
                            continue;
                        }
                        // Leaves only the switch; the loop goes on to the next argument.
                        break;
                }
            }
            return argSet;
        }
    }
}
