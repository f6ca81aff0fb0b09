/*
 * Checks MapDat and DinkDat against byte images that TestFiles builds in the files' layout. Each
 * test edits the Dink and Map arrays, writes them to disk, opens them and compares what the
 * classes report or save. DinkDat maps screen numbers to map.dat records and holds the music and
 * indoor flag for each screen, and MapDat reads the records through it, so every open builds a
 * DinkDat first. The save tests make the same edits to the arrays by hand and then compare the
 * saved files with them byte for byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MapEditorOfIntricacy.Data.Tests
{
    public class MapDatTests
    {
        /// <summary>
        /// A fresh DinkDat is made on every call, so a reopened map shows only what was saved to
        /// disk.
        /// </summary>
        static MapDat Open(TestFiles aFiles) => new MapDat(aFiles.MapPath, new DinkDat(aFiles.DinkPath));

        /// <summary>
        /// Marks the slot active and sets its sequence and frame in the in-memory map bytes only;
        /// nothing reaches disk until Write is called.
        /// </summary>
        static void PutSprite(TestFiles aFiles, int aRecord, int aSlot, int aSeq, int aFrame)
        {
            TestFiles.PutInt(aFiles.Map, aFiles.Sprite(aRecord, aSlot, TestFiles.SpriteActive), 1);
            TestFiles.PutInt(aFiles.Map, aFiles.Sprite(aRecord, aSlot, TestFiles.SpriteSeq), aSeq);
            TestFiles.PutInt(aFiles.Map, aFiles.Sprite(aRecord, aSlot, TestFiles.SpriteFrame), aFrame);
        }

        [Fact]
        public void OpensEachRecordAsTheScreenDinkDatGivesIt()
        {
            // Records 0, 1 and 2 are named by screens 1, 5 and 3, and the listing follows record
            // order rather than screen number.
            using (var files = new TestFiles(1, 5, 3))
            {
                files.Write();
                Assert.Equal(new[] { "Screen 1", "Screen 5", "Screen 3" }, Open(files).Screens.Select(s => s.ToString()));
            }
        }

        [Fact]
        public void MusicAndIndoorAreSavedInTheirScreensOwnSlots()
        {
            using (var files = new TestFiles(1, 768))
            {
                TestFiles.PutText(files.Dink, 0, "Smallwood");
                TestFiles.PutInt(files.Dink, TestFiles.IndoorAt + 4 * 1, 1);
                TestFiles.PutInt(files.Dink, TestFiles.MusicAt + 4 * 768, 103);
                // This last int lies past the three 769-int arrays, which end at byte 9248. Along
                // with the name, it checks that saving keeps bytes that nothing reads.
                TestFiles.PutInt(files.Dink, TestFiles.DinkDatSize - 4, 42);
                files.Write();
                var dink = new DinkDat(files.DinkPath);
                var screens = new MapDat(files.MapPath, dink).Screens.ToList();
                Assert.Equal("Screen 768", screens[1].ToString());
                Assert.Equal(new[] { true, false }, screens.Select(s => s.Indoor));
                Assert.Equal(new[] { 0, 103 }, screens.Select(s => s.Music));
                // With no edits made, saving must rewrite dink.dat unchanged.
                dink.Save();
                Assert.Equal(files.Dink, File.ReadAllBytes(files.DinkPath));

                // The edits land in the slot for screen 768, not for record 1: music goes to byte
                // 3096 + 4 * 768 = 6168.
                screens[1].Music = 7;
                screens[1].Indoor = true;
                dink.Save();
                TestFiles.PutInt(files.Dink, TestFiles.MusicAt + 4 * 768, 7);
                TestFiles.PutInt(files.Dink, TestFiles.IndoorAt + 4 * 768, 1);
                Assert.Equal(files.Dink, File.ReadAllBytes(files.DinkPath));
                Assert.Equal(new[] { 0, 7 }, Open(files).Screens.Select(s => s.Music));
            }
        }

        [Fact]
        public void LoadingChecksHowDinkDatNamesTheRecords()
        {
            // Record 1 is named by no screen, yet it is still listed, so the number of records
            // comes from map.dat.
            using (var files = new TestFiles(1, 0))
            {
                files.Write();
                var screens = Open(files).Screens.ToList();
                Assert.Equal(1, screens[0].Screen);
                Assert.Throws<KeyNotFoundException>(() => screens[1].Screen);

                // Screen 9 now also points at record 1, which screen 1 already names, and a record
                // named twice is refused when dink.dat is read.
                TestFiles.PutInt(files.Dink, TestFiles.LocationAt + 4 * 9, 1);
                files.Write();
                Assert.Throws<ArgumentException>(() => new DinkDat(files.DinkPath));
            }
        }

        [Fact]
        public void ListsTheActiveSpritesOfSlotsOneTo99()
        {
            using (var files = new TestFiles(1))
            {
                PutSprite(files, 0, 0, 1, 1);
                PutSprite(files, 0, 2, 10, 3);
                PutSprite(files, 0, 7, 20, 4);
                // Slots 0 and 100 are active but not listed, because only slots 2 and 7 fall
                // within 1 to 99.
                PutSprite(files, 0, 100, 1, 1);
                TestFiles.PutInt(files.Map, files.Sprite(0, 2, TestFiles.SpriteX), 320);
                TestFiles.PutText(files.Map, files.Sprite(0, 2, TestFiles.SpriteScript), "door");
                files.Write();

                var sprites = Open(files).Screens.Single().Sprites.ToList();
                Assert.Equal(new[] { "Sprite 2: Seq 10/Frame 3", "Sprite 7: Seq 20/Frame 4" }, sprites.Select(s => s.ToString()));
                Assert.Equal(320, sprites[0].X);
                Assert.Equal("door", sprites[0].Script);
            }
        }

        [Fact]
        public void EditsAndScriptsAreThereWhenOpenedAgain()
        {
            using (var files = new TestFiles(1, 2))
            {
                // Record 1 (screen 2) is used so that offsets past the first record are tested; it
                // is also the last screen.
                PutSprite(files, 1, 2, 10, 3);
                PutSprite(files, 1, 7, 20, 4);
                files.Write();

                var map = Open(files);
                var screen = map.Screens.Last();
                screen.Script = "s2-start";
                var sprite = screen.Sprites.First();
                sprite.X = 123;
                sprite.Script = "guard";
                map.Save();
                // Save leaves a copy of the old map.dat beside it, named with a "map.dat." prefix,
                // that holds the bytes from before the edits.
                var backup = Directory.GetFiles(files.Folder).Single(f => Path.GetFileName(f).StartsWith("map.dat."));
                Assert.Equal(files.Map, File.ReadAllBytes(backup));

                var again = Open(files).Screens.Last();
                Assert.Equal("s2-start", again.Script);
                var sprites = again.Sprites.ToList();
                Assert.Equal(123, sprites[0].X);
                Assert.Equal("guard", sprites[0].Script);
                // The untouched second sprite keeps its zero bytes, so an edit does not spill into
                // a neighbouring slot.
                Assert.Equal(0, sprites[1].X);
                Assert.Equal("", sprites[1].Script);
            }
        }

        [Fact]
        public void SavingKeepsTheBlockThatNothingReads()
        {
            using (var files = new TestFiles(1))
            {
                // A non-zero pattern is written, so a save that zeroed or shifted the block would
                // not match.
                for (int i = 0; i < 80; ++i)
                    files.Map[TestFiles.BlockAt + i] = (byte)(i * 7 + 1);
                // The padding after a tile's two bytes and at the end of the record.
                files.Map[TestFiles.TileAt + 18] = files.Map[TestFiles.RecordSize - 1] = 0x5A;
                files.Write();
                Open(files).Save();
                var saved = File.ReadAllBytes(files.MapPath);
                // The block is compared on its own first, so a failure points at it before the
                // whole-file comparison.
                Assert.Equal(files.Map.Skip(TestFiles.BlockAt).Take(80), saved.Skip(TestFiles.BlockAt).Take(80));
                Assert.Equal(files.Map, saved);
            }
        }

        [Fact]
        public void ShowsEachTileWithItsAltHardnessWhenSet()
        {
            using (var files = new TestFiles(1))
            {
                TestFiles.PutInt(files.Map, TestFiles.TileAt, 12);
                // Offset 8 of the first tile holds the alt hardness, shown in brackets. The second
                // tile has none and the third is all zero.
                TestFiles.PutInt(files.Map, TestFiles.TileAt + 8, 3);
                TestFiles.PutInt(files.Map, TestFiles.TileAt + TestFiles.TileSize, 12);
                files.Write();
                var tiles = Open(files).Screens.Single().Tiles.ToList();
                // There are 97 tiles per record, as the layout gives.
                Assert.Equal(97, tiles.Count);
                Assert.Equal(new[] { "12 (3)", "12", "0" }, tiles.Take(3).Select(t => t.ToString()));
            }
        }

        [Fact]
        public void AddSpriteTakesTheFirstFreeSlotUntilTheScreenIsFull()
        {
            using (var files = new TestFiles(1))
            {
                // Slot 1 is taken, so the first free slot is 2, and slot 0 is never offered.
                PutSprite(files, 0, 1, 10, 3);
                files.Write();
                var screen = Open(files).Screens.Single();

                var added = screen.AddSprite();
                Assert.Equal(2, added.Sprite);
                Assert.Equal(new[] { 1, 100, -1, -1, -1, 33, 1, -1 },
                    new[] { added.Type, added.Size, added.BaseWalk, added.BaseIdle, added.BaseAttack, added.Timing, added.Hard, added.BaseDie });

                // The one existing sprite plus 98 added ones fill slots 1 to 99, and the next add
                // fails even though slot 100 exists.
                while (screen.Sprites.Count() < 99)
                    screen.AddSprite();
                var before = screen.Sprites.Select(s => s.ToString()).ToList();
                // A failed add leaves the sprite list as it was.
                Assert.Equal("No more free sprites", Assert.Throws<Exception>(() => screen.AddSprite()).Message);
                Assert.Equal(before, screen.Sprites.Select(s => s.ToString()));
            }
        }
    }
}
