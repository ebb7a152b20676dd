/*
 * Defines the login and logout messages a client exchanges with the server. Login carries
 * credentials, account and application fields, and the server's result, and logout carries only
 * the name. Each message encodes its fields either through Get/Set keyed by static index constants
 * or as a fixed block placed after the parent's block with base.OldSize. Before sending,
 * EncryptPassword sets SmartID and replaces Password with its RC4-style transform under a fixed
 * key. Serialize and ToByteArray write whatever Password holds at the time, so EncryptPassword
 * must be called before them. Populate copies the login name and any non-zero result into a
 * DataRow.
 */
using System;

namespace Garmedex.Messages
{
    /// <summary>
    /// Login request message. The server will respond with a LoginResult Message. If
    /// login fails, the server will disconnect the client. You should wait for login
    /// before sending any other messages. MsgLogin::Result values are given in the
    /// LOGIN_RESULT enumeration.
    /// </summary>
    public class MsgLogin : MsgUserBase
    {
        /// <summary>
        /// Runs before first use of the class, so the field index exists before any Get or Set
        /// call.
        /// </summary>
        static MsgLogin()
        {
            SetFieldIndex(typeof(MsgLogin));
        }

        /// <summary>
        /// Fills the parent's columns first, then sets Login only when Name.Size() exceeds 1.
        /// Message is set only when a Result is present and non-zero, so a zero result leaves that
        /// column untouched by this method.
        /// </summary>
        public override void Populate(System.Data.DataRow row)
        {
            base.Populate(row);
            if (Name.Size() > 1)
            {
                row["Login"] = Name.ToString();
            }
            if (Result.Size() > 0 && (int)Result.Value != 0)
            {
                row["Message"] = Result.ToString();
            }
        }

        #region support vars
        /// <summary>
        /// Key fed to encrypt by EncryptPassword; every encrypted password this class produces
        /// depends on it.
        /// </summary>
        private const string CRYPT_STRING = "CRYPT_KEY_PLACEHOLDER";   // used to encrypt our password message in Wireshark captures
        protected static readonly int RESULT = -1;
        protected static readonly int LEVEL2 = -1;
        protected static readonly int APPLID2 = -1;
        protected static readonly int VERSION = -1;
        protected static readonly int NAME = -1;
        protected static readonly int PASSWORD = -1;
        protected static readonly int TRADERACCOUNTS = -1;
        protected static readonly int TEXT = -1;
        protected static readonly int FIRMID = -1;
        protected static readonly int ORIGIN = -1;
        #endregion support vars

        #region properties
        /// <summary>
        /// Login was succesful (0) or rejected (see LOGIN_RESULT enum for codes)
        /// </summary>
        public Property<LOGIN_RESULT> Result;

        /// <summary>
        /// server should dynamically allocate Level2 CS_LEVEL2 Symbol Service
        /// </summary>
        public Property<Int32> Level2;

        /// <summary>
        /// added 24/10 to support multiple enduser applications on a single ClientID
        /// </summary>
        public Property<Int32> AppID2;

        /// <summary>
        /// AKA "BookVersion" - this is used BOTH for Terminal and Level2.
        /// </summary>
        public StringProperty Version;

        /// <summary>
        /// login name/e-mail
        /// </summary>
        public StringProperty Name;

        /// <summary>
        /// login password
        /// </summary>
        public StringProperty Password;

        /// <summary>
        /// delimited list of traderaccounts users needs to see.  Does not take effect until symbol change.
        /// </summary>
        public StringProperty TraderAccounts;

        /// <summary>
        /// freeform text string that the server (or eventually the user) can set.  Is echoed back in loginresult message.
        /// </summary>
        public StringProperty Text;

        /// <summary>
        /// Firm ID, 1 order terminal, 100 CS_LEVEL2.
        /// </summary>
        public Property<Int32> FirmID;

        /// <summary>
        /// 10 = Level2, 11 = CS_LEVEL2, 13 = Black Box
        /// Added 2012-01-16 to support multiple Same-FirmID customers
        /// </summary>
        public StringProperty Origin;
        #endregion properties


        #region standard methods

