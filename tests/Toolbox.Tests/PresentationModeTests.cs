using System;
using System.ComponentModel;
using System.Reflection;
using StateCommon;
using Xunit;
using Strings = PresentationMode.Properties.Strings;

namespace Toolbox.Tests
{
    // App, its controllers and the PRES_MODE_MAP_ID shared memory need WPF and kernel32, which
    // Mono lacks; the duration combo's texts are looked up here.
    public class PresentationModeTests
    {
        [Fact]
        public void EachDurationHasItsTextUnderItsDescriptionKey()
        {
            foreach (DurationOption option in Enum.GetValues(typeof(DurationOption)))
                Assert.NotNull(Strings.ResourceManager.GetString(typeof(DurationOption).GetField(option.ToString()).GetCustomAttribute<DescriptionAttribute>().Description));
        }
    }
}
