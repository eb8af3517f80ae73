namespace Ozeki.VoIP
{
    /// <summary>
    /// Dial parameters of a call made straight to an IP address, without a registrar.
    /// </summary>
    public class DirectIPDialParameters : DialParameters
    {
        public DirectIPDialParameters(string dial)
            : base(dial)
        {
        }
    }
}
