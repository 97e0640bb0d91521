/*
 * Custom attribute carrying one name string, fixed when the attribute is constructed.
 */
namespace ToolboxCommon
{
    public class ToolSetAttribute :
        System.Attribute
    {
        public ToolSetAttribute( string name )
        {
            this.Name = name;
        }

        public string Name { get; private set; }
    }
}
