/*
 * Holds a start position and a length that together describe one region.
 */
namespace VelmeRa
{
    public struct DataArea
    {
        public long Position { get; set; }
        public int Length { get; set; }

        /// <summary>
        /// The int position widens into the long property, limiting constructed positions to int
        /// range.
        /// </summary>
        public DataArea(int position, int length)
            : this()
        {
            Position = position;
            Length = length;
        }
    }
}
