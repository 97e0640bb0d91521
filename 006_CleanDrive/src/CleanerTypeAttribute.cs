using System;

namespace CleanDrive
{
    /// <summary>
    /// Names the CleanerBase subclass to create for a category; that class needs a parameterless
    /// constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CleanerTypeAttribute : Attribute
    {
        public CleanerTypeAttribute(Type value) 
        {
            Value = value;
        }

        public Type Value
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// The value is passed to UICleanItem when it is built.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CheckVisibilityAttribute : Attribute
    {
        public CheckVisibilityAttribute(bool value = false)
        {
            Value = value;
        }

        public bool Value
        {
            get;
            private set;
        }
    }
}
