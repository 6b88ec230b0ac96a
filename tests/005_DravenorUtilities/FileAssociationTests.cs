/*
 * Round-trips file association registry writes under the current user. It associates a fresh
 * extension with a ProgID, adds and removes verbs, deletes both, and creates an application entry
 * with one verb. Each case switches the static AssocShared.AssocsType to User and restores the
 * previous value in finally. Random names keep runs from colliding with each other or with
 * associations already present.
 */
using System;
using System.Linq;
using Dravenor.Utilities.Microsoft.Windows.Helpers.FileAssociation;
using Microsoft.Win32;
using Xunit;

namespace Tests.DravenorUtilities
{
    public class FileAssociationTests
    {
        [Fact]
        public void AssociateWritesExtensionProgIdAndVerbsThatCanBeRemoved()
        {
            // Eight hex digits from a new GUID make the extension unique per run; the ProgID
            // reuses them without the dot.
            var ext = ".t005" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var progId = "T005" + ext.Substring(1) + ".File";
            var previous = AssocShared.AssocsType;
            // Creates Software\Classes under HKCU if it is absent, so writes made in User mode
            // have a parent key.
            Registry.CurrentUser.CreateSubKey(@"Software\Classes").Close();
            AssocShared.AssocsType = AssocShared.AssocsTypes.User;
            try
            {
                var manager = new AssociationManager();
                // CheckAssociation returns the extensions not yet bound to the ProgID: the new one
                // before Associate, none after.
                Assert.Equal(new[] { ext }, manager.CheckAssociation(progId, ext));

                manager.Associate(progId, @"C:\tools\viewer.exe %1", ext);
                Assert.Empty(manager.CheckAssociation(progId, ext));

                var program = new ProgramAssociationInfo(progId);
                program.Description = "viewer";
                program.AddVerb(new ProgramVerb("print", @"C:\tools\viewer.exe /p %1", false));
                var verbs = program.Verbs.OrderBy(v => v.Name).ToArray();
                Assert.Equal(new[] { "open", "print" }, verbs.Select(v => v.Name));
                // Associate made "open" the default verb; the added "print" verb was created with
                // false and is not the default.
                Assert.True(verbs[0].isDefault);
                Assert.False(verbs[1].isDefault);

                // The verb is removed by this call even though the command passed is empty. The
                // description written earlier is untouched.
                program.RemoveVerb(new ProgramVerb("open", string.Empty, true));
                Assert.Equal("print", program.Verbs.Single().Name);
                Assert.Equal("viewer", program.Description);

                program.Delete();
                new FileAssociationInfo(ext).Delete();
                Assert.False(program.Exists);
                Assert.False(new FileAssociationInfo(ext).Exists);
                // Deleting an extension that no longer exists throws, and Assert.Throws requires
                // exactly the type Exception.
                Assert.Throws<Exception>(() => new FileAssociationInfo(ext).Delete());
            }
            finally
            {
                AssocShared.AssocsType = previous;
            }
        }

        [Fact]
        public void ApplicationCreateWithVerbsWritesTheVerbs()
        {
            var app = "t005" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".exe";
            var previous = AssocShared.AssocsType;
            Registry.CurrentUser.CreateSubKey(@"Software\Classes").Close();
            AssocShared.AssocsType = AssocShared.AssocsTypes.User;
            try
            {
                var info = new ApplicationAssociationInfo(app);
                // Creating with a verb writes that verb, which reads back through Verbs with the
                // same name and command.
                info.Create(new ApplicationVerb("open", @"C:\tools\viewer.exe %1"));
                var verb = info.Verbs.Single();
                Assert.Equal("open", verb.Name);
                Assert.Equal(@"C:\tools\viewer.exe %1", verb.Command);
                info.Delete();
            }
            finally
            {
                AssocShared.AssocsType = previous;
            }
        }
    }
}
