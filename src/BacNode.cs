/*
 * Pairs one device ID with the address its I-Am came from. getAdd returns that address only when
 * asked for the same ID, and null otherwise.
 */
using System.IO.BACnet;

namespace F500BacNetEvaluation
{
    public class BacNode
    {
        private BacnetAddress _adr;
        private uint _device_id;
        public BacNode(BacnetAddress adr, uint device_id)
        {
            _adr = adr;
            _device_id = device_id;
        }
        public BacnetAddress getAdd(uint device_id)
        {   
            if (_device_id == device_id){ return _adr; }
            return null;
        }
    }
}
