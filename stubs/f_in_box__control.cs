// Stand-in for the f_in_box__lib Flash player control (a renderer: no Flash player runs here, and
// it paints nothing). It holds the movie's path, and plays the movie's part for tests and tries:
// CallFromMovie sends a request to the form as the movie would, and MovieCalls records the
// requests the form sent into the movie.
using System.Collections.Generic;
using System.Windows.Forms;

namespace f_in_box__lib
{
    public delegate void OnFlashCallEventHandler(object sender, string request);

    public class f_in_box__control : Control
    {
        private string returnValue;

        public readonly List<string> MovieCalls = new List<string>();

        public event OnFlashCallEventHandler OnFlashCall;

        public string FlashProperty_Movie { get; set; }

        public void FlashMethod_SetReturnValue(string value)
        {
            returnValue = value;
        }

        // No movie runs to answer, so every call into it answers undefined.
        public string FlashMethod_CallFunction(string request)
        {
            MovieCalls.Add(request);
            return "<undefined/>";
        }

        public string CallFromMovie(string request)
        {
            returnValue = null;
            if (OnFlashCall != null)
                OnFlashCall(this, request);
            return returnValue;
        }
    }
}
