/*
 * Lets a field carry one or more name strings, because AllowMultiple permits repeating the
 * attribute.
 */
using System;

namespace ToolboxCommon.License
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class MessageErrorButtonAttribute : Attribute
    {
        public MessageErrorButtonAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Set only by the constructor, which stores the name unchecked, even null.
        /// </summary>
        public string Name { get; private set; }
    }
}
