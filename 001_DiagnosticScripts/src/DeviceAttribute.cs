using System;
using System.Data;
using System.Threading.Tasks;

using Diagnostic.Common.Constants;
using Diagnostic.Common.Data;

namespace Diagnostic.Scripts
{
    /// <summary>
    /// This class encapsulates the reading and writing of attributes.
    /// </summary>
    public class DeviceAttribute
    {
        internal string Method;
        public string Id { get; }
        public bool WriteOnly { get; set; }

        public AttributeDataType DataType => Data.DataType;
        public ProtocolMsgType Status { get; private set; }
        internal clsDataContainer Data { get; set; }

        /// <summary>
        /// Gets the attribute data for read only. Will only throw an exception when the attribute cannot be found in the database. 
        /// Can also throw a TaskCanceledException when there is an IO error in the form of lost connection or timeout.
        /// </summary>
        /// <param name="classId"></param>
        /// <param name="instanceId"></param>
        /// <param name="attributeId"></param>
        public DeviceAttribute(int classId, int instanceId, int attributeId)
        {
            // Each number is cast to byte, so values above 255 wrap in the default unchecked
            // context, e.g. 300 becomes 44.
            if (Device.DataService.Database.GetDatafieldByCIA(new clsIDList((byte)classId, (byte)instanceId, (byte)attributeId), out DataField datafield))
            {
                // The database name becomes Id, so later reads go by name rather than by the three
                // numbers.
                Id = datafield.strNameOriginal;
                Method = "Attribute " + Id;
                Update();
            }
            else
                throw new DataException("Attribute not found");
        }

        /// <summary>
        /// Gets the attribute for read only. Can throw a TaskCanceledException when there is an IO error
        /// in the form of lost connection or timeout.
        /// </summary>
        /// <param name="id"></param>
        public DeviceAttribute(string id) : this(id, false) { }

        /// <summary>
        /// Gets the attribute. Throws an exception when there is a read error.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="writeMode"></param>
        public DeviceAttribute(string id, bool writeMode)
        {
            Id = id;
            Method = "Attribute " + Id;
            Update();
        }

        public static bool operator ==(DeviceAttribute left, DeviceAttribute right)
        {
            // A null side is equal only to another null and is not read.
            if (left is null || right is null)
                return ReferenceEquals(left, right);
            // Both sides are read again first, so the current controller values are compared and
            // an I/O error can throw here.
            left.Update();
            right.Update();
            return left.Data.Equals(right.Data);
        }

        public static bool operator !=(DeviceAttribute right, DeviceAttribute left)
        {
            if (left is null || right is null)
                return !ReferenceEquals(left, right);

            // Both sides are read again, as in ==.
            left.Update();
            right.Update();
            return !left.Data.Equals(right.Data);
        }

        public override bool Equals(object obj)
        {
            // Unlike ==, this compares the last values read and does not read again.
            if (obj is DeviceAttribute x) return x.Data.Equals(Data);
            return false;
        }

        /// <summary>
        /// returns the original item id as given in the database including the UserLabel
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // A null Id is shown as an empty string.
            return Id ?? "";
        }

        /// <summary>
        /// Read the attribute from the controller.
        /// </summary>
        internal void Update()
        {
            // The status is filled in by the read and stored in Status before the check, so a
            // failed re-read of an existing attribute leaves that status on the object.
            var status = default(ProtocolMsgType);
            Data = Device.ExecuteReadData(Method, Id, ref status);
            Status = status;
            if (!ScriptUtil.ProcessMessageType(Status))
                throw new TaskCanceledException($"Device I/O error, Id:{Id} Status:{Status}");
        }
    }
}
