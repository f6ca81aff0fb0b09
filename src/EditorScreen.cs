/*
 * Describes one screen as a fixed-size, sequentially laid-out record for marshaling. Its inline
 * strings and arrays occupy constant byte counts, including the private ones, so every later field
 * keeps its offset.
 */
using System.Runtime.InteropServices;

namespace MapEditorOfIntricacy.Data
{
    [StructLayout(LayoutKind.Sequential)]
    public struct EditorScreen
    {
        /// <summary>
        /// Ansi ByValTStr uses 20 bytes inline, so at most 19 characters survive marshaling and the
        /// rest make room for the null terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string mName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 97)]
        public EditorTile[] mTiles;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        private int[] mV;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
        private byte[] mS;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 101)]
        public EditorSprite[] mSprites;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
        public string mBaseScript;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
        public string mRandom;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
        public string mLoad;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1000)]
        private byte[] mBuffer;
    }
}
