// Stand-in for the commercial WinForms control suite's shared utility types (DevExpress.Utils,
// DevExpress.Data), which is not served on NuGet. Written from the callers in this repository:
// appearance settings are held; nothing is drawn differently for them.
using System;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { Default, True, False }

    public enum WordWrap { Default, Wrap, NoWrap }

    public enum Trimming { Default, None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }

    public enum HorzAlignment { Default, Near, Center, Far }

    public class AppearanceOptions
    {
        public bool UseTextOptions { get; set; }
    }

    public class TextOptions
    {
        public WordWrap WordWrap { get; set; }
        public Trimming Trimming { get; set; }
        public HorzAlignment HAlignment { get; set; }
    }

    /// <summary>Look of a control or of a part of it.</summary>
    public class AppearanceObject
    {
        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();
    }
}

namespace DevExpress.Data
{
    public class SelectionChangedEventArgs : EventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
