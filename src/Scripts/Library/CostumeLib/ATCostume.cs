/*
 * Turns raw sensor frames into joint values, forwards them to remote motors, and feeds position
 * error back into an outgoing byte buffer. Subclasses deliver received frames to OnData, which
 * decodes each mapped joint, passes the value through the acceleration-limited ControllerLimits,
 * sets it as the linked ATJoint's target and reads a supply voltage. OnEnable loads cfg.xml, calls
 * Init and starts two background threads. OutControl uses a text request/response protocol over
 * TCP to set and read motor positions and to fill feedback values, and JsonStream sends joint
 * targets as JSON over UDP. These threads and the subclass threads run while Inited is true;
 * OnDisable clears it, waits up to a second on exchangeDone and then calls Destroy.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.IO.Ports;
using System.Collections.Generic;
using UnityEngine;

namespace AT
{
    /// <summary>
    /// Subclasses supply the frame sizes and id extraction and own the transport; their Init must
    /// call base.Init so bufTX exists before their threads use it.
    /// </summary>
    public abstract class ATCostume : MonoBehaviour
    {
        // PUBLIC VARIABLES
        // main
        public string id = "AT.";
        /// <summary>
        /// Packets per second for the subclass send loop; 0 makes that loop idle without sending.
        /// </summary>
        [Range(0, 1000)] public ushort pps = 500;
        /// <summary>
        /// Per-second receive and transmit counts for the sensor link, refreshed each frame in
        /// Update.
        /// </summary>
        [ATReadOnly] public Statistic statistic = new Statistic();

        // control & feedback
        [Header("Control & Feedback")]
        public float AccelerationLimit = 1000;

        /// <summary>
        /// TCP endpoint of the motor controller that OutControl connects to while outControlActive
        /// is set.
        /// </summary>
        public string outControlIP = "192.169.1.10";
        public ushort outControlPort = 10099;
        /// <summary>
        /// Cycle rate of the OutControl loop; 500 gives a 2 ms period, and 0 makes it spin with 1
        /// ms sleeps without sending.
        /// </summary>
        [Range(0, 1000)] public ushort outControlPPS = 500;

        [ATReadOnly] public Statistic outControlStatistic = new Statistic();
        /// <summary>
        /// Gates both the OutControl connection and the JSON sends; clearing it makes OutControl
        /// leave its session and zero both widths.
        /// </summary>
        public bool outControlActive = false;
        /// <summary>
        /// Blend factor from 0 to 1: OutControl moves each sent position this fraction of the way
        /// toward the joint value, and JsonStream multiplies targets by it.
        /// </summary>
        [Range(0, 1)] public float widthControl = 0;
        /// <summary>
        /// Copied to every feedback's width while outControlActive is set; any value above 0
        /// enables the feedbacks and makes OutControl read positions back to compute errors.
        /// </summary>
        [Range(0, 1)] public float widthFeedback = 0;

        /// <summary>
        /// Entries with raw.index below 0 are skipped when decoding and are never offered to the
        /// motor controller.
        /// </summary>
        [Space(10)] public List<ATCostumeJoint> joints;

        // JSON stream
        [Header("JSON Stream")]
        public string jsonHost = "127.0.0.1";
        public ushort jsonPort = 10137;
        /// <summary>
        /// JSON packets per second; 0 pauses the stream, which checks again every 500 ms.
        /// </summary>
        [Range(0, 1000)] public ushort jsonPPS = 500;

        // voltage
        public ATCostumeVoltage voltage = new ATCostumeVoltage();

        //PRIVATE VARIABLES
        protected Encoding idEncoding = Encoding.ASCII;

        // protected update
        private bool _inited = false;
        public bool Inited
        {
            get { return _inited; }
        }

        /// <summary>
        /// Held by the send thread while feedbacks write into bufTX and while it is sent.
        /// </summary>
        protected object bufLockTX = new object();
        protected byte[] bufTX;
        /// <summary>
        /// Set by the send thread when it finishes; OnDisable waits on it before Destroy so the
        /// closing frames can go out first.
        /// </summary>
        protected EventWaitHandle exchangeDone = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Signalled from Start so a send thread launched in OnEnable can wait until the object has
        /// started.
        /// </summary>
        protected EventWaitHandle waitStart = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Fixed "en" culture so JSON numbers use a dot decimal point whatever the machine's
        /// locale.
        /// </summary>
        private System.Globalization.CultureInfo _ci = new System.Globalization.CultureInfo("en");


        /// <summary>
        /// Allocates the outgoing frame at the size the subclass reports.
        /// </summary>
        protected virtual void Init()
        {
            bufTX = new byte[GetBufLengthTX()];
        }

        /// <summary>
        /// Frame length expected from the sensor; OnData rejects shorter buffers and the UDP
        /// receiver rejects any other length.
        /// </summary>
        protected abstract int GetBufLengthRX();
        protected abstract int GetBufLengthTX();
        protected virtual void CustomUpdate() { }
        protected virtual void Destroy() { }
        protected virtual void SaveConfig(XElement root) { }
        protected virtual void LoadConfig(XElement root) { }
        /// <summary>
        /// Reads the sender's id out of a received frame for comparison with id.
        /// </summary>
        protected abstract string ExtractId(byte[] buffer);

        #region Unity Event's Func
        /// <summary>
        /// The _inited flag makes a repeated enable a no-op, so threads start at most once per
        /// enable/disable cycle. Config is loaded before Init so subclasses open their transport
        /// with the loaded settings.
        /// </summary>
        void OnEnable()
        {
            if (_inited) return;
            _inited = true;
            // Names are copied from the linked objects because Load matches config entries by this
            // name and JsonStream sends it.
            foreach (var j in joints) if (j != null && j.joint != null) j.name = j.joint.name;
            if (File.Exists("cfg.xml")) Load("cfg.xml");
            Init();

            // Both threads poll Inited, so they stop on their own after OnDisable clears it.
            new Thread(JsonStream).Start();
            new Thread(OutControl).Start();
        }

        /// <summary>
        /// Runs each frame: publishes the per-second counters, pushes AccelerationLimit into every
        /// joint (0 or less turns its limiter off), and mirrors widthFeedback into the feedbacks
        /// while output is active.
        /// </summary>
        void Update()
        {
            statistic.Update();
            outControlStatistic.Update();

            if (joints != null)
                foreach (var j in joints)
                    if (j != null) j.Acceleration = AccelerationLimit;

            if (outControlActive) WidthUpdate();

            CustomUpdate();
        }

        /// <summary>
        /// Releases a send thread that is waiting on waitStart.
        /// </summary>
        void Start()
        {
            waitStart.Set();
        }

        /// <summary>
        /// Clearing _inited first lets the worker loops exit; the wait on exchangeDone is capped at
        /// one second before Destroy runs.
        /// </summary>
        void OnDisable()
        {
            if (!_inited) return;
            _inited = false;
            exchangeDone.WaitOne(1000);
            Destroy();
        }
        #endregion

        /// <summary>
        /// Enables a feedback exactly when widthFeedback is above 0 and gives it that width; called
        /// from Update and from the OutControl thread.
        /// </summary>
        void WidthUpdate()
        {
            foreach (var j in joints)
                if (j != null)
                    foreach (var fb in j.feedback)
                        if (fb != null)
                        {
                            fb.useFeedback = widthFeedback > 0;
                            fb.width = widthFeedback;
                        }
        }

        #region Reciver functions
        /// <summary>
        /// Only frames that pass the length check count as received in the statistics; joints are
        /// updated in list order, then the voltage.
        /// </summary>
        protected virtual void OnData(byte[] buffer)
        {
            // The frame must be at least the expected length and at least 6 bytes, because the
            // voltage is read as a 16-bit integer from offsets 4 and 5.
            if (buffer == null || buffer.Length < GetBufLengthRX() || buffer.Length < 6) return;
            statistic.Recive();
            foreach (var j in joints)
                if (j != null && j.raw.index >= 0)
                {
                    j.raw.ReadValue(buffer);
                    // For example, raw 612 with offset -512 and scaler 0.5 gives 50; assigning
                    // Value runs the limiter, and the limited result becomes the linked joint's
                    // target.
                    j.Value = (j.raw.Value + j.rawValueOffset) * j.valueScaler;
                    if (j.joint != null) j.joint.ValueTarget = j.Value;
                }
            
            // The reading is in hundredths, so a raw 1200 becomes 12.0; OutControl uses it to
            // scale feedback error.
            voltage.value = BitConverter.ToInt16(buffer, 4) / 100f;
        }

        /// <summary>
        /// retId is set even on a mismatch, so callers can report the id that arrived.
        /// </summary>
        protected bool CheckId(out string retId, byte[] buffer)
        {
            return (retId = ExtractId(buffer)) == id;
        }
        #endregion

        /// <summary>
        /// While inactive it polls every 250 ms. Once active it connects and handshakes, then each
        /// cycle sends blended positions and, with feedback on, reads positions back to compute
        /// errors. Any failed write, short read or non-success reply ends the session; an exception
        /// waits a second before the next attempt.
        /// </summary>
        void OutControl()
        {
            // The protocol uses a dot as the decimal point, so parsing and formatting swap it with
            // the local separator: under a comma culture "1.5" becomes "1,5" before float.Parse,
            // and 1.5 formats as "1,5" and is sent as "1.5".
            var numberDecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            List<ATCostumeJoint> motorJoints = new List<ATCostumeJoint>();
            while (Inited)
            {
                if (!outControlActive) Thread.Sleep(250);
                else
                {

                    // loopTime marks the end of the previous sleep, so the difference computed
                    // below measures only the current cycle's work.
                    long loopTime = 0;
                    var sw = new Stopwatch();
                    sw.Start();
                    try
                    {
                        // Send and receive on this client time out after one second instead of
                        // blocking.
                        using var client = new TcpClient();
                        client.ReceiveTimeout = 1000;
                        client.SendTimeout = 1000;
                        client.Connect(outControlIP, outControlPort);
                        var first = true;

                        string motorNames = "";
                        motorJoints.Clear();

                        float[] jointVal = new float[0];

                        while (Inited && outControlActive)
                        {
                            // The rate is read once per cycle, so an inspector change takes effect
                            // on the next cycle.
                            var PPS = outControlPPS;

                            if (PPS <= 0)
                            {
                                Thread.Sleep(1);
                                continue;
                            }

                            byte stateReceived = 0;
                            string strReceived = "";

                            // statistic transmit
                            outControlStatistic.Transmit();

                            // The handshake runs once per connection: it fetches the motor list,
                            // filters the joints, and sends a POSGET that seeds jointVal with the
                            // motors' actual positions, so blending starts from where the motors
                            // are.
                            if (first)
                            {
                                first = false;

                                if (ATOutControl.WriteRequest(client, "robot:motors:list") < 1) break;
                                if (ATOutControl.ReadResponce(client, out stateReceived, out strReceived) < 1) break;
                                if (stateReceived != (byte)ATOutControl.EchoCode.ec_successRes) break;

                                // The reply is a ';'-separated list of motor names.
                                var names = strReceived.Split(';');
                                foreach (var j in joints)
                                {
                                    // A joint qualifies only with a linked object, a non-empty
                                    // name and a mapped raw index, and only if the name matches a
                                    // listed motor ignoring case; motorNames keeps the
                                    // controller's spelling in joint order, e.g. "A;B;".
                                    if (j == null || j.joint == null || j.joint.name == "" || j.raw.index < 0) continue;
                                    foreach (var n in names)
                                        if (j.joint.name.ToUpper() == n.ToUpper())
                                        {
                                            motorJoints.Add(j);
                                            motorNames += n + ";";
                                            break;
                                        }
                                }

                                // With no matching motors the session ends without a POSGET. Entry
                                // i of the reply is taken as the position of motorJoints[i].
                                if (motorJoints.Count == 0 || ATOutControl.WriteRequest(client, "robot:motors:" + motorNames + ":POSGET") < 1) break;
                                if (ATOutControl.ReadResponce(client, out stateReceived, out strReceived) < 1) break;
                                if (stateReceived != (byte)ATOutControl.EchoCode.ec_successRes) break;
                                jointVal = new float[motorJoints.Count];
                                var current = strReceived.Split(';');
                                for (int i = 0; i < motorJoints.Count; i++)
                                    jointVal[i] = float.Parse(current[i].Replace(".", numberDecimalSeparator));
                            }
                            
                            var desire = "";
                            int ji = 0;
                            foreach (var j in motorJoints)
                            {
                                // With jointVal 10, joint value 20 and widthControl 0.5, the sent
                                // value is 15, then 17.5 on the next cycle; widthControl 0 keeps
                                // resending the positions read at connect, and 1 sends the joint
                                // value directly.
                                jointVal[ji] += (j.joint.Value - jointVal[ji]) * widthControl;
                                desire += jointVal[ji].ToString().Replace(numberDecimalSeparator, ".") + ";";
                                ji++;
                            }

                            // Requests take the form "robot:motors:A;B;:POSSET:15;3.5;", names
                            // first, then the command and the ';'-joined values.
                            if (ATOutControl.WriteRequest(client, "robot:motors:" + motorNames + ":POSSET:" + desire) < 1) break;
                            if (ATOutControl.ReadResponce(client, out stateReceived, out strReceived) < 1) break;

                            // With feedback on, each cycle also reads actual positions and sets
                            // every feedback of a joint from the difference between its joint
                            // value and the reported position.
                            if (this.widthFeedback > 0)
                            {
                                if (ATOutControl.WriteRequest(client, "robot:motors:" + motorNames + ":POSGET") < 1) break;
                                if (ATOutControl.ReadResponce(client, out stateReceived, out strReceived) < 1) break;
                                if (stateReceived != (byte)ATOutControl.EchoCode.ec_successRes) break;
                                var current = strReceived.Split(';');
                                var i = 0;
                                foreach (var j in motorJoints)
                                {
                                    var real = float.Parse(current[i].Replace(".", numberDecimalSeparator));
                                    var err = j.joint.Value - real;
                                    if (j.feedback != null)
                                        foreach (var f in j.feedback)
                                        {
                                            // Feedback is zeroed while the joint is at or beyond
                                            // either limit. Otherwise the error is scaled by
                                            // valueMax over the measured voltage when valueMax is
                                            // positive and the voltage is above 1; e.g. error 3 at
                                            // voltage 12 with valueMax 24 gives 6.
                                            if ((j.joint.Value <= j.joint.limitMin) || (j.joint.Value >= j.joint.limitMax)) f.value = 0;
                                            else f.value = err * ((voltage.valueMax > 0f && voltage.value > 1f) ? voltage.valueMax / voltage.value : 1f);
                                        }
                                    i++;
                                }
                            } else WidthUpdate();


                            outControlStatistic.Recive();

                            // Sleeps for the rest of the period: at 500 PPS the period rounds to 2
                            // ms, so a cycle that took 1 ms sleeps 1 ms and a slower one does not
                            // sleep.
                            var time = Mathf.RoundToInt(1000f / PPS) - (int)(sw.ElapsedMilliseconds - loopTime);
                            if (time > 0) Thread.Sleep(time);
                            loopTime = sw.ElapsedMilliseconds;
                        }
                        Thread.Sleep(250);
                        client.Close();

                    }
                    catch
                    {
                        if (Inited) Thread.Sleep(1000);
                    }
                    // After every session, however it ended, both widths are zeroed and pushed to
                    // the feedbacks, so a new session starts with control and feedback at zero
                    // width.
                    widthControl = 0;
                    widthFeedback = 0;
                    WidthUpdate();

                }
            }
        }

        /// <summary>
        /// Builds a message such as {"slaves":[{"name":"A","mode":"position","target":5},...]} from
        /// all joints at jsonPPS, but sends it only while outControlActive is set; the timing runs
        /// regardless.
        /// </summary>
        void JsonStream()
        {
            var udp = new UdpClient();
            var sw = new Stopwatch();

            long loopTime = 0;
            sw.Start();
            while (Inited)
            {
                // A rate of 0 pauses the stream; it is read again after 500 ms.
                if (jsonPPS == 0)
                {
                    Thread.Sleep(500);
                    continue;
                }
                try
                {
                    string data = "{\"slaves\":[";
                    string tag;
                    int i = 0;
                    foreach (var j in joints)
                    {
                        i++;
                        // Targets are joint values scaled by widthControl, so with widthControl 0
                        // every target is 0.
                        tag = string.Format(",\"target\":{0}", (j.Value * widthControl).ToString(_ci));
                        data += string.Format("{{\"name\":\"{0}\",\"mode\":\"{1}\"{2}}},", j.name, "position", tag);
                    }
                    // Drops the comma after the last element; with no joints the array stays
                    // empty.
                    if (i > 0) data = data.Remove(data.Length - 1);
                    data += "]}";

                    var senddata = Encoding.ASCII.GetBytes(data);

                    if (outControlActive) udp.Send(senddata, senddata.Length, jsonHost, jsonPort);
                    var time = Mathf.RoundToInt(1000f / jsonPPS) - (int)(sw.ElapsedMilliseconds - loopTime);
                    if (time > 0) Thread.Sleep(time);
                    loopTime = sw.ElapsedMilliseconds;
                }
                catch
                {
                    // Any exception while building or sending causes a 500 ms pause before the
                    // next attempt.
                    if (Inited) Thread.Sleep(500);
                    continue;
                }
            }
        }

        /// <summary>
        /// Writes one "costume" element holding outControl, jsonStream, voltage and joints
        /// children. SaveConfig runs first, so subclass data is added before the common attributes.
        /// </summary>
        public void Save(string cofigFile)
        {
            var doc = new XDocument();
            try
            {
                var costume = new XElement("costume");
                SaveConfig(costume);
                costume.Add(new XAttribute("id", this.id));
                costume.Add(new XAttribute("pps", this.pps));
                costume.Add(new XAttribute("bufRX", GetBufLengthRX()));
                costume.Add(new XAttribute("bufTX", GetBufLengthTX()));

                var outControl = new XElement("outControl");
                outControl.Add(new XAttribute("ip", this.outControlIP));
                outControl.Add(new XAttribute("port", this.outControlPort));
                outControl.Add(new XAttribute("pps", this.outControlPPS));
                costume.Add(outControl);

                var js = new XElement("jsonStream");
                js.Add(new XAttribute("host", this.jsonHost));
                js.Add(new XAttribute("port", this.jsonPort));
                js.Add(new XAttribute("pps", this.jsonPPS));
                costume.Add(js);

                var voltage = new XElement("voltage");
                var raw = new XElement("raw");
                raw.Add(new XAttribute("index", this.voltage.raw.index));
                raw.Add(new XAttribute("type", this.voltage.raw.type));
                voltage.Add(raw);
                costume.Add(voltage);

                var joints = new XElement("joints");
                foreach (var j in this.joints)
                {
                    var ji = new XElement("joint");
                    ji.Add(new XAttribute("name", j.name));

                    raw = new XElement("raw");
                    raw.Add(new XAttribute("index", j.raw.index));
                    raw.Add(new XAttribute("type", j.raw.type));
                    raw.Add(new XAttribute("offset", j.rawValueOffset));

                    ji.Add(raw);
                    ji.Add(new XAttribute("scaler", j.valueScaler));
                    joints.Add(ji);
                }
                costume.Add(joints);

                doc.Add(costume);
                doc.Save(cofigFile);
            }
            finally
            {
                doc = null;
            }

        }

        /// <summary>
        /// A missing file or costume element leaves every field unchanged. Numbers go through
        /// TryParse, so a value that does not parse sets its field to 0, and a pps of 0 idles the
        /// matching loop.
        /// </summary>
        public void Load(string cofigFile)
        {
            if (!File.Exists(cofigFile)) return;
            var doc = XDocument.Load(cofigFile);
            var costume = ATHelperXML.XElementByName(doc, "costume");
            if (costume == null) return;
            // LoadConfig receives the costume element before the common fields are read.
            LoadConfig(costume);

            id = ATHelperXML.XElementAttributeValueByName(costume, "id");
            ushort.TryParse(ATHelperXML.XElementAttributeValueByName(costume, "pps"), out pps);

            #region outControl
            // The outControl and jsonStream sections are optional; without one, its fields keep
            // their current values.
            costume = ATHelperXML.XElementByName(doc, "outControl");
            if (costume != null)
            {
                outControlIP = ATHelperXML.XElementAttributeValueByName(costume, "ip");
                ushort.TryParse(ATHelperXML.XElementAttributeValueByName(costume, "port"), out outControlPort);
                ushort.TryParse(ATHelperXML.XElementAttributeValueByName(costume, "pps"), out outControlPPS);
            }
            #endregion

            #region jsonStream
            costume = ATHelperXML.XElementByName(doc, "jsonStream");
            if (costume != null)
            {
                jsonHost = ATHelperXML.XElementAttributeValueByName(costume, "host");
                ushort.TryParse(ATHelperXML.XElementAttributeValueByName(costume, "port"), out jsonPort);
                ushort.TryParse(ATHelperXML.XElementAttributeValueByName(costume, "pps"), out jsonPPS);
            }
            #endregion

            // read joints
            costume = ATHelperXML.XElementByName(doc, "joints");
            if (costume != null)
            {
                var joints = ATHelperXML.XElementsByName(costume, "joint");
                foreach (var jx in joints)
                {
                    var jn = ATHelperXML.XElementAttributeValueByName(jx, "name");
                    // Config entries are matched by the name copied from the linked object in
                    // OnEnable; the first match wins, and entries with no match are ignored.
                    foreach (var j in this.joints)
                        if (j.name == jn)
                        {
                            RawLoad(jx, ref j.raw, ref j.valueScaler, ref j.rawValueOffset);
                            break;
                        }
                }
            }
            doc = null;
        }

        /// <summary>
        /// Applies one joint entry: the scaler from the joint element, then the offset, index and
        /// type from its raw child. Floats are parsed with the invariant culture, matching how
        /// XAttribute writes them.
        /// </summary>
        void RawLoad(XElement element, ref ATPackedData pack, ref float scaler, ref float offset)
        {
            if (element == null) return;

            var attr = ATHelperXML.XElementAttributeValueByName(element, "scaler");
            // A scaler that does not parse becomes 0, which zeroes that joint's value in OnData.
            float.TryParse(attr, NumberStyles.Any, CultureInfo.InvariantCulture, out scaler);

            var raw = ATHelperXML.XElementByName(element, "raw");
            // Without a raw child, only the scaler is applied.
            if (raw == null) return;

            attr = ATHelperXML.XElementAttributeValueByName(raw, "offset");
            float.TryParse(attr, NumberStyles.Any, CultureInfo.InvariantCulture, out offset);

            attr = ATHelperXML.XElementAttributeValueByName(raw, "index");
            // An index that does not parse becomes 0.
            int.TryParse(attr, out pack.index);
            attr = ATHelperXML.XElementAttributeValueByName(raw, "type");
            // Only the five listed type names are recognised; any other text leaves the current
            // type as it was.
            switch (attr)
            {
                case "_byte":
                    pack.type = DataType._byte;
                    break;
                case "_int16":
                    pack.type = DataType._int16;
                    break;
                case "_uint16":
                    pack.type = DataType._uint16;
                    break;
                case "_int32":
                    pack.type = DataType._int32;
                    break;
                case "_float":
                    pack.type = DataType._float;
                    break;
                default:
                    break;

            }
        }

        #region Inner Classes
        /// <summary>
        /// Counts events between Update calls and publishes them as per-second rates once at least
        /// 1000 ms have passed; Recive and Transmit are called from worker threads, Update from the
        /// main thread.
        /// </summary>
        [Serializable]
        public class Statistic
        {
            public int RecivePPS = 0;
            public int TransmitPPS = 0;
            int ReciveCounter = 0;
            int TransmitCounter = 0;
            private Stopwatch sw = new Stopwatch();
            public Statistic()
            {
                sw.Start();
            }
            /// <summary>
            /// Called every frame; between publications the public rates keep their last values.
            /// </summary>
            public void Update()
            {
                if (sw.ElapsedMilliseconds >= 1000)
                {
                    sw.Start();
                    RecivePPS = ReciveCounter;
                    TransmitPPS = TransmitCounter;
                    Reset();
                }
            }
            public void Recive() { ReciveCounter++; }
            public void Transmit() { TransmitCounter++; }
            public void Reset()
            {
                sw.Reset();
                sw.Start();

                ReciveCounter = 0;
                TransmitCounter = 0;
            }
        }
        /// <summary>
        /// Maps one field of the received frame to a scene joint and holds the feedback components
        /// that act on it.
        /// </summary>
        [Serializable]
        public class ATCostumeJoint
        {
            [HideInInspector] public string name;
            [Header("Value settings")]
            public ATPackedData raw = new ATPackedData();
            public float valueScaler = 1;

            public ATJoint joint;
            public ATCostumeFeedback[] feedback;
            private System.Diagnostics.Stopwatch _sw = new System.Diagnostics.Stopwatch();
            public float rawValueOffset = 0;
            [ATReadOnly] private float _value;
            /// <summary>
            /// When acceleration limiting is on, setting runs the value through Limits with a fixed
            /// 2 ms step; the position bounds are taken from the linked joint on every set.
            /// </summary>
            public float Value {
                get { return _value; }
                set
                {
                    float ddt = (float)_sw.ElapsedTicks / Stopwatch.Frequency;
                    _sw.Restart();
                    if (joint != null)
                    {
                        Limits.Low = joint.limitMin;
                        Limits.High = joint.limitMax;
                    }
                    if (_useLimits)
                        _value = Limits.Solve(0.002f, value);
                    else
                    {
                        // With limiting off, the limiter state is cleared, so turning it on later
                        // starts its motion from position 0 at zero speed.
                        Limits.Reset();
                        _value = value;
                    }
                }
            }

            /// <summary>
            /// Per-joint motion limiter; its acceleration is overwritten each frame from
            /// AccelerationLimit.
            /// </summary>
            [HideInInspector] public ControllerLimits Limits = new ControllerLimits();
            private bool _useLimits = false;
            /// <summary>
            /// A value above 0 turns the limiter on; 0 or below turns it off.
            /// </summary>
            public float Acceleration
            {
                get { return Limits.Acceleration; }
                set
                {
                    _useLimits = value > 0f;
                    Limits.Acceleration = value;
                }
            }

            /// <summary>
            /// Класс реализует механизм трапециидального контроля с приближением к внешнему заданию на основе разницы ошибки положения в текущее и последнее время.
            /// Может использоваться для задания ограничений на положение, скорость и ускорение.
            /// </summary>
            public class ControllerLimits
            {
                /// <summary>
                /// Фактическое положение с ограничениями.
                /// </summary>
                private float _posReal = 0.0f;
                /// <summary>
                /// Фактическая скорость внутри области положений.
                /// </summary>
                private float _velReal = 0.0f;
                /// <summary>
                /// Фактическое ускорение внутри области положений.
                /// </summary>
                private float _accReal = 0.0f;
                /// <summary>
                /// Последнее положение с ограничениями.
                /// </summary>
                private float _posRealLast = 0.0f;
                /// <summary>
                /// Последнее конечное положение.
                /// </summary>
                private float _lastDesire = 0.0f;

                [Tooltip("Минимальная граница по положению.")]
                [SerializeField] private float _posLow = -1.0e10f;
                [Tooltip("Максимальная граница по положению.")]
                [SerializeField] private float _posHigh = 1.0e10f;
                [Tooltip("Ограничение по скорости.")]
                [SerializeField] private float _maxVel = 1e6f;
                [Tooltip("Ограничение по ускорению.")]
                [SerializeField] private float _maxAcc = 1e6f;

                /// <summary>
                /// True once the output has settled on the last target, so Solve can return a
                /// repeated target without integrating.
                /// </summary>
                private bool _ready = true;

                public float Low { get { return _posLow; } set { _posLow = value; } }
                public float High { get { return _posHigh; } set { _posHigh = value; } }
                public float Velocity { get { return _maxVel; } set { _maxVel = value; } }
                public float Acceleration { get { return _maxAcc; } set { _maxAcc = value; } }
                public bool Ready { get { return _ready; } }

                /// <summary>
                /// Returns the motion state to rest at position 0 and keeps the limits.
                /// </summary>
                public void Reset()
                {
                    _ready = true;
                    _posReal = 0f;
                    _velReal = 0f;
                    _accReal = 0f;
                    _posRealLast = 0f;
                    _lastDesire = 0f;
                }

                /// <summary>
                /// Вычисляет значение координаты по трапециидальному управлению.
                /// </summary>
                /// <param name="dt">Шаг интегрирования, с.</param>
                /// <param name="target">Целевая координата.</param>
                /// <returns>Новое значение координаты, удовлетворяющей требованиям трапециидального закона управления.</returns>
                public float Solve(float dt, float target)
                {
                    // The target is clamped to [Low, High] first.
                    target = target > _posHigh ? _posHigh : target;
                    target = target < _posLow ? _posLow : target;
                    if (_ready && _lastDesire == target) return target;

                    _ready = false;
                    _lastDesire = target;

                    // Accelerates at the full rate toward the target.
                    _accReal = target > _posReal ? _maxAcc : -_maxAcc;

                    var delta = Mathf.Abs(target - _posReal);

                    // Brakes when the remaining distance is within the stopping distance v²/(2a)
                    // plus one step of travel and is shrinking; e.g. at speed 10 with acceleration
                    // 1000, the stopping distance is 0.05.
                    if (delta < ((_velReal * _velReal) / (2 * _maxAcc)) + (Mathf.Abs(_velReal) * dt) && (delta - Mathf.Abs(target - _posRealLast) < 0))
                        _accReal = -_accReal;

                    // Speed changes by a·dt per call, 2 units at acceleration 1000 with the 2 ms
                    // step, and is then clamped to the velocity limit.
                    _velReal += _accReal * dt;

                    if (_velReal > _maxVel) _velReal = _maxVel;
                    if (_velReal < -_maxVel) _velReal = -_maxVel;

                    _posRealLast = _posReal;
                    // Position advances by v·dt + a·dt²/2 using the already updated speed.
                    _posReal += (_velReal * dt) + (_accReal * dt * dt / 2);

                    // Snaps to the target once the step has crossed it strictly and the speed is
                    // below two speed steps (4 at acceleration 1000 and 2 ms), marking the limiter
                    // ready.
                    if ((((_posReal - target > 0) && (_posRealLast - target < 0)) ||
                        ((_posReal - target < 0) && (_posRealLast - target > 0))) &&
                        Mathf.Abs(_velReal) < _maxAcc * dt * 2)
                    {
                        _ready = true;
                        _posReal = target;
                        _velReal = 0f;
                        _accReal = 0f;
                    }
                    return _posReal;
                }
            }
        }

        /// <summary>
        /// Voltage reading set by OnData; OutControl divides valueMax by the measured value to
        /// scale feedback error.
        /// </summary>
        [Serializable]
        public class ATCostumeVoltage
        {
            public ATPackedData raw = new ATPackedData(); // 4 byte
            [ATReadOnly] public float value = 0;
            public float valueMax = 24f;
        }
        #endregion
    }
}
