/*
 * Connects to BACnet devices over an MS/TP serial line, collects the addresses of devices that
 * answer a Who-Is, and reads and writes object properties on them by device ID. Each I-Am reply
 * goes to handler_OnIam. It records the device's address in a shared list, reads the device's
 * object list and raises _deviceAlert. The read and write methods look addresses up in that same
 * list through DeviceAddr, under a lock on it. Until SetBACnet has created the client and devices
 * have answered, the list is empty, so reads and writes return false.
 */
using System;
using System.IO.BACnet;
using System.Collections.Generic;
using System.Windows.Forms;
using F500BacNetEvaluation.Helper;

namespace F500BacNetEvaluation
{
    class BACnet
    {    
        /// <summary>
        /// Created by SetBACnet and null until then; each call to SetBACnet replaces it with a new
        /// client.
        /// </summary>
        public BacnetClient _bacnetClient;
        /// <summary>
        /// Together with DeviceID, holds the values of the device most recently reported through
        /// _deviceAlert; a later device overwrites both.
        /// </summary>
        public IList<BacnetValue> _objectList;
        /// <summary>
        /// Set true by any I-Am, even one from a device already listed, and reset only by
        /// SetBACnet.
        /// </summary>
        public bool _deviceFound;
        public int DeviceID { get; set; }
        /// <summary>
        /// addr receives the first byte of the device's address, which on MS/TP is the station's
        /// one-byte MAC.
        /// </summary>
        public delegate void DeviceDetected(int id, IList<BacnetValue> _objectList, int addr);
        public event DeviceDetected _deviceAlert;
        /// <summary>
        /// Holds one BacNode per device ID that has answered. The I-Am handler and DeviceAddr both
        /// use it, so every access locks it.
        /// </summary>
        private List<BacNode> _deviceList = new List<BacNode>();
        String _comport;
        int _fromMACId;
        int _baudRate;
        int _toMACId;
       
        
        /// <summary>
        /// Only stores the settings; no port is opened until SetBACnet runs.
        /// </summary>
        public BACnet(String port, int baudRate, int fromMACId, int toMACId) // constructeur
        {
            _comport = port; //COM Port
            _toMACId = toMACId;
            _baudRate = baudRate;
            _fromMACId = fromMACId;
            
        }

