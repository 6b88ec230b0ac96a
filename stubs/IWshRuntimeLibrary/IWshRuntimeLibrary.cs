// Interop for the Windows Script Host object model (wshom.ocx, "IWshRuntimeLibrary"), which a COM
// reference would generate and embed; only the members Program.Install calls. Dispatch-only, so
// each call goes through IDispatch by its DISPID. Works on Windows only: Mono has no COM here.
namespace IWshRuntimeLibrary
{
  using System.Runtime.InteropServices;

  [ComImport, Guid("41904400-BE18-11D3-A28B-00104BCA9F42"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  public interface IWshShell3
  {
    [DispId(1002)]
    object CreateShortcut(string PathLink);
  }

  [ComImport, Guid("41904400-BE18-11D3-A28B-00104BCA9F42"), CoClass(typeof(WshShellClass))]
  public interface WshShell : IWshShell3
  {
  }

  [ComImport, Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8"), ClassInterface(ClassInterfaceType.None)]
  public class WshShellClass
  {
  }

  [ComImport, Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
  public interface IWshShortcut
  {
    [DispId(1001)]
    string Description { get; set; }

    [DispId(1003)]
    string IconLocation { get; set; }

    [DispId(1005)]
    string TargetPath { get; set; }

    [DispId(2001)]
    void Save();
  }
}
