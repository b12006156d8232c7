/*
 * Static helpers shared across the program, each working on its own arguments. They read cell
 * values from DataTables and format transmitted amounts by looking up the last character in code
 * rows of a master table. They build SQL WHERE fragments and INSERT/UPDATE statements from field,
 * value and is-numeric triples, doubling single quotes through QuoteLiteral. Two reversible
 * encryptions are offered: TripleDES with the static key and iv, written as comma-separated byte
 * values, and Rijndael with a password-derived key, written as Base64. The rest covers file
 * logging and reading, SMTP mail, random IDs, padding, character stripping and splitting a
 * service-level number into codes from a master table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Configuration;
using System.Data.OleDb;
using System.Data;
using System.Security.Cryptography;
using System.IO;

namespace GlobalData
{
   public class ClsGeneral
    {
        /// <summary>
        /// Encrypt and Decrypt both use key and iv as the TripleDES key and IV, so changing either
        /// makes earlier output undecryptable. The ASCII text must give a valid TripleDES key
        /// length (16 or 24 bytes) and an 8-byte IV.
        /// </summary>
        private static byte[] key = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_24_BYTES");
        private static byte[] iv = Encoding.ASCII.GetBytes("IV_PLACE");
        private static string _KeyName = string.Empty;

        #region Common Functions

        /// <summary>
        /// Returns the trimmed cell text, or an empty string for a null table, a table with no
        /// rows, or a DBNull cell. rowindex must lie within the rows; otherwise the row indexer
        /// throws. Both arms of the final conditional yield the trimmed text.
        /// </summary>
        public static string GetDataField(DataTable Dt, string Field,int rowindex)
        {
            if (Dt != null && Dt.Rows.Count > 0)
            {
                if (Dt.Rows[rowindex][Field] == DBNull.Value)
                    return string.Empty;
                else
                    return Dt.Rows[rowindex][Field].ToString().Trim() == string.Empty ? string.Empty : Dt.Rows[rowindex][Field].ToString().Trim();
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// critieria is a DataTable.Select filter expression such as "Type = 'X'"; only the first
        /// matching row is read. No table, no rows, no match or a DBNull cell all give an empty
        /// string.
        /// </summary>
        public static string SearchDataField(DataTable Dt, string Field, string critieria)
        {
            if (Dt != null && Dt.Rows.Count > 0)
            {
                DataRow[] DRs=Dt.Select(critieria);
                if (DRs.Length > 0)
                {
                    if (DRs[0][Field] == DBNull.Value)
                        return string.Empty;
                    else
                        return DRs[0][Field].ToString().Trim() == string.Empty ? string.Empty : DRs[0][Field].ToString().Trim();
                }
                else
                {
                    return string.Empty;
                }
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// The last character of str is looked up in the TransmitCode column of the "Amount_Format"
        /// rows, then of the "Amount_Format_Negative" rows. The matching row's Code replaces that
        /// character as the final digit, and a negative match also adds a minus sign. DtMaster is
        /// queried before any length check, so it must be non-null even when str is empty.
        /// </summary>
        public static string Formatamount(string str, string prefix, DataTable DtMaster,bool ShowDollerSign)
        {
           string dolarSign="";
           if (ShowDollerSign) dolarSign="$";

            
            DataRow[] dr = DtMaster.Select("Type ='Amount_Format'");
            DataRow[] drneg = DtMaster.Select("Type ='Amount_Format_Negative'");

            string lchrSign = "";
            string Suffixformat = "";
            string symbol="";

            // Two or more characters: the next-to-last character becomes the first decimal digit
            // and the mapped code the second. Example: str "1234A" with a positive row
            // TransmitCode "A", Code "1" gives "123" + ".4" + "1" = 123.41, returned as prefix + "
            // $ 123.41". With ShowDollerSign false, two spaces separate prefix and number.
            if (str.Length >= 2)
            {
                lchrSign = str.Substring(str.Length-1, 1);

                foreach (DataRow drPosAmt in dr)
                {
                    if (drPosAmt["TransmitCode"].ToString().Trim().ToUpper() == lchrSign.Trim().ToUpper())
                    {
                        lchrSign =drPosAmt["Code"].ToString();
                        symbol = "+";
                        break;
                    }
                }

                             
                // The negative rows are searched only when no positive row matched. If neither
                // matches, the raw last character stays as the digit, and a non-digit makes
                // Convert.ToDecimal throw.
                if (symbol == "")
                {
                    foreach (DataRow drNegAmt in drneg)
                    {
                        if (drNegAmt["TransmitCode"].ToString().Trim().ToUpper() == lchrSign.Trim().ToUpper())
                        {
                                symbol = "-";
                                lchrSign = drNegAmt["Code"].ToString();
                                break;
                        }
                    }
                }
                 
                
                // A positive match needs no sign in the text passed to Convert.ToDecimal, so "+"
                // is cleared here.
                if (symbol=="+") symbol="";
                Suffixformat = "."+str.Substring(str.Length-2,1);

                return (prefix + " " + dolarSign + " " + Convert.ToDecimal(symbol+(str.Substring(0,str.Length-2))+Suffixformat+lchrSign));
            }
            else if (str.Length == 1)
            {
                // A single character is mapped the same way but yields a whole number with no
                // decimal part, e.g. "A" mapped to code "1" gives prefix + " $ 1".
                lchrSign = str.Substring(str.Length-1, 1);

                foreach (DataRow drPosAmt in dr)
                {
                    if (drPosAmt["TransmitCode"].ToString().Trim().ToUpper() == lchrSign.Trim().ToUpper())
                    {
                        lchrSign =drPosAmt["Code"].ToString();
                        symbol = "+";
                        break;
                    }
                }

                             
                if (symbol == "")
                {
                    foreach (DataRow drNegAmt in drneg)
                    {
                        if (drNegAmt["TransmitCode"].ToString().Trim().ToUpper() == lchrSign.Trim().ToUpper())
                        {
                                symbol = "-";
                                lchrSign = drNegAmt["Code"].ToString();
                                break;
                        }
                    }
                }

                if (symbol=="+") symbol="";
                return (prefix + " " + dolarSign + " " + Convert.ToDecimal(symbol+lchrSign));
            }
            else if (str == "")
                return "";
            else
                return (prefix + Convert.ToDecimal(str));
        }

        /// <summary>
        /// The name is trimmed, stripped of spaces and upper-cased before comparison, so "Who Saw
        /// Me" matches "WHOSAWME". Each result is a WHERE fragment using the aliases mU and mUS,
        /// which the caller's query must define. An unknown name returns an empty string.
        /// </summary>
        public static string GetUserQuery(string QueryName, string ForUserID)
        {
            long userId;
            // Only a value that parses as a long is concatenated into the SQL; anything else
            // becomes "0".
            ForUserID = long.TryParse(ForUserID, out userId) ? userId.ToString() : "0";

            if (QueryName.Trim().Replace(" ", "").ToUpper() == "WHOSAWME")
            {
                // Each pair of names differs only in direction: this form returns users found as
                // frmUserId where the given user is ToUserID, and the WHOMISAW form returns the
                // reverse.
                return " Where mU.UserName <> 'admin' and mUS.FlagActive = 1  And mU.UserID IN (select distinct frmUserId from tUsertransactions with (nolock) where transtypeID = 9 and ToUserID = " + ForUserID + " and frmUserID not in (0," + ForUserID + ")) ";
            }
            else if (QueryName.Trim().Replace(" ", "").ToUpper() == "WHOMISAW")
            {
                return " Where mU.UserName <> 'admin' and mUS.FlagActive = 1  And mU.UserID IN ( select distinct ToUserId from tUsertransactions with (nolock) where transtypeID = 9 and frmUserID = " + ForUserID + " and ToUserID not in (" + ForUserID + ")) ";
            }
            else if (QueryName.Trim().Replace(" ", "").ToUpper() == "INTSENT")
            {
                return " Where mU.UserName <> 'admin' and mUS.FlagActive = 1  And mU.UserID IN ( select distinct ToUserId from tUsertransactions WITH(NOLOCK) where transtypeID = 7 and frmUserID = " + ForUserID + " )";
            }
            else if (QueryName.Trim().Replace(" ", "").ToUpper() == "INTRCVD")
            {
                return " Where mU.UserName <> 'admin' and mUS.FlagActive = 1  And mU.UserID IN ( select distinct frmUserID from tUsertransactions WITH(NOLOCK) where transtypeID = 7 and ToUserID = " + ForUserID + " )";
            }
            else if (QueryName.Trim().Replace(" ", "").ToUpper() == "MSGSENT")
            {
                return " Where mU.UserName <> 'admin' and mUS.FlagActive = 1  And mU.UserID IN ( select distinct ToUserId from tUsertransactions WITH(NOLOCK) where transtypeID = 8 and frmUserID = " + ForUserID + " )";
            }
            else if (QueryName.Trim().Replace(" ", "").ToUpper() == "MSGRCVD")
            {
                return " Where mU.UserName <> 'admin' and mUS.FlagActive = 1  And mU.UserID IN ( select distinct frmUserID from tUsertransactions WITH(NOLOCK) where transtypeID = 8 and ToUserID = " + ForUserID + " )";
            }
            else if (QueryName.Trim().Replace(" ", "").ToUpper() == "ONLINEUSERS")
            {
                return " Where mU.UserName <> 'admin' and mUS.FlagActive = 1  And mU.UserID IN ( select distinct UserID from monlineusers with(nolock) )";
            }
            else
                return "";
        }

        /// <summary>
        /// Lowers each character code by 5, reversing Encrypt_NotUsed; e.g. "f" becomes "a". A null
        /// input returns an empty string.
        /// </summary>
        public static string Decrypt_NotUsed(string dpwd)
        {
            string pwd = string.Empty;
            if (dpwd == null)
                return string.Empty;

            while (dpwd.Length > 0)
            {
                pwd = pwd + (Convert.ToChar(Convert.ToInt32(Convert.ToChar(dpwd.Substring(0, 1))) - 5).ToString());
                dpwd = dpwd.Substring(1, dpwd.Length - 1);
            }
            return pwd;
        }

        /// <summary>
        /// Expects the comma-separated decimal byte list that Encrypt produces, e.g.
        /// "12,200,7,..."; Convert.ToByte throws on a segment that is not a number from 0 to 255.
        /// </summary>
        public static string Decrypt(string input)
        {
            string[] byteString = input.Split(Convert.ToChar(","));
            // Input with no comma, including an empty string, returns empty without decrypting.
            if (byteString.Length <= 1)
                return string.Empty;
            Byte[] Buffer = new Byte[byteString.Length];
            long j = 0;

            foreach (string charByte in byteString)
            {
                if (!charByte.Equals(string.Empty))
                {
                    Buffer[j] = Convert.ToByte(charByte);
                    j++;
                }
            }

            input = null;
            byteString = null;

            UTF8Encoding utf8 = new UTF8Encoding();
            TripleDESCryptoServiceProvider cryptoProvider = new TripleDESCryptoServiceProvider();
            ICryptoTransform lobjCrypto = cryptoProvider.CreateDecryptor(key, iv);
            MemoryStream memStream = new MemoryStream();
            // Decryption runs through a write-mode CryptoStream into memStream. FlushFinalBlock
            // strips the padding and throws a CryptographicException if the bytes are not valid
            // ciphertext for this key and iv.
            CryptoStream encStream = new CryptoStream(memStream, lobjCrypto, CryptoStreamMode.Write);
            encStream.Write(Buffer, 0, Buffer.Length);
            encStream.FlushFinalBlock();
            // The stream must be rewound before reading, and the read must come before
            // encStream.Close, which also closes memStream.
            memStream.Position = 0;
            byte[] decBuffer = new byte[memStream.Length];
            memStream.Read(decBuffer, 0, Convert.ToInt32(memStream.Length));
            encStream.Close();
            UTF8Encoding objUtf8 = new UTF8Encoding();
            return objUtf8.GetString(decBuffer);
        }

        public static string Encrypt(string plainText)
        {
            // First we need to turn the input string into a byte array.
            UTF8Encoding utf8 = new UTF8Encoding();
            byte[] textBytes = utf8.GetBytes(plainText);

            // The input text must be encrypted from a byte array to another
            // byte array - so that means that we need a destination byte
            // array, plus the two keys, and that's it.

            // Next we need a MemoryStream to encrypt to...
            TripleDESCryptoServiceProvider cryptoProvider = new TripleDESCryptoServiceProvider();
            // Uses the TripleDES provider defaults (CBC mode, PKCS7 padding), so the output is a
            // multiple of 8 bytes. Even empty text gives one 8-byte block, which is enough to pass
            // Decrypt's length check.
            ICryptoTransform lobjCrypto = cryptoProvider.CreateEncryptor(key, iv);
            MemoryStream memStream = new MemoryStream();
            CryptoStream encStream = new CryptoStream(memStream, lobjCrypto, CryptoStreamMode.Write);
            encStream.Write(textBytes, 0, textBytes.Length);
            encStream.FlushFinalBlock();
            memStream.Position = 0;
            byte[] encBuffer = new byte[memStream.Length];
            memStream.Read(encBuffer, 0, Convert.ToInt32(memStream.Length));
            encStream.Close();
            string byteString = "";
            // Example: cipher bytes {12, 200, 7} build ",12,200,7", and the Substring below drops
            // the leading comma to give "12,200,7".
            foreach (byte crByte in encBuffer)
            {
                byteString = byteString + "," + crByte.ToString();
            }
            return byteString.Trim().Substring(1, byteString.Length - 1);
        }

        /// <summary>
        /// Appends QueryText with the current time (in the culture's default format) and a
        /// separator line to the file, creating the directory first if needed. Any exception is
        /// swallowed, so callers never learn of a failed write.
        /// </summary>
        public static void WriteFile(string DirectoryPath, string FileName, string QueryText)
        {
            FileStream fs;
            StreamWriter sw;
            try
            {
                if (!Directory.Exists(DirectoryPath))
                {
                    Directory.CreateDirectory(DirectoryPath);
                }
                fs = new FileStream(DirectoryPath + "\\" + FileName,
                            FileMode.OpenOrCreate, FileAccess.Write);
                sw = new StreamWriter(fs);

                // OpenOrCreate does not append by itself; seeking to the end keeps earlier entries
                // instead of overwriting them.
                fs.Seek(0, SeekOrigin.End);
                sw.WriteLine(QueryText + " | " + DateTime.Now);
                sw.WriteLine("----------------------------" + "\r\n");
                sw.Flush();

                fs.Close();
            }
            catch
            {
            }
            finally
            {
                fs = null;
                sw = null;
            }
        }

        /// <summary>
        /// Returns the whole file as text; File.ReadAllText throws if the file is missing.
        /// </summary>
        public static string ReadFile(string FileName)
        {
            string xmlText = System.IO.File.ReadAllText(FileName);
            return xmlText;
        }

        /// <summary>
        /// With IsInsert true, existing "&lt;br&gt;" and CRLF breaks become spaces, and a newline
        /// is placed after the last CharName within each block of digits characters. Example:
        /// digits 10, CharName " ", "aaaa bbbb cccc dddd" (length 19, one pass) gives "aaaa bbbb
        /// \r\ncccc dddd". With IsInsert false, newlines are only replaced by spaces.
        /// </summary>
        public static string InsertNewLine(int digits, string InputText, string CharName, bool IsInsert)
        {
            int j = 0;

            try
            {
                if (IsInsert)
                {
                    InputText = InputText.Replace("<br>", " ");
                    InputText = InputText.Replace("\r\n", " ");

                    // The pass count comes from the length before insertions, while each later cut
                    // point is measured on text that already contains the inserted newlines. A
                    // digits value of 0 throws DivideByZeroException.
                    j = InputText.Length / digits;
                    for (int i = 1; i <= j; i++)
                    {
                        if (InputText.Length > (digits * i))
                        {
                            // If CharName does not occur in the prefix, LastIndexOf returns -1 and
                            // the newline is inserted at position 0.
                            InputText = InputText.Insert(InputText.Substring(0, (digits * i)).LastIndexOf(CharName) + 1, System.Environment.NewLine);
                        }
                    }
                }
                else
                {
                    InputText = InputText.Replace(System.Environment.NewLine, " ");
                }

                return InputText;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                j = 0;
            }
        }

        /// <summary>
        /// Relies on Decimal.Parse with the current culture; null, non-numeric or out-of-range text
        /// all return false.
        /// </summary>
        public static bool IsNumeric(string Text)
        {
            try
            {
                Decimal _Number;
                _Number = Decimal.Parse(Text);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Whitespace-only or empty input comes back unchanged rather than encrypted. The text is
        /// encoded as UTF-16 before encryption, and the result is Base64.
        /// </summary>
        public static string EncodePassword(string TextToBeEncrypted)
        {
            if (TextToBeEncrypted.Trim() == "")
                return TextToBeEncrypted;

            // Encrypt the Password
            RijndaelManaged RijndaelCipher = new RijndaelManaged();

            string Password = "PASSPHRASE_PLACEHOLDER";
            //Plain-text that is to be encrypted
            byte[] plainText = System.Text.Encoding.Unicode.GetBytes(TextToBeEncrypted);
            //Encryption-key that is used to encode the password
            byte[] salt = System.Text.Encoding.ASCII.GetBytes(Password.Length.ToString());
            // The salt is the ASCII digits of the passphrase length. Two successive GetBytes calls
            // give the 32-byte key and then the 16-byte IV from one continuing output stream, so
            // DecodePassword must request them in the same order.
            PasswordDeriveBytes secretKey = new PasswordDeriveBytes(Password, salt);
            //Create the Encryptor and pass the key and vector
            ICryptoTransform encryptor = RijndaelCipher.CreateEncryptor(secretKey.GetBytes(32), secretKey.GetBytes(16));
            //Create Stream and pass the Encrytor.
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            cryptoStream.Write(plainText, 0, plainText.Length);
            cryptoStream.FlushFinalBlock();

            byte[] CipherBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();

            string CryptedPassword = Convert.ToBase64String(CipherBytes);
            return CryptedPassword;
        }

        /// <summary>
        /// Mirrors EncodePassword with the same passphrase, salt and key/IV order. Input that is
        /// not valid Base64 makes Convert.FromBase64String throw FormatException.
        /// </summary>
        public static string DecodePassword(string TextToBeDecrypted)
        {
            if (TextToBeDecrypted.Trim() == "")
                return TextToBeDecrypted;

            // Decrypt the Password
            RijndaelManaged RijndaelCipher = new RijndaelManaged();

            string Password = "PASSPHRASE_PLACEHOLDER";
            //Encrypted Text that is to be Decrypted
            byte[] CipherBytes = Convert.FromBase64String(TextToBeDecrypted);
            //Decryption-Key that is used to encode the password
            byte[] salt = System.Text.Encoding.ASCII.GetBytes(Password.Length.ToString());
            PasswordDeriveBytes secretKey = new PasswordDeriveBytes(Password, salt);
            //Create the Decryptor and pass the key and vector
            ICryptoTransform decryptor = RijndaelCipher.CreateDecryptor(secretKey.GetBytes(32), secretKey.GetBytes(16));
            //Create Stream and pass the Dencrytor.
            MemoryStream memoryStream = new MemoryStream(CipherBytes);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            // The plaintext is never longer than the ciphertext, so a buffer of CipherBytes.Length
            // is big enough. ReadAtLeast with throwOnEndOfStream false returns the real decrypted
            // count, and only that many bytes are decoded, which excludes the padding.
            byte[] plainText = new byte[CipherBytes.Length];
            int decryptedCount = cryptoStream.ReadAtLeast(plainText, plainText.Length, false);
            memoryStream.Close();
            cryptoStream.Close();
            string DecryptedPassword = System.Text.Encoding.Unicode.GetString(plainText, 0, decryptedCount);
            return DecryptedPassword;
        }

        /// <summary>
        /// Accepts anything DateTime.TryParse understands in the current culture; null returns
        /// false.
        /// </summary>
        public static bool IsValidateDate(string MyDate)
        {
            DateTime myDate = DateTime.MinValue;

            if (DateTime.TryParse(MyDate, out myDate))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the separator from the "DateSeperater" app setting and treats the segments as
        /// month, day, year. A missing setting or one longer than one character makes
        /// Convert.ToChar throw. So do fewer than three segments and an impossible day such as the
        /// 30th of month 2. Every such exception is caught and returns false, and extra segments
        /// are ignored.
        /// </summary>
        public static bool IsValidDate(string Date)
        {
            try
            {
                string[] DateSegment = Date.Split(Convert.ToChar(ConfigurationSettings.AppSettings["DateSeperater"]));
                DateTime DateCheck = new DateTime(Convert.ToInt32(DateSegment[2]), Convert.ToInt32(DateSegment[0]), Convert.ToInt32(DateSegment[1]));
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Raises each character code by 5; e.g. "a" becomes "f". Unlike Decrypt_NotUsed, a null
        /// input throws.
        /// </summary>
        public static string Encrypt_NotUsed(string dPwd)
        {
            string pwd = string.Empty;
            while (dPwd.Length > 0)
            {
                pwd = pwd + (Convert.ToChar(Convert.ToInt32(Convert.ToChar(dPwd.Substring(0, 1))) + 5).ToString());
                dPwd = dPwd.Substring(1, dPwd.Length - 1);
            }
            return pwd;
        }

        /// <summary>
        /// Arguments come in triples of field, value and "TRUE"/other (case-insensitive). TRUE
        /// values are inserted as written, and the rest are quoted through QuoteLiteral. Example:
        /// ("tUsers", "Name", "O'Neil", "false", "Age", "30", "true") gives "Insert into tUsers
        /// (Name,Age) values('O''Neil',30)". The count must be a multiple of three, and at least
        /// one triple is needed, or the index or Remove(-1) throws.
        /// </summary>
        public static string ReturnInsertQuery(string sTablename_IN, params string[] sField_Value_IsNum)
        {
            string Field_Value = "";
            string Value_Value = "";
            string query = "";
            for (int i = 0; i <= (sField_Value_IsNum.Length - 1); i = i + 3)
            {
                Field_Value = Field_Value + sField_Value_IsNum[i] + ",";

                if (sField_Value_IsNum[i + 2].ToUpper().Equals("TRUE"))
                {
                    Value_Value = Value_Value + sField_Value_IsNum[i + 1] + ",";
                }
                else
                {
                    Value_Value = Value_Value + "'" + QuoteLiteral(sField_Value_IsNum[i + 1]) + "',";
                }
            }

            Field_Value = Field_Value.Remove(Field_Value.LastIndexOf(","), 1);
            Value_Value = Value_Value.Remove(Value_Value.LastIndexOf(","), 1);

            query = "Insert into " + sTablename_IN + " (" + Field_Value + ") values(" + Value_Value + ")";

            return query;
        }

        /// <summary>
        /// Uses the same triples as ReturnInsertQuery; the condition is appended after Where
        /// exactly as given. Example: ("tUsers", "(UserID = 5)", "Age", "31", "true") gives "Update
        /// tUsers with (rowlock) Set Age = 31 Where (UserID = 5)".
        /// </summary>
        public static string ReturnUpdateQuery(string sTablename_IN, string sConditionWithBrackets_IN, params string[] sField_Value_IsNum)
        {
            string Field_Value = "";
            for (int i = 0; i <= (sField_Value_IsNum.Length - 1); i = i + 3)
            {
                if (sField_Value_IsNum[i + 2].ToUpper().Equals("TRUE"))
                {
                    Field_Value = Field_Value + sField_Value_IsNum[i] + " = " + sField_Value_IsNum[i + 1] + ",";
                }
                else
                {
                    Field_Value = Field_Value + sField_Value_IsNum[i] + " = '" + QuoteLiteral(sField_Value_IsNum[i + 1]) + "',";
                }
            }

            Field_Value = Field_Value.Remove(Field_Value.LastIndexOf(","), 1);

            string query = "Update " + sTablename_IN + " with (rowlock) Set " + Field_Value + " Where " + sConditionWithBrackets_IN;
            return query;
        }
  /// <summary>
  /// TO, CCTO and BCCTO are semicolon-separated lists and must be non-null. A trailing semicolon
  /// leaves an empty entry that the address collection rejects with an exception. The From address
  /// doubles as the SMTP user name with EmailFromPwd as its password. The method returns true only
  /// after Send completes; any failure is rethrown rather than returned as false.
  /// </summary>
  public static bool SendMyMail(string TO, string From, string Subject, string BCCTO, string CCTO, string Body,
                                       bool IsHTMLFormat, string EmailFromPwd, string SmtpServer, string SmtpPort, string EnableSsl, params string[] AttachmentPath)
        {
            System.Net.Mail.MailMessage mailMessage = null;
            System.Net.Mail.SmtpClient smtpClient = null;
            System.Net.Mail.MailAddress mailAddressObj = null;
            Array bCCArr = null;
            System.Net.Mail.Attachment attacthmentObj = null;
            System.Net.NetworkCredential NetworkCred;
            try
            {
                mailMessage = new System.Net.Mail.MailMessage();
                mailAddressObj = new System.Net.Mail.MailAddress(From);
                NetworkCred = new System.Net.NetworkCredential(From, EmailFromPwd);
                mailMessage.From = mailAddressObj;
                mailMessage.Subject = Subject;
                mailMessage.Body = Body;
                if (TO.Length > 0)
                {
                    bCCArr = TO.Trim().Split(Convert.ToChar(";"));
                    foreach (string strBCC in bCCArr)
                    {
                        mailMessage.To.Add(strBCC);
                    }
                    Array.Clear(bCCArr, 0, bCCArr.Length);
                }
                if (!CCTO.Equals(string.Empty))
                {
                    if (CCTO.Length > 0)
                    {
                        bCCArr = CCTO.Trim().Split(Convert.ToChar(";"));
                    }
                    foreach (string strBCC in bCCArr)
                    {
                        mailMessage.CC.Add(strBCC);
                    }
                    Array.Clear(bCCArr, 0, bCCArr.Length);
                }
                if (!BCCTO.Equals(string.Empty))
                {
                    if (BCCTO.Length > 0)
                    {
                        bCCArr = BCCTO.ToString().Trim().Split(Convert.ToChar(";"));
                    }
                    foreach (string strBCC in bCCArr)
                    {
                        mailMessage.Bcc.Add(new System.Net.Mail.MailAddress(strBCC));
                    }
                    Array.Clear(bCCArr, 0, bCCArr.Length);
                }
                // Attachment paths that do not exist are skipped without notice.
                if (AttachmentPath.Length > 0)
                {
                    for (int i = 0; i <= (AttachmentPath.Length - 1); i++)
                    {
                        if (System.IO.File.Exists(AttachmentPath[i]))
                        {
                            attacthmentObj = new System.Net.Mail.Attachment(AttachmentPath[i]);
                            mailMessage.Attachments.Add(attacthmentObj);
                        }
                    }
                }
                mailMessage.Priority = System.Net.Mail.MailPriority.High;
                mailMessage.IsBodyHtml = IsHTMLFormat;
                smtpClient = new System.Net.Mail.SmtpClient();
                smtpClient.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                smtpClient.UseDefaultCredentials = false;
                // "true" or "1" in any case enables SSL; anything else disables it. SmtpPort must
                // parse as an integer.
                if (EnableSsl.ToLower() == "true" || EnableSsl.ToLower() == "1")
                {
                    smtpClient.EnableSsl = true;
                }
                else
                {
                    smtpClient.EnableSsl = false;
                }
                smtpClient.Credentials = NetworkCred;
                smtpClient.Host = SmtpServer;
                smtpClient.Port = Convert.ToInt32(SmtpPort);
                smtpClient.Send(mailMessage);
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Disposing the message also releases the attachment file handles it opened.
                if (mailMessage != null)
                    mailMessage.Dispose();
                if (smtpClient != null)
                    smtpClient.Dispose();
                mailMessage = null;
                smtpClient = null;
                mailAddressObj = null;
                bCCArr = null;
                attacthmentObj = null;
                NetworkCred = null;
            }
        }
        /// <summary>
        /// Builds a condition fragment joined by QuerySeperator, with TablePrefix before each
        /// field. Triples whose value is "0", "'0'" or blank are skipped. A control name other than
        /// DROPDOWNLIST or LISTBOX returns an empty string.
        /// </summary>
        public static string GetQuery(string ControlName, string TablePrefix, string QuerySeperator, params string[] sField_Value_IsNum)
        {
            string query = "";
            try
            {
                if (ControlName.ToUpper().Trim().Equals("DROPDOWNLIST"))
                {
                    for (int Count = 0; Count <= (sField_Value_IsNum.Length - 1); Count = Count + 3)
                    {
                        if (!sField_Value_IsNum[Count + 1].ToString().Equals("0") && !sField_Value_IsNum[Count + 1].ToString().Equals("'0'") && !sField_Value_IsNum[Count + 1].ToString().Trim().Equals(string.Empty))
                        {
                            // Example: ("DROPDOWNLIST", "mU.", "AND", "UserID", "5", "true",
                            // "City", "abc", "false") builds "mU.UserID = 5 AND mU.City = 'abc'
                            // AND " before the trailing separator is removed.
                            if (sField_Value_IsNum[Count + 2].ToUpper().Equals("TRUE"))
                            {
                                query = query + TablePrefix + sField_Value_IsNum[Count] + " = " + sField_Value_IsNum[Count + 1] + " " + QuerySeperator + " ";
                            }
                            else
                            {
                                query = query + TablePrefix + sField_Value_IsNum[Count] + " = '" + QuoteLiteral(sField_Value_IsNum[Count + 1]) + "' " + QuerySeperator + " ";
                            }
                        }
                    }
                }
                else if (ControlName.ToUpper().Trim().Equals("LISTBOX"))
                {
                    for (int Count = 0; Count <= (sField_Value_IsNum.Length - 1); Count = Count + 3)
                    {
                        if (!sField_Value_IsNum[Count + 1].ToString().Equals("0") && !sField_Value_IsNum[Count + 1].ToString().Equals("'0'")
                            && !sField_Value_IsNum[Count + 1].ToString().Trim().Equals(string.Empty))
                        {
                            // For LISTBOX the value is used verbatim after IN, so it must already
                            // be a parenthesised list such as "(1,2,3)"; the is-numeric flag is
                            // ignored.
                            query = query + TablePrefix + sField_Value_IsNum[Count] + " IN " + sField_Value_IsNum[Count + 1] + " " + QuerySeperator + " ";
                        }
                    }
                }

                if (query.Contains(QuerySeperator))
                {
                    // Removes the last separator and the space after it, leaving the space before
                    // it; the example above ends as "... mU.City = 'abc' ".
                    query = query.Remove(query.LastIndexOf(QuerySeperator), QuerySeperator.Length + 1);
                }

                return query;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {

            }
        }

        /// <summary>
        /// Doubles each single quote, e.g. "O'Neil" becomes "O''Neil", so the value stays inside
        /// its SQL string literal; null passes through as null.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Parses with the current culture and rounds to two decimals, e.g. "3.456" gives "3.46";
        /// non-numeric text throws.
        /// </summary>
        public static string FormatDecimal(string value)
        {
            return string.Format("{0:0.00}", Convert.ToDouble(value.Trim()));
        }

        #endregion Common Functions

        #region Mobile ID Generator

        /// <summary>
        /// Takes the first 8 bytes of a new GUID as an Int64, so the value can be negative and is
        /// unique only with high probability.
        /// </summary>
        public static long GenerateUniqueIntegerID()
        {
            byte[] buffer = Guid.NewGuid().ToByteArray();
            return BitConverter.ToInt64(buffer, 0);
        }

        /// <summary>
        /// Multiplies (byte + 1) over all 16 GUID bytes, letting the product wrap in the default
        /// unchecked context, then subtracts the current ticks. A negative result is printed as 16
        /// lowercase hex digits of its two's complement.
        /// </summary>
        public static string GenerateUniqueStringId()
        {
            Int64 intId = 1;
            foreach (byte i in Guid.NewGuid().ToByteArray())
            {
                intId *= (Int64)(i + 1);
            }
            return string.Format("{0:x}", intId - DateTime.Now.Ticks);
        }

        /// <summary>
        /// Prepends strtoadd once per missing character, e.g. ("42", 5, "0") gives "00042". A
        /// multi-character strtoadd overshoots len, and longer input is returned untruncated,
        /// unlike AddStringToRight.
        /// </summary>
        public static string AddStringToLeft(string input, int len, string strtoadd)
        {
            int ls = input.Length - len;
            if (input.Length < len)
                for (int i = input.Length; i < len; i++)
                    input = strtoadd + input;
            return input;
        }

        /// <summary>
        /// Strips line breaks and the listed punctuation and then trims; inner spaces stay, e.g.
        /// "O'Neil, Jr." becomes "ONeil Jr". A null Name throws.
        /// </summary>
        public static string RemoveSpecialCharac(string Name)
        {
            Name = Name.Replace("\r\n", "").Replace("\r", "").Replace("\n", "")
                .Replace("*", "").Replace("(", "").Replace(")", "")
                .Replace(".", "").Replace(",", "").Replace("%", "")
                .Replace("`", "").Replace("~", "").Replace("^", "")
                .Replace("&", "").Replace("$", "").Replace("!", "")
                .Replace("-", "").Replace("@", "").Replace("$", "")
                .Replace("!", "").Replace("'", "").Replace("\"", "")
                .Replace(";", "").Replace(":", "").Replace("<", "")

                .Replace(">", "").Replace(".", "").Replace("/", "")
                .Replace("\\", "").Replace("{", "").Replace("}", "")
                .Replace("[", "").Replace("]", "").Replace("|", "")
                .Replace("=", "").Replace("+", "");

            return Name.Trim();
        }
        /// <summary>
        /// Trims first, then pads on the right or truncates to len, e.g. ("AB", 4, "*") gives
        /// "AB**" and ("ABCDE", 3, " ") gives "ABC".
        /// </summary>
        public static string AddStringToRight(string input, int len, string strtoadd)
        {
            input = input.Trim();
            if (input.Length < len)
            {
                for (int i = input.Length; i < len; i++)
                {
                    input += strtoadd;
                }
            }
            else if (input.Length > len)
            {
                input = input.Substring(0, len);
            }

            return input;
        }

        /// <summary>
        /// Returns text from the first line that contains field (case-insensitive), upper-cased,
        /// trimmed and with every occurrence of field removed. For example, field "port=" and line
        /// "Port=8080" give "8080", and values lose their original case. A missing file or no
        /// matching line gives an empty string.
        /// </summary>
        public static string ReadFile(string filename, string field)
        {
            FileStream fs = null;
            StreamReader sr;
            string test="";
            try
            {
                if (!System.IO.File.Exists(filename))
                    return "";
                fs = new FileStream(filename,
                          FileMode.OpenOrCreate, FileAccess.Read);
                sr = new StreamReader(fs);
                using (sr = new StreamReader(filename))
                {
                    while (sr.Peek() >= 0)
                    {
                        test = sr.ReadLine();
                        if (test.ToUpper().Trim().Contains(field.ToUpper().Trim()))
                            return (test.ToUpper().Trim().Replace(field.ToUpper().Trim(), ""));
                    }
                }
                fs.Close();
            }
            finally
            {
                if (fs != null)
                    fs.Close();
                fs = null;
                sr = null;
            }
            return "";

        }

        public static ArrayList GetServiceCodes(string strInputCode)
        {
            // The master rows are fetched and sorted by RecordID before the input is checked, so a
            // non-integer strInputCode still runs the query and then returns null.
            DataTable dtServiceCodes = DB.GetData("select * from ss_master where type = 'ServiceLevel'  order by recordid");
            dtServiceCodes.DefaultView.Sort = ("RecordID");
            DataTable dtSortedServiceCodes = dtServiceCodes.DefaultView.ToTable();

            ArrayList arrServiceLevelCode = new ArrayList();

            if (!int.TryParse(strInputCode, out int InputCode))
                return null;

            // The flag is true for an odd input: code "1" is recorded and the remainder made even,
            // since Isfound never matches code 1.
            bool IsEvenNumber = InputCode % 2 > 0 ? true : false;
            if (IsEvenNumber)
            {
                arrServiceLevelCode.Add("1");
                InputCode--;
            }

            int tempInputCode = InputCode;
            string serv_code = "";
            // Greedy decomposition: count down from the remainder until a code equals it, record
            // it, subtract, and restart from the new remainder. Example with codes 1, 2, 4, 8 and
            // input 13: "1" is taken (12 left), then 12 down to 9 miss, "8" is found (4 left),
            // then "4" (0 left), giving ["1", "8", "4"]. If no code fits before the count reaches
            // 0, the remainder is dropped.
            while (InputCode > 0 && tempInputCode > 0)
            {
                serv_code = "";
                if (Isfound(dtSortedServiceCodes, tempInputCode, ref serv_code))
                {
                    arrServiceLevelCode.Add(serv_code);
                    InputCode = InputCode - (Convert.ToInt32(serv_code));
                    tempInputCode = InputCode;
                }
                else
                {
                    tempInputCode--;
                }
            }

            return arrServiceLevelCode;

        }

        /// <summary>
        /// Scans the rows in order, skipping Code "1", and returns the first Code equal to
        /// InputCode through servcode. A Code that is not an integer makes Convert.ToInt32 throw.
        /// </summary>
        private static bool Isfound(DataTable DtServiceCode, int InputCode, ref string servcode)
        {
            foreach (DataRow dr in DtServiceCode.Rows)
            {
                if (dr["Code"].ToString() == "1")
                {
                    continue;
                }
                else
                {
                    if (Convert.ToInt32(dr["Code"].ToString()) == InputCode)
                    {
                        servcode = dr["Code"].ToString();
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion Mobile ID Generator

    }
}
