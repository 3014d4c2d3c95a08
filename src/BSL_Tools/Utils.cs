using System.Globalization;

namespace BSL_Tools
{
    public static class Utils
    {
        /// <summary>
        /// Converts hex text, with or without "0x", to a number; text that is no hex number gives
        /// 0xFFFFFFFF, which every range check rejects.
        /// </summary>
        public static uint ConvertHex(string s)
        {
            s = s.Trim();
            if (s.StartsWith("0x") || s.StartsWith("0X"))
            {
                s = s.Substring(2);
            }

            uint value;
            return uint.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value) ? value : 0xFFFFFFFF;
        }
    }
}
