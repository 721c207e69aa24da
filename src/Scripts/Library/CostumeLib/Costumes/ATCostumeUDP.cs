/*
 * Exchanges frames with the sensor over UDP. Init starts Exchange, which waits for Start, listens
 * with an asynchronous receive, and at pps packets per second lets every feedback write its state
 * into bufTX under bufLockTX before sending it to IP:port. When Inited is cleared, it writes zero
 * width and deactivation into the buffer, sends that frame, closes the receiver and signals
 * exchangeDone, which OnDisable waits on.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace AT
{
    public abstract class ATCostumeUDP : ATCostume
    {
        [Header("Network properties")]
        public string IP = "192.169.2.15";
        public ushort port = 10003;

        // port & network update
        private Thread _threadTX;

        //PUBLIC FUNC
        protected override void Init()
        {
            base.Init();
            _threadTX = new Thread(Exchange);
            _threadTX.Start();
        }

        protected override void Destroy()
        {
            base.Destroy();
            if (_threadTX != null)
                try { if (!_threadTX.Join(1000)) _threadTX.Abort(); } finally { _threadTX = null; }
        }

        //PRIVATE FUNC
        void Exchange()
        {
            Debug.Log("exchange");
            long loopTime = 0;
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            try
            {
                // Proceeds after five seconds even without Start; if the component was disabled in
                // the meantime it returns without opening sockets, and the outer finally still
                // signals exchangeDone.
                waitStart.WaitOne(5000);
                Debug.Log("Before init");
                if (!Inited) return;

                // Receives on the same port number that frames are sent to.
                var rX = new UdpClient(port);
                rX.BeginReceive(ReceiveCallback, rX);
                var tX = new UdpClient();

                Debug.Log("Before try");
                try
                {
                    while (Inited)
                    {
                        var PPS = pps;
                        if (PPS <= 0) { Thread.Sleep(1); continue; }

                        lock (bufLockTX)
                        {
                            foreach (var j in this.joints)
                                if (j != null && j.feedback != null)
                                    foreach (var fb in j.feedback)
                                        if (fb != null)
                                        {
                                            // Active runs for every feedback each cycle, so
                                            // switching one off is written into the frame too;
                                            // Apply runs only for enabled ones.
                                            fb.Active(fb.useFeedback, ref bufTX);
                                            if (fb.useFeedback)
                                            {
                                                fb.Apply(ref bufTX);
                                            }
                                        }

                            tX.Send(bufTX, bufTX.Length, IP, port);
                            statistic.Transmit();
                        }

                        // Same remaining-period sleep as OutControl: at 500 PPS a 1 ms cycle
                        // sleeps 1 ms.
                        var time = Mathf.RoundToInt(1000f / PPS) - (int)(sw.ElapsedMilliseconds - loopTime);
                        if (time > 0) Thread.Sleep(time);
                        loopTime = sw.ElapsedMilliseconds;
                    }
                }
                finally
                {
                    lock (bufLockTX)
                    {
                        foreach (var j in this.joints)
                            if (j != null && j.feedback != null)
                                foreach (var fb in j.feedback)
                                    if (fb != null)
                                    {
                                        fb.width = 0f;
                                        fb.Apply(ref bufTX);
                                        fb.Active(false, ref bufTX);
                                    }
                       
                        // The final frame, with every feedback at width 0 and switched off, is
                        // sent three times over UDP, where a single datagram may be lost.
                        tX.Send(bufTX, bufTX.Length, IP, port);
                        tX.Send(bufTX, bufTX.Length, IP, port);
                        tX.Send(bufTX, bufTX.Length, IP, port);
                    }
                    Thread.Sleep(50);
                    rX.Close();
                }
            }
            finally { exchangeDone.Set(); }


        }

        /// <summary>
        /// Accepts only frames of exactly GetBufLengthRX bytes whose id matches, and logs and drops
        /// the rest. It re-arms itself while Inited holds, so receiving ends once the flag clears.
        /// </summary>
        void ReceiveCallback(IAsyncResult ar)
        {
            var u = (UdpClient)ar.AsyncState;
            if (u == null || u.Client == null) return;
            var e = new IPEndPoint(0, 0);
            var receiveBytes = u.EndReceive(ar, ref e);
            if (receiveBytes == null) return;
            if (receiveBytes.Length == GetBufLengthRX())
            {
                string retId;
                if (CheckId(out retId, receiveBytes))
                {
                    OnData(receiveBytes);
                }
                else
                    Debug.LogWarning(string.Format("This id '{0}' does not coincide with the expected '{1}'.", retId, id));
            }
            else
                Debug.LogWarning(string.Format("Unexpected recive bytes length ({0} of {1}).", receiveBytes.Length, GetBufLengthRX()));
            if (Inited)
                u.BeginReceive(ReceiveCallback, u);
        }


    }
}
