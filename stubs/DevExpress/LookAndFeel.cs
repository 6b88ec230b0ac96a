// Stand-in for the commercial WinForms control suite's look-and-feel and skin types
// (DevExpress.LookAndFeel, DevExpress.Skins, DevExpress.UserSkins), which is not served on NuGet.
// Written from the callers in this repository: skin names are held and skin calls are accepted;
// nothing changes on screen.
using System.ComponentModel;

namespace DevExpress.LookAndFeel
{
    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new UserLookAndFeel();

        public string SkinName { get; set; } = string.Empty;

        public void SetSkinStyle(string skinName)
        {
            SkinName = skinName;
        }
    }

    /// <summary>Designer component that carries the application-wide look and feel.</summary>
    public class DefaultLookAndFeel : Component
    {
        public DefaultLookAndFeel(IContainer container)
        {
            container?.Add(this);
        }

        public UserLookAndFeel LookAndFeel => UserLookAndFeel.Default;
    }

    public static class LookAndFeelHelper
    {
        public static void ForceDefaultLookAndFeelChanged() { }
    }
}

namespace DevExpress.Skins
{
    public static class SkinManager
    {
        public static void EnableFormSkins() { }
    }
}

namespace DevExpress.UserSkins
{
    public static class BonusSkins
    {
        public static void Register() { }
    }
}
