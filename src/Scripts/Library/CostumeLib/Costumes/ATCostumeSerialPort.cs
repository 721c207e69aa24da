/*
 * Feeds ATCostume from a serial port. Init opens portName at 115200 baud and starts a thread that
 * reads whatever bytes have arrived and hands that chunk to OnData, sleeping 1 ms when nothing is
 * waiting. Destroy waits up to a second for the thread to see Inited cleared, aborts it otherwise,
 * then closes and disposes of the port.
 */
using System.IO.Ports;
using System.Threading;
using UnityEngine;

namespace AT
{
    public abstract class ATCostumeSerialPort : ATCostume
    {
        [Header("Port properties")]
        public string portName = "COM1";

        private SerialPort _port = null;
        private Thread _receiveThread = null;

        protected override void Init()
        {
            base.Init();
            _port = new SerialPort();
            _port.PortName = portName;
            _port.BaudRate = 115200;
            _port.Open();

            _receiveThread = new Thread(Receive);
            _receiveThread.Start();
        }

        protected override void Destroy()
        {
            base.Destroy();
            if (_receiveThread != null)
                try { if (!_receiveThread.Join(1000)) _receiveThread.Abort(); } finally { _receiveThread = null; }
            if (_port != null)
                try { if (_port.IsOpen) _port.Close(); } finally { _port.Dispose(); _port = null; }
        }

        void Receive()
        {
            while (Inited)
            {
                if (_port.BytesToRead > 0)
                {
                    // The chunk is whatever has arrived so far; OnData drops chunks shorter than a
                    // full frame.
                    int count = _port.BytesToRead;
                    byte[] buffer = new byte[count];
                    var ret = _port.Read(buffer, 0, count);
                    if (ret > 0) OnData(buffer);
                }
                else Thread.Sleep(1);
            }
        }
    }

}
