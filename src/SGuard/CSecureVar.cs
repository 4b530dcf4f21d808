/*
 * Typed front end over CSecureVarBase: the constructors size the storage for T, Set turns a value
 * into bytes and stores them, and Get reads the bytes back and turns them into T. Both directions
 * go through BitConverter in the platform byte order, and each Convert helper reads from the start
 * of the buffer and converts its result to T with Convert.ChangeType. Types wider than 8 bytes are
 * refused by Set.
 */
using System;
using System.Text;

namespace SGuard
{
    public partial class CSecureVar<T> : CSecureVarBase where T : IConvertible
    {
        /// <summary>
        /// Initialize stores an encoded zero, so a variable built without a value reads back as
        /// zero (or false) of T.
        /// </summary>
        public CSecureVar()
        {
            Initialize(typeof(T));
        }

        /// <summary>
        /// Initialize must run first, because it allocates the slots and sets the type size that
        /// Set relies on.
        /// </summary>
        public CSecureVar(T value)
        {
            Initialize(typeof(T));
            Set(value);
        }
    }

    public partial class CSecureVar<T> : CSecureVarBase where T : IConvertible
    {
        #region Convert to Value

        public T ConvertBool(byte[] acBuff)
        {
            return (T)Convert.ChangeType(BitConverter.ToBoolean(acBuff, 0), typeof(T));
        }

        public T ConvertDouble(byte[] acBuff)
        {
            return (T)Convert.ChangeType(BitConverter.ToDouble(acBuff, 0), typeof(T));
        }

        public T ConvertFloat(byte[] acBuff)
        {
            return (T)Convert.ChangeType(BitConverter.ToSingle(acBuff, 0), typeof(T));
        }

        public T ConvertInt16(byte[] acBuff)
        {
            return (T)Convert.ChangeType(BitConverter.ToInt16(acBuff, 0), typeof(T));
        }

        public T ConvertInt32(byte[] acBuff)
        {
            return (T)Convert.ChangeType(BitConverter.ToInt32(acBuff, 0), typeof(T));
        }

        public T ConvertInt64(byte[] acBuff)
        {
            return (T)Convert.ChangeType(BitConverter.ToInt64(acBuff, 0), typeof(T));
        }

        public T ConvertUInt16(byte[] acBuff)
        {
            return (T)Convert.ChangeType(BitConverter.ToUInt16(acBuff, 0), typeof(T));
        }

        public T ConvertUInt32(byte[] acBuff)
        {
            return (T)Convert.ChangeType(BitConverter.ToUInt32(acBuff, 0), typeof(T));
        }

        public T ConvertUInt64(byte[] acBuff)
        {
            return (T)Convert.ChangeType(BitConverter.ToUInt64(acBuff, 0), typeof(T));
        }
        #endregion

        #region GET
        /// <summary>
        /// The decoded bytes are read by type size (char takes the 2-byte path), unsigned types as
        /// unsigned, and converted back to T with Convert.ChangeType.
        /// </summary>
        public T Get()
        {
            // Zero-filled 8-byte buffer: GetValue writes only the first m_nTypeSize bytes, so the
            // rest stay zero for the wider reads below.
            var buff = new byte[8];
            GetValue(buff, buff.Length);

            switch (m_nTypeSize)
            {
                case 1:
                    {
                        if (typeof(T).Equals(typeof(Boolean)))
                        {
                            return ConvertBool(buff);
                        }
                        else if (typeof(T).Equals(typeof(sbyte)))
                        {
                            return (T)Convert.ChangeType((sbyte)buff[0], typeof(T));
                        }
                        else
                        {
                            // A byte is read as Int16 from its stored byte and a zero byte after
                            // it, e.g. 200 is stored as C8, read as 200 and converted back to byte
                            // 200.
                            return ConvertInt16(buff);
                        }
                    }
                case 2:
                    {
                        if (typeof(T).Equals(typeof(ushort)) || typeof(T).Equals(typeof(char)))
                        {
                            return ConvertUInt16(buff);
                        }
                        else
                        {
                            // Narrowing on Set keeps the two's-complement low bytes, so short -2
                            // is stored as FE FF and read back as -2.
                            return ConvertInt16(buff);
                        }
                    }
                case 4:
                    {
                        if (typeof(T).Equals(typeof(float)))
                        {
                            return ConvertFloat(buff);
                        }
                        else if (typeof(T).Equals(typeof(uint)))
                        {
                            return ConvertUInt32(buff);
                        }
                        else
                        {
                            return ConvertInt32(buff);
                        }
                    }
                case 8:
                    {
                        if (typeof(T).Equals(typeof(double)))
                        {
                            return ConvertDouble(buff);
                        }
                        else if (typeof(T).Equals(typeof(ulong)))
                        {
                            return ConvertUInt64(buff);
                        }
                        else
                        {
                            return ConvertInt64(buff);
                        }
                    }
                // Sizes other than 1, 2, 4 and 8 fall back to an Int64 read.
                default:
                    {
                        return ConvertInt64(buff);
                    }
            }
        }

        #endregion

        #region SET

        /// <summary>
        /// float, double and ulong keep their own byte layout; all other types are widened to
        /// Int64 and only the first m_nTypeSize bytes are stored. For example, int 300 gives
        /// 2C 01 00 00 ... and four bytes are kept.
        /// </summary>
        public bool Set(T value)
        {
            // E.g. decimal, whose marshaled size is 16, is refused here and the stored value stays
            // as it was.
            if (m_nTypeSize > 8)
            {
                return false;
            }

            byte[] buff;

            if (typeof(T).Equals(typeof(float)))
            {
                buff = BitConverter.GetBytes(Convert.ToSingle(value));
            }
            else if (typeof(T).Equals(typeof(double)))
            {
                buff = BitConverter.GetBytes(Convert.ToDouble(value));
            }
            else if (typeof(T).Equals(typeof(ulong)))
            {
                buff = BitConverter.GetBytes(Convert.ToUInt64(value));
            }
            else
            {
                // Widening to Int64 keeps the sign: int -1 becomes eight FF bytes, the first four
                // are stored, and Get reads them as Int32 -1.
                buff = BitConverter.GetBytes(Convert.ToInt64(value));
            }

            // Hands over the whole buffer; SetValue keeps only the first m_nTypeSize bytes.
            return SetValue(buff, buff.Length);
        }
        #endregion

    }
}
