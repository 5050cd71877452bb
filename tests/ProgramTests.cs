using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace ConsoleApplication1.Tests;

// One class, so that no two tests hold port 10001 at once.
public class ProgramTests
{
    static readonly string Debug = AppContext.BaseDirectory + "../../../../src/bin/Debug";

    // The device on bus A: echoes what it receives.
    static TcpListener Device()
    {
        var listener = new TcpListener(IPAddress.Loopback, 10001);
        listener.Start();
        Task.Run(async () =>
        {
            var stream = (await listener.AcceptTcpClientAsync()).GetStream();
            await stream.CopyToAsync(stream);
        });
        return listener;
    }

    // Runs the program in a terminal, which Console.ReadKey needs, typing each key once the
    // next output line that matches the pattern is out.
    static string Run(string folder, string pattern, params string[] keys)
    {
        var info = new ProcessStartInfo("script", "-qec \"dotnet " + Debug + "/ConsoleApplication1.dll\" /dev/null")
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        using (var process = Process.Start(info))
        using (new Timer(state => process.Kill(true), null, 30000, Timeout.Infinite))
        {
            var output = new StringBuilder();
            foreach (string key in keys)
            {
                string line;
                do
                    output.AppendLine(line = process.StandardOutput.ReadLine());
                while (line != null && !Regex.IsMatch(line, pattern));
                process.StandardInput.Write(key);
            }
            output.Append(process.StandardOutput.ReadToEnd());
            process.WaitForExit();
            // The program returns 0, unless the timer killed it.
            Assert.True(process.ExitCode == 0, output.ToString());
            return output.ToString();
        }
    }

    [Fact]
    public void SpaceSendsHelloWorldAndPrintsTheAnswerAndTraffic()
    {
        using (Device())
        {
            string output = Run(Debug, "Esc to exit", " ", "x", " ", "\u001b");
            // One receive comment a Space: each is forgotten once read.
            Assert.Equal(2, Regex.Matches(output, "Device answered \"Hello World\"").Count);
            Assert.Matches(@"(\[TX\] Hello World\s+\[RX\] Hello World\s+){2}-", output);
            // Accepting no more, the device never answers: Esc ends the wait.
            Run(Debug, "Esc to exit|Waiting", " ", "\u001b");
        }
    }

    [Fact]
    public void FailingCallsPrintTheErrorAndEndAfterEnter()
    {
        Assert.Contains("Error 3 - Bus A at localhost:10001", Run(Debug, "Error", "\n"));
        string folder = Directory.CreateTempSubdirectory().CreateSubdirectory("bin/Debug").FullName;
        Assert.Contains("Error 2 - Project file not found", Run(folder, "Error", "\n"));
        File.WriteAllText(folder + "/../../HelloWorld.ptp", "BUS;A;localhost:10001");
        using (Device())
            Assert.Contains("Error 4 - Unknown send sequence", Run(folder, "Esc to exit|Error", " ", "\n"));
    }
}
