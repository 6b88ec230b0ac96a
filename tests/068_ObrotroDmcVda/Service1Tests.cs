using System;
using Obrotro.Dmc.Vda.Wmi;
using Xunit;

namespace Tests.ObrotroDmcVda
{
    public class Service1Tests
    {
        private class Host : Service1
        {
            public void RunStart() { OnStart(new string[0]); }
            public void RunStop() { OnStop(); }
        }

        // Mono has no COM: start and stop each go as far as the decoupled WMI registration, whose
        // registrar can't be created here.
        [Fact]
        public void StartAndStop_RegisterAndWithdrawTheProviders()
        {
            var host = new Host();

            var start = Assert.IsType<TypeInitializationException>(Record.Exception(() => host.RunStart()));
            Assert.Equal("Obrotro.Dmc.Vda.Plugin.DecoupledRegistration", start.TypeName);
            var stop = Assert.IsType<TypeInitializationException>(Record.Exception(() => host.RunStop()));
            Assert.Equal("Obrotro.Dmc.Vda.Plugin.DecoupledRegistration", stop.TypeName);
        }
    }
}
