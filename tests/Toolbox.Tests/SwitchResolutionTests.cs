/*
 * Checks the display-mode rules of SwitchResLogic on DEVMODE values the test fills in itself. It
 * covers a mode's text forms, comparing modes and dropping duplicates, the monitor id taken from
 * its registry key, and the round trip of the recent-resolutions list through BinarySerializer.
 * Private static methods are called by name through call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SwitchResolution;
using ToolboxCommon;
using Xunit;
using static ToolboxCommon.Win32Api;

namespace Toolbox.Tests
{
    // The display lists come from user32 and the registry; these are the rules the menu, the recent
    // list and Revert apply to the modes the test makes.
    public class SwitchResolutionTests
    {
        /// <summary>
        /// Starts from DEVMODE.create() and sets only size, frequency, depth and orientation.
        /// </summary>
        private static SwitchResLogic.ResolutionInfo mode(int w, int h, int hz, int bpp = 32, int orientation = 0, bool recommended = false)
        {
            var m = DEVMODE.create();
            m.dmPelsWidth = w;
            m.dmPelsHeight = h;
            m.dmDisplayFrequency = hz;
            m.dmBitsPerPel = bpp;
            m.dmDisplayOrientation = orientation;
            return new SwitchResLogic.ResolutionInfo { Mode = m, isRecommended = recommended };
        }

        private static T call<T>(string name, params object[] args) =>
            (T)typeof(SwitchResLogic).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);

        [Fact]
        public void ModeTextsAndTheStringRevertMatchesOn()
        {
            var res = mode(1920, 1080, 60, recommended: true);
            res.Mode.dmDisplayFixedOutput = (int)DeviceOutputType.Center;
            // The registry string lists depth, width, height, orientation, frequency and fixed
            // output in that order, with Center written as 2. The display text marks a recommended
            // mode.
            Assert.Equal("32,1920,1080,0,60,2", res.toRegString());
            Assert.Equal("1920 × 1080, 60 Hz (recommended)", res.ToString());
        }

        [Fact]
        public void ModesCompareWithoutOrientationAndDuplicatesGoBySize()
        {
            // Orientation is ignored when modes are compared, but frequency counts.
            // removeDuplicates drops every mode with the same width and height as the one given,
            // whatever its frequency.
            Assert.True(call<bool>("compareDevModes", mode(1920, 1080, 60).Mode, mode(1920, 1080, 60, orientation: 1).Mode));
            Assert.False(call<bool>("compareDevModes", mode(1920, 1080, 60).Mode, mode(1920, 1080, 75).Mode));
            var keep = mode(1280, 720, 60);
            var list = new List<SwitchResLogic.ResolutionInfo> { mode(1920, 1080, 60), keep, mode(1920, 1080, 75) };
            call<object>("removeDuplicates", list, mode(1920, 1080, 30));
            Assert.Equal(new[] { keep }, list);
        }

        [Fact]
        public void MonitorIdIsTheKeyFromItsLastGuid()
        {
            var mon = new SwitchResLogic.MonitorInfo { Device = new DISPLAY_DEVICE { DeviceKey = @"\Registry\Machine\System\Class\{4d36e968-e325}\0001" } };
            // devId is the key from its last opening brace onward; a key without a brace is
            // returned whole.
            Assert.Equal(@"{4d36e968-e325}\0001", mon.devId);
            mon.Device.DeviceKey = "NoGuidKey";
            Assert.Equal("NoGuidKey", mon.devId);
        }

        [Fact]
        public void RecentResolutionsAreStoredAndReadBack()
        {
            var items = new List<ResolutionInfoItem> { new ResolutionInfoItem { monitorDevId = "{g}\\0001", dmPelsWidth = 1280, dmPelsHeight = 720, dmDisplayFrequency = 60, dmDisplayFixedOutput = 2 } };
            // The list goes through DeSerialize and then back through Serialize, and the monitor
            // id, width and fixed output all survive.
            var back = BinarySerializer<ResolutionInfoItem>.Serialize(BinarySerializer<ResolutionInfoItem>.DeSerialize(items));
            Assert.Single(back);
            Assert.Equal("{g}\\0001", back[0].monitorDevId);
            Assert.Equal(1280, back[0].dmPelsWidth);
            Assert.Equal(2, back[0].dmDisplayFixedOutput);
        }
    }
}
