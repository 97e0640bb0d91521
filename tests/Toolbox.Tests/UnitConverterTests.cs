/*
 * Tests the unit conversion library end to end: plain conversions between unit IDs, pattern lookup
 * through a private callback method reached by reflection, result lists and their filter, value
 * text, currency rate updates, and parsing of typed text by Helper. Unit IDs are paths of
 * category, optional system and name, resolved by Units.getUnit. processCurrency changes the rates
 * Units converts with, so later conversions in the same process see them. Culture changes are
 * restored in finally blocks because they belong to the test thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Globalization;
using System.Threading;
using UnitConverter;
using UnitConverter.Controls;
using Xunit;

namespace Toolbox.Tests
{
    // Through the UnitConverterCore.dll stand-in (stubs/UnitConverterCore).
    public class UnitConverterTests
    {
        /// <summary>
        /// Resolves both IDs first, so a wrong ID fails here rather than inside the conversion.
        /// </summary>
        private static double convert(double value, string from, string to) => Units.convert(value, Units.getUnit(from), Units.getUnit(to));

        [Fact]
        public void ConvertsALength()
        {
            // The last argument compares to nine decimal places; one international mile is
            // 1.609344 km.
            Assert.Equal(1.609344, convert(1, "/length/imperial/mile_international", "/length/metric/kilometre"), 9);
            Assert.Equal(12, convert(1, "/length/imperial/foot", "/length/imperial/inch"), 9);
        }

        [Fact]
        public void ConvertsATemperatureWithItsOffset()
        {
            // Temperatures need an offset as well as a factor: 100 × 9/5 + 32 = 212, the scales
            // meet at -40, and 0 K is -273.15 °C.
            Assert.Equal(212, convert(100, "/temperature/celsius", "/temperature/fahrenheit"), 9);
            Assert.Equal(-40, convert(-40, "/temperature/fahrenheit", "/temperature/celsius"), 9);
            Assert.Equal(-273.15, convert(0, "/temperature/kelvin", "/temperature/celsius"), 9);
        }

        /// <summary>
        /// Keeps every callback call in order, so the test can check which conversion came first;
        /// xUnit builds a new instance per test, so the list starts empty.
        /// </summary>
        private readonly List<(string from, string to, string text, double value, bool strict)> _found = new List<(string, string, string, double, bool)>();

        /// <summary>
        /// Its parameters must match ConversionCallback, or CreateDelegate below throws.
        /// </summary>
        private void found(string from, string to, string text, double value, bool strict) => _found.Add((from, to, text, value, strict));

        // Units.getConversionsByPattern goes on to the favourites, which read UCApp.Prefs (a WPF
        // Application, not under Mono); its native call is made here as it makes it.
        [Fact]
        public void PatternGivesTheMatchingUnitsConversionsExactMatchFirst()
        {
            var callback = typeof(Units).GetNestedType("ConversionCallback", BindingFlags.NonPublic);
            // The method is picked by its exact parameter types, since another
            // getConversionsByPattern takes a different list.
            var native = typeof(Units).GetMethod("getConversionsByPattern", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(double), typeof(string), callback }, null);
            native.Invoke(null, new object[] { 2.0, " km ", Delegate.CreateDelegate(callback, this, nameof(found)) });

            Assert.NotEmpty(_found);
            // The padded " km " still yields kilometre first, marked strict.
            Assert.Equal(("/length/metric/kilometre", true), (_found[0].from, _found[0].strict));
            // Here 2 km gives 2000 m, with the text "2000".
            Assert.Contains(("/length/metric/kilometre", "/length/metric/metre", "2000", 2000.0, true), _found);
            // "km" also starts the symbol of km/h, whose conversions follow, not exact.
            Assert.Contains(_found, x => x.from == "/speed/kilometre_per_hour" && !x.strict);
            // Every conversion stays within one category.
            Assert.All(_found, x => Assert.Equal(Units.getUnit(x.from).CategoryID, Units.getUnit(x.to).CategoryID));
        }

        [Fact]
        public void ResultListHoldsTheOtherUnitsOfTheKindThatMatchTheFilter()
        {
            var metre = Units.getUnit("/length/metric/metre");
            // An empty filter lists every other length unit, so the count is the category's units
            // minus metre itself.
            var all = Units.getConversionsForUnit(1, metre, "");
            Assert.DoesNotContain(all, x => x.UnitTo == metre);
            Assert.Equal(Units.getUnits("/length").Count - 1, all.Count);
            var filtered = Units.getConversionsForUnit(1, metre, "fo");
            Assert.Equal(new[] { "/length/imperial/foot" }, filtered.Select(x => x.UnitTo.ID));
            // filterUnits matches on unit names, and "fo" leaves only Foot.
            Assert.Equal(new[] { "Foot" }, Units.filterUnits("fo", Units.getUnits("/length")).Select(x => x.Name));
        }

        [Fact]
        public void ValueTextHasSixDigitsAndCurrencyTwoDecimalsWithItsSign()
        {
            // With -1 and no currency, values get six significant digits: 1234.5678 becomes
            // "1234.57".
            Assert.Equal("1234.57", Units.valueToString(1234.5678, -1, false, false));
            Assert.Equal("0.333333", Units.valueToString(1 / 3.0, -1, false, false));
            // The currency flag gives two decimals and keeps the minus sign.
            Assert.Equal("-12.50", Units.valueToString(-12.5, 6, true, false));
            // NaN turns into empty text.
            Assert.Equal("", Units.valueToString(double.NaN, 6, false, false));
        }

        [Fact]
        public void CurrencyRatesArePushedAndAnnounced()
        {
            int changed = 0;
            Action onChanged = () => changed++;
            Units.CurrencyChanged += onChanged;
            try
            {
                // One call with two rates raises the event once.
                Units.processCurrency(new Dictionary<string, string> { { "USD", "1.25" }, { "XTS", "4" } });
            }
            finally
            {
                // The event is static, so the handler is removed even if processing throws.
                Units.CurrencyChanged -= onChanged;
            }
            Assert.Equal(1, changed);
            // Rates are per euro: 10 EUR × 1.25 = 12.5 USD; 10 XTS is 10 / 4 = 2.5 EUR, and 2.5 ×
            // 1.25 = 3.125 USD.
            Assert.Equal(12.5, convert(10, "/currency/eur", "/currency/usd"), 9);
            Assert.Equal(3.125, convert(10, "/currency/xts", "/currency/usd"), 9);
            Assert.True(Units.getUnit("/currency/xts").IsCurrency);

            // Under a Turkish culture "I" lowercases to a dotless i; the ID is still "/currency/idr".
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                Units.processCurrency(new Dictionary<string, string> { { "IDR", "2" } });
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // 10 EUR × 2 = 20 IDR, so the rate was stored under the expected ID.
            Assert.Equal(20, convert(10, "/currency/eur", "/currency/idr"), 9);
        }
    
        [Fact]
        public void TypedTextSplitsIntoAGroupedValueAndItsUnit()
        {
            int caret = 9;
            // The caret starts after "1234567.5"; grouping adds two thin spaces before it, moving
            // it to 11.
            string value = Helper.formatValue("1234567.5 km", ref caret, out string unit);
            Assert.Equal("1\u2009234\u2009567.5", value);
            Assert.Equal(11, caret);
            Assert.Equal("km", Helper.trimStart(unit));
            // Reading the grouped text back skips the thin spaces.
            Assert.Equal(1234567.5, Helper.convertToDouble(value));
        }

        [Fact]
        public void ValueIsReadWithTheSeparatorOfTheUiLanguage()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // The formatting culture uses a decimal comma and the UI culture a point; "1.5"
                // reading as 1.5 shows the UI culture decides, and a comma is accepted too.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                Assert.Equal(1.5, Helper.convertToDouble("1.5"));
                Assert.Equal(1.5, Helper.convertToDouble("1,5"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }
    }
}