        public MsgLogin() : base() { }
        public MsgLogin(byte[] buffer, int offset)
            : base(buffer, offset)
        {
        }

        public MsgLogin(byte[] buffer, int index, bool vTable)
            : base(buffer, index, vTable)
        {
        }

        /// <summary>
        /// Login messages report false here regardless of the base class.
        /// </summary>
        public override bool IsSimulation
        {
            get
            {
                return false;
            }
        }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(RESULT, ref Result);
            Get(LEVEL2, ref Level2);
            Get(APPLID2, ref AppID2);
            Get(VERSION, ref Version);
            Get(NAME, ref Name);
            Get(PASSWORD, ref Password);
            Get(TRADERACCOUNTS, ref TraderAccounts);
            Get(TEXT, ref Text);
            Get(FIRMID, ref FirmID);
            Get(ORIGIN, ref Origin);
        }

        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);
            // The fixed block holds three Int32s, then text slots of 20, 20, 20, 200 and 128 bytes
            // at 12, 32, 52, 72 and 272, ending at 400, the size OldSize adds. FirmID and Origin
            // travel only in the indexed format.
            int offset = index + base.OldSize(vTable);
            Result = (LOGIN_RESULT)BitConverter.ToInt32(buff, offset);
            Level2 = BitConverter.ToInt32(buff, offset + 4);
            AppID2 = BitConverter.ToInt32(buff, offset + 8);
            Version = OldGetString(buff, offset + 12, 20);
            Name = OldGetString(buff, offset + 32, 20);
            Password = OldGetString(buff, offset + 52, 20);
            TraderAccounts = OldGetString(buff, offset + 72, 200);
            Text = OldGetString(buff, offset + 272, 128);
        }

        public override byte[] Serialize()
        {
            base.Serialize();
            Set(RESULT, Result);
            Set(LEVEL2, Level2);
            Set(APPLID2, AppID2);
            Set(VERSION, Version);
            Set(NAME, Name);
            Set(PASSWORD, Password);
            Set(TRADERACCOUNTS, TraderAccounts);
            Set(TEXT, Text);
            Set(FIRMID, FirmID);
            Set(ORIGIN, Origin);
            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] buff = base.ToByteArray(vTable);
            int offset = base.OldSize(vTable);
            // Result is written as its Int32 enum value, which Deserialize casts back to
            // LOGIN_RESULT.
            OldSetInt(buff, (Int32)Result.Value, offset);
            OldSetInt(buff, Level2, offset + 4);
            OldSetInt(buff, (Int32)AppID2, offset + 8);
            OldSetString(buff, Version, offset + 12, 20);
            OldSetString(buff, Name, offset + 32, 20);
            OldSetString(buff, Password, offset + 52, 20);
            OldSetString(buff, TraderAccounts, offset + 72, 200);
            OldSetString(buff, Text, offset + 272, 128);
            return buff;
        }

        public override string ToString()
        {
            return "LOGIN|Name=" + (string)Name + "|Result=" + Result + "|Version=" + (string)Version;
        }

        // CS_MESSAGE type
        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.LOGIN; }
        }

        public override void Clear()
        {
            base.Clear();
            Result.Clear();
            Level2.Clear();
            AppID2.Clear();
            Version.Clear();
            Name.Clear();
            Password.Clear();
            TraderAccounts.Clear();
            Text.Clear();
            FirmID.Clear();
            Origin.Clear();
        }

        /// <summary>
        /// Encrypts password for message transmission if Smart ID = 1
        /// </summary>
        public void EncryptPassword()
        {
            // The length passed is the whole current password, so every character is transformed.
            // The keystream depends only on the key, so calling this twice restores the plain
            // password while SmartID stays 1.
            SmartID = 1;
            Password = encrypt(Password, Password.Value.Length, CRYPT_STRING);
        }

        protected override int OldSize(bool vTable)
        {
            return base.OldSize(vTable) + 400;
        }
        #endregion standard methods

        #region unique methods

        /// <summary>
        /// RC4-style transform with two phases: key scheduling builds a permutation s, then each
        /// character is XORed with the next keystream value. The output has dataLength characters,
        /// and dataLength must not exceed data.Length.
        /// </summary>
        private string encrypt(string data, long dataLength, string key)
        {
            string pResult = "";
            long nKeyLength;
            char[] s = new char[256];
            char[] k = new char[256];
            char temp;
            long i, j, t, x;
            long a;
            long b;
            // s starts as the identity permutation 0 to 255.
            for (i = 0; i < 256; i++)
            {
                s[i] = (char)i;
            }
            char[] chrKey = key.ToCharArray();
            nKeyLength = chrKey.Length;
            j = 0;
            // The key is repeated to fill 256 slots; a three-character key ABC gives k = A, B, C,
            // A, B, C, and so on. The key must hold at least one character, because chrKey[0] is
            // read when j resets.
            for (i = 0; i < 256; i++)
            {
                if (j == nKeyLength)
                {
                    j = 0;
                }
                k[i] = chrKey[j++];
            }
            j = 0;
            // Each step swaps s[i] with s[j], where j accumulates s[i] + k[i] modulo 256, so s
            // stays a permutation of 0 to 255.
            for (i = 0; i < 256; i++)
            {
                j = (j + s[i] + k[i]) % 256;
                temp = s[i];
                s[i] = s[j];
                s[j] = temp;
            }
            a = 0;
            b = 0;
            // For each character, a advances by 1 and b by s[a], and the two entries swap. The
            // value s[(s[a] + s[b]) % 256] becomes the keystream byte. Applying the method to its
            // own output with the same key returns the input.
            for (x = 0; x < dataLength; x++)
            {
                a = (a + 1) % 256;
                b = (b + s[a]) % 256;
                temp = s[a];
                s[a] = s[b];
                s[b] = temp;
                t = (s[a] + s[b]) % 256;
                char pR = s[t];
                // Only the low 8 bits are XORed, since pR is at most 255, so a character above 255
                // keeps its high bits unchanged.
                pResult = pResult + (char)(data[(int)x] ^ pR);
            }
            return pResult;
        }
        #endregion unique methods
    }

    /// <summary>
    /// Logout message.
    /// </summary>
    public class MsgLogout : MsgUserBase
    {
        /// <summary>
        /// Runs before first use of the class, so SetFieldIndex precedes any Get or Set for this
        /// type.
        /// </summary>
        static MsgLogout()
        {
            SetFieldIndex(typeof(MsgLogout));
        }

        #region support vars
        protected static readonly int NAME = -1;
        #endregion support vars

        #region properties
        /// <summary>
        /// login name/e-mail
        /// </summary>
        public StringProperty Name;
        #endregion properties


        #region standard methods

        public MsgLogout()
            :base()
        { }
        public MsgLogout(byte[] buffer, int offset)
            : base(buffer, offset)
        {
        }

        public MsgLogout(byte[] buffer, int index, bool vTable)
            : base(buffer, index, vTable)
        {
        }

        public override void Deserialize(byte[] buffer, int index)
        {
            base.Deserialize(buffer, index);
            Get(NAME, ref Name);
        }

        public override void Deserialize(byte[] buff, int index, bool vTable)
        {
            base.Deserialize(buff, index, vTable);
            int offset = index + base.OldSize(vTable);
            // The fixed block is one 20-byte name slot right after the parent's block. It matches
            // the 20 bytes OldSize adds and the width of MsgLogin's Name slot.
            Name = OldGetString(buff, offset, 20);
        }

        public override byte[] Serialize()
        {
            base.Serialize();
            Set(NAME, Name);
            return Data;
        }

        public override byte[] ToByteArray(bool vTable)
        {
            byte[] buff = base.ToByteArray(vTable);
            int offset = base.OldSize(vTable);
            OldSetString(buff, Name, offset, 20);
            return buff;
        }

        // CS_MESSAGE type
        public override CS_MESSAGE Type
        {
            get { return CS_MESSAGE.LOGOUT; }
        }

        public override void Clear()
        {
            base.Clear();
            Name.Clear();
        }

        protected override int OldSize(bool vTable)
        {
            return base.OldSize(vTable) + 20;
        }
        #endregion standard methods
    }
}
