using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MapEditorOfIntricacy.Data
{
    /// <summary>
    /// Defines a single tile of an editor screen
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct EditorTile
    {
        /// <summary>
        /// Sequential layout with fixed sizes must match the map file, so fields may not be
        /// reordered or resized.
        /// </summary>
        public int mTileIndex;

        int mProperty;

        public int mAltHardTileIndex;

        int mMore2;
        byte mMore3;
        byte mMore4;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
        int[] mBuff;

        /// <summary>
        /// Displays the tile index, plus the alt hardness if set
        /// </summary>
        public override string ToString()
        {
            // Zero means no alt hardness is set, so only the tile index is shown.
            if (mAltHardTileIndex == 0)
                return mTileIndex.ToString();
            return String.Format("{0} ({1})", mTileIndex, mAltHardTileIndex);
        }
    }
}
