/*
 * Pairs one calculator with the per-disk sizes it reports and a flag set once its calculation has
 * finished.
 */
using System.Collections.Generic;

namespace CleanDriveCommon
{
    public class CalculatedFolder
    {
        public CalculateBase _cleanerBase;
        public Dictionary<string, double> disksStoredOn = null;
        public bool served = false;
        public CalculatedFolder(CalculateBase cleanerBase)
        {
            _cleanerBase = cleanerBase;
        }
    }
}
