using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace StreamingSettingTransfer.Tests
{
    /// <summary>
    /// The Mac program on the stand-in host, copied with its files to a folder of its own and started there, as in its
    /// output folder. Send gives one input line and returns what the program printed for it.
    /// </summary>
    sealed class MacProgram : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory().FullName;
        private Process process;

        public MacProgram()
        {
            foreach (var file in new[] { "StreamingSettingTransfer.Mac.dll", "StreamingSettingTransfer.Mac.runtimeconfig.json",
                "Xamarin.Mac.dll", "Info.plist", "Main.storyboard", "Help.pdf", "License_US.pdf", "License_Others.pdf" })
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(Folder, file));
            }
        }

        /// <summary>
        /// Starts the program and returns its first screen. With fileModesBind, tests run as root start it as the user
        /// nobody, since file modes don't bind root.
        /// </summary>
        public string Start(bool fileModesBind = false)
        {
            Stop();
            var asNobody = fileModesBind && Environment.UserName == "root";
            var start = new ProcessStartInfo(asNobody ? "setpriv" : "dotnet") { WorkingDirectory = Folder, RedirectStandardInput = true, RedirectStandardOutput = true };
            if (asNobody)
            {
                File.SetUnixFileMode(Folder, (UnixFileMode)0x1FF);
                foreach (var argument in new[] { "--reuid=65534", "--regid=65534", "--clear-groups", "dotnet" })
                {
                    start.ArgumentList.Add(argument);
                }
            }
            start.ArgumentList.Add(Path.Combine(Folder, "StreamingSettingTransfer.Mac.dll"));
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
