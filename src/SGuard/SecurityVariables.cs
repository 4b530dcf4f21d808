/*
 * Stores a value of up to 8 bytes in one of 20 slots, XORed with a per-instance 8-byte key, and
 * moves it to another randomly chosen slot on every write. The slot it leaves is refilled with the
 * random bytes it held after setup and marked inactive, so one slot at a time holds the value.
 * Each write also refreshes a check copy made with a separate one-byte key; reads compare against
 * it once NotifyEvent has been enabled by SetCallback and raise the registered callback on a
 * mismatch. Random numbers come from WellRng, whose state and index are static and shared by every
 * instance.
 */
using UnityEngine;

using System;
using System.Runtime.InteropServices;

namespace SGuard
{
    public partial class CSecureVarBase
    {
        /// <summary>
        /// Per-instance XOR key, one byte for each of the up to 8 value bytes.
        /// </summary>
        protected byte[] m_abyDataXorKey;
        /// <summary>
        /// The active slot's stored bytes XORed with m_byVerifXorKey, compared byte by byte in
        /// VerifyValue.
        /// </summary>
        protected byte[] m_acVerifyStorage;
        protected byte m_byVerifXorKey;
        /// <summary>
        /// Slot written last; m_nOldIndex holds the slot that was active before it, which the next
        /// write avoids.
        /// </summary>
        protected int m_nActiveIndex;
        public int m_nDataType;
        protected int m_nOldIndex;
        protected int m_nTypeSize;
        protected DATA_STRG[] m_pstStrg;
        protected WellRng m_WellRng;
    }

    public partial class CSecureVarBase
    {
        protected bool AllocMem()
        {
            // Every slot gets 8-byte storage and garbage arrays whatever the type size; only the
            // first m_nTypeSize bytes are used.
            m_pstStrg = new DATA_STRG[20];

            for (int arrayindex = 0; arrayindex < 20; arrayindex++)
            {
                m_pstStrg[arrayindex].acStorage = new byte[8];
                m_pstStrg[arrayindex].acGarbage = new byte[8];
            }
            m_acVerifyStorage = new byte[8];

            return true;
        }

        /// <summary>
        /// Prefers the recorded active slot, then the first slot flagged active, and falls back to
        /// 0 if none is.
        /// </summary>
        protected int GetCurrentStrgIndex()
        {
            if (m_pstStrg[m_nActiveIndex].bActive == true)
            {
                return m_nActiveIndex;
            }

            for (int i = 0; i < 20; i++)
            {
                if (m_pstStrg[i].bActive == true)
                {
                    return i;
                }
            }
            return 0;
        }

        protected int GetRandom(int nMin, int nMax)
        {
            // Maps the generator output onto nMin..nMax inclusive by modulo, e.g. output 1234567
            // with 0..19 gives 1234567 % 20 = 7.
            return ((int)(WellRng.WELLRNG512() % (nMax - nMin + 1))) + nMin;
        }

        protected void GetStrgIndexToSave(out int nIndex, out int nOldIndex)
        {
            nIndex = 0;
            nOldIndex = 0;

            int nActiveIndex = GetCurrentStrgIndex();
            int nCounter = 0;
            int nRandomIndex = 0; ;

            // Draws up to 10 times for a slot that is neither the active nor the previous one; if
            // every draw fails, the last draw is used even if it matches one of them.
            while (true)
            {
                nCounter++;
                if (nCounter > 10) break;

                nRandomIndex = GetRandom(0, 20 - 1);

                if (nRandomIndex != nActiveIndex && nRandomIndex != m_nOldIndex) break;
            }

            // The active slot becomes the previous slot that the next write must avoid.
            m_nOldIndex = nActiveIndex;

            nOldIndex = nActiveIndex;
            nIndex = nRandomIndex;
        }

        protected int GetTickTime()
        {
            return Environment.TickCount;
        }

