/*
 * Tags a class with a product name, which the constructor stores in a settable property.
 */
using System;

namespace ToolboxCommon
{
    /// <summary>
    /// Only classes can carry it, and only once each.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class StandaloneNameAttribute : Attribute
    {

        public StandaloneNameAttribute(string productName)
        {
            StandaloneProductName = productName;
        }

        public string StandaloneProductName
        {
            get; set;
        }  

    }
}
