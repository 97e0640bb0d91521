/*
 * Passes a small action between processes on the command line. prepareArguments turns MousePos
 * into a --mouse-pos argument carrying the current cursor position. checkArguments parses that
 * argument back into RunActionParams, with the point in Params[0]. parseRunAction maps a name to
 * RunAction, falling back to None.
 */
using System.Collections.Generic;

namespace ToolboxCommon
{
    public static class CustomRunActions
    {
        public enum RunAction
        {
            None,
            MousePos,
            RunWithParameters,
        }

        public struct RunActionParams
        {
            public RunAction Action;
            public object[] Params;
        }

        /// <summary>
        /// Uses a case-sensitive Enum.TryParse. Null, empty or unknown names give None, and numeric
        /// text is accepted too, so "1" gives MousePos.
        /// </summary>
        public static RunAction parseRunAction(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                var runAction = RunAction.None;
                if (System.Enum.TryParse<RunAction>(str, out runAction))
                    return runAction;
            }

            return RunAction.None;
        }

        /// <summary>
        /// Example: a cursor at (120, 45) gives "--mouse-pos 120x45". Any other action gives an
        /// empty string.
        /// </summary>
        public static string prepareArguments(RunAction action)
        {
            if (action == RunAction.MousePos)
            {
                Win32Api.POINT pos;
                Win32Api.GetCursorPos(out pos);
                return $"--mouse-pos {pos.x}x{pos.y}";
            }
            return "";
        }

        /// <summary>
        /// Looks only at the first --mouse-pos, which must be followed by another argument that is
        /// split at its first 'x'. Example: "120x45" yields MousePos with POINT(120, 45), while
        /// "120,45" or a missing value yields None.
        /// </summary>
        public static RunActionParams checkArguments(string[] args)
        {
            var list = new List<string>(args);
            var index = list.IndexOf("--mouse-pos");
            if (index >= 0 && index < list.Count - 1)
            {
                var str = list[index + 1];
                var sep = str.IndexOf('x');
                if (sep >= 0)
                {
                    Win32Api.POINT pos;
                    if (int.TryParse(str.Substring(0, sep), out pos.x) && int.TryParse(str.Substring(sep + 1), out pos.y))
                    {
                        return new RunActionParams { Action = RunAction.MousePos, Params = new object[] { pos } };
                    }
                }
            }
            return new RunActionParams { Action = RunAction.None };
        }
    }
}
