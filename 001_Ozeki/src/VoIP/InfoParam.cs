/*
 * The "purpose" parameter, keeping the InfoParamType value alongside its text token.
 */
namespace Ozeki.VoIP
{
    internal class InfoParam : GenericParam
    {
        public InfoParamType InfoParamValue { get; private set; }

        public string InfoParamToken => Value;

        public InfoParam(InfoParamType value, string infoParamToken) : base("purpose", infoParamToken)
        {
            InfoParamValue = value;
        }
    }
}
