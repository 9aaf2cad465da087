using System;
using System.Xml.Serialization;
using System.Security.Principal;
using Scanner.Util;

namespace Scanner.Console
{
    public class Permission
    {
        [XmlAttribute("methodId")]
        public Byte methodId;

        [XmlAttribute("maxRollValue")]
        public Byte maxRollValue;

        [XmlAttribute("methodName")]
        public string methodName;

        public Permission()
        {
        }

        public Permission(Byte methodId, Byte maxRollValue, string methodName)
        {
            this.methodId = methodId;
            this.maxRollValue = maxRollValue;
            this.methodName = methodName;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            { 
                return false;
            }

            Permission p = (Permission)obj;

            return (methodId.Equals(p.methodId));
        }

        public override int GetHashCode()
        {
            return methodId.GetHashCode();
        }
    }
}
