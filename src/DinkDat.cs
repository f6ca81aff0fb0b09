/*
 * Loads a fixed-layout binary file into a sequential struct by pinning the bytes read and
 * marshalling them. Callers can then read and change per-screen music and indoor values. Save
 * writes the whole struct back after leaving a timestamped copy of the previous file. The
 * constructor also builds a reverse index from each nonzero location value to its screen number,
 * which GetScreen uses to turn a record position in the map file into a screen number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MapEditorOfIntricacy.Data
{
    /// <summary>
    /// Maps a dink.dat file, which contains general metadata (such as map names and music corresponding to each map)
    /// </summary>
    public class DinkDat
    {
        
        
        private string mDinkDatFilePath;
        private DinkDatStruct mDinkDat;
        /// <summary>
        /// Key is a value from mMapDatLocation and value is the screen slot holding it; built once
        /// in the constructor and changed nowhere else.
        /// </summary>
        private Dictionary<int, int> mScreenIds = new Dictionary<int, int>();
        public DinkDat(string aFilePath)
        {
            mDinkDatFilePath = aFilePath;
            using (var file = File.Open(mDinkDatFilePath, FileMode.Open))
            using (var reader = new BinaryReader(file))
            {
                var data = reader.ReadBytes(Marshal.SizeOf(typeof(DinkDatStruct)));
                var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                mDinkDat = (DinkDatStruct)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(DinkDatStruct));
                handle.Free();
            }
            // Slot N of each array is screen N; slot 0 is no screen.
            for (var i = 1; i < 769; ++i)
            {
                var offset = mDinkDat.mMapDatLocation[i];
                if (offset != 0)
                {
                    // Add throws ArgumentException if two screens hold the same nonzero location
                    // value, so such a file cannot be loaded.
                    mScreenIds.Add(offset, i);
                }
            }

        }

        public bool GetIndoor(int aScreen)
        {
            // Any stored value other than 1 reads as false; aScreen must lie in 0 to 768 or the
            // array access throws.
            return mDinkDat.mIndoor[aScreen] == 1;
        }

        public void SetIndoor(int aScreen, bool aIndoor)
        {
            mDinkDat.mIndoor[aScreen] = (aIndoor ? 1 : 0);
        }

        public int GetMusic(int aScreen)
        {
            return mDinkDat.mMusic[aScreen];
        }

        public void SetMusic(int aScreen, int aMusic)
        {
            mDinkDat.mMusic[aScreen] = aMusic;
        }

        public int GetScreen(int aMapOffset)
        {
            // Record positions are zero-based while stored locations start at 1: record 4 looks up
            // key 5 and returns the screen whose location value is 5. A position that no screen
            // points at throws KeyNotFoundException.
            return mScreenIds[aMapOffset + 1];
        }

        public void Save()
        {
            // The copy is taken before FileMode.Create truncates the file; File.Copy throws if a
            // backup with that name already exists, and then nothing is overwritten.
            File.Copy(mDinkDatFilePath, mDinkDatFilePath + "." + DateTime.Now.ToFileTime());
            using (var file = File.Open(mDinkDatFilePath, FileMode.Create))
            using (var writer = new BinaryWriter(file))
            {
                int size = Marshal.SizeOf(typeof(DinkDatStruct));
                IntPtr block = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(mDinkDat, block, true);
                byte[] bytes = new byte[size];
                Marshal.Copy(block, bytes, 0, size);
                Marshal.FreeHGlobal(block);

                writer.Write(bytes);

                writer.Close();
            }
        }

        /// <summary>
        /// The definition of the data in dink.dat
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct DinkDatStruct
        {
            
            /// <summary>
            /// Field order and sizes define the byte layout, so reordering or resizing any field,
            /// including the private trailing ones, shifts every later value on both read and
            /// write.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string mName;
            
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 769)]
            public int[] mMapDatLocation;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 769)]
            public int[] mMusic;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 769)]
            public int[] mIndoor;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
            int[] mV;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            byte[] mS;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2000)]
            byte[] mBuffer;
        }
    }
}