        public void SetBACnet() //Instanciation
        {
            _deviceFound = false;
            // Both MAC IDs are cast to byte, so a value above 255 wraps, e.g. 300 becomes 44.
            _bacnetClient = new BacnetClient(new BacnetMstpProtocolTransport(_comport, _baudRate, (byte)_fromMACId, (byte)_toMACId), 1000, 3);
            _bacnetClient.Start();
            // The handler is attached before WhoIs goes out, so replies to this broadcast reach
            // it.
            _bacnetClient.OnIam += new BacnetClient.IamHandler(handler_OnIam);
            _bacnetClient.WhoIs();  // 0 à 4194303

        }
        ~BACnet()
        {
            try
            {
                if (_bacnetClient != null)
                {
                    _bacnetClient.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Does the same disposal as the finalizer. Any exception from Dispose is swallowed, and a
        /// null client is skipped, so calling this before SetBACnet does not throw.
        /// </summary>
        public void Close()
        {
            try
            {
                if (_bacnetClient != null)
                {
                    _bacnetClient.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Runs once per I-Am; a device ID already in the list returns at once, so each device is
        /// reported only once. A device whose object list could not be read is taken off the list
        /// again, so its next I-Am is handled anew.
        /// </summary>
        private async void handler_OnIam(BacnetClient sender, BacnetAddress adr, uint device_id, uint max_apdu,
           BacnetSegmentations segmentation, ushort vendor_id)
        {
            BacNode node = new BacNode(adr, device_id);
            try
            {
                _deviceFound = true;
                lock (_deviceList)
                {
                    // getAdd returns non-null only for a matching ID, so this loop is a duplicate
                    // check. The add happens inside the same lock, so two I-Ams from one device
                    // cannot both be added.
                    foreach (var item in _deviceList)
                    {
                        if (item.getAdd(device_id) != null) { return; }
                    }
                    _deviceList.Add(node);
                }
                System.Threading.Thread.Sleep(1000); // Improve device control
                // Each I-Am keeps its own ID and object list until the alert, so two devices
                // answering close together do not overwrite each other's values.
                int deviceID = Convert.ToInt32(device_id);
                BacnetObjectId bacnetObject = new BacnetObjectId(BacnetObjectTypes.OBJECT_DEVICE, device_id);
                IList<BacnetValue> objectList = await sender.ReadPropertyAsync(adr,bacnetObject, BacnetPropertyIds.PROP_OBJECT_LIST);
                DeviceID = deviceID;
                _objectList = objectList;

                // Raised only after the object list was read; adr.adr[0] is the first byte of the
                // sender's address.
                if (_deviceAlert != null) _deviceAlert(deviceID, objectList,Convert.ToInt32(adr.adr[0]));
            }
            catch (Exception)
                {
                    lock (_deviceList)
                    {
                        _deviceList.Remove(node);
                    }
                }
        }

        public bool ReadScalarValue(int device_id, BacnetObjectId bacnetObject, BacnetPropertyIds propriete, out BacReply value) // lecture propriété d'un objet 
        {
            // Preset so the out value is assigned even on the early false returns.
            value = new BacReply(new BacnetValue(), new BacnetValue());
            try
            {
               
                BacnetAddress adr = DeviceAddr((uint)device_id);
                if (adr == null) { return false; }

                IList<BacnetValue> _objName;
                // Name and present value are read as two separate requests, and only the first
                // element of each reply is kept. An empty reply throws on [0] and ends in the
                // catch, giving false.
                if (_bacnetClient.ReadPropertyRequest(adr, bacnetObject, BacnetPropertyIds.PROP_OBJECT_NAME, out _objName) == false) { return false; } // 77

                IList<BacnetValue> _objValue;
                if (_bacnetClient.ReadPropertyRequest(adr, bacnetObject, BacnetPropertyIds.PROP_PRESENT_VALUE, out _objValue) == false) { return false; } // 85

                value = new BacReply(_objName[0], _objValue[0]);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// The value is encoded by object type: binary values as enumerated, character-string
        /// values as strings, and any other type as a float. A false from the write is returned as
        /// false.
        /// </summary>
        public bool WriteScalarValue(int device_id, BacnetObjectId bacnetObject, BacnetPropertyIds propriete, object value) // écriture d'une valeur float
        {
            BacnetValue objectValue=new BacnetValue();
            if (bacnetObject.type == BacnetObjectTypes.OBJECT_BINARY_VALUE)
            {
                // e.g. true becomes 1 and false becomes 0.
                value = Convert.ToUInt32(value);
                objectValue = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, value);
            }
            else if (bacnetObject.type == BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE)
            {
                objectValue = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING, value);
            }
            else
            {
                // e.g. an int 21 becomes 21.0f. A value Convert cannot turn into a number throws
                // out of this method, since nothing here catches it.
                objectValue = new BacnetValue(Convert.ToSingle(value));
            }
            // The lookup comes after the conversion, so a bad value throws even for an unknown
            // device.
            BacnetAddress adr = DeviceAddr((uint)device_id); 
            if (adr == null) { return false; }
            BacnetValue[] values = new BacnetValue[1] { objectValue };
            if (!_bacnetClient.WritePropertyRequest(adr, bacnetObject, propriete, values)) { return false; }
            return true;
        }
        /// <summary>
        /// Same encoding and lookup as WriteScalarValue. An unknown device still returns false, but
        /// a refused write throws CommunicationFailedException instead.
        /// </summary>
        public bool WriteValue(int device_id, BacnetObjectId bacnetObject, BacnetPropertyIds propriete, object value) // écriture d'une valeur float
        {
            
            BacnetValue objectValue = new BacnetValue();
            if (bacnetObject.type == BacnetObjectTypes.OBJECT_BINARY_VALUE) 
            {
                value = Convert.ToUInt32(value);
                objectValue = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_ENUMERATED, value);
            }
            else if (bacnetObject.type == BacnetObjectTypes.OBJECT_CHARACTERSTRING_VALUE) 
            {
                objectValue = new BacnetValue(BacnetApplicationTags.BACNET_APPLICATION_TAG_CHARACTER_STRING, value);
            }
            else
            {
                objectValue = new BacnetValue(Convert.ToSingle(value));
            }
            BacnetAddress adr = DeviceAddr((uint)device_id);
            if (adr == null) { return false; }
            BacnetValue[] values = new BacnetValue[1] { objectValue };
            if (!_bacnetClient.WritePropertyRequest(adr, bacnetObject, propriete, values))
            {
                throw new CommunicationFailedException();
            }
           
            return true;
        }
        /// <summary>
        /// Returns the address of the first node whose ID matches. It returns null when that device
        /// has not answered or was removed after a failed object-list read.
        /// </summary>
        public BacnetAddress DeviceAddr( uint device_id)
        {
            lock (_deviceList)
            {
                foreach (BacNode item in _deviceList)
                {
                    BacnetAddress res = item.getAdd(device_id);
                    if (res != null) return res;
                }
            }
            return null;
        }

       


    }
}
