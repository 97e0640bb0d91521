// Stand-in for Windows.Data.Xml.Dom.XmlDocument (WinRT, Windows SDK contracts): only LoadXml, which 020 calls.
namespace Windows.Data.Xml.Dom
{
    public sealed class XmlDocument
    {
        /// <summary>Parses the markup; malformed XML throws as it does on Windows.</summary>
        public void LoadXml(string xml)
        {
            new System.Xml.XmlDocument().LoadXml(xml);
        }
    }
}
