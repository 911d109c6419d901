/*
 * Pairs a chapter number with a name, fixed after construction, and shows only the name as text.
 */
namespace VelmeRa
{
    public class ChapterData
    {
        public int Number { get; private set; }
        public string Name { get; private set; }

        public ChapterData(int number, string name)
        {
            Number = number;
            Name = name;
        }

        /// <summary>
        /// Returns Name unchanged, so a null name gives a null string.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
