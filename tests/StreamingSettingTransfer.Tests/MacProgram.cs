using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace StreamingSettingTransfer.Tests
{
    /// <summary>
    /// The Mac program on the stand-in host, started in a working folder of its own that holds the PDFs, as in its output
    /// folder. Send gives one input line and returns what the program printed for it.
    /// </summary>
    sealed class MacProgram : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
        private Process process;

        public MacProgram()
        {
            foreach (var pdf in new[] { "Help.pdf", "License_US.pdf", "License_Others.pdf" })
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, pdf), Path.Combine(Folder, pdf));
            }
        }

        /// <summary>Starts the program and returns its first screen.</summary>
        public string Start()
        {
            Stop();
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = Folder, RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "StreamingSettingTransfer.Mac.dll"));
            process = Process.Start(start);
            return Read();
        }

        public string Send(string line)
        {
            process.StandardInput.WriteLine(line);
            return Read();
        }

        private string Read()
        {
            var text = new StringBuilder();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && line != "")
            {
                text.AppendLine(line);
            }
            return text.ToString();
        }

        public bool Exited => process.WaitForExit(10000);

        /// <summary>Picks the key file of that path from the key list.</summary>
        public string SelectKey(string screen, string keyPath)
        {
            var items = Regex.Match(screen, @"PubKeyListComboBox: combo .* of \[(.*)\]").Groups[1].Value.Split(", ");
            return Send("select PubKeyListComboBox " + Array.IndexOf(items, "\"" + keyPath + "\""));
        }

        private void Stop()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(Folder, true);
        }
    }
}
