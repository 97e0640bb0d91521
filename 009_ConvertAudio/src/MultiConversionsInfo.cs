/*
 * Groups the ConvertEngine objects of one batch under an id and works out counts and byte totals
 * from their IsReady and IsFailed flags and sizes on every read; nothing is cached. The
 * constructor subscribes to each engine's failure event, and the handler clears the engine's
 * running flag and shows a warning dialog on the UI thread. FinalPath is filled in by the progress
 * row once the batch has finished.
 */
using ConvertCommon;
using System.Collections.Generic;
using System.Linq;
using ToolboxCommon;
using ToolboxCommon.Controls;

namespace ConvertAudio
{
    public class MultiConversionsInfo
    {

        public MultiConversionsInfo(string id, List<ConvertEngine> conversions)
        {
            Id = id;
            this.conversions = conversions;
            foreach (var conversion in conversions)
            {
                conversion.OnConversionFailed += Ce_OnConversionFailed;
            }
        }


        public string Id { get; set; }
        public List<ConvertEngine> conversions { get; set; }

        public int TotalConversions
        {
            get
            {
                return conversions.Count;
            }
        }
        public int ReadyConversions
        {
            get
            {
                // A failed engine is never counted as ready, even if its IsReady flag has been
                // set.
                return conversions.Count(x => x.IsReady && !x.IsFailed);
            }
        }

        public int Conversions
        {
            get
            {
                // Counts the engines that have not failed; with 5 engines and 2 failed,
                // Conversions is 3, FailedConversions is 2 and TotalConversions is 5.
                return conversions.Count(x => !x.IsFailed);
            }
        }

        public int FailedConversions
        {
            get
            {
                return conversions.Count(x => x.IsFailed);
            }
        }

        public long TotalCurrentSize
        {
            get
            {
                // Sum of the bytes each engine has written so far; set against TotalSize to show
                // progress.
                return conversions.Sum(x => x.Size);
            }
        }

        public long TotalSize
        {
            get
            {
                return conversions.Sum(x => x.TotalSize);
            }
        }

        public string FinalPath { get; set; }


        /// <summary>
        /// IsRunning is cleared for every state. NoAudioFound gets its own message; Failed and
        /// Corrupted share one; any other state shows no dialog.
        /// </summary>
        private void Ce_OnConversionFailed(object sender, ConvertEngine.ConversionState state)
        {
            Utils.execInDispatcher(() =>
            {
                ConvertEngine curConversion = (ConvertEngine)sender;
                curConversion.IsRunning = false;
                switch (state)
                {
                    case ConvertEngine.ConversionState.NoAudioFound:
                        MsgBox.showModal(string.Format(Properties.Strings.errNoAudio, curConversion.VideoFile), Properties.Strings.toolName, MsgBoxButton.OK, MsgBoxImage.Warning);
                        break;
                    case ConvertEngine.ConversionState.Failed:
                    case ConvertEngine.ConversionState.Corrupted:
                        MsgBox.showModal(string.Format(Properties.Strings.errFailConversion, curConversion.VideoFile), Properties.Strings.errFailConversionDesc, MsgBoxButton.OK, MsgBoxImage.Warning);
                        break;
                }
            });
        }
    }


}
