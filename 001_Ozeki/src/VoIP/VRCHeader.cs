/*
 * Declares an internal header type in the Ozeki.VoIP namespace with three int properties, TID,
 * Trun and S, which code outside the class can read but only members of the class can assign.
 */
namespace Ozeki.VoIP {
    //
    //   0                   1                   2                   3 
    //    0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 2 3 4 5 6 7 8 9 0 1 
    //   +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+ 
    //   |   RR    |P|V|   PLEN    |PEBIT|
    //   +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
    //   |      PSC      |PTYPE|PQUANT |   CPM   |    PSBI     |   TRB   |             DBQ       |REF|SRC|
    //   +-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+
    //
    
    class VRCHeader
    {
        public int TID { get; private set; }
        public int Trun { get; private set; }
        public int S { get; private set; }
    }

}
