using System;
using System.Linq;

namespace Scope.MLog.Installer.Forms.Utility
{
    public static class ByteUtility
    {
        /// <summary>
        /// Converts hexadecimal string to byte array. No try-catch. If invalid string is passed, it will throw an exception.
        /// </summary>
        /// <returns>The to byte.</returns>
        /// <param name="hex">Hex.</param>
        public static byte[] StringToByteArray(string hex)
        {
            // Reads two characters at every even index, so "0A1F" gives {0x0A, 0x1F}. An odd
            // length throws on the last character.
            return Enumerable.Range(0, hex.Length)
                      .Where(x => x % 2 == 0)
                      .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                      .ToArray();
        }
    }
}
