using System.Collections.Generic;

namespace VelmeRa.Object
{
    /// <summary>
    /// プロジェクトデータ構造体
    /// </summary>
    public struct ProjectData
    {
        /// <summary>
        /// 通し番号
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// 背景名
        /// </summary>
        public string BackgroundName { get; set; }

        /// <summary>
        /// 描画名
        /// </summary>
        public string DrawingName { get; set; }

        /// <summary>
        /// 音声名
        /// </summary>
        public string AudioName { get; set; }

        /// <summary>
        /// プロジェクトデータが揃っているか
        /// </summary>
        public bool IsCompleted()
        {
            // Complete means the background, drawing and audio names are all non-empty; this
            // project form has no control name.
            if (string.IsNullOrEmpty(BackgroundName) || string.IsNullOrEmpty(DrawingName) || string.IsNullOrEmpty(AudioName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// ポーズデータかどうかを判定するメソッド
        /// </summary>
        public bool IsPause()
        {
            // Numbers from TBO_PAUSE upward mark pause rows: 299 is not a pause, while 300 and
            // above are.
            return (Number >= TBOCommons.TBO_PAUSE);
        }
    }

    /// <summary>
    /// プロジェクトフレーム
    /// </summary>
    public class ProjectFrame
    {
        /// <summary>
        /// プロジェクト要素の数
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 構成データのリスト
        /// </summary>
        public IList<ProjectData> DataCollection { get; set; }
    }
}
