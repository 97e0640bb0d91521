/*
 * Checks the counts that MultiConversionsInfo takes over a batch of engines. A failed job stays in
 * the total and the sizes but not in Conversions, so the batch completes once ReadyConversions
 * reaches Conversions.
 */
using System.Collections.Generic;
using System.Reflection;
using ConvertAudio;
using ConvertCommon;
using Xunit;

namespace Toolbox.Tests
{
    public class ConvertAudioTests
    {
        [Fact]
        public void BatchCountsLeaveFailedFilesOutSoTheBatchCanComplete()
        {
            ConvertEngine job(bool ready, bool failed, long size, long total)
            {
                var e = new ConvertEngine("in.wav", (int)AudioOutputContainer.MP3, false) { IsReady = ready, IsFailed = failed };
                typeof(ConvertEngine).GetProperty("Size").SetValue(e, size);
                typeof(ConvertEngine).GetProperty("TotalSize").SetValue(e, total);
                return e;
            }
            // The three jobs are one ready, one failed and one still running.
            var info = new MultiConversionsInfo("batch", new List<ConvertEngine> { job(true, false, 100, 100), job(false, true, 0, 50), job(false, false, 30, 200) });
            Assert.Equal(3, info.TotalConversions);
            // Conversions is 2, the three jobs less the failed one.
            Assert.Equal(2, info.Conversions);
            Assert.Equal(1, info.ReadyConversions);
            Assert.Equal(1, info.FailedConversions);
            // The sizes still include the failed job: 100 + 0 + 30 = 130 done, and 100 + 50 + 200
            // = 350 in all.
            Assert.Equal(130, info.TotalCurrentSize);
            Assert.Equal(350, info.TotalSize);
            // The batch completes when every file that did not fail is ready.
            info.conversions[2].IsReady = true;
            Assert.Equal(info.Conversions, info.ReadyConversions);
        }
    }
}
