namespace Ozeki.VoIP
{
    /// <summary>
    /// A keypad tone: the event code (DtmfNamedEvents: 0-9, 10 '*', 11 '#', 12-15 'A'-'D') and its
    /// length in milliseconds.
    /// </summary>
    public class DtmfSignal
    {
        public int Signal { get; private set; }

        public int Duration { get; private set; }

        public DtmfSignal(int signal, int duration)
        {
            Signal = signal;
            Duration = duration;
        }
    }
}
