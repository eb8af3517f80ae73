/*
 * Maps keypad keys to Contact ID digit values; 0 is sent as 10, and star, hash, D, E and F are 11
 * to 15.
 */
namespace Ozeki.VoIP
{
    public enum AdemcoContactID_DTMF
    {
        Dtmf0 = 10,
        Dtmf1 = 1,
        Dtmf2 = 2,
        Dtmf3 = 3,
        Dtmf4 = 4,
        Dtmf5 = 5,
        Dtmf6 = 6,
        Dtmf7 = 7,
        Dtmf8 = 8,
        Dtmf9 = 9,
        DtmfStar_B = 11,
        DtmfHashMark_C = 12,
        DtmfD = 13,
        DtmfE = 14,
        DtmfF = 15
    }
}
