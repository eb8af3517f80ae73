/*
 * The "duration" parameter, storing the integer and its decimal text.
 */
namespace Ozeki.VoIP
{
    internal class RetryParam : GenericParam
    {
        public int Duration { get; private set; }

        public RetryParam(int d) : base("duration", d.ToString())
        {
            Duration = d;
        }
    }
}
