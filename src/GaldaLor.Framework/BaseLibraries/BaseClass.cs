/*
 * Gives each derived object a logger named after its runtime type, created on construction.
 */
using GaldaLor.Framework.Logger;

namespace GaldaLor.Framework.BaseLibraries
{
    public class BaseClass
    {
        public AppLogger logger { get; set; }

        public BaseClass()
        {
            logger = new AppLogger(this.GetType().ToString());
        }
    }
}
