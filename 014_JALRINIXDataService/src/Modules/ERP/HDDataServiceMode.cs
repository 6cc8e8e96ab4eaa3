/*
 * Defines four fixed mode instances that differ only by reference identity, plus an array AllModes
 * listing them; the private constructor keeps other code from creating further instances.
 */
using QUAVABEX.WCF.Config;

namespace JALRINIX.DataService.Modules.ERP
{
    internal class HDDataServiceMode : IDataServiceMode
    {
        public static readonly IDataServiceMode AIT1 = new HDDataServiceMode();
        public static readonly IDataServiceMode AIT2 = new HDDataServiceMode();
        public static readonly IDataServiceMode AVS = new HDDataServiceMode();
        public static readonly IDataServiceMode Apotronik = new HDDataServiceMode();

        public static IDataServiceMode[] AllModes = {AIT1, AIT2, AVS, Apotronik};

        private HDDataServiceMode()
        {
        }
    }
}
