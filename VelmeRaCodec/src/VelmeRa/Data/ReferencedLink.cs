using System.Windows.Media;

namespace VelmeRa.Data
{
    /// <summary>
    /// 参照URL情報
    /// </summary>
    public class ReferencedLink
    {
        /// <summary>
        /// 表題
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// URL
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 表示色
        /// </summary>
        public Color Color { get; set; }
    }
}
