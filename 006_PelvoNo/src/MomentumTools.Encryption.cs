/*
 * Static and instance helpers on MomentumTools: fail-code texts, a radiologist-field check, an
 * asynchronous cine conversion, symmetric file encryption and a delimiter clash test. EncryptFile
 * and DecryptFile derive their key and IV the same way, so a file is readable only through the
 * other method. The ProcessDICOMSeriesAsync archive and encrypt modes call both. Each file method
 * reports failure as false instead of throwing.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography;

namespace PelvoNo
{
	public partial class MomentumTools
	{
		/// <summary>
		/// Maps a code to a display text through an if-else chain, checked in order. Radiologist
		/// codes have no branch here and fall to the final else.
		/// </summary>
		public static string GetExportFailCodeDescription(ExportFailCode failCode)
		{
			string str;
			if (failCode == ExportFailCode.None)
			{
				str = "Successful";
			}
			else if (failCode == ExportFailCode.MissingPatID)
			{
				str = "Patient ID Missing";
			}
			else if (failCode == ExportFailCode.ExportFailPatientIDTooLong)
			{
				str = "Patient ID Too Long (Max 16 Chars)";
			}
			else if (failCode == ExportFailCode.ExportFailPatientIDInvalidChars)
			{
				str = "Patient ID Invalid Chars";
			}
			else if (failCode == ExportFailCode.ExportFailDOBTooLong)
			{
				str = "DOB Too Long";
			}
			else if (failCode == ExportFailCode.ExportFailDOBInvalatidChars)
			{
				str = "DOB Invalid Chars";
			}
			else if (failCode == ExportFailCode.ExportFailFirstNameTooLong)
			{
				str = "First Name Too Long";
			}
			else if (failCode == ExportFailCode.ExportFailFirstNameInvalidChars)
			{
				str = "First Name Invalid Chars";
			}
			else if (failCode == ExportFailCode.ExportFailLastNameTooLong)
			{
				str = "Last Name Too Long";
			}
			else if (failCode == ExportFailCode.ExportFailLastNameInvalidChars)
			{
				str = "Last Name Invalid Chars";
			}
			else if (failCode == ExportFailCode.ExportFaildMiddleNameTooLong)
			{
				str = "Middle Name Too Long";
			}
			else if (failCode == ExportFailCode.ExportFailMiddleNameInvalidChars)
			{
				str = "Middle Name Invalid Chars";
			}
			else if (failCode == ExportFailCode.ExportFailPhysicianIDTooLong)
			{
				str = "Physician ID Too Long (Max 16 Chars)";
			}
			else if (failCode == ExportFailCode.ExportFailPhysicianIDInvalidChars)
			{
				str = "Physician ID Invalid Chars";
			}
			else if (failCode == ExportFailCode.ExportFailPhysicianFirstNameTooLong)
			{
				str = "Physician First Name Too Long";
			}
			else if (failCode == ExportFailCode.ExportFailPhysicianFirstNameInvalidChars)
			{
				str = "Physician First Name Invalid Chars";
			}
			else if (failCode == ExportFailCode.ExportFailPhysicianLastNameTooLong)
			{
				str = "Physician Last Name Too Long";
			}
			else if (failCode == ExportFailCode.ExportFailPhysicianLastNameInvalidChars)
			{
				str = "Physician Last Name Invalid Chars";
			}
			else if (failCode == ExportFailCode.ExportFailPhysicianMiddleNameTooLong)
			{
				str = "Physician Middle Name Too Long";
			}
			else if (failCode == ExportFailCode.ExportFailPhysicianMiddleNameInvalidChars)
			{
				str = "Physician Middle Name Invalid Chars";
			}
			else if (failCode == ExportFailCode.ExportFailStudyIdTooLong)
			{
				str = "Study ID Too Long";
			}
			else
			{
				// Any unlisted code gives the word Unknown and an opening parenthesis, followed by
				// the code's integer value.
				string str1 = "Unknown (";
				int num = (int)failCode;
				str = string.Concat(str1, num.ToString());
			}
			return str;
		}

		/// <summary>
		/// True for exactly the eight radiologist ID and name codes, too long or invalid
		/// characters, and false for every other code. The last code is tested in the return
		/// statement instead of the condition, with the same effect.
		/// </summary>
		public static bool IsFailedDBFieldValidation(ExportFailCode failCode)
		{
			if (failCode == ExportFailCode.ExportFailRadiologistIDTooLong || failCode == ExportFailCode.ExportFailRadiologistIDInvalidChars || failCode == ExportFailCode.ExportFailRadiologistFirstNameTooLong || failCode == ExportFailCode.ExportFailRadiologistFirstNameInvalidChars || failCode == ExportFailCode.ExportFailRadiologistLastNameTooLong || failCode == ExportFailCode.ExportFailRadiologistLastNameInvalidChars || failCode == ExportFailCode.ExportFailRadiologistMiddleNameTooLong)
			{
				return true;
			}
			return failCode == ExportFailCode.ExportFailRadiologistMiddleNameInvalidChars;
		}

        /// <summary>
        /// In anonymous mode, the current tick count as a string is passed by ref to ConvertCine;
        /// otherwise null is passed. The synchronous conversion runs on a Task.Factory task, so the
        /// caller's thread is not blocked while it works.
        /// </summary>
        public async Task<ConvertCineRet> ConvertCineAsync(string strInputDICOMFile, string strOutputFile, bool bAnonymous, CineAnimType animType, bool bCrop = true)
        {
            string str = null;
            if (bAnonymous)
            {
                str = DateTime.Now.Ticks.ToString();
            }
            return await Task.Factory.StartNew(() => MomentumTools.ConvertCine(strInputDICOMFile, strOutputFile, animType, ref str, bCrop));
        }

        /// <summary>
        /// Returns false if the input is missing or if anything throws while the output is written.
        /// On success, the output holds the AES-256 CBC ciphertext with PKCS7 padding.
        /// </summary>
        public static bool EncryptFile(string inputFile, string outputFile)
        {
            if (!File.Exists(inputFile))
            {
                return false;
            }
            try
            {
                // The output file is created, or truncated, before the input is opened. A failure
                // after this point can leave a partial or empty output file behind.
                FileStream fileStream = File.Create(outputFile);
                RijndaelManaged rijndaelManaged = new RijndaelManaged();
                rijndaelManaged.KeySize = 256;
                rijndaelManaged.BlockSize = 128;
                RijndaelManaged rijndaelManaged1 = rijndaelManaged;
                // The key is the first 32 bytes and the IV the next 16 bytes from one
                // Rfc2898DeriveBytes stream built from a fixed password and salt. Every call
                // therefore gets the same key and IV, and DecryptFile must derive them identically
                // or decryption fails.
                Rfc2898DeriveBytes rfc2898DeriveByte = new Rfc2898DeriveBytes("ProtectProtectProtectProtectProtect", new UnicodeEncoding().GetBytes("SALT_PLACEHOLDER"));
                rijndaelManaged1.Key = rfc2898DeriveByte.GetBytes(rijndaelManaged1.KeySize / 8);
                rijndaelManaged1.IV = rfc2898DeriveByte.GetBytes(rijndaelManaged1.BlockSize / 8);
                rijndaelManaged1.Padding = PaddingMode.PKCS7;
                FileStream fileStream1 = File.OpenRead(inputFile);
                CryptoStream cryptoStream = new CryptoStream(fileStream, rijndaelManaged1.CreateEncryptor(), CryptoStreamMode.Write);
                try
                {
                    fileStream1.CopyTo(cryptoStream, 4096);
                }
                finally
                {
                    if (cryptoStream != null)
                    {
                        ((IDisposable)cryptoStream).Dispose();
                    }
                    fileStream1.Dispose();
                }
            }
            catch (Exception exception)
            {
                return false;
            }
            return true;
        }

		/// <summary>
		/// The mirror of EncryptFile. It reads ciphertext and writes plaintext through a decrypting
		/// CryptoStream, with the same key derivation and padding.
		/// </summary>
		public static bool DecryptFile(string inputFile, string outputFile)
		{
			if (!File.Exists(inputFile))
			{
				return false;
			}
			try
			{
				FileStream fileStream = File.OpenRead(inputFile);
				RijndaelManaged rijndaelManaged = new RijndaelManaged();
				rijndaelManaged.KeySize = 256;
				rijndaelManaged.BlockSize = 128;
				RijndaelManaged rijndaelManaged1 = rijndaelManaged;
				Rfc2898DeriveBytes rfc2898DeriveByte = new Rfc2898DeriveBytes("ProtectProtectProtectProtectProtect", new UnicodeEncoding().GetBytes("SALT_PLACEHOLDER"));
				rijndaelManaged1.Key = rfc2898DeriveByte.GetBytes(rijndaelManaged1.KeySize / 8);
                rijndaelManaged1.IV = rfc2898DeriveByte.GetBytes(rijndaelManaged1.BlockSize / 8);
				rijndaelManaged1.Padding = PaddingMode.PKCS7;
				// An existing output file is removed first only if it is empty. File.Create then
				// makes or truncates the target either way.
				if (File.Exists(outputFile) && new FileInfo(outputFile).Length == (long)0)
				{
					File.Delete(outputFile);
				}
				FileStream fileStream1 = File.Create(outputFile);
				CryptoStream cryptoStream = new CryptoStream(fileStream1, rijndaelManaged1.CreateDecryptor(), CryptoStreamMode.Write);
				try
				{
					fileStream.CopyTo(cryptoStream, 4096);
				}
				finally
				{
					// A wrong key or damaged padding surfaces here, when the final block is
					// processed on dispose. The outer catch turns that exception into false, and a
					// partly written output file remains.
					if (cryptoStream != null)
					{
						((IDisposable)cryptoStream).Dispose();
					}
					fileStream.Dispose();
				}
			}
			catch (Exception exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Two delimiters conflict when they are equal, when either is null or empty, when both are
		/// whitespace, or when they share any character. For example, "," and ";" do not conflict,
		/// while ", " and "; " do, because they share the space. Both null counts as equal and so
		/// returns true.
		/// </summary>
		public static bool DelimitersInConflict(string str1, string str2)
		{
			if (str1 == str2)
			{
				return true;
			}
			if (string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2))
			{
				return true;
			}
			// Only whitespace on both sides returns here. " " against "," goes on to the character
			// check and yields false.
			if (string.IsNullOrWhiteSpace(str1))
			{
				if (string.IsNullOrWhiteSpace(str2))
				{
					return true;
				}
			}
			bool inConflict = false;
			int num = 0;
			while (num < str1.Length)
			{
				if (str2.Contains<char>(str1[num]))
				{
					return true;
				}
				num += 1;
			}
			int num1 = 0;
			while (num1 < str2.Length)
			{
				if (str1.Contains<char>(str2[num1]))
				{
					return true;
				}
				num1 += 1;
			}
			// Reached only when no character is shared, so the result is false here.
			return inConflict;
		}
	}
}
