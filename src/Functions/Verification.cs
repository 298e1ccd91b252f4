/*
 * Derives licensing strings from machine identifiers with MD5. GetRegistrationCode hashes three
 * hardware IDs, plus the program name, each combined with the salt, into four five-letter groups.
 * GetActivationKey hashes a registration code with a fixed secret, a feature and an application
 * name into four five-letter groups, and IsValidKey checks that a string has that shape.
 * ReplaceCharacters maps hex digits to letters so these outputs contain only letters and hyphens,
 * and the strength chosen in the constructor selects which identifiers GetComputerID combines.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace Functions
{
    public enum VerificationStrength
    {
        Basic = 0,
        Advanced=1
    }
    public class Verification
    {
        private VerificationStrength strength;
        private string computerDefaultID=string.Empty;
        private string salt="SALT_PLACEHOLDER";

        public Verification(VerificationStrength strength)
        {
            this.strength = strength;
           
        }


        /// <summary>
        /// Only Basic sets computerDefaultID, to the processor ID followed by the motherboard
        /// serial; for Advanced it stays empty.
        /// </summary>
        private void GetComputerID()
        {
           MachineUIDValues mu = new MachineUIDValues();
           
                if (strength == VerificationStrength.Basic)
                {
                    computerDefaultID = mu.ProcessorID + mu.MotherboardID;
                }
               
            }


        /// <summary>
        /// Treats both strings as base-36 digits (0-9 as 0-9, uppercase A-Z as 10-35) and skips
        /// other characters, then adds the key digit at the same position, cycling through key,
        /// modulo 36. Example: text "Z1" with key "2" gives 35+2=37, minus 36 is 1, and 1+2=3, so
        /// the result is "13".
        /// </summary>
        private string StringShift(string text, string key)
        {
            byte[] Values = new byte[text.Length];
            byte[] Keys = new byte[key.Length];
            byte b;
            int x = 0;
            char c;
            foreach (char s in text)
            {
                b = Convert.ToByte(s);
                if (b >= 48 && b <= 57)
                {
                    Values[x] = Convert.ToByte(b - 48);
                  
                    x += 1;
                }
                else if (b >= 65 && b <= 90)
                {
                    Values[x] = Convert.ToByte(b - 55);
                  
                    x += 1;
                }
           
            }
            x = 0;
            foreach (char s in key)
            {
                b = Convert.ToByte(s);
                if (b >= 48 && b <= 57)
                {
                    Keys[x] = Convert.ToByte(b - 48);
                   
                    x += 1;
                }
                else if (b >= 65 && b <= 90)
                {
                    Keys[x] = Convert.ToByte(b - 55);
                   
                    x += 1;
                }
                
            }
            x = 0;
            for (int y = 0; y < Values.Length; y++)
            {
                Values[y] += Keys[y % key.Length];
                if (Values[y] >= 36)
                {
                    Values[y] -= 36;
                }
            }
            StringBuilder sb = new StringBuilder(Values.Length);
            foreach (byte n in Values)
            {
                if (n < 10)
                {
                    sb.Append(Convert.ToChar(n + 48));
                }
                else
                {
                    sb.Append(Convert.ToChar(n + 55));
                }


            }

            return sb.ToString();

        }
        private string GetKeyPart(string inputText)
        {

            byte[] data, hash;
            MD5 md5 = new MD5CryptoServiceProvider();

            data = System.Text.Encoding.Default.GetBytes(inputText);
            hash = md5.ComputeHash(data);
            string key = BitConverter.ToString(hash);
            key = ReplaceCharacters(key);
            // BitConverter renders the 16 hash bytes as 47 characters with hyphens, leaving 32
            // letters once the hyphens are removed; the first five form one group.
            return key.Substring(0, 5);
        }
        private string ReplaceCharacters(string inputText)
        {
            // Hyphens are removed first, and each decimal digit then maps to a distinct letter
            // outside A-F, so the uppercase hex string becomes all letters without colliding with
            // the existing A-F characters.
            inputText = inputText.Replace("-", "");
            inputText = inputText.Replace("0", "G");
            inputText = inputText.Replace("1", "H");
            inputText = inputText.Replace("2", "K");
            inputText = inputText.Replace("3", "L");
            inputText = inputText.Replace("4", "M");
            inputText = inputText.Replace("5", "N");
            inputText = inputText.Replace("6", "P");
            inputText = inputText.Replace("7", "R");
            inputText = inputText.Replace("8", "S");
            inputText = inputText.Replace("9", "T");
            return inputText;
        }
        /// <summary>
        /// Shifts the machine ID by the uppercased program name and then by the feature, hashes the
        /// result with MD5, and compares the hyphenated hex form to key exactly.
        /// </summary>
        private bool Verify(string key, string program, string feature)
        {
            program = program.ToUpper();
            feature = feature.ToUpper();
            string passKey = StringShift(computerDefaultID, program);
            passKey = StringShift(passKey, feature);

            byte[] data, hash;
            MD5 md5 = new MD5CryptoServiceProvider();

            data = System.Text.Encoding.Default.GetBytes(passKey);
            hash = md5.ComputeHash(data);
            passKey = BitConverter.ToString(hash);

            if (passKey == key)
            {

                return true;
            }
            return false;

        }
        /// <summary>
        /// The hardware ID comes first in each of the first three hash inputs, so those groups vary
        /// by machine, while the fourth depends only on the program name and salt.
        /// </summary>
        public string GetRegistrationCode(string programName)
        {
            MachineUIDValues uid = new MachineUIDValues();

            string sname = programName + salt;
            string part1 = GetKeyPart(uid.HardDiskID + sname);
            string part2 = GetKeyPart(uid.ProcessorID + sname);
            string part3 = GetKeyPart(uid.MotherboardID + sname);
            string part4 = GetKeyPart(sname + sname);
            return String.Format("{0}-{1}-{2}-{3}", part1, part2, part3, part4);
        }
        public string GetActivationKey(string registrationCode, string feature, string appName)
        {
 

            byte[] data, hash;
            MD5 md5 = new MD5CryptoServiceProvider();

            data = System.Text.Encoding.Default.GetBytes(String.Format("{0}{1}{2}{3}", registrationCode,"ACTIVATION_SECRET_PLACEHOLDER", feature, appName));
            hash = md5.ComputeHash(data);
            string passKey = BitConverter.ToString(hash);
            passKey = ReplaceCharacters(passKey).ToUpper();
            // Uses the first 20 of the 32 letters, giving a 23-character key in the shape
            // IsValidKey accepts.
            return String.Format("{0}-{1}-{2}-{3}", passKey.Substring(0, 5), passKey.Substring(5, 5), passKey.Substring(10, 5), passKey.Substring(15, 5));
           

        }
        public static bool IsValidKey(string key)
        {
            bool isValid = true;
            if (key.Length != 23)
            {
                return false;
            }
            // Hyphens must sit at indexes 5, 11 and 17, matching four groups of five; the loop
            // then rejects any other character that is not an uppercase A-Z letter.
            if (key[5] != '-'||key[11]!='-'||key[17]!='-')
            {
                return false;
            }
            foreach (char c in key)
            {
                if (c < 'A' || c > 'Z')
                {
                    if (c != '-')
                    {
                        isValid = false;
                    }

                }

            }
            return isValid;
        }


        }
}
