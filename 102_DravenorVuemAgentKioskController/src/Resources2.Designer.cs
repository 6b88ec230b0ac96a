[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed class Resources2 {
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;

    internal Resources2() {
    }

    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (resourceMan == null) {
            resourceMan = new global::System.Resources.ResourceManager("Resources2", typeof(Resources2).Assembly);
        }
        return resourceMan;
    }

    internal static global::System.Globalization.CultureInfo GetCulture() {
        return resourceCulture;
    }

    internal static void SetCulture(global::System.Globalization.CultureInfo culture) {
        resourceCulture = culture;
    }

    private static global::System.Drawing.Bitmap GetBitmap(string name) {
        object obj = GetResourceManager().GetObject(name, resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
    }

    private static global::System.Drawing.Icon GetIcon(string name) {
        object obj = GetResourceManager().GetObject(name, resourceCulture);
        return ((global::System.Drawing.Icon)(obj));
    }

    internal static global::System.Drawing.Bitmap BitmapResource01() => GetBitmap("BitmapResource01");
    internal static global::System.Drawing.Bitmap BitmapResource02() => GetBitmap("BitmapResource02");
    internal static global::System.Drawing.Bitmap BitmapResource03() => GetBitmap("BitmapResource03");
    internal static global::System.Drawing.Bitmap BitmapResource04() => GetBitmap("BitmapResource04");
    internal static global::System.Drawing.Bitmap BitmapResource05() => GetBitmap("BitmapResource05");
    internal static global::System.Drawing.Bitmap BitmapResource06() => GetBitmap("BitmapResource06");
    internal static global::System.Drawing.Bitmap BitmapResource07() => GetBitmap("BitmapResource07");
    internal static global::System.Drawing.Bitmap BitmapResource08() => GetBitmap("BitmapResource08");
    internal static global::System.Drawing.Bitmap BitmapResource09() => GetBitmap("BitmapResource09");
    internal static global::System.Drawing.Bitmap BitmapResource10() => GetBitmap("BitmapResource10");
    internal static global::System.Drawing.Bitmap BitmapResource11() => GetBitmap("BitmapResource11");
    internal static global::System.Drawing.Bitmap BitmapResource12() => GetBitmap("BitmapResource12");
    internal static global::System.Drawing.Bitmap BitmapResource13() => GetBitmap("BitmapResource13");
    internal static global::System.Drawing.Bitmap BitmapResource14() => GetBitmap("BitmapResource14");
    internal static global::System.Drawing.Bitmap BitmapResource15() => GetBitmap("BitmapResource15");
    internal static global::System.Drawing.Bitmap BitmapResource16() => GetBitmap("BitmapResource16");
    internal static global::System.Drawing.Bitmap BitmapResource17() => GetBitmap("BitmapResource17");
    internal static global::System.Drawing.Bitmap BitmapResource18() => GetBitmap("BitmapResource18");
    internal static global::System.Drawing.Bitmap BitmapResource19() => GetBitmap("BitmapResource19");
    internal static global::System.Drawing.Bitmap BitmapResource20() => GetBitmap("BitmapResource20");
    internal static global::System.Drawing.Bitmap BitmapResource21() => GetBitmap("BitmapResource21");
    internal static global::System.Drawing.Bitmap BitmapResource22() => GetBitmap("BitmapResource22");
    internal static global::System.Drawing.Bitmap BitmapResource23() => GetBitmap("BitmapResource23");
    internal static global::System.Drawing.Bitmap BitmapResource24() => GetBitmap("BitmapResource24");
    internal static global::System.Drawing.Bitmap BitmapResource25() => GetBitmap("BitmapResource25");
    internal static global::System.Drawing.Bitmap BitmapResource26() => GetBitmap("BitmapResource26");
    internal static global::System.Drawing.Bitmap BitmapResource27() => GetBitmap("BitmapResource27");
    internal static global::System.Drawing.Bitmap BitmapResource28() => GetBitmap("BitmapResource28");
    internal static global::System.Drawing.Bitmap BitmapResource29() => GetBitmap("BitmapResource29");
    internal static global::System.Drawing.Bitmap BitmapResource30() => GetBitmap("BitmapResource30");
    internal static global::System.Drawing.Bitmap BitmapResource31() => GetBitmap("BitmapResource31");
    internal static global::System.Drawing.Bitmap BitmapResource32() => GetBitmap("BitmapResource32");
    internal static global::System.Drawing.Bitmap BitmapResource33() => GetBitmap("BitmapResource33");
    internal static global::System.Drawing.Bitmap BitmapResource34() => GetBitmap("BitmapResource34");
    internal static global::System.Drawing.Bitmap BitmapResource35() => GetBitmap("BitmapResource35");
    internal static global::System.Drawing.Bitmap BitmapResource36() => GetBitmap("BitmapResource36");
    internal static global::System.Drawing.Bitmap BitmapResource37() => GetBitmap("BitmapResource37");
    internal static global::System.Drawing.Bitmap BitmapResource38() => GetBitmap("BitmapResource38");
    internal static global::System.Drawing.Bitmap BitmapResource39() => GetBitmap("BitmapResource39");
    internal static global::System.Drawing.Bitmap BitmapResource40() => GetBitmap("BitmapResource40");
    internal static global::System.Drawing.Bitmap BitmapResource41() => GetBitmap("BitmapResource41");
    internal static global::System.Drawing.Icon IconResource01() => GetIcon("IconResource01");
    internal static global::System.Drawing.Bitmap BitmapResource42() => GetBitmap("BitmapResource42");
    internal static global::System.Drawing.Bitmap BitmapResource43() => GetBitmap("BitmapResource43");
    internal static global::System.Drawing.Bitmap BitmapResource44() => GetBitmap("BitmapResource44");
    internal static global::System.Drawing.Bitmap BitmapResource45() => GetBitmap("BitmapResource45");
    internal static global::System.Drawing.Bitmap BitmapResource46() => GetBitmap("BitmapResource46");
    internal static global::System.Drawing.Bitmap BitmapResource47() => GetBitmap("BitmapResource47");
    internal static global::System.Drawing.Bitmap BitmapResource48() => GetBitmap("BitmapResource48");
    internal static global::System.Drawing.Bitmap BitmapResource49() => GetBitmap("BitmapResource49");
    internal static global::System.Drawing.Bitmap BitmapResource50() => GetBitmap("BitmapResource50");
    internal static global::System.Drawing.Icon IconResource02() => GetIcon("IconResource02");
    internal static global::System.Drawing.Bitmap BitmapResource51() => GetBitmap("BitmapResource51");
}
