/*
 * Delay choices from none to five seconds, each stored as its number of seconds and tagged with a
 * Description string key.
 */
using System.ComponentModel;

namespace ToolboxCommon
{
    public enum DelayValues
    {
        [Description("strImmediately")]
        Immediately = 0,
        [Description("strOneSeconds")]
        OneSeconds = 1,
        [Description("strTwoSeconds")]
        TwoSeconds = 2,
        [Description("strThreeSeconds")]
        ThreeSeconds = 3,
        [Description("strFourSeconds")]
        FourSeconds = 4,
        [Description("strFiveSeconds")]
        FiveSeconds = 5
    }
}
