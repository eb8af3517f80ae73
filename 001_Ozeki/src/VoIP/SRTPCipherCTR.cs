using System;
using Org.BouncyCastle.Crypto;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Generate the Counter Mode keystream and do the xor between data and keystream
    /// </summary>
    public class SRTPCipherCTR
    {
        const int BLKLEN = 16;
        const int MAX_BUFFER_LENGTH = 10 * 1024;

		private readonly byte[] cipherInBlock = new byte[16];
		private readonly byte[] tmpCipherBlock = new byte[16];
        private byte[] streamBuf = new byte[1024];

        /// <summary>
        /// Cipher should be initialized with a new key before
        /// calling this method.
        /// Each time process is called it is assumed to start with a 
        /// new counter IV
        /// </summary>
        public void process(IBlockCipher cipher, byte[] data, int off, int len, byte[] iv)        
        {
            if(off + len > data.Length)
                return;

            byte[] byteStream = null;

            if (len > streamBuf.Length)
            {
                //enlarge keystream buffer
                byteStream = new byte[len];
                if (byteStream.Length <= MAX_BUFFER_LENGTH) //make sure that the buffer does not get too big (should not happen)
                    streamBuf = byteStream; //store bigger buffer for future use
            }
            else
            {
                byteStream = streamBuf;
            }

            getCipherStream(cipher, byteStream, len, iv);

            for (int i = 0; i < len; i++)
                data[i + off] ^= byteStream[i];

        }

        public void getCipherStream(IBlockCipher aesCipher, byte[] outC, int length, byte[] iv)
        {
            /**
             * Note:  The keystream is gotten by encrypting successive
             * counter values.
             */
            Array.Copy(iv, 0, cipherInBlock, 0, 14); //use the 112 bit prefix of the iv as a nonce

            int outOffset = 0;
            int ctr = 0;

            while (length >= BLKLEN) //if there is more than 128 bit of data to be processed, then encrypt each 128 bit block separately
            {
                cipherInBlock[14] = (byte)((ctr & 0xff00) >> 8);
                cipherInBlock[15] = (byte)(ctr & 0x00ff);

                aesCipher.ProcessBlock(cipherInBlock, 0, outC, outOffset);

                ctr += 1;
                outOffset += BLKLEN;
                length -= BLKLEN;
            }
            if (length > 0)
            {
                cipherInBlock[14] = (byte)((ctr & 0xff00) >> 8);
                cipherInBlock[15] = (byte)(ctr & 0x00ff);

                aesCipher.ProcessBlock(cipherInBlock, 0, tmpCipherBlock, 0); //encrypt the remaining part
                Array.Copy(tmpCipherBlock, 0, outC, outOffset, length);
            }
        }
    }
}
