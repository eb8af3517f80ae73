using System;
using System.Collections.Concurrent;
using System.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Macs;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Hold all cryptographic information for a given SRTP Session
    /// Each SRC in the session will have its own SRCSRTPContext
    /// associated with it.
    /// Currently only included functions from RFC 3711 that are being used
    /// </summary>
    class SRTPCryptoContext    
    {
        private const long REPLAY_WINDOW_SIZE = 64;//size of the replay protection sliding window

        bool seqNumSet;
        long keyDerivationRate;
        long replayWindow;

        byte[] masterKey;
        byte[] masterSalt;
        byte[] encKey;
        byte[] authKey;
        byte[] saltKey;
        private readonly byte[] ivStore = new byte[16];
        private readonly byte[] rbStore = new byte[4];
        private readonly byte[] tagStore;
        private readonly byte[] tempStore = new byte[100];
        private readonly SRTPCipherCTR cipherCtr = new SRTPCipherCTR(); //generate the keystream and do the xor between data and keystream
        
        SRTPPolicy policy;

        /// <summary>
        /// Gets the synchronization source of packets
        /// </summary>
        public long Ssrc{get; set;}

        /// <summary>
        /// Gets or sets the master key identifier
        /// </summary>
        public byte[] Mki{get; set;}

        /// <summary>
        /// Gets or sets the Roll Over Counter
        /// </summary>
        public int Roc { get; set; }

        /// <summary>
        /// Gets or sets guessed Roll Over Counter
        /// </summary>
        int guessedRoc { get; set; }

        /// <summary>
        /// Gets or sets session sequence number
        /// </summary>
        public int seqNum{ get; set; } //ushort

        IMac mac;
        
        IBlockCipher cipher;

        /// <summary>
        /// Creates a new SRTPCryptoContext
        /// </summary>
        /// <param name="ssrcIn">sync source</param>
        /// <param name="rocIn">roll over counter</param>
        /// <param name="kdr">key derivation rate</param>
        /// <param name="masterK">master key</param>
        /// <param name="masterS">master salt</param>
        /// <param name="policyIn">SRTP policy</param>
        public SRTPCryptoContext(long ssrcIn, int rocIn, long kdr, byte[] masterK, byte[] masterS, SRTPPolicy policyIn)
        {
            Ssrc = ssrcIn;
            Mki = null;
            Roc = rocIn;
            guessedRoc = 0;
            seqNum = 0;
            keyDerivationRate = kdr;
            seqNumSet = false;


            policy = policyIn;

            masterKey = new byte[policy.EncKeyLength];
            Array.Copy(masterK, 0, masterKey, 0, policy.EncKeyLength);
            masterSalt = new byte[policy.SaltKeyLength];
            Array.Copy(masterS, 0, masterSalt, 0, policy.SaltKeyLength);

            mac = new Org.BouncyCastle.Crypto.Macs.HMac(new Org.BouncyCastle.Crypto.Digests.Sha1Digest());

            switch (policy.EncryptionAlgorithm)
            {
                case Common.SRTPEncryptAlogirthm.NullEncryption:
                    encKey = null;
                    saltKey = null;
                    break;

                case Common.SRTPEncryptAlogirthm.Aes_CM:
                    cipher = new AesFastEngine();
                    encKey = new byte[policy.EncKeyLength];
                    saltKey = new byte[policy.SaltKeyLength];
                    break;
                default:
                    break;
            }

            switch (policy.AuthenticationType)
            {
                case Common.SRTPAuthentication.Null_Authentication:
                    authKey = null;
                    tagStore = null;
                    break;

                case Common.SRTPAuthentication.HMAC_SHA1_Authentication:
                    mac = new Org.BouncyCastle.Crypto.Macs.HMac(new Org.BouncyCastle.Crypto.Digests.Sha1Digest());
                    authKey = new byte[policy.AuthKeyLength];
                    tagStore = new byte[mac.GetMacSize()];
                    break;
                default:
                    tagStore = null;
                    break;
            }
        }

        long guessIndex(int seqNo)
        {
            if(seqNum < 0x8000)//seqNum short
            {
                if(seqNo - seqNum > 0x8000)//seqNo short
                {
                    guessedRoc = Roc - 1;
                }
                else
                {
                    guessedRoc = Roc;
                }
            }
            else
            {
                if(seqNum - 0x8000 > seqNo)
                {
                    guessedRoc = Roc + 1;
                }
                else
                {
                    guessedRoc = Roc;
                }
            }

            return ((long)guessedRoc << 16) | (seqNo & 0xFFFF);
        }

        public void DeriveSrtpKeys(long index)
        {
            // compute the session encryption key

            long label = 0;
            ComputeIv(label, index);
            KeyParameter encryptionKey = new KeyParameter(masterKey);

            cipher.Init(true, encryptionKey);
            cipherCtr.getCipherStream(cipher, encKey, policy.EncKeyLength, ivStore);

            if(authKey != null)
            {
                // compute the session authentication key

                label = 0x01;
                ComputeIv(label, index);
                cipherCtr.getCipherStream(cipher, authKey, policy.AuthKeyLength, ivStore);

                // compute the session authentication key

                if (policy.AuthenticationType == Common.SRTPAuthentication.HMAC_SHA1_Authentication) 
                {
                    KeyParameter key = new KeyParameter(authKey);
                    mac.Init(key);
                }
            }
            // compute the session salt
            label = 0x02;
            ComputeIv(label, index);
            cipherCtr.getCipherStream(cipher, saltKey, policy.SaltKeyLength, ivStore);

            // As quoted:
            // " Note, however, that certain other algorithms will require that   implementations
            // invoke a "raw" block-cipher algorithm.  This means that they use a block-cipher
            // primitive with an explicit modification of the underlying cryptographic state
            // between each call to the block cipher.  "

            // So for the default SRTPCipher (AES128CounterCipher) we need to re init with the session encryption key
            encryptionKey = new KeyParameter(encKey);
            cipher.Init(true, encryptionKey);
        }

        /// <summary>
        /// Compute the initialization vector, used later by encryption algorithms, based on the label, the packet index
        /// </summary>
        /// <param name="label"></param>
        /// <param name="index"></param>
        private void ComputeIv(long label, long index)
        {
            long key_id;
            if (keyDerivationRate == 0)
                key_id = label << 48;
            else
                key_id = (label << 48) | (index / keyDerivationRate);

            //set initialization vector till 14 byte name bitwise
            for (int i = 0; i < 7; i++)
                ivStore[i] = masterSalt[i];

            for (int i = 7; i < 14; i++)
                ivStore[i] = (byte)((0xFF & (key_id >> (8 * (13 - i)))) ^ masterSalt[i]);

            //set the last 2 bytes to 0
            ivStore[14] = ivStore[15] = 0;
        }

        public void TransformPacket(RTPPacket pkt)
        {
            //encrypt the packet using aes
            if (policy.EncryptionAlgorithm == Common.SRTPEncryptAlogirthm.Aes_CM)
            {
                ProcessPacketAESCM(pkt);
            }

            if (policy.AuthenticationType != Common.SRTPAuthentication.Null_Authentication)
            {
                authenticatePacketHMCSHA1(pkt, Roc);
                byte[] payloadWithTag = new byte[pkt.PayloadLength + policy.AuthTagLength];
                System.Buffer.BlockCopy(pkt.Payload, 0, payloadWithTag, 0, pkt.Payload.Length);
                System.Buffer.BlockCopy(tagStore, 0, payloadWithTag, Convert.ToInt32(pkt.PayloadLength), Convert.ToInt32(policy.AuthTagLength));
                pkt.SetPayload(payloadWithTag, payloadWithTag.Length);
            }

            if (pkt.SequenceNumber == 65535)
                this.Roc++;
        }

        public bool ReverseTransformPacket(RTPPacket pkt)
        {
            int seqNo = Convert.ToInt32(pkt.SequenceNumber);

            if (!seqNumSet)
            {
                seqNumSet = true;
                seqNum = seqNo;
            }

            long guessedIndex = guessIndex(seqNo);
            if(!checkReplay(seqNo, guessedIndex))
            {
                return false;
            }

            if (policy.AuthenticationType != Common.SRTPAuthentication.Null_Authentication)
            {
                int tagLength = policy.AuthTagLength;
                long payloadLengthWithoutTag = pkt.PayloadLength - tagLength;
                if (payloadLengthWithoutTag < 0 || pkt.Payload == null || pkt.PayloadLength > pkt.Payload.Length)
                {
                    return false;
                }

                //copy the auth tag into a temp storage
                Array.Copy(pkt.Payload, payloadLengthWithoutTag, tempStore, 0, tagLength);

                //set packet length to length without the length of authentication tag
                byte[] buffer = new byte[payloadLengthWithoutTag];
                Array.Copy(pkt.Payload, 0, buffer, 0, payloadLengthWithoutTag);
                pkt.SetPayload(buffer, Convert.ToInt32(payloadLengthWithoutTag));

                //compare hmac tag with the one received
                authenticatePacketHMCSHA1(pkt, guessedRoc);

                for (int i = 0; i < tagLength; i++)
                {
                    if ((tempStore[i] & 0xFF) != (tagStore[i] & 0xFF))
                    {
                        return false;
                    }
                }
            }

            //decrypt the packet using aes
            if (policy.EncryptionAlgorithm == Common.SRTPEncryptAlogirthm.Aes_CM)
            {
                ProcessPacketAESCM(pkt, guessedRoc);
            }

            //all is fine, update with new sequence number
            update(seqNo, guessedIndex);

            return true;
        }

        private bool checkReplay(int seqNo, long guessedIndex)
        {
            long localSeqNum = ((long)Roc << 16) | (seqNum);
            long delta = guessedIndex - localSeqNum;

            //check if its a new packet, then its sure its ok to process
            if(delta > 0)
            {
                return true;
            }
            else
            {
                //packet not a new one check if its too old (according to replay window)
                if(-delta > REPLAY_WINDOW_SIZE)
                {
                    return false;
                }
                else
                {
                    //packet is withing window, so check if it has already been received (replayed)
                    if((replayWindow >> (int)-delta & 1) != 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void update(int seqNo, long guessedIndex) 
        {
            long localSeqNum = ((long)Roc << 16) | (seqNum);
            long delta = guessedIndex - localSeqNum;
                if (delta > 0) { // Sliding window to right, add delta and 1             
                    replayWindow = replayWindow << (int)delta;              
                    replayWindow |= 1;            
                } else { // Delte is 0 or negative, add bitmask for seqnum      
                    replayWindow |= 1L << (int)-delta;            
                }      
                if (delta > 0) {
                    seqNum = seqNo & 0xffff;     
                }

                if (guessedRoc > Roc) {            
                    Roc = guessedRoc;
                    seqNum = seqNo & 0xffff;
                }
            }

        public void ProcessPacketAESCM(RTPPacket pkt)
        {
            ProcessPacketAESCM(pkt, Roc);
        }

        private void ProcessPacketAESCM(RTPPacket pkt, int rocIn)
        {
            long ssrc = pkt.SSRCIdentifier;
            int seqeunceNo = pkt.SequenceNumber;
            long roc = ((long)rocIn << 16) | seqeunceNo;

            //set the ssrc value in initialization vector from the packet
            ivStore[0] = saltKey[0];
            ivStore[1] = saltKey[1];
            ivStore[2] = saltKey[2];
            ivStore[3] = saltKey[3];

            for (int i = 4; i < 8; i++)
            {
                ivStore[i] = (byte)((0xFF & ((ssrc >> ((7 - i) * 8)))) ^ saltKey[i]);
            }

            //set the value for sequence number and ROC in IV bitwise XOR with salt, for encrypting payload
            for (int i = 8; i < 14; i++)
                ivStore[i] = (byte)((((byte)(0xFF & (roc) >> ((13 - i) * 8)))) ^ saltKey[i]);

            //set the last 2 bytes to 0
            ivStore[14] = ivStore[15] = 0;

            int payloadLength = Convert.ToInt32(pkt.PayloadLength);

            cipherCtr.process(cipher, pkt.Payload, 0, payloadLength, ivStore);
        }

        private void authenticatePacketHMCSHA1(RTPPacket pkt, int rocIn) 
        {
            byte[] bytes = pkt.Bytes;
            mac.BlockUpdate(bytes, 0, Convert.ToInt32(bytes.Length));

            // ROC hexadecimal array
            rbStore[0] = (byte)(rocIn >> 24);
            rbStore[1] = (byte)(rocIn >> 16);
            rbStore[2] = (byte)(rocIn >> 8);
            rbStore[3] = (byte)(rocIn >> 0);

            mac.BlockUpdate(rbStore, 0, rbStore.Length);

            mac.DoFinal(tagStore, 0);
        }
    }
}
