using CyvaNex.BusinessHandlers.Common;
using CyvaNex.BusinessHandlers.Enumerators;
using CyvaNex.DataAccess;
using System;
using System.Linq;
using System.Text;

namespace CyvaNex.BusinessHandlers.Managers
{
    /// <summary>
    /// Static helpers that map code types to the byte form used by the code service and turn
    /// numbers into keypad digit strings.
    /// </summary>
    public class CGScodeSupportClass
    {
        /// <summary>
        /// Method to get cgscodetype
        /// </summary>
        /// <param name="codeType"></param>
        /// <returns></returns>
        public static byte GetCgsCodeType(EnumCodeType codeType)
        {
            // Any code type not matched below stays 0, so a caller can treat 0 as "no mapping".
            byte cgsCodeType = 0;

            if (codeType == EnumCodeType._8H)
            {
                cgsCodeType = 1;
            }
            else if (codeType == EnumCodeType._Unblocked)
            {
                cgsCodeType = 2;
            }
            else if (codeType == EnumCodeType._10M)
            {
                cgsCodeType = 3;
            }
            else if (codeType == EnumCodeType._10H)
            {
                cgsCodeType = 4;
            }

            return cgsCodeType;
        } 

        /// <summary>
        /// Converts a number to a code in the given base, each digit shifted by one
        /// </summary>
        /// <param name="_digit"></param>
        /// <param name="convertNumber"></param>
        /// <param name="codeLength"></param>
        /// <returns></returns>
        public static string DigitConverterExt(uint _digit, uint convertNumber = 6, int codeLength = 10)
        {
            // A zero base would divide by zero in the loop below, so the method returns the text
            // "error" instead of throwing.
            if (convertNumber == 0)
            {
                return "error";
            }

            StringBuilder strBld = new StringBuilder();
            // Digits come out least significant first, so strChk holds the number reversed. An
            // input of 0 never enters the loop and ends up as all '1's after padding.
            while (_digit != 0)
            {
                strBld.Append(_digit % convertNumber);
                _digit = _digit / convertNumber;
            }

            string strChk = strBld.ToString().Trim();
            strBld = new StringBuilder();

            string tomod;
            int newMod;

            // Walks the reversed digits backwards to restore normal order and adds one to each, so
            // base 6 gives keypad digits 1 to 6. With 47 in base 6, the remainders are 5,1,1 and
            // the result is "226" before padding.
            for (int i = strChk.Length - 1; i >= 0; i--)
            {
                tomod = System.Convert.ToString(strChk[i]);
                // Each digit is parsed from a single character. This only holds while
                // convertNumber is at most 10, because larger bases give remainders of two or more
                // characters.
                newMod = System.Convert.ToInt32(tomod) + 1;
                strBld.Append(newMod);
            }

            // if the code is shorter than codeLength then we simply pad left the code with one's
            string finalBuild = string.Empty;
            if (strBld.ToString().Length >= codeLength)
            {
                // Longer results are cut on the right and keep their most significant digits.
                finalBuild = strBld.ToString().Substring(0, codeLength);
            }
            else
            {
                // Padding with '1' works because '1' stands for digit 0 after the shift. "226"
                // with length 10 gives "1111111226".
                finalBuild = strBld.ToString().PadLeft(codeLength, '1');
            }

            return finalBuild;
        }
    }
}
