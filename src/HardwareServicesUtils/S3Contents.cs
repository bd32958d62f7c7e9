/*
 * Holds the XML-mapped item for one listing entry; Key and LastModified are read from the listing.
 */
using System;
using System.Xml.Serialization;

namespace HardwareServicesUtils
{
    public class S3Contents
    {
        public S3Contents()
        {
        }

        [Serializable()]
        [XmlRoot(ElementName = "Contents")]
        public class Contents
        {

            [XmlElement(ElementName = "Key")]
            public string Key { get; set; }


            /// <summary>
            /// No listing element fills this; Connect sets it from Key.
            /// </summary>
            public string fileName { get; set; }
            [XmlElement(ElementName = "LastModified")]
            public DateTime LastModified { get; set; }

        }
    }
}
