// Stand-in for the System.IO.BACnet library's types: only the members the program calls, with
// BACnet's own numbers.
using System.Globalization;

namespace System.IO.BACnet
{
    public enum BacnetObjectTypes : uint
    {
        OBJECT_ANALOG_VALUE = 2,
        OBJECT_BINARY_VALUE = 5,
        OBJECT_DEVICE = 8,
        OBJECT_CHARACTERSTRING_VALUE = 40
    }

    public enum BacnetPropertyIds : uint
    {
        PROP_OBJECT_LIST = 76,
        PROP_OBJECT_NAME = 77,
        PROP_PRESENT_VALUE = 85
    }

    public enum BacnetApplicationTags
    {
        BACNET_APPLICATION_TAG_NULL = 0,
        BACNET_APPLICATION_TAG_UNSIGNED_INT = 2,
        BACNET_APPLICATION_TAG_REAL = 4,
        BACNET_APPLICATION_TAG_CHARACTER_STRING = 7,
        BACNET_APPLICATION_TAG_ENUMERATED = 9,
        BACNET_APPLICATION_TAG_OBJECT_ID = 12
    }

    public enum BacnetSegmentations
    {
        SEGMENTATION_NONE = 3
    }

    /// <summary>
    /// An MS/TP address: the station's MAC is adr[0].
    /// </summary>
    public class BacnetAddress
    {
        public byte[] adr;

        public BacnetAddress(byte mac)
        {
            adr = new byte[] { mac };
        }
    }

    public struct BacnetObjectId
    {
        public BacnetObjectTypes type;
        public uint instance;

        public BacnetObjectId(BacnetObjectTypes type, uint instance)
        {
            this.type = type;
            this.instance = instance;
        }

        public override string ToString()
        {
            return (uint)type + "." + instance;
        }

        public static BacnetObjectId Parse(string text)
        {
            string[] parts = text.Split('.');
            return new BacnetObjectId((BacnetObjectTypes)uint.Parse(parts[0]), uint.Parse(parts[1]));
        }
    }

    /// <summary>
    /// A tagged value; on the line it travels as "tag:value".
    /// </summary>
    public struct BacnetValue
    {
        public BacnetApplicationTags Tag;
        public object Value;

        public BacnetValue(BacnetApplicationTags tag, object value)
        {
            Tag = tag;
            Value = value;
        }

        public BacnetValue(float value) : this(BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL, value)
        {
        }

        public override string ToString()
        {
            return Value == null ? string.Empty : Value.ToString();
        }

        /// <summary>
        /// BACnet carries tagged values in a binary encoding; this stub sends them as "tag:value"
        /// text instead, using the invariant culture so 2.5 reads back as 2.5 under any locale.
        /// </summary>
        internal string Encode()
        {
            return (int)Tag + ":" + Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        internal static BacnetValue Decode(string text)
        {
            int colon = text.IndexOf(':');
            var tag = (BacnetApplicationTags)int.Parse(text.Substring(0, colon));
            string value = text.Substring(colon + 1);
            switch (tag)
            {
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_REAL:
                    return new BacnetValue(float.Parse(value, CultureInfo.InvariantCulture));
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_UNSIGNED_INT:
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED:
                    return new BacnetValue(tag, uint.Parse(value));
                case BacnetApplicationTags.BACNET_APPLICATION_TAG_OBJECT_ID:
                    return new BacnetValue(tag, BacnetObjectId.Parse(value));
                default:
                    return new BacnetValue(tag, value);
            }
        }
    }
}
