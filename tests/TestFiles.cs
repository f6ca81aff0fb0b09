using System;
using System.IO;

namespace MapEditorOfIntricacy.Data.Tests
{
    /// <summary>
    /// Writes small dink.dat and map.dat files in a temporary folder, in the files' own layout.
    /// </summary>
    public class TestFiles : IDisposable
    {
        // dink.dat: a 20-byte name, then three arrays of 769 ints (map.dat location, music, indoor).
        public const int DinkDatSize = 11488, LocationAt = 20, MusicAt = 3096, IndoorAt = 6172;
        // map.dat: records of 31280 bytes; 97 tiles of 80 bytes from byte 20, an 80-byte block
        // at byte 7940, 101 sprites of 220 bytes from byte 8020.
        public const int RecordSize = 31280, TileAt = 20, TileSize = 80, BlockAt = 7940, SpriteAt = 8020, SpriteSize = 220;
        public const int SpriteX = 0, SpriteSeq = 8, SpriteFrame = 12, SpriteActive = 24, SpriteScript = 40;

        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        public readonly byte[] Dink = new byte[DinkDatSize];
        public readonly byte[] Map;

        public string DinkPath => Path.Combine(Folder, "dink.dat");
        public string MapPath => Path.Combine(Folder, "map.dat");

        /// <param name="aScreens">The screen number of each map.dat record, in file order; 0 for none.</param>
        public TestFiles(params int[] aScreens)
        {
            Map = new byte[aScreens.Length * RecordSize];
            for (int record = 0; record < aScreens.Length; ++record)
                if (aScreens[record] > 0)
                    PutInt(Dink, LocationAt + 4 * aScreens[record], record + 1);
        }

        public static void PutInt(byte[] aData, int aAt, int aValue) => BitConverter.GetBytes(aValue).CopyTo(aData, aAt);

        public static void PutText(byte[] aData, int aAt, string aText) => System.Text.Encoding.ASCII.GetBytes(aText).CopyTo(aData, aAt);

        public int Sprite(int aRecord, int aSlot, int aField) => aRecord * RecordSize + SpriteAt + aSlot * SpriteSize + aField;

        public void Write()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(DinkPath, Dink);
            File.WriteAllBytes(MapPath, Map);
        }

        public void Dispose()
        {
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }
}
