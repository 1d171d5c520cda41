using System.Collections.Generic;

namespace Vector.CANalyzer.Panels.Runtime
{
    /// <summary>
    /// A block in the CAPL output buffer is a display update request in one direction (background or
    /// foreground), added with "write", "writeEx", "cls". A BufferDescription contains the description 
    /// of paragraphs which is a region with its text ended with a newline sign.
    /// </summary>
    internal class BufferDescription
    {
        /// <summary>
        /// Text length of the block; stays zero for color blocks.
        /// </summary>
        internal int mLength;
        /// <summary>
        /// Offsets just past each newline, in ascending order: "ab\ncd\n" gives 3 and 6.
        /// </summary>
        internal List<int> mParagraphs = new List<int>();

    } // class BufferDescription
} //namespace Vector.CANalyzer.Panels.Runtime
