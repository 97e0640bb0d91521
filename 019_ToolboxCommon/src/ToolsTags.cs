/*
 * Holds a set of ToolTag values parsed from a semicolon-separated string, and maps each tag to a
 * display name taken from the string resources.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace ToolboxCommon
{
    [Serializable]
    public class ToolsTags
    {
        public ToolsTags() : this(String.Empty)
        { }

        public ToolsTags(string strTags)
        {
            // Null is treated as empty. Parts that do not parse as ToolTag, including empty parts,
            // are dropped, and a repeated tag is kept once.
            string[] sTags = (strTags ?? String.Empty).Split(new char[] { ';' });
            List<ToolTag> tags = new List<ToolTag>(sTags.Length);
            foreach (string strTag in sTags)
            {
                ToolTag newTag;
                if (Enum.TryParse<ToolTag>(strTag, out newTag) && !tags.Contains(newTag))
                    tags.Add(newTag);
            }

            Tags = tags.ToArray();
        }

        public ToolTag[] Tags { get; set; }

        public bool hasTag(ToolTag tag)
        {
            // Linear search over Tags.
            return Array.IndexOf(Tags, tag) >= 0;
        }

        static public Dictionary<ToolTag, string> getTagsNames(CultureInfo culture = null)
        {
            if (culture == null)
                culture = CultureInfo.CurrentUICulture;

            Type tagsEnumType = typeof(ToolTag);
            FieldInfo[] fieldsInfo = tagsEnumType.GetFields();
            var rm = Properties.Strings.ResourceManager;
            Dictionary<ToolTag, string> res = new Dictionary<ToolTag, string>();
            foreach (FieldInfo fieldInfo in fieldsInfo)
            {
                // Skips the enum's value__ instance field, which has the underlying integer type.
                if (fieldInfo.FieldType != tagsEnumType)
                    continue;

                ToolTag tag = (ToolTag)fieldInfo.GetValue(null);
                string key = tag.ToString();
                // A Description attribute replaces the member name as the resource key; if the
                // resource lacks that key, the key itself is returned.
                var att = fieldInfo.GetCustomAttribute<DescriptionAttribute>();
                if (att != null)
                {
                    key = att.Description;
                }
                string localizedValue = rm.GetString(key, culture);
                localizedValue = localizedValue ?? key;
                // Two enum members with the same value would make Add throw.
                res.Add(tag, localizedValue);
            }

            return res;
        }
    }
}