        protected void GetValue(byte[] pBuff, int nBuffSize)
        {
            if (nBuffSize == 0)
            {
                return;
            }
            // Leaves pBuff untouched when it cannot hold m_nTypeSize bytes or is longer than 8.
            if (nBuffSize > 8 || m_nTypeSize > nBuffSize)
            {
                return;
            }

            int nActiveIndex = GetCurrentStrgIndex();

            // Verification runs only after NotifyEvent.SetCallback; a failed check notifies and
            // still returns the decoded bytes.
            if (NotifyEvent.bEnable == true)
            {
                if (VerifyValue(nActiveIndex) == false)
                {
                    NotifyEvent.NotifyFalsification();
                }
            }

            for (int i = 0; i < m_nTypeSize; i++)
            {
                pBuff[i] = (byte)(m_pstStrg[nActiveIndex].acStorage[i] ^ m_abyDataXorKey[i]);
            }
        }

        protected void Initialize(Type t)
        {
            WellRng.WELLINIT();

            //Size Set
            if (t.Equals(typeof(bool)))
            {
                m_nTypeSize = 1;
            }
            else if (t.Equals(typeof(char)))
            {
                m_nTypeSize = 2;
            }
            else
            {
                m_nTypeSize = Marshal.SizeOf(t);
            }

            m_nActiveIndex = 0;
            m_nOldIndex = 0;

            m_abyDataXorKey = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                m_abyDataXorKey[i] = (byte)GetRandom(0, 255);
            }
            m_byVerifXorKey = (byte)GetRandom(0, 255);

            // Order matters: the keys must exist before SetMemInit, which ends by writing an
            // encoded zero through SetValue.
            AllocMem();
            SetMemInit(m_nTypeSize);
        }

        protected void SetIntegrityCheckValue(int nActiveIndex)
        {
            for (int i = 0; i < m_nTypeSize; i++)
            {
                m_acVerifyStorage[i] = (byte)(m_pstStrg[nActiveIndex].acStorage[i] ^ m_byVerifXorKey);
            }
        }

        protected void SetMemInit(int nTypeSize)
        {
            if (m_pstStrg == null || nTypeSize > 8)
            {
                return;
            }

            // Each slot's storage and garbage begin with the same random bytes, so a slot reset
            // from its garbage copy matches its untouched state.
            for (int arrayIndex = 0; arrayIndex < 20; arrayIndex++)
            {
                for (int internalIndex = 0; internalIndex < nTypeSize; internalIndex++)
                {
                    byte byRandom = (byte)GetRandom(0, 255);

                    m_pstStrg[arrayIndex].acStorage[internalIndex] = byRandom;
                    m_pstStrg[arrayIndex].acGarbage[internalIndex] = byRandom;
                }
            }

            // Slot 0 is marked active so the first SetValue has a current slot to move away from.
            m_pstStrg[0].bActive = true;

            byte[] acBuff = new byte[8];
            SetValue(acBuff, acBuff.Length);
        }

        protected bool SetValue(byte[] pBuff, int nBuffSize)
        {
            if (nBuffSize == 0)
            {
                return false;
            }
            if (nBuffSize > 8 && m_nTypeSize > nBuffSize)
            {
                return false;
            }

            int nIndex = 0;
            int nOldIndex = 0;

            GetStrgIndexToSave(out nIndex, out nOldIndex);

            for (int i = 0; i < m_nTypeSize; i++)
            {
                m_pstStrg[nIndex].acStorage[i] = (byte)(pBuff[i] ^ m_abyDataXorKey[i]);
            }

            m_nActiveIndex = nIndex;
            m_pstStrg[nIndex].bActive = true;
            // When the new slot equals the old one (possible after failed draws), it keeps the new
            // value and stays active.
            if (nIndex != nOldIndex)
            {
                // Resets the left slot to its garbage copy so the previous encoded value does not
                // stay behind.
                Buffer.BlockCopy(m_pstStrg[nOldIndex].acGarbage, 0, m_pstStrg[nOldIndex].acStorage, 0, m_nTypeSize);

                m_pstStrg[nOldIndex].bActive = false;
            }

            // The check copy is refreshed on every write, so a value set before SetCallback still
            // verifies once verification is enabled.
            SetIntegrityCheckValue(nIndex);
            return true;
        }

