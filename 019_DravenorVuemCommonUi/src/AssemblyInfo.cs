using System.Runtime.CompilerServices;

// The kiosk controller uses this library's Resources2 (see Resources2.Designer.cs).
[assembly: InternalsVisibleTo("102_DravenorVuemAgentKioskController")]
