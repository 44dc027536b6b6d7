/*
 * Marks a failed BACnet exchange; SensorIdHandler.Assign passes it to Utils.Retry, which retries
 * only this exception type.
 */
using System;

namespace F500BacNetEvaluation.Helper
{
    public class CommunicationFailedException : Exception
    {
        public CommunicationFailedException() { }
        public CommunicationFailedException(string message) : base(message) { }
        public CommunicationFailedException(string message, Exception inner) : base(message, inner) { }
    }
}