        protected bool VerifyValue(int nActiveIndex)
        {
            for (int i = 0; i < m_nTypeSize; i++)
            {
                // Recomputes the check bytes from the slot; any byte that differs from the stored
                // copy fails the check.
                byte byTemp = (byte)(m_pstStrg[nActiveIndex].acStorage[i] ^ m_byVerifXorKey);
                if (byTemp != m_acVerifyStorage[i])
                {
                    return false;
                }
            }
            return true;
        }
    }

    public partial class WellRng
    {
        const int WELLRNG512_TB_NUM = 16;

        /// <summary>
        /// Current position in the 16-word state table; the table itself is updated in place by
        /// WELLRNG512.
        /// </summary>
        static uint _index = 0;
        static uint[] _state = new uint[WELLRNG512_TB_NUM]
        {
        0x18b74777,	0x88085ae6, 0xff0f6a70, 0x66063bca, 0x8f659eff, 0xf862ae69, 0x616bffd3, 0x166ccf45,
        0xd70dd2ee,	0x4e048354, 0x3903b3c2, 0xa7672661, 0x4969474d, 0x3e6e77db, 0xaed16a4a, 0xd9d65adc
        };
    }

    public partial class WellRng
    {
        public WellRng()
        {

        }

        public static void WELLINIT()
        {
            System.Random Random = new System.Random();
            // Random.Next's upper bound is exclusive, so the start index is 0..15; the state table
            // is not reseeded.
            WellRng._index = (uint)(Random.Next(0, WellRng.WELLRNG512_TB_NUM));
        }

        public static uint WELLRNG512()
        {
            uint a = WellRng._state[WellRng._index];
            // Indices are masked with & 15 so they wrap within the 16 words, e.g. index 5 also
            // reads words 2 (18 & 15) and 14.
            uint c = WellRng._state[(WellRng._index + 13) & 15];
            uint b = a ^ c ^ (a << 16) ^ (c << 15);
            c = WellRng._state[(WellRng._index + 9) & 15];
            c ^= (c >> 11);
            a = WellRng._state[WellRng._index] = b ^ c;
            uint d = a ^ ((a << 5) & 0xDA442D20);
            // Adding 15 and masking steps the index back by one, e.g. 0 to 15; the word rewritten
            // there is the returned output.
            WellRng._index = (WellRng._index + 15) & 15;
            a = WellRng._state[WellRng._index];
            WellRng._state[WellRng._index] = a ^ b ^ d ^ (a << 2) ^ (b << 18) ^ (c << 28);
            return WellRng._state[WellRng._index];
        }
    }

    internal static partial class NotifyEvent
    {
        /// <summary>
        /// Off until SetCallback, so GetValue skips checks until a handler is registered.
        /// </summary>
        public static bool bEnable = false;

        public delegate void CallbackFalsificationNotify();
        public static event NotifyEvent.CallbackFalsificationNotify CallbackFalsificationNotifyHandler;
    }

    internal static partial class NotifyEvent
    {
        public static void NotifyFalsification()
        {
            // With no handler the notification is dropped.
            if (NotifyEvent.CallbackFalsificationNotifyHandler != null)
            {
                NotifyEvent.CallbackFalsificationNotifyHandler();
            }
        }

        /// <summary>
        /// Turns checks on and replaces any earlier handler with callback.
        /// </summary>
        public static void SetCallback(NotifyEvent.CallbackFalsificationNotify callback)
        {
            NotifyEvent.bEnable = true;
            NotifyEvent.CallbackFalsificationNotifyHandler = callback;
        }
    }
}
