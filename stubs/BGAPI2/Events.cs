// Stand-in for the camera SDK's events (namespace BGAPI2.Events), not the real SDK.
using System;

namespace BGAPI2.Events
{
    public enum EventMode { UNREGISTERED, EVENT_HANDLER }

    public enum PnPType { DEVICEADDED, DEVICEREMOVED }

    public class PnPEventArgs : EventArgs
    {
        public PnPType PnPType { get; internal set; }
        public string SerialNumber { get; internal set; }
    }

    public class DeviceEvent : EventArgs
    {
        public string ID { get; internal set; }
        public string Name { get; internal set; }
        public ulong Timestamp { get; internal set; }
    }

    public class NewBufferEventArgs : EventArgs
    {
        public Buffer BufferObj { get; internal set; }
    }

    /// PnP events of an interface; raised only while registered with EVENT_HANDLER.
    public class InterfaceEventControl
    {
        public delegate void PnPEventHandler(object sender, PnPEventArgs e);
        public event PnPEventHandler PnPEvent;
        private EventMode mode;

        public void RegisterPnPEvent(EventMode mode) { this.mode = mode; }
        public void UnregisterPnPEvent() { mode = EventMode.UNREGISTERED; }

        internal void RaisePnP(PnPEventArgs e)
        {
            if (mode == EventMode.EVENT_HANDLER) PnPEvent?.Invoke(this, e);
        }
    }

    /// Device events; the stand-in camera sends none.
    public class DeviceEventControl
    {
        public delegate void DeviceEventHandler(object sender, DeviceEvent e);
        public event DeviceEventHandler DeviceEvent;
        internal EventMode DeviceEventMode { get; private set; }

        public void RegisterDeviceEvent(EventMode mode) { DeviceEventMode = mode; }
        public void UnregisterDeviceEvent() { DeviceEventMode = EventMode.UNREGISTERED; }
    }

    /// New-buffer events of a data stream; raised only while registered with EVENT_HANDLER.
    /// Unregistering stops the events; each handler stays added until the program removes it.
    public class DataStreamEventControl
    {
        public delegate void NewBufferEventHandler(object sender, NewBufferEventArgs e);
        public event NewBufferEventHandler NewBufferEvent;
        private EventMode mode;

        public void RegisterNewBufferEvent(EventMode mode) { this.mode = mode; }
        public void UnregisterNewBufferEvent() { mode = EventMode.UNREGISTERED; }

        internal bool RaiseNewBuffer(Buffer buffer)
        {
            NewBufferEventHandler handler = NewBufferEvent;
            if (mode != EventMode.EVENT_HANDLER || handler == null) return false;
            handler(this, new NewBufferEventArgs { BufferObj = buffer });
            return true;
        }
    }
}
