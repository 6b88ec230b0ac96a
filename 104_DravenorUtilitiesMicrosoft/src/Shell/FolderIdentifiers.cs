/*
 * Exposes seventeen fixed known folder ids as static readonly Guid fields, because a Guid cannot
 * be a C# constant. Each field is parsed once, when the class is first used, and shared by every
 * caller.
 */
using System;

namespace Dravenor.Utilities.Microsoft.Windows.Shell
{
    /// <summary>
    /// Known folder ids (KNOWNFOLDERID, KnownFolders.h) of the special folders the agent reads,
    /// creates and redirects through <see cref="SpecialFoldersHelper"/>.
    /// </summary>
    public static class FolderIdentifiers
    {
        /// <summary>
        /// CommonPrograms is the all-users Start Menu Programs folder. Programs, below, is the
        /// per-user one.
        /// </summary>
        public static readonly Guid CommonPrograms = new Guid("0139D44E-6AFE-49F2-8690-3DAFCAE6FFB8");
        public static readonly Guid Contacts = new Guid("56784854-C6CB-462B-8169-88E350ACB882");
        public static readonly Guid Desktop = new Guid("B4BFCC3A-DB2C-424C-B029-7FE99A87C641");
        public static readonly Guid Documents = new Guid("FDD39AD0-238F-46AF-ADB4-6C85480369C7");
        public static readonly Guid Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
        public static readonly Guid Favorites = new Guid("1777F761-68AD-4D8A-87BD-30B759FA33DD");
        public static readonly Guid Links = new Guid("BFB9D5E0-C6A9-404C-B2B2-AE6DB6AF4968");
        /// <summary>
        /// LocalAppData and RoamingAppData are separate ids. The local folder stays on the machine,
        /// while the roaming one is part of the roaming user profile.
        /// </summary>
        public static readonly Guid LocalAppData = new Guid("F1B32785-6FBA-4FCF-9D55-7B8E7F157091");
        public static readonly Guid Music = new Guid("4BD8D571-6D19-48D3-BE97-422220080E43");
        public static readonly Guid Pictures = new Guid("33E28130-4E1E-4676-835A-98395C3BC3BB");
        public static readonly Guid Programs = new Guid("A77F5D77-2E2B-44C3-A6A2-ABA601054A51");
        public static readonly Guid RoamingAppData = new Guid("3EB685DB-65F9-4CF6-A03A-E3EF65729F3D");
        public static readonly Guid SavedSearches = new Guid("7D1D3A04-DEBB-4115-95CF-2F29DA2920DA");
        public static readonly Guid StartMenu = new Guid("625B53C3-AB48-4EC1-BA1F-A1EF4146FC19");
        public static readonly Guid Startup = new Guid("B97D20BB-F46A-4C97-BA10-5E3608430854");
        public static readonly Guid Templates = new Guid("A63293E8-664E-48DB-A079-DF759E0509F7");
        public static readonly Guid Videos = new Guid("18989B1D-99B5-455B-841C-AB7C74E4DDFC");
    }
}
