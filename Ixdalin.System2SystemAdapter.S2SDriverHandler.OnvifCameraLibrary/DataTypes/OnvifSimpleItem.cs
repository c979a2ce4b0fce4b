using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.DataTypes
{
    /// <summary>
    /// A name and value pair of an event message (tt:SimpleItem).
    /// </summary>
    [XmlType("SimpleItem", Namespace = "http://www.onvif.org/ver10/schema")]
    public class OnvifSimpleItem
    {
        /// <summary>
        /// Gets or sets the name of the item.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the item.
        /// </summary>
        [XmlAttribute]
        public string Value { get; set; }
    }
}
