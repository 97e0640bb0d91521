/*
 * Expands placeholder tokens in messages. Product-level tokens are replaced first with values from
 * the application's string resources. Then, only if an option token remains, @OBVITOR_OPTION_0, _1
 * and so on are replaced by position with the caller's options.
 */
using System;
using System.Linq;

namespace ToolboxCommon
{
    static public class StringSubsitution
    {
        /// <summary>
        /// Each pair holds the token to find and the name of the resource whose value replaces it.
        /// </summary>
        static private string[][] ReplacementsStrings = new string[][]{ 
            new string[] { "@OBVITOR_PRODUCT", "toolName" },
            new string[] { "@OBVITOR_SUPPORT_URL", "supportUrl" },
        };

        static public string ReplaceParams(this string msg, params string[] options)
        {
            msg = ReplaceResxObvitorProdParam(msg);
            if (msg.Contains("@OBVITOR_OPTION"))
            {
                msg = ReplaceOptions(msg, options);
            }
            return msg;
        }

        static private string ReplaceResxObvitorProdParam (string text)
        {
            foreach ( var strs in ReplacementsStrings )
            {
                object resObj = null;
                if (ToolboxApplication.getStringsResouces().TryGetValue(strs[1], out resObj))
                {
                    // A resource may be a static property, read with a null target, or a plain
                    // string. Anything else becomes null, which String.Replace treats as empty, so
                    // the token is deleted.
                    text = text.Replace( strs[0],  (resObj as System.Reflection.PropertyInfo) != null ? (resObj as System.Reflection.PropertyInfo).GetValue(null) as string : resObj as string);
                }
            }

            return text;
        }

        static private string ReplaceOptions(string msg, string[] options)
        {
            for (int i = 0; i < options.Length; ++i)
            {
                msg = msg.Replace(string.Format("@OBVITOR_OPTION_{0}", i), options[i]);
            }
            return msg;
        }

    }
}
