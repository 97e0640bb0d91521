/*
 * Parses and formats numbers typed together with a unit, and holds small WPF helpers for measuring
 * text, binding, clipboard copying and fonts. getValuePart splits the leading number from the
 * trailing unit text. getClearValue reduces that number to value characters, and convertToDouble
 * sets the decimal separator to the UI culture's before parsing. formatValue cleans the same part
 * while typing, moves the caret in step with every removed or inserted character, and groups
 * integer digits by three with SOFT_SPACE, which getValuePart accepts as part of the number.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using ToolboxCommon;

namespace UnitConverter.Controls
{
  public static class Helper
  {
    internal const int MAX_VALUE_LETTERS = 12;
    /// <summary>
    /// Thin space used as the digit-group separator, so it can be told apart from the ordinary
    /// space that ends the value.
    /// </summary>
    internal const char SOFT_SPACE = '\u2009';
    /// <summary>
    /// Returns the UI culture's decimal separator first and the other one second. The shared arrays
    /// are returned without copying, so callers must not change them.
    /// </summary>
    internal static char[] getDecimalSeparators()
    {
      if (CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator == ",")
        return _sepComma;
      return _sepDot;
    }

    /// <summary>
    /// Returns the index of the first preferred separator, or of the other one only when the
    /// preferred one is absent. For example, "1,5" under a dot culture gives 1.
    /// </summary>
    internal static int getDotPos(string txt)
    {
      if (txt == "")
        return -1;
      char[] seps = Helper.getDecimalSeparators();
      for(int i = 0; i < seps.Length; i++)
      {
        int dp = txt.IndexOf(seps[i]);
        if (dp >= 0)
          return dp;
      }
      return -1;
    }

    internal static double convertToDouble(string value)
    {
      if (string.IsNullOrWhiteSpace(value) || value == "-")
        return 0.0;
      // Drops the unit and every group space first, so "1 234.5 km" becomes "1234.5".
      value = getClearValue(value).Trim();
      int dp = getDotPos(value);
      // Puts the culture's own separator at the found position, so "2.5" parses as 2.5 under a
      // comma culture too.
      if (dp >= 0)
        value = value.Substring(0, dp) + getDecimalSeparators()[0] + value.Substring(dp + 1);
      try
      {
        // Parse failures are logged and yield 0.0 rather than throwing, just like empty input or a
        // lone minus sign. Parsed in the UI language, whose separator was put in above.
        return Convert.ToDouble(value, CultureInfo.CurrentUICulture);
      }
      catch(Exception e)
      {
        Logging.PTLog($"Failed to convert to double '{value}': {e}");
      }
      return 0.0;
    }

    internal static bool isValueCharacter(char ch)
    {
      if (char.IsDigit(ch))
        return true;
      switch(ch)
      {
      case ',':
      case '.':
      case '+':
      case '\'':
      case '-':
        return true;
      }
      return false;
    }

    /// <summary>
    /// Keeps only isValueCharacter characters of the value part, which removes plain and soft
    /// spaces.
    /// </summary>
    internal static string getClearValue(string txt)
    {
      string unitPart = getValuePart(txt);
      char[] chars = new char[unitPart.Length];
      int ii = 0;
      for(int i = 0, n = unitPart.Length; i < n; i++)
      {
        char ch = unitPart[i];
        if (isValueCharacter(ch))
          chars[ii++] = ch;
      }
      return new string(chars, 0, ii);
    }

    /// <summary>
    /// Stops at the first character that is neither a value character nor a soft space. Whitespace
    /// counts as part of the value only if a digit follows somewhere later. For "1 234 km" the
    /// first space is kept and the second ends the value, giving "1 234".
    /// </summary>
    internal static string getValuePart(string txt)
    {
      // find the value part because before the unit have to be one or more spaces
      for (int i = 0, n = txt.Length; i < n; i++)
      {
        char ch = txt[i];
        if (isValueCharacter(ch) || ch == SOFT_SPACE)
          continue;
        if (char.IsWhiteSpace(ch))
        {
          // skip single or multiple whitespaces
          int sp = i + 1;
          for (; sp < n; sp++)
          {
            ch = txt[sp];
            if (char.IsDigit(ch)) // whitespace before the value!
              break;
          }
          if (sp < n)
          {
            // The loop's increment lands on the digit at sp.
            i = sp - 1;
            continue;   // single or multiple whitespace inside value
          }
        }
        return txt.Substring(0, i);
      }
      return txt;
    }

    internal static FormattedText makeFormattedText(string text, Control source, double fontSize, Brush br = null)
    {
      Typeface tf = new Typeface(source.FontFamily, source.FontStyle, source.FontWeight, source.FontStretch);
      DpiScale ds = VisualTreeHelper.GetDpi(source);
      if (br == null)
        br = source.Foreground;
      return makeFormattedText(text, tf, fontSize, ds.PixelsPerDip, br);
    }

    internal static FormattedText makeFormattedText(string text, Typeface tf, double fontSize, double pixelPerDip, Brush br)
    {
      return new FormattedText(
        text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, tf, fontSize, br, pixelPerDip);
    }

    internal static string trimStart(string text)
    {
      return text.TrimStart(' ', '\t', SOFT_SPACE);
    }

    /// <summary>
    /// Binds the target property to the property of the same name on the source.
    /// </summary>
    internal static void bindProperty(DependencyObject target, DependencyProperty property, DependencyObject source, BindingMode mode = BindingMode.OneWay)
    {
      Binding bi = new Binding();
      bi.Source = source;
      bi.Path = new PropertyPath(property.Name);
      bi.Mode = mode;
      BindingOperations.SetBinding(target, property, bi);
    }

    /// <summary>
    /// Splits txt into value and unit text and returns the cleaned, grouped value. Only the first
    /// decimal separator is kept; other non-digits after an optional leading minus are removed.
    /// </summary>
    internal static string formatValue(string txt, ref int caretPos, out string unitPart)
    {
      string value = getValuePart(txt);
      unitPart = txt.Substring(value.Length);
      if (value == "")
      {
        caretPos = 0;
        return "";
      }
      int dpos = getDotPos(value);
      char dsep = dpos >= 0 ? value[dpos] : '\0';
      int signOffs = value[0] == '-' ? 1 : 0;
      for (int i = signOffs; i < value.Length; i++)
      {
        char ch = value[i];
        if (ch == dsep)
        {
          dpos = i;
          dsep = '\0';
        }
        else if (!char.IsDigit(ch))
        {
          value = value.Remove(i, 1);
          if (caretPos > i)
            caretPos--;
          // Re-examines the index that now holds the following character.
          i--;
        }
      }
      
      // The cut also counts the sign, separator and any removed characters, and it happens before
      // group spaces are added.
      if (value.Length > MAX_VALUE_LETTERS)
      {   // unit converter can round the value so keep the text within limits
        value = value.Substring(0, MAX_VALUE_LETTERS);
      }

      // A separator lost in truncation, or none at all, means grouping starts from the end.
      if (dpos < 0 || dpos > value.Length)
        dpos = value.Length;

      // Inserts from right to left so earlier indices stay valid. "-1234567.8" has dpos 8 and gets
      // spaces at 5 and 2, giving "-1 234 567.8". The condition i > signOffs stops a space from
      // being placed before the first digit.
      for (int i = dpos - 3; i > signOffs; i -= 3)
      {
        if (i < caretPos)
          caretPos++;
        // not using string overload because .net wants to insert hidden separator after that space. Excel is showing this space bigger like '1  234  234.23456789012'  !!!
        value = value.Insert(i, SOFT_SPACE.ToString());
      }
      return value;
    }

    /// <summary>
    /// Clipboard failures are logged, not thrown.
    /// </summary>
    internal static void copyToClipboard(double value, Unit unit)
    {
      string text = Units.valueUnitToString(value, unit, true);
      try
      {
        Win32Api.CloseClipboard();
        Clipboard.SetText(text);
      }
      catch (Exception e)
      {
        Logging.PTLog($"Failed to copy string {text} to clipboard: {e}");
      }
    }

    static char[] _sepDot = new char[] { '.', ',' };
    static char[] _sepComma = new char[] { ',', '.' };
  }

  struct FontInfo
  {
    internal FontFamily family { get; set; }
    internal double size { get; set; }
    internal FontStyle style { get; set; }
    internal FontWeight weight { get; set; }
    internal FontStretch stretch { get; set; }

    /// <summary>
    /// sizeK scales the stored size, so 12 with sizeK 1.5 gives 18.
    /// </summary>
    internal void applyToElement(TextBlock element, double sizeK)
    {
      element.FontFamily = family;
      element.FontSize = size * sizeK;
      element.FontStyle = style;
      element.FontWeight = weight;
      element.FontStretch = stretch;
    }
  }

}
