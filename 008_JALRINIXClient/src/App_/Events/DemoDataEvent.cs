/*
 * Declares a Prism event whose payload holds one integer Szenario, set through the constructor and
 * still settable afterwards.
 */
using Prism.Events;

namespace JALRINIX.Client.App_.Events
{
    public class DemoDataEvent : PubSubEvent<DemoDataEventArgs>
    {
    }


    public class DemoDataEventArgs
    {

        public DemoDataEventArgs(int szenario)
        {
            Szenario = szenario;
        }

        public int Szenario { get; set; }

    }

}
