/*
 * Lays out one sprite's position, appearance, script names, stats and warp target as a sequential
 * fixed-size record, embedded 101 times in the screen record. Field order is the binary layout, so
 * reordering, inserting or retyping a field shifts every later offset.
 */
using System.Runtime.InteropServices;

namespace MapEditorOfIntricacy.Data
{
    [StructLayout(LayoutKind.Sequential)]
    public struct EditorSprite
    {
        public int mX;
        public int mY;
        public int mSequence;
        public int mFrame;
        public int mType;
        public int mSize;
        /// <summary>
        /// By default this marshals as a 4-byte Win32 BOOL, the same width as the surrounding ints,
        /// and not as a single byte.
        /// </summary>
        public bool mActive;
        public int mRotation;
        public int mSpecial;
        public int mBrain;
        /// <summary>
        /// Each of these 13-byte Ansi buffers holds at most 12 characters plus the terminating
        /// null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
        public string mScript;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
        public string mHit;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
        public string mDie;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 13)]
        public string mTalk;
        public int mSpeed;
        public int mBaseWalk;
        public int mBaseIdle;
        public int mBaseAttack;
        public int mBaseHit;
        public int mTiming;
        public int mQue;
        public int mHard;
        public int mClipLeft;
        public int mClipTop;
        public int mClipRight;
        public int mClipBottom;
        public int mProp;
        public int mWarpMap;
        public int mWarpX;
        public int mWarpY;
        public int mParmSeq;
        public int mBaseDie;
        public int mGold;
        public int mHitpoints;
        public int mStrength;
        public int mDefense;
        public int mExp;
        public int mSound;
        public int mVision;
        public int mNohit;
        public int mTouchDamage;
        /// <summary>
        /// The managed array must have exactly 5 elements when written to unmanaged memory, or
        /// marshaling throws.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public int[] buff;
    }
}
