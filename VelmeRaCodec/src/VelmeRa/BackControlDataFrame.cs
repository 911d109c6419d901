/*
 * Mutable value type grouping two int times, an event byte, two unsigned 16-bit positions and a
 * float scale.
 */
using System;

namespace VelmeRa
{
    public struct BackControlDataFrame
    {
        public int RecordTime { get; set; }
        public byte Event { get; set; }
        public UInt16 Left { get; set; }
        public UInt16 Top { get; set; }
        public float Scale { get; set; }
        public int PlayTime { get; set; }
    }
}
