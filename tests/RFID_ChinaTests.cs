using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UHFReader;
using Xunit;

public class RFID_ChinaTests
{
    // The reader stand-in, on a free loopback port, with the sample tag file.
    private static readonly int Port = ((IPEndPoint)Reader.Listener.Start(0,
        Path.Combine(AppContext.BaseDirectory, "tags.txt")).LocalEndpoint).Port;

    private static RFID_China Connect(string ip, string port)
    {
        RFID_China reader = new RFID_China { _iP = ip, _tCP = port };
        reader.Conectar();
        return reader;
    }

    [Fact]
    public void ConectarReachesTheReader()
    {
        RFID_China reader = Connect("127.0.0.1", Port.ToString());

        Assert.Equal(0, reader._estatusID);
        Assert.Equal("Conexion RFID_China establecida", reader._estatus);
    }

    [Fact]
    public void ConectarFailsOnEmptyOrBadAddressOrClosedPort()
    {
        // Binding to port 0 and then stopping gives a loopback port with no listener, so
        // connecting there is refused.
        TcpListener unused = new TcpListener(IPAddress.Loopback, 0);
        unused.Start();
        string closedPort = ((IPEndPoint)unused.LocalEndpoint).Port.ToString();
        unused.Stop();

        // The expected ids tell the failures apart: -2 for an empty address, -3 for an unparsable
        // one, -1 for a refused connection.
        foreach (var (ip, port, id) in new[] { ("", "6000", -2), ("127.0.0.x", "6000", -3), ("127.0.0.1", closedPort, -1) })
        {
            RFID_China reader = Connect(ip, port);
            Assert.Equal(id, reader._estatusID);
            Assert.Equal("Falla conexion RFID_China", reader._estatus);
        }
    }

    [Fact]
    public void EPCMultiTagReadGivesEachEpcWithTidWordsTwoToFive()
    {
        RFID_China reader = Connect("127.0.0.1", Port.ToString());

        reader.EPCMultiTagRead();

        // Each string is 24 hex digits of EPC (12 bytes), a space, then 16 hex digits of TID,
        // which is four 16-bit words.
        Assert.Equal(new[]
        {
            "3008A4C123B1612DD272D137 149D439536B3216F",
            "3008DAEEB975729FAE923D5A 2AABFE228F219E9C",
            "3008B0EB53F16947CCF25EC8 BC74254770F58904",
        }, reader._tags);
    }

    [Fact]
    public void EPCMultiTagReadWithoutConnectionReadsNothing()
    {
        RFID_China reader = new RFID_China();

        reader.EPCMultiTagRead();

        // Without Conectar the read must leave an empty, non-null list.
        Assert.Empty(reader._tags);
    }

    [Fact]
    public void DesconectarClosesOnlyAnOpenConnection()
    {
        RFID_China reader = Connect("127.0.0.1", Port.ToString());
        reader.Desconectar();
        Assert.Equal(0, reader._estatusID);
        Assert.Equal("Conexion RFID_China cerrada", reader._estatus);

        RFID_China unconnected = new RFID_China();
        unconnected.Desconectar();
        Assert.Equal(-2, unconnected._estatusID);
        Assert.Equal("Falla desconexion RFID_China", unconnected._estatus);
    }

    [Fact]
    public void ByteToHexStrFormatsTheFirstBytes()
    {
        // Only the first three bytes are formatted, two uppercase digits each, so 0x00 keeps its
        // leading zero and 0x7F is left out.
        Assert.Equal("0AF300", RFID_China.ByteToHexStr(new byte[] { 0x0A, 0xF3, 0x00, 0x7F }, 3));
    }
}
