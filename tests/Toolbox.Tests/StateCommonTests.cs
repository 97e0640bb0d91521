/*
 * Checks the timing and start-mode rules shared by the state tools: how long each DurationOption
 * keeps a state on, and how command-line arguments change the RunningMode flags.
 */
using System;
using StateCommon;
using Xunit;

namespace Toolbox.Tests
{
    public class StateCommonTests
    {
        [Theory]
        [InlineData(DurationOption.OneHour, 1)]
        [InlineData(DurationOption.ThreeHours, 3)]
        [InlineData(DurationOption.SixHours, 6)]
        public void GetTime_GivesFixedHours(DurationOption duration, int hours)
        {
            Assert.Equal(TimeSpan.FromHours(hours), StateController.GetTime(duration));
        }

        [Theory]
        [InlineData(DurationOption.Forever)]
        [InlineData((DurationOption)99)]
        public void GetTime_ForeverOrUnknownMeansNoTurnOff(DurationOption duration)
        {
            // TimeSpan.MaxValue stands for no end; a value outside the enum is treated like
            // Forever.
            Assert.Equal(TimeSpan.MaxValue, StateController.GetTime(duration));
        }

        [Fact]
        public void GetTime_UntilEndOfDay_EndsAtNextMidnight()
        {
            // left is taken before now, so now + left can pass midnight by the few milliseconds in
            // between, which the one-second tolerance covers.
            TimeSpan left = StateController.GetTime(DurationOption.UntilEndOfDay);
            DateTime now = DateTime.Now;
            Assert.InRange(left, TimeSpan.Zero, TimeSpan.FromDays(1));
            Assert.InRange((now + left - now.AddDays(1).Date).Duration(), TimeSpan.Zero, TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// With no arguments, GUI|Background loses Background. --on-logon adds Background to GUI,
        /// --prefs turns None into GUI, and --about on GUI|Background leaves only Background.
        /// </summary>
        [Theory]
        [InlineData(RunningMode.GUI | RunningMode.Background, new string[0], RunningMode.GUI)]
        [InlineData(RunningMode.GUI, new[] { "--on-logon" }, RunningMode.GUI | RunningMode.Background)]
        [InlineData(RunningMode.None, new[] { "--prefs" }, RunningMode.GUI)]
        [InlineData(RunningMode.GUI | RunningMode.Background, new[] { "--about" }, RunningMode.Background)]
        public void CalculateNewRunningMode_TogglesTheModeOfTheArgs(RunningMode mode, string[] args, RunningMode expected)
        {
            Assert.Equal(expected, StateDefines.CalculateNewRunningMode(mode, args));
        }
    }
}
