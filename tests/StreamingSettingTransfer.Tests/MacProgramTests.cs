/*
 * Drives the Mac program end to end through text commands such as click, type, key, menu, select
 * and wait, and asserts on the screen text it prints back. xUnit builds a new instance for each
 * test, so each test gets its own program copy and its own folder under /Volumes, which the
 * program scans for key files. Dispose stops the program and removes that folder.
 */
using System;
using System.IO;

namespace StreamingSettingTransfer.Tests
{
    /// <summary>The Mac program's tasks, through the program as the stand-in host loads it from Main.storyboard.</summary>
    public class MacProgramTests : IDisposable
    {
        private readonly MacProgram program = new MacProgram();
        /// <summary>
        /// The Guid keeps each test's volume apart, so no other test can add keys to its list; the
        /// folder is created only when a test needs it.
        /// </summary>
        private readonly string volume = Path.Combine("/Volumes", "sst-test-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            program.Dispose();
            if (Directory.Exists(volume))
            {
                // A test may create the volume with no mode bits; giving the owner read, write and
                // execute again lets the recursive delete enter it.
                File.SetUnixFileMode(volume, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                Directory.Delete(volume, true);
            }
        }

        private string AddKey(string name)
        {
            Directory.CreateDirectory(volume);
            var path = Path.Combine(volume, name);
            File.WriteAllText(path, "");
            return path;
        }

        [Fact]
        public void AgreeKeepsTheRegionAndTheNextStartOpensTheMainPage()
        {
            // With no .Agree file the licence page opens first with the US text, and the menu item
            // stays disabled until the user agrees.
            Assert.Contains("LicenseTextView: text \"Placeholder for the licence agreement for the United States (US).", program.Start());
            Assert.Contains("menu item is not enabled", program.Send("menu 0 0"));
            Assert.Contains("LicenseTextView: text \"Placeholder for the licence agreement for the other regions (Others).", program.Send("click OthersButton"));

            Assert.Contains("PresetNo: \"\"", program.Send("click AgreeButton"));
            // Agreeing stores the chosen region in .Agree; the restart below finds it and opens
            // the main page directly.
            Assert.Equal("Others", File.ReadAllText(Path.Combine(program.Folder, ".Agree")));
            Assert.Contains("Version:", program.Send("menu 0 0"));

            Assert.Contains("PresetNo: \"\"", program.Start());
            Assert.Contains("Version:", program.Send("menu 0 0"));
        }

        [Fact]
        public void CancelQuits()
        {
            program.Start();
            // Cancel on the licence page ends the program, and no agreement is stored; Exited
            // waits up to ten seconds.
            Assert.Equal("terminated", program.Send("click CancelButton").Trim());
            Assert.True(program.Exited);
            Assert.False(File.Exists(Path.Combine(program.Folder, ".Agree")));
        }

        [Fact]
        public void RefreshListsTheKeysAtTheTopOfEachVolume()
        {
            program.Start();
            // The volume does not exist yet, so Refresh must rescan to list top.pub, while the key
            // one folder down stays out.
            Assert.DoesNotContain(volume, program.Send("click AgreeButton"));
            var top = AddKey("top.pub");
            Directory.CreateDirectory(Path.Combine(volume, "folder"));
            File.WriteAllText(Path.Combine(volume, "folder", "below.pub"), "");

            var screen = program.Send("click RefreshButton");

            Assert.Contains("\"" + top + "\"", screen);
            Assert.DoesNotContain("below.pub", screen);
        }

        [Fact]
        public void AVolumeThatCannotBeReadShowsTheSystemErrorOverTheMainPage()
        {
            // A folder with no mode bits cannot be read; fileModesBind runs the program as nobody
            // under root, since root would read it anyway.
            Directory.CreateDirectory(volume, UnixFileMode.None);
            program.Start(fileModesBind: true);
            Assert.Contains("dialog: \"Error\" \"System error.\"", program.Send("click AgreeButton"));
            Assert.Equal("terminated", program.Send("click OKButton").Trim());

            // The agreement is already stored, so the restart shows the main window with the error
            // dialog over it at once.
            var screen = program.Start(fileModesBind: true);
            Assert.Contains("window: \"Streaming Setting Transfer\"\ndialog: \"Error\" \"System error.\"", screen);
            Assert.Equal("terminated", program.Send("click OKButton").Trim());
        }

        [Fact]
        public void FieldsKeepTheirRulesAndCreateNeedsEveryField()
        {
            var key = AddKey("key.pub");
            program.Start();
            var screen = program.Send("click AgreeButton");

            // PresetNo takes only digits and at most two: from 1a23 the a is dropped and the 3
            // finds the field full.
            Assert.Contains("PresetNo: \"12\"", program.Send("type PresetNo 1a23"));
            Assert.Contains("DisplayName: \"SETTING\"", program.Send("type DisplayName _"));
            // DisplayName starts as SETTING and refuses _; it stops at 16 characters here, 7 from
            // SETTING plus 9 digits, so the X is not taken.
            Assert.Contains("DisplayName: \"SETTING123456789\"", program.Send("type DisplayName 123456789X"));
            // Create stays disabled until a key is picked; the newline right after Create in the
            // next check shows no disabled mark follows.
            Assert.Contains("CreateFileButton: button \"Create\" disabled", program.Send("type DestinationURL rtmp://host/app"));
            Assert.Contains("CreateFileButton: button \"Create\"\n", program.SelectKey(screen, key));
            program.Send("key DisplayName cmd+a");
            Assert.Contains("CreateFileButton: button \"Create\" disabled", program.Send("key DisplayName cmd+x"));
        }

        [Fact]
        public void CreateWritesTheSettingsFileAndAsksBeforeReplacingIt()
        {
            var keyPath = AddKey("key.pub");
            using var rsa = KeyFile.Write(keyPath);
            var badPath = AddKey("bad.pub");
            var bad = File.ReadAllBytes(keyPath);
            // Flipping one bit of the PEM breaks the SHA-512 check of this copy, so Create with it
            // fails later.
            bad[20] ^= 1;
            File.WriteAllBytes(badPath, bad);
            // The output name is built from the key file's name and the preset number, which 07
            // turns into 7.
            var outPath = Path.Combine(volume, "key_setting7.rtmp");
            // A read-only key file is enough.
            File.SetUnixFileMode(volume, (UnixFileMode)0x1FF);
            File.SetUnixFileMode(keyPath, UnixFileMode.UserRead | UnixFileMode.GroupRead | UnixFileMode.OtherRead);
            program.Start(fileModesBind: true);
            var screen = program.Send("click AgreeButton");
            program.SelectKey(screen, keyPath);
            program.Send("type PresetNo 07");
            program.Send("type DestinationURL rtmp://host/app");
            program.Send("type StreamNameSecure live_key");

            Assert.Contains("dialog: \"Create File completed\"", program.Send("click CreateFileButton"));
            // The text ends with the field lines and a closing NUL; DisplayName keeps its default
            // SETTING.
            Assert.EndsWith("\nDisplayName:SETTING\nDestinationURL:rtmp://host/app\nStreamName:live_key\0", KeyFile.Decrypt(File.ReadAllBytes(outPath), rsa));
            program.Send("click OKButton");

            var written = File.ReadAllBytes(outPath);
            // A second Create warns before replacing; Cancel must leave the bytes unchanged, and
            // OK on the warning rewrites the file.
            Assert.Contains("dialog: \"Warning\"", program.Send("click CreateFileButton"));
            program.Send("click CancelButton");
            Assert.Equal(written, File.ReadAllBytes(outPath));
            program.Send("click CreateFileButton");
            Assert.Contains("dialog: \"Create File completed\"", program.Send("click OKButton"));
            Assert.NotEqual(written, File.ReadAllBytes(outPath));
            program.Send("click OKButton");

            var badOutPath = Path.Combine(volume, "bad_setting7.rtmp");
            program.SelectKey(screen, badPath);
            Assert.Contains("dialog: \"Create File failed\"", program.Send("click CreateFileButton"));
            Assert.False(File.Exists(badOutPath));
            program.Send("click OKButton");
            // An existing output is kept when the damaged key fails: the warning appears, the
            // replace fails, and the earlier bytes survive.
            File.WriteAllBytes(badOutPath, written);
            File.SetUnixFileMode(badOutPath, (UnixFileMode)0x1B6);
            Assert.Contains("dialog: \"Warning\"", program.Send("click CreateFileButton"));
            Assert.Contains("dialog: \"Create File failed\"", program.Send("click OKButton"));
            Assert.Equal(written, File.ReadAllBytes(badOutPath));
        }

        [Fact]
        public void EyeButtonShowsTheStreamKeyFor20Seconds()
        {
            program.Start();
            program.Send("click AgreeButton");
            program.Send("type StreamNameSecure abc");
            var screen = program.Send("click ShowStreamNameButton");
            // The eye button swaps in the plain field; typing d there reaches the secure field
            // too, as the four bullets later show.
            Assert.Contains("StreamName: \"abc\"\n", screen);
            Assert.Contains("StreamNameSecure: \"•••\" hidden", screen);
            program.Send("type StreamName d");

            // Waiting 21 seconds, one past the 20, hides the plain field again.
            Assert.Contains("StreamNameSecure: \"••••\"\n", program.Send("wait 21"));
            Assert.Contains("StreamName: \"abcd\"\n", program.Send("click ShowStreamNameButton"));
        }

        [Fact]
        public void InfoShowsTheVersionAndOpensHelpAndTheAgreedLicence()
        {
            program.Start();
            program.Send("click OthersButton");
            program.Send("click AgreeButton");

            Assert.Contains("Version: \"Streaming Setting Transfer\\nVersion: 1.00\"", program.Send("menu 0 0"));
            // Help opens Help.pdf, and the licence button opens the PDF of the region agreed to,
            // here Others.
            Assert.StartsWith("open ./Help.pdf", program.Send("click HelpButton"));
            Assert.StartsWith("open ./License_Others.pdf", program.Send("click LicenseButton"));
        }

        [Fact]
        public void CopyPasteUndoAndRedoKeepTheFieldRules()
        {
            program.Start();
            program.Send("click AgreeButton");
            program.Send("key DisplayName cmd+a");
            program.Send("key DisplayName cmd+c");
            Assert.Contains("DestinationURL: \"SETTING\"", program.Send("key DestinationURL cmd+v"));
            program.Send("type DestinationURL _x");
            // Undo after typing _x takes back only the x, and redo restores it.
            Assert.Contains("DestinationURL: \"SETTING_\"\n", program.Send("key DestinationURL cmd+z"));
            Assert.Contains("DestinationURL: \"SETTING_x\"", program.Send("key DestinationURL cmd+shift+z"));

            program.Send("key DestinationURL cmd+a");
            program.Send("key DestinationURL cmd+c");
            // Pasting SETTING_x into DisplayName, which refuses _, leaves it reading SETTING.
            Assert.Contains("DisplayName: \"SETTING\"\n", program.Send("key DisplayName cmd+v"));
        }

        [Fact]
        public void ClosingTheMainWindowQuits()
        {
            program.Start();
            program.Send("click AgreeButton");
            Assert.Equal("terminated", program.Send("close").Trim());
            Assert.True(program.Exited);
        }
    }
}
