using System.Xml;
using System.Xml.Schema;
using System.Linq;

namespace ToolboxCommon {
    public static class XmlDocumentExtensions {
        public static XmlElement addValue( this XmlElement parent, string name, object value = null ) {
            XmlElement element = parent.OwnerDocument.CreateElement( name );

            parent.AppendChild( element );

            if( value != null ) {
                // A node value is appended as a child. Any other value goes through ToString and
                // is cleaned, then set as InnerXml, so markup in the string is parsed as XML
                // rather than escaped as text.
                if( value is XmlNode )
                    element.AppendChild( value as XmlNode );
                else
                    element.InnerXml = RemoveInvalidXmlChars( value.ToString() );
            }

            return element;
        }

        public static string RemoveInvalidXmlChars( string content ) {
            // Drops every character XmlConvert.IsXmlChar rejects, such as control characters other
            // than tab, line feed and carriage return. Surrogate halves also fail that check, so
            // characters outside the basic plane are removed.
            return new string( content.Where( ch => System.Xml.XmlConvert.IsXmlChar( ch ) ).ToArray() );
        }
    }
}
