/*
 * Carries the result of one property read: an object's name and its present value, both as
 * BacnetValue. The constructor sets them, and plain get and set properties let callers replace
 * them.
 */
using System.IO.BACnet;

namespace F500BacNetEvaluation
{
    public class BacReply
    {
        public BacReply(BacnetValue name, BacnetValue value)
        {
            ObjectName = name;
            ObjectValue = value;

        }
        private BacnetValue _objectName;
        public BacnetValue ObjectName
        {
            get {  return _objectName; }
            set { _objectName = value; }

        }
        private BacnetValue _objectValue;
        public BacnetValue ObjectValue
        {
            get { return _objectValue; }
            set { _objectValue = value; }
        }
    }
}
