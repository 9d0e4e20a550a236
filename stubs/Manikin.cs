// Stand-in for the manikins themselves (a device, not rebuilt): the manikins in range, which tests
// and tries fill, each sending live events to the ManikinCommunicationWrapper it is connected to.
using System.Collections.Generic;

namespace ManikinCommunication
{
    public class Manikin
    {
        public static readonly List<Manikin> InRange = new List<Manikin>();

        public readonly ManikinInfo Info;
        internal ManikinCommunicationWrapper Wrapper;

        public Manikin(string type, string variant, string name)
        {
            Info = new ManikinInfo { manikinType = type, manikinVariant = variant, manikinUserDefinedName = name };
        }

        // The arguments follow the manikin's id, in the boxed types MainForm.UpdateManikinValues casts.
        public void Send(ManikinEvents manEvent, params object[] args)
        {
            if (Wrapper != null)
                Wrapper.Receive(this, manEvent, args);
        }
    }
}
