namespace VelmeRa
{
    public struct DataArea
    {
        public long Position { get; set; }
        public int Length { get; set; }

        public DataArea(int posi, int leng)
            : this()
        {
            Position = posi;
            Length = leng;
        }
    }
}
