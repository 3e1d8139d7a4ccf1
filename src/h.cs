using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace MideLin
{
    static class h
    {
        /// <summary>
        /// The number made of the text's digits, e.g. "@20\0" gives 20; 0 when there are none.
        /// </summary>
        public static int StrToInt(string str)
        {
            int result;
            int.TryParse(new string(str.Where(char.IsDigit).ToArray()), out result);
            return result;
        }

        /// <summary>
        /// The text's decimal, with '.' as the decimal point whatever the system's culture, rounded to
        /// the given places; 0 when it does not parse.
        /// </summary>
        public static decimal StrToDecimal(string str, int places)
        {
            decimal result;
            if (!decimal.TryParse(str, NumberStyles.Number, CultureInfo.InvariantCulture, out result))
                return 0;
            return Math.Round(result, places);
        }

        /// <summary>
        /// A message box that stays on top of other windows.
        /// </summary>
        public static void MessageOnTop(string message)
        {
            using (Form owner = new Form { TopMost = true })
            {
                MessageBox.Show(owner, message);
            }
        }
    }
}
