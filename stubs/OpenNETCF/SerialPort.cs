// Stand-in for OpenNETCF.IO.Ports: the same members as System.IO.Ports, to which it hands on.
namespace OpenNETCF.IO.Ports
{
    public enum Parity { None, Odd, Even, Mark, Space }

    public enum StopBits { None, One, Two, OnePointFive }

    public class SerialPort : System.IO.Ports.SerialPort
    {
        public SerialPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
            : base(portName, baudRate, (System.IO.Ports.Parity)parity, dataBits, (System.IO.Ports.StopBits)stopBits)
        {
        }
    }
}
