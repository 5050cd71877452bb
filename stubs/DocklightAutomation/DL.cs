// Stand-in for the automation library's DL class, written from Program.cs's calls: it holds no
// licence, reads a plain-text project file (BUS;name;host:port, SEND;name;text,
// RECEIVE;text;comment, a line each) and talks to each bus over TCP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace DocklightAutomation;

public class DL
{
    class Bus
    {
        public NetworkStream Stream;
        public List<string> Window = new List<string>();
        public string Unmatched = "";
    }

    int errorNo;
    string errorDescription;
    string receiveComments = "";
    string[][] project;
    readonly Dictionary<string, Bus> buses = new Dictionary<string, Bus>();

    void SetError(int no, string description)
    {
        errorNo = no;
        errorDescription = description;
    }

    IEnumerable<string[]> Entries(string kind)
    {
        return project.Where(entry => entry[0] == kind);
    }

    public void DllSetLicense(string number, string company)
    {
        // No licence is held here, so every one is refused.
        SetError(1, "Licence refused");
    }

    public int GetDocklightErrorNo()
    {
        return errorNo;
    }

    public string GetDocklightErrorDescription()
    {
        return errorDescription;
    }

    public void OpenProject(string path)
    {
        SetError(0, "");
        // The library stood in for is a Windows one, so its paths use '\'.
        path = path.Replace('\\', '/');
        if (!File.Exists(path))
            SetError(2, "Project file not found: " + path);
        else
            project = File.ReadAllLines(path).Select(line => line.Split(';')).ToArray();
    }

    public void StartCommunication()
    {
        SetError(0, "");
        foreach (string[] entry in Entries("BUS"))
        {
            string[] address = entry[2].Split(':');
            try
            {
                buses[entry[1]] = new Bus { Stream = new TcpClient(address[0], int.Parse(address[1])).GetStream() };
            }
            catch (SocketException e)
            {
                SetError(3, "Bus " + entry[1] + " at " + entry[2] + ": " + e.Message);
                return;
            }
        }
    }

    public void SendSequence(string name, string parameters, string busName)
    {
        SetError(0, "");
        string[] sequence = Entries("SEND").FirstOrDefault(entry => entry[1] == name);
        if (sequence == null)
            SetError(4, "Unknown send sequence: " + name);
        else if (!buses.TryGetValue(busName, out Bus bus))
            SetError(4, "Unknown bus: " + busName);
        else
        {
            bus.Stream.Write(Encoding.UTF8.GetBytes(sequence[2]));
            bus.Window.Add("[TX] " + sequence[2]);
        }
    }

    public void PumpCommData()
    {
        foreach (Bus bus in buses.Values)
        {
            if (!bus.Stream.DataAvailable)
                continue;
            byte[] data = new byte[4096];
            string text = Encoding.UTF8.GetString(data, 0, bus.Stream.Read(data));
            bus.Window.Add("[RX] " + text);
            // Kept until matched, so that an answer split over several reads still matches.
            bus.Unmatched += text;
            foreach (string[] sequence in Entries("RECEIVE"))
            {
                int found;
                while ((found = bus.Unmatched.IndexOf(sequence[1])) >= 0)
                {
                    receiveComments += sequence[2] + Environment.NewLine;
                    bus.Unmatched = bus.Unmatched.Substring(found + sequence[1].Length);
                }
            }
        }
    }

    public string GetReceiveComments()
    {
        string comments = receiveComments.TrimEnd();
        receiveComments = "";
        return comments;
    }

    public string GetCommWindowData(string busName)
    {
        return string.Join(Environment.NewLine, buses[busName].Window);
    }
}
