/*
 * Lets installer tools register this assembly's WMI instrumentation schema through the default
 * management installer.
 */
using System.ComponentModel;
using System.Management.Instrumentation;

[RunInstaller(true)]
public class ProviderInstaller : DefaultManagementInstaller
{
    public ProviderInstaller() { }
}
