using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Renmeza.Torridon.Devices;

namespace Renmeza.Torridon.StandardModules
{
    /// <summary>
    /// A mux port, where it is drawn (on a 200 x 150 canvas) and the port it is connected to
    /// (SourcePort, "NONE" when none).
    /// </summary>
    public class MuxModulePort
    {
        public enum MuxModulePortType { IN, OUT }

        public string PortName;
        public MuxModulePortType PortType;
        public int XDrawPoint;
        public int YDrawPoint;
        public Color PortColor;
        public string SourcePort = "NONE";
    }

    /// <summary>
    /// A mux module: its ports and their connections ("port name:source").
    /// Config: Port=name,IN|OUT,x,y,colour; PortNameDisplayWidth (pixels).
    /// </summary>
    public class TorridonMuxModule : TorridonModuleBase
    {
        readonly List<MuxModulePort> mPorts;

        public TorridonMuxModule(ConfigHeaderInfo Config, AttachedDevice Device) : base(Config, Device)
        {
            mPorts = Config.Rows("Port").Select(r => new MuxModulePort { PortName = r[0], PortType = (MuxModulePort.MuxModulePortType)FromWire(r[1], typeof(MuxModulePort.MuxModulePortType), null),
                XDrawPoint = int.Parse(r[2]), YDrawPoint = int.Parse(r[3]), PortColor = Color.FromName(r[4]) }).ToList();
            PortNameDisplayWidth = int.Parse(Config.Required("PortNameDisplayWidth"));
            foreach (MuxModulePort p in mPorts) Add("port " + p.PortName + ":source", () => p.SourcePort, v => p.SourcePort = v);
            ApplyInitialValues();
        }

        public int PortNameDisplayWidth { get; private set; }

        public List<MuxModulePort> Model_GetPortData() { return mPorts; }

        public MuxModulePort Model_GetPort(string Name)
        {
            return mPorts.FirstOrDefault(p => p.PortName.Equals(Name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
