/*
 * Reads a map file as consecutive fixed-size screen records and wraps each one in a ScreenInfo
 * holding both the raw bytes and the marshalled struct; Save writes them back in the same order.
 * Music and indoor values are not part of these records: ScreenInfo forwards them to the shared
 * DinkDat, keyed by the screen number it gets from its record position through DinkDat.GetScreen.
 * SpriteInfo holds only a screen and a sprite slot index, and its properties read that slot fresh
 * and write changed fields back through SetEditorSprite. Saving a MapDat does not save the
 * DinkDat; each has its own Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MapEditorOfIntricacy.Data
{
    /// <summary>
    /// Maps a map.dat file, which contains the screens and sprites that define a map
    /// </summary>
    public class MapDat
    {
        /// <summary>
        /// Kept in file order: list position equals record position, which Save relies on to write
        /// each screen back to the same place.
        /// </summary>
        private List<ScreenInfo> mScreens = new List<ScreenInfo>();

        public IEnumerable<ScreenInfo> Screens => mScreens;

        private string mMapDatFilePath;

        /// <summary>
        /// Shared with every ScreenInfo built here, so music and indoor changes made through any
        /// screen land in this one DinkDat.
        /// </summary>
        private DinkDat mDinkDat;


        public MapDat(string aMapDatFilePath, DinkDat aDinkDat)
        {
            mMapDatFilePath = aMapDatFilePath;
            mDinkDat = aDinkDat;
            using (var file = File.Open(mMapDatFilePath, FileMode.Open))
            using (var reader = new BinaryReader(file))
            {
                // Integer division drops a trailing partial record: a file 2.5 records long yields
                // 2 screens, and an empty file yields none.
                long numScreens = file.Length / Marshal.SizeOf(typeof(EditorScreen));
                for (int i = 0; i < numScreens; ++i)
                {
                    // Each ScreenInfo reads its own record from the shared reader, so the reader
                    // advances one record per iteration and i matches that record's position.
                    mScreens.Add(new ScreenInfo(mDinkDat, reader, i));
                }
            }
        }

        public void Save()
        {
            // Taken before FileMode.Create truncates the original; if File.Copy throws, for
            // example because a backup with that name exists, the file is left untouched.
            File.Copy(mMapDatFilePath, mMapDatFilePath + "." + DateTime.Now.ToFileTime());
            using (var file = File.Open(mMapDatFilePath, FileMode.Create))
            using (var writer = new BinaryWriter(file))
            {
                foreach (ScreenInfo screen in mScreens)
                {
                    // Each screen writes exactly one record, so screens keep their positions and
                    // the location values in dink.dat still line up on the next load.
                    screen.Save(writer);
                }
                writer.Close();
            }
        }
    }

    /// <summary>
    /// Defines the metadata and sprites of a single screen
    /// </summary>
    public class ScreenInfo
    {
        DinkDat mDinkDat;
        /// <summary>
        /// Zero-based position of this record in the map file, not the screen number; Screen
        /// derives the screen number from it.
        /// </summary>
        int mIndex;
        EditorScreen mEditorScreen;
        /// <summary>
        /// Raw bytes as read, reused by Save as the starting image so bytes that no field covers
        /// are written back unchanged.
        /// </summary>
        byte[] mRecord;

        /// <summary>
        /// Looked up on every access; throws KeyNotFoundException when no dink.dat entry points at
        /// this record, and Music, Indoor and ToString then throw as well.
        /// </summary>
        public int Screen => mDinkDat.GetScreen(mIndex);

        // The following info are pulled from DinkDat

        public int Music { get { return mDinkDat.GetMusic(Screen); } set { mDinkDat.SetMusic(Screen, value); } }

        /// <summary>
        /// Like Music, this reads and writes the DinkDat arrays at Screen, so the value belongs to
        /// the screen number rather than to this record.
        /// </summary>
        public bool Indoor { get { return mDinkDat.GetIndoor(Screen); } set { mDinkDat.SetIndoor(Screen, value); } }

        public string Script { get { return mEditorScreen.mBaseScript; } set { mEditorScreen.mBaseScript = value; } }

        /// <summary>
        /// EditorTile is a struct, so tiles obtained by enumerating are copies; changing them does
        /// not alter the screen.
        /// </summary>
        public IEnumerable<EditorTile> Tiles => mEditorScreen.mTiles;

        public IEnumerable<SpriteInfo> Sprites
        {
            get
            {
                // Slot 0 is never yielded; the loop checks slots 1 to 99 and reads mActive at each
                // step, so the sequence reflects the screen at enumeration time.
                for (int i = 1; i < 100; i++)
                {
                    if (mEditorScreen.mSprites[i].mActive)
                    {
                        // The SpriteInfo holds only the slot index, so it sees later changes to
                        // that slot.
                        yield return new SpriteInfo(this, i);
                    }
                }
            }

        }

        public ScreenInfo(DinkDat aDinkDat, BinaryReader aReader, int aIndex)
        {
            mDinkDat = aDinkDat;
            mIndex = aIndex;
            // Reads one record's worth of bytes from the reader's current position, which is how
            // consecutive calls walk through the file.
            var data = aReader.ReadBytes(Marshal.SizeOf(typeof(EditorScreen)));
            mRecord = data;
            var handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            // The pinned handle keeps the array from moving while PtrToStructure reads from its
            // address; it is freed right after.
            mEditorScreen = (EditorScreen)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(EditorScreen));
            handle.Free();
        }

        /// <summary>
        /// Adds a new sprite with default parameters
        /// </summary>
        public SpriteInfo AddSprite()
        {
            // Throws when slots 1 to 99 are all active, before anything on the screen has changed.
            int editorNum = GetNextFreeEditorSprite();
            // Only the fields below are set; the slot's other fields keep the values already in
            // it, whether from the file or from earlier edits.
            mEditorScreen.mSprites[editorNum].mActive = true;
            mEditorScreen.mSprites[editorNum].mType = 1;
            mEditorScreen.mSprites[editorNum].mSize = 100;
            mEditorScreen.mSprites[editorNum].mBaseWalk = -1;
            mEditorScreen.mSprites[editorNum].mBaseIdle = -1;
            mEditorScreen.mSprites[editorNum].mBaseAttack = -1;
            mEditorScreen.mSprites[editorNum].mTiming = 33;
            mEditorScreen.mSprites[editorNum].mHard = 1;
            mEditorScreen.mSprites[editorNum].mBaseDie = -1;
            // The slot is now active, so Sprites yields it from here on.
            return new SpriteInfo(this, editorNum);
        }

        public EditorSprite GetEditorSprite(int aEditorNum)
        {
            return mEditorScreen.mSprites[aEditorNum];
        }

        public int GetNextFreeEditorSprite()
        {
            // Returns the lowest inactive slot: with slots 1 and 2 active and slot 3 inactive, the
            // result is 3. Slot 0 is never returned.
            for (int i = 1; i < 100; i++)
            {
                if (!mEditorScreen.mSprites[i].mActive)
                {
                    return i;
                }
            }
            throw new Exception("No more free sprites");
        }

        public void SetEditorSprite(int aEditorNum, EditorSprite aSprite)
        {
            // Replaces the whole slot, so the SpriteInfo setters first fetch the current sprite,
            // change one field and pass the result back here.
            mEditorScreen.mSprites[aEditorNum] = aSprite;
        }

        public void Save(BinaryWriter aWriter)
        {
            // One record's size; writing exactly this many bytes keeps each screen at the position
            // it was read from.
            int size = Marshal.SizeOf(typeof(EditorScreen));
            IntPtr block = Marshal.AllocHGlobal(size);
            // The block starts as the record that was read, so the padding that no field covers
            // keeps its bytes; the whole screen struct is then marshalled over it.
            Marshal.Copy(mRecord, 0, block, size);
            Marshal.StructureToPtr(mEditorScreen, block, true);
            byte[] bytes = new byte[size];
            Marshal.Copy(block, bytes, 0, size);
            Marshal.FreeHGlobal(block);

            // Writes at the writer's current position; MapDat.Save calls this in list order, which
            // puts record i at offset i times the record size.
            aWriter.Write(bytes);
        }

        /// <summary>
        /// Displays the screen number
        /// </summary>
        public override string ToString()
        {
            // Uses the dink.dat screen number, not the record position, so it throws wherever
            // Screen does.
            return string.Format("Screen {0}", Screen);
        }
    }

    /// <summary>
    /// This class presents an easier interface for working with sprites. It should be unnecessary, 
    /// but as you can see, the layout isn't intuitive.
    /// </summary>
    public class SpriteInfo
    {
        /// <summary>
        /// Slot index into the screen's sprite array; it is fixed for the life of this object, and
        /// Sprite returns it.
        /// </summary>
        private int mEditorNum;
        private ScreenInfo mScreenInfo;

        /// <summary>
        /// Used to edit sprites.
        /// </summary>
        /// <param name="aScreenInfo">The screen for this sprite</param>
        /// <param name="aEditorNum">The associated index used in the editor</param>
        public SpriteInfo(ScreenInfo aScreenInfo, int aEditorNum)
        {
            mScreenInfo = aScreenInfo;
            mEditorNum = aEditorNum;
        }

        /// <summary>
        /// The screen number
        /// </summary>
        public int Screen => mScreenInfo.Screen;

        /// <summary>
        /// Alias of mEditorNum
        /// </summary>
        public int Sprite => mEditorNum;

        public int X
        {
            // Each getter from X to TouchDamage fetches the slot fresh through GetEditorSprite, so
            // it reflects any change made through another SpriteInfo for the same slot.
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mX; }
            set
            {
                // Each setter from X to TouchDamage follows this fetch, change one field, store
                // back sequence; the store through SetEditorSprite is what makes the change reach
                // the screen, and each property set costs one fetch and one store.
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mX = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Y
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mY; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mY = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Sequence
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mSequence; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mSequence = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Frame
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mFrame; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mFrame = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Type
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mType; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mType = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        /// <summary>
        /// AddSprite starts new sprites at 100 here.
        /// </summary>
        public int Size
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mSize; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mSize = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Brain
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mBrain; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mBrain = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public string Script
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mScript; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mScript = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Speed
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mSpeed; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mSpeed = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        /// <summary>
        /// AddSprite starts BaseWalk, BaseIdle, BaseAttack and BaseDie at -1.
        /// </summary>
        public int BaseWalk
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mBaseWalk; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mBaseWalk = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int BaseIdle
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mBaseIdle; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mBaseIdle = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int BaseAttack
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mBaseAttack; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mBaseAttack = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        /// <summary>
        /// AddSprite starts new sprites at 33 here.
        /// </summary>
        public int Timing
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mTiming; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mTiming = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Que
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mQue; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mQue = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        /// <summary>
        /// AddSprite starts new sprites at 1 here, as it does for Type.
        /// </summary>
        public int Hard
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mHard; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mHard = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int ClipLeft
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mClipLeft; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mClipLeft = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int ClipTop
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mClipTop; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mClipTop = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int ClipRight
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mClipRight; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mClipRight = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int ClipBottom
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mClipBottom; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mClipBottom = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int WarpMap
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mWarpMap; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mWarpMap = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int WarpX
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mWarpX; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mWarpX = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int WarpY
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mWarpY; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mWarpY = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int ParmSeq
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mParmSeq; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mParmSeq = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int BaseDie
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mBaseDie; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mBaseDie = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Gold
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mGold; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mGold = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Hitpoints
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mHitpoints; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mHitpoints = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Strength
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mStrength; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mStrength = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Defense
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mDefense; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mDefense = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Exp
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mExp; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mExp = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Sound
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mSound; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mSound = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Vision
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mVision; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mVision = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int Nohit
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mNohit; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mNohit = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }
        public int TouchDamage
        {
            get { return mScreenInfo.GetEditorSprite(mEditorNum).mTouchDamage; }
            set
            {
                var oldVal = mScreenInfo.GetEditorSprite(mEditorNum);
                oldVal.mTouchDamage = value;
                mScreenInfo.SetEditorSprite(mEditorNum, oldVal);
            }
        }

        /// <summary>
        /// Displays the sprite index, the associated sequence, and frame
        /// </summary>
        public override string ToString()
        {
            // Sequence and Frame are read through GetEditorSprite, so the text shows the slot's
            // current values; the number shown is the slot index, not a count of active sprites.
            return string.Format("Sprite {0}: Seq {1}/Frame {2}", mEditorNum, Sequence, Frame);
        }
    }
}
