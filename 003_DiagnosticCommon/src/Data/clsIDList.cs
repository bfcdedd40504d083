using System;

namespace Diagnostic.Common.Data
{
    /// <summary>
    /// Address of one device attribute: class ID, instance ID and attribute ID, one byte each, in
    /// the order they go on the wire after the size byte. Two lists are equal when all three IDs
    /// are equal; 0, 0, 0 marks an empty slot.
    /// </summary>
    public class clsIDList : IEquatable<clsIDList>
    {
        public byte ClassID { get; }
        public byte InstanceID { get; }
        public byte AttributeID { get; }

        public clsIDList(byte classID, byte instanceID, byte attributeID)
        {
            ClassID = classID;
            InstanceID = instanceID;
            AttributeID = attributeID;
        }

        public bool Equals(clsIDList other)
        {
            return other != null && ClassID == other.ClassID && InstanceID == other.InstanceID && AttributeID == other.AttributeID;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as clsIDList);
        }

        public override int GetHashCode()
        {
            return (ClassID << 16) | (InstanceID << 8) | AttributeID;
        }

        /// <summary>
        /// Class, instance and attribute separated by dots, for example "204.1.203".
        /// </summary>
        public override string ToString()
        {
            return ClassID + "." + InstanceID + "." + AttributeID;
        }
    }
}
