/*
 * Saves per-project settings through StorageManager's per-project stream and loads them back, with
 * the configuration folder moved to a fresh temporary one. It also checks that a stream that
 * cannot be read as settings loads as null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Mechatronics.CommonCtrls;
using Xunit;

namespace CommonCtrls.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ProjectFiltersAreSavedAndLoadedBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // XDG_CONFIG_HOME points at the fresh folder for the test's writes and is restored in
            // finally, which also removes it again if it was unset before.
            string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            try
            {
                string guid = Guid.NewGuid().ToString();
                // Before anything is written for a GUID, there is no stream to read.
                Assert.Null(StorageManager.Instance.GetPerProjectStreamForRead(guid));

                PerProjectSettings settings = new PerProjectSettings();
                settings.ProjectGUID = guid;
                settings.ComponentStates = CompState.PeerOnly | CompState.LinkedModified;
                settings.InstallationLocations = new List<PersInstLoc>
                {
                    new PersInstLoc { Installation = "PLANT1", Location = "CAB1", IsChecked = true },
                    new PersInstLoc { Installation = "PLANT1", Location = "", IsChecked = false },
                };
                // The write stream is disposed before the read stream opens, so the saved data is
                // complete when read back.
                using (Stream stream = StorageManager.Instance.GetPerProjectStreamForWrite(guid))
                {
                    settings.SaveTo(stream);
                }

                PerProjectSettings loaded;
                using (Stream stream = StorageManager.Instance.GetPerProjectStreamForRead(guid))
                {
                    loaded = PersistentObject.LoadFrom<PerProjectSettings>(stream);
                }
                Assert.Equal(guid, loaded.ProjectGUID);
                Assert.Equal(CompState.PeerOnly | CompState.LinkedModified, loaded.ComponentStates);
                // Order is kept, and an empty Location comes back as an empty string, not null.
                Assert.Collection(loaded.InstallationLocations,
                    x => Assert.Equal(("PLANT1", "CAB1", true), (x.Installation, x.Location, x.IsChecked)),
                    x => Assert.Equal(("PLANT1", "", false), (x.Installation, x.Location, x.IsChecked)));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public void UnreadableSettingsGiveNoSettings()
        {
            using (MemoryStream stream = new MemoryStream(new byte[] { 0x3C, 0x78 }))
            {
                // LoadFrom answers null for this two-byte stream instead of throwing.
                Assert.Null(PersistentObject.LoadFrom<PerProjectSettings>(stream));
            }
        }
    }
}
