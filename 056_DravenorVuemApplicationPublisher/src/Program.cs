/*
 * Prints a banner carrying the executing assembly's version, framed by blank lines, then passes
 * the raw arguments to ApplicationPublisherHelper.
 */
using Dravenor.Vuem.Agent.Libraries;
using System;
using System.Reflection;

namespace Dravenor.Vuem.ApplicationPublisher {
  class Program {
    static void Main(string[] args) {
      Console.WriteLine("");
      Console.WriteLine("Obrotro Workspace Environment Management Command Line Application Launcher - By Obrotro Systems, Inc - Version " + Assembly.GetExecutingAssembly().GetName().Version);
      Console.WriteLine("");

      // The instance is discarded, so any work happens inside the constructor.
      new ApplicationPublisherHelper(args);
    }
  }
}
