/*
 * Declares a class whose only member is an empty parameterless constructor.
 */
using Dravenor.Utilities.Common;
using Dravenor.Utilities.Utils;

namespace Dravenor.Vuem.Agent.Kiosk.Controller
{
    public class BrowserRendererFixer
    {
        public BrowserRendererFixer()
        {

        }

    }
}
