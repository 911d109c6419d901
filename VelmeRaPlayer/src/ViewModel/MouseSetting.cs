/*
 * Pairs an integer ID with a display name, and declares six ushort action codes numbered 0 through
 * 5 that this class's own members do not use.
 */
namespace VelmeRaPlayer.ViewModel
{
    public class MouseSetting
    {
        public const ushort GES_NOTHING = 0x00;
        public const ushort GES_PLAYPAUSE = 0x01;
        public const ushort GES_STOP = 0x02;
        public const ushort GES_PREBLOCK = 0x03;
        public const ushort GES_NEXTBLOCK = 0x04;
        public const ushort GES_FULLWIN = 0x05;

        private int _id;
        private string _name;

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
