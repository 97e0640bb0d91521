/*
 * Makes the inherited converter create PluralString objects instead of OutlyingString objects.
 */
namespace ToolboxCommon
{
    public class PluralStringTypeConverter : OutlyingStringTypeConverter 
    {
        override protected OutlyingString createObject()
        {
            return new PluralString();
        }
    }
}
