using System;

namespace CleanDrive
{
    /// <summary>
    /// Marks a category that can be cleaned only by an administrator.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NeedElevationAttribute : Attribute
    {
        public NeedElevationAttribute(bool value = true)
        {
            IsElevationNeeded = value;
        }

        public bool IsElevationNeeded
        {
            get;
            private set;
        }
    }
}
