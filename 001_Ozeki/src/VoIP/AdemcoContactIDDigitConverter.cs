/*
 * Converts between text characters, Ademco Contact ID DTMF values and DtmfNamedEvents values.
 * FromString and ToDigitString translate a character to the enum and back. MapToDTMF and
 * MapFromDTMF mirror each other: they handle zero and the non-numeric digits case by case and cast
 * every other value through its number.
 */
using Ozeki.VoIP;

namespace Ozeki.VoIP;

public static class AdemcoContactIDDigitConverter
{
    public static AdemcoContactID_DTMF FromString(string signal)
    {
        // Matching is exact and case-sensitive. "*" and "B" both give DtmfStar_B, and "#" and "C"
        // both give DtmfHashMark_C. Any other input, such as "b", "A", an empty string or null,
        // falls to the default and yields Dtmf0, so an unknown character cannot be told apart from
        // a real zero.
        switch (signal)
        {
            case "0": return AdemcoContactID_DTMF.Dtmf0;
            case "1": return AdemcoContactID_DTMF.Dtmf1;
            case "2": return AdemcoContactID_DTMF.Dtmf2;
            case "3": return AdemcoContactID_DTMF.Dtmf3;
            case "4": return AdemcoContactID_DTMF.Dtmf4;
            case "5": return AdemcoContactID_DTMF.Dtmf5;
            case "6": return AdemcoContactID_DTMF.Dtmf6;
            case "7": return AdemcoContactID_DTMF.Dtmf7;
            case "8": return AdemcoContactID_DTMF.Dtmf8;
            case "9": return AdemcoContactID_DTMF.Dtmf9;
            case "*": return AdemcoContactID_DTMF.DtmfStar_B;
            case "B": return AdemcoContactID_DTMF.DtmfStar_B;
            case "#": return AdemcoContactID_DTMF.DtmfHashMark_C;
            case "C": return AdemcoContactID_DTMF.DtmfHashMark_C;
            case "D": return AdemcoContactID_DTMF.DtmfD;
            case "E": return AdemcoContactID_DTMF.DtmfE;
            case "F": return AdemcoContactID_DTMF.DtmfF;
            default: return AdemcoContactID_DTMF.Dtmf0;
        }
    }

    public static string ToDigitString(AdemcoContactID_DTMF dtmf)
    {
        // Star and hash come back as "B" and "C", so FromString("*") followed by ToDigitString
        // gives "B", not "*". A value outside the listed cases gives an empty string.
        switch (dtmf)
        {
            case AdemcoContactID_DTMF.Dtmf0: return "0";
            case AdemcoContactID_DTMF.Dtmf1: return "1";
            case AdemcoContactID_DTMF.Dtmf2: return "2";
            case AdemcoContactID_DTMF.Dtmf3: return "3";
            case AdemcoContactID_DTMF.Dtmf4: return "4";
            case AdemcoContactID_DTMF.Dtmf5: return "5";
            case AdemcoContactID_DTMF.Dtmf6: return "6";
            case AdemcoContactID_DTMF.Dtmf7: return "7";
            case AdemcoContactID_DTMF.Dtmf8: return "8";
            case AdemcoContactID_DTMF.Dtmf9: return "9";
            case AdemcoContactID_DTMF.DtmfStar_B: return "B";
            case AdemcoContactID_DTMF.DtmfHashMark_C: return "C";
            case AdemcoContactID_DTMF.DtmfD: return "D";
            case AdemcoContactID_DTMF.DtmfE: return "E";
            case AdemcoContactID_DTMF.DtmfF: return "F";
            default: return string.Empty;
        }
    }

    public static DtmfNamedEvents MapToDTMF(AdemcoContactID_DTMF ademco)
    {
        // Zero and the letter digits need explicit cases because the letters shift: D, E and F
        // become A, B and C.
        if (ademco == AdemcoContactID_DTMF.Dtmf0)
        {
            return DtmfNamedEvents.Dtmf0;
        }

        if (ademco == AdemcoContactID_DTMF.DtmfStar_B)
        {
            return DtmfNamedEvents.DtmfStar;
        }

        if (ademco == AdemcoContactID_DTMF.DtmfHashMark_C)
        {
            return DtmfNamedEvents.DtmfHashMark;
        }

        if (ademco == AdemcoContactID_DTMF.DtmfD)
        {
            return DtmfNamedEvents.DtmfA;
        }

        if (ademco == AdemcoContactID_DTMF.DtmfE)
        {
            return DtmfNamedEvents.DtmfB;
        }

        if (ademco == AdemcoContactID_DTMF.DtmfF)
        {
            return DtmfNamedEvents.DtmfC;
        }

        // Digits 1 to 9 and any unlisted value are converted by a numeric cast, so the result
        // depends on both enums giving those values the same underlying numbers.
        return (DtmfNamedEvents)ademco;
    }

    public static AdemcoContactID_DTMF MapFromDTMF(DtmfNamedEvents dtmf)
    {
        if (dtmf == DtmfNamedEvents.Dtmf0)
        {
            return AdemcoContactID_DTMF.Dtmf0;
        }

        if (dtmf == DtmfNamedEvents.DtmfStar)
        {
            return AdemcoContactID_DTMF.DtmfStar_B;
        }

        if (dtmf == DtmfNamedEvents.DtmfHashMark)
        {
            return AdemcoContactID_DTMF.DtmfHashMark_C;
        }

        if (dtmf == DtmfNamedEvents.DtmfA)
        {
            return AdemcoContactID_DTMF.DtmfD;
        }

        if (dtmf == DtmfNamedEvents.DtmfB)
        {
            return AdemcoContactID_DTMF.DtmfE;
        }

        if (dtmf == DtmfNamedEvents.DtmfC)
        {
            return AdemcoContactID_DTMF.DtmfF;
        }

        // The explicit cases invert those in MapToDTMF, and every other value is cast by its
        // number under the same numeric-match rule.
        return (AdemcoContactID_DTMF)dtmf;
    }
}
