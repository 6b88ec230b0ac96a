/*
 * Declares a two-value shutdown mode enum and a plain struct of two unsigned integer fields.
 */
namespace Dravenor.Vuem.Agent.Controllers
{
    public enum ShutdownType
    {
        ShutdownAtSpecifiedTime,
        ShutdownAfterIdle
    }

    public struct Lastinputinfo{
            public uint CbSize;
            public uint DwTime;
        }
    }
