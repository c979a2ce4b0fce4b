using System.Xml.Serialization;

namespace Ixdalin.System2SystemAdapter.S2SDriverHandler.OnvifCameraLibrary.OnvifMessages.PTZ
{
    /// <summary>
    /// A PTZ position, translation or speed (tt:PTZVector, tt:PTZSpeed): pan and tilt, and zoom.
    /// </summary>
    [XmlType("PTZVector", Namespace = OnvifSoapMessage.SchemaNamespace)]
    public class OnvifPtzVector
    {
        /// <summary>
        /// Gets or sets the pan (x) and tilt (y).
        /// </summary>
        [XmlElement(Namespace = OnvifSoapMessage.SchemaNamespace)]
        public Vector2D PanTilt { get; set; }

        /// <summary>
        /// Gets or sets the zoom (x).
        /// </summary>
        [XmlElement(Namespace = OnvifSoapMessage.SchemaNamespace)]
        public Vector1D Zoom { get; set; }

        /// <summary>
        /// Create a vector of pan, tilt and zoom.
        /// </summary>
        public static OnvifPtzVector Create(float x, float y, float z)
        {
            // x and y become PanTilt and z becomes Zoom's only component. For example,
            // Create(0.1f, -0.2f, 0f) gives PanTilt x=0.1, y=-0.2 and Zoom x=0.
            return new OnvifPtzVector()
            {
                PanTilt = new Vector2D() { x = x, y = y },
                Zoom = new Vector1D() { x = z }
            };
        }

#pragma warning disable IDE1006
        /// <summary>
        /// tt:Vector2D.
        /// </summary>
        [XmlType("Vector2D", Namespace = OnvifSoapMessage.SchemaNamespace)]
        public class Vector2D
        {
            /// <summary>
            /// The property name is used as the XML attribute name, so it stays lower-case x.
            /// Renaming it changes the wire format.
            /// </summary>
            [XmlAttribute]
            public float x { get; set; }

            [XmlAttribute]
            public float y { get; set; }
        }

        /// <summary>
        /// tt:Vector1D.
        /// </summary>
        [XmlType("Vector1D", Namespace = OnvifSoapMessage.SchemaNamespace)]
        public class Vector1D
        {
            /// <summary>
            /// Zoom has one component only, and it is also written as attribute x.
            /// </summary>
            [XmlAttribute]
            public float x { get; set; }
        }
#pragma warning restore IDE1006
    }
}
