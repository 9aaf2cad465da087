/*
 * Holds one key/value setting with a display name, visibility flag and role byte, each serialized
 * as an XML attribute.
 */
using System;
using System.Xml.Serialization;

namespace Scanner.Util
{
    public class Pair
    {
        [XmlAttribute("key")] 
        public String key;
        [XmlAttribute("value")]
        public String value;
        [XmlAttribute("name")]
        public String name;
        [XmlAttribute("visible")]
        public bool visible;
        [XmlAttribute("role")]
        public byte role;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to rebuild instances.
        /// </summary>
        public Pair() { }

        public Pair(String key, String name, bool visible, byte role, String value) {
            this.key = key;
            this.value = value;
            this.name = name;
            this.value = value;
            this.visible = visible;
            this.role = role;
        }
    }
}
