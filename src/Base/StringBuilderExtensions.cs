using System.Text;

namespace ObdaLin.Base
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Instance Append overloads take precedence, so this is reached only with two or more
        /// arguments.
        /// </summary>
        public static StringBuilder Append(this StringBuilder sb, params object[] objs)
        {
            foreach (object obj in objs)
                if (obj != null)
                    sb.Append(obj);
            return sb;
        }


        /// <summary>
        /// Metoda vrací textový výraz omezený na daný počet znaků.
        /// </summary>
        /// <param name="str">textový výraz</param>
        /// <param name="maxLen">maximální počet znaků</param>
        /// <returns>textový výraz omezený na daný znaků</returns>
        public static string TakeMax(this string str, int maxLen)=> str.Substring(0, str.Length > maxLen ? maxLen : str.Length);
    }
}
