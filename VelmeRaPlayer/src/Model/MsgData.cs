namespace VelmeRaPlayer.Model
{
    /// <summary>
    /// メッセージコマンドの分類
    /// </summary>
    public abstract class MsgData
    {
        /// <summary>
        /// ビュー:メイン表示
        /// </summary>
        public const string TYPE_MENU = "MENU";
        /// <summary>
        /// ビュー:別窓表示
        /// </summary>
        public const string TYPE_WINDOW = "WINDOW";
    }
}
