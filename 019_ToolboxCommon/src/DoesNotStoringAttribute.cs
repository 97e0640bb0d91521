using System;

namespace ToolboxCommon
{
    /// <summary>
    /// Marks a preferences property that is left out of load and save.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DoesNotStoringAttribute : Attribute
    {
        public DoesNotStoringAttribute(bool notStoring = true)
        {
            NotStoring = notStoring;
        }

        public bool NotStoring { get; private set; }
    }
}
