/*
 * Checks that MyAppHelper.CopyProfiles brings the Video and Audio profile files from the
 * machine-wide profile folder into the per-user one. A user file with the same name is
 * overwritten, a user-only file is kept, and a Photo folder is created. The test writes real files
 * under CommonApplicationData and ApplicationData.
 */
using System;
using System.IO;
using MyGuiTools;
using Xunit;

namespace MyTube.Tests
{
    /// <summary>
    /// The installed profiles in CommonApplicationData reach the user's folder, where the settings
    /// view reads them.
    /// </summary>
    public class CopyProfilesTests : IDisposable
    {
        /// <summary>
        /// The test relies on CopyProfiles reading from and writing to these same two folders.
        /// </summary>
        readonly string sGlobal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ralbevel Media", "MyTube", "Profiles");
        readonly string sUser = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ralbevel Media", "MyTube", "Profiles");

        /// <summary>
        /// Removes only the named test files; any folders the test or CopyProfiles created stay in
        /// place.
        /// </summary>
        public void Dispose()
        {
            foreach (string sFolder in new string[] { "Video", "Audio" })
            {
                File.Delete(Path.Combine(sGlobal, sFolder, "TestProfile.xml"));
                File.Delete(Path.Combine(sUser, sFolder, "TestProfile.xml"));
                File.Delete(Path.Combine(sUser, sFolder, "TestOwnProfile.xml"));
            }
        }

        [Fact]
        public void GlobalProfilesReplaceTheUsersCopiesAndKeepTheUsersOwn()
        {
            Directory.CreateDirectory(Path.Combine(sGlobal, "Video"));
            Directory.CreateDirectory(Path.Combine(sGlobal, "Audio"));
            // Only the user Video folder exists beforehand, so CopyProfiles itself must create the
            // user Audio and Photo folders that are asserted later.
            Directory.CreateDirectory(Path.Combine(sUser, "Video"));
            File.WriteAllText(Path.Combine(sGlobal, "Video", "TestProfile.xml"), "<video/>");
            File.WriteAllText(Path.Combine(sGlobal, "Audio", "TestProfile.xml"), "<audio/>");
            // A stale user copy that the global "<video/>" must replace.
            File.WriteAllText(Path.Combine(sUser, "Video", "TestProfile.xml"), "<old/>");
            // A profile that exists only for the user; having no global counterpart, it must come
            // through unchanged.
            File.WriteAllText(Path.Combine(sUser, "Video", "TestOwnProfile.xml"), "<own/>");

            new MyAppHelper().CopyProfiles();

            Assert.Equal("<video/>", File.ReadAllText(Path.Combine(sUser, "Video", "TestProfile.xml")));
            Assert.Equal("<audio/>", File.ReadAllText(Path.Combine(sUser, "Audio", "TestProfile.xml")));
            Assert.Equal("<own/>", File.ReadAllText(Path.Combine(sUser, "Video", "TestOwnProfile.xml")));
            // No global Photo file is written, yet the user Photo folder is still expected to
            // exist.
            Assert.True(Directory.Exists(Path.Combine(sUser, "Photo")));
        }
    }
}
