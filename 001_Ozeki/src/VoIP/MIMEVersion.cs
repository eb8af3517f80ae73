using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// "MIME-Version" HCOLON 1*DIGIT &quot;.&quot; 1*DIGIT<br />
    /// Oracle documentatiojabol atszedett! "There are no uses of the MIME-Version header field in SIP."(old ref)
    /// </summary>
    internal sealed class MIMEVersion : Header, ISIPCloneable<MIMEVersion>
    {
        /// <summary>
        /// 
        /// </summary>
        public int Version { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public int SubVersion { get; private set; }

        /// <summary>
        /// 
        /// </summary>
        public string VersionString
        {
            // Version 1 and sub-version 0 give "1.0".
            get { return Version.ToString() + "." + SubVersion.ToString(); }
        }

        #region Constructor

        /// <summary>
        /// 
        /// </summary>
        /// <param name="v"></param>
        /// <param name="sv"></param>
        public MIMEVersion(int v, int sv)
        {
            // No check that the parts are non-negative; a negative part prints a minus sign.
            Version = v;
            SubVersion = sv;
        }

        /// <summary>
        /// 
        /// </summary>
        public override HeaderType HeaderType
        {
            get { return HeaderType.MIMEVersion; }
        }

        #endregion

        #region ISIPMessagePart Members

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public override string SIPStringPart()
        {
            // No space after the colon, unlike most other headers here.
            return "MIME-Version:" + Version.ToString() + "." + SubVersion.ToString();
        }

        /// <summary>
        /// Rekurziv másoló.
        /// </summary>
        /// <returns></returns>
        public MIMEVersion SIPClone()
        {
            // Copies both parts by value.
            return new MIMEVersion(Version, SubVersion);
        }

        /// <summary>
        /// Ezt referencia típusként overrideoljuk.
        /// </summary>
        /// <returns></returns>
        public override Header Clone()
        {
            return SIPClone();
        }

        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            MIMEVersion m2 = obj as MIMEVersion;
            if (m2 == null)
            {
                return false;
            }

            // Both the major and minor parts must match.
            if (!Version.Equals(m2.Version))
            {
                return false;
            }

            if (!SubVersion.Equals(m2.SubVersion))
            {
                return false;
            }
            return true;
        }
    }
}
