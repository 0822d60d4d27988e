/*
 * Wraps one GSS session held by SecurityHelper. The constructor opens the session from a server
 * name and a user name. ProcessToken passes tokens through the session, and Dispose closes it. The
 * same opaque session object is passed back on every call, so ProcessToken only works between a
 * successful constructor and Dispose. Each SecurityHelper call catches InvalidOperationException
 * and hands it to ThrowWithStatusText, which turns the major and minor status numbers found in the
 * exception's Data into localized text. When there is text, it throws a GSS error built from it;
 * otherwise the original exception is rethrown unchanged.
 */
namespace ConnectionPooling {
    using System;

    using BriveNia.Common;

    using Strings = BriveNia.Common.CommonStrings;

    /// <summary>
    /// Disposable so that the session opened in the constructor can be closed through
    /// SecurityHelper.CloseGssSession once the token exchange is finished.
    /// </summary>
    internal sealed class GssContext : IDisposable {
        /// <summary>
        /// Opaque session returned by SecurityHelper.CreateGssSession and handed back to every
        /// later SecurityHelper call. It stays null until that call returns, and Dispose skips
        /// closing while it is null.
        /// </summary>
        private object m_gssInstance;

        /// <summary>
        /// Routine-error numbers, compared with the value GetRoutineError extracts from a major
        /// status. GetMajorStatusText maps the values it has cases for to localized messages, and
        /// any other value produces empty text.
        /// </summary>
        private const int GSS_S_BAD_MECH = 1;
        private const int GSS_S_BAD_NAME = 2;
        private const int GSS_S_BAD_NAMETYPE = 3;
        private const int GSS_S_BAD_BINDINGS = 4;
        private const int GSS_S_BAD_STATUS = 5;
        private const int GSS_S_BAD_SIG = 6;
        private const int GSS_S_NO_CRED = 7;
        private const int GSS_S_NO_CONTEXT = 8;
        private const int GSS_S_DEFECTIVE_TOKEN = 9;
        private const int GSS_S_DEFECTIVE_CREDENTIAL = 10;
        private const int GSS_S_CREDENTIALS_EXPIRED = 11;
        private const int GSS_S_CONTEXT_EXPIRED = 12;
        private const int GSS_S_FAILURE = 13;
        private const int GSS_S_BAD_QOP = 14;
        private const int GSS_S_UNAUTHORIZED = 15;
        /// <summary>
        /// Besides naming a routine error, this constant (16) is also the shift count in
        /// GetRoutineError, so changing its value would change how every major status is decoded.
        /// </summary>
        private const int GSS_S_UNAVAILABLE = 16;
        private const int GSS_S_DUPLICATE_ELEMENT = 17;
        private const int GSS_S_NAME_NOT_MN = 18;

        /// <summary>
        /// serverName and userName go unchanged to SecurityHelper.CreateGssSession; nothing here
        /// validates them.
        /// </summary>
        internal GssContext(string serverName, string userName) {
            try {
                // If this call throws, the field keeps its null value and the translated or
                // original exception leaves the constructor.
                this.m_gssInstance = SecurityHelper.CreateGssSession(serverName, userName);
            } catch (InvalidOperationException ex) {
                // If the exception carries a status that maps to text, ThrowWithStatusText throws
                // a new GSS error and the rethrow below is never reached.
                ThrowWithStatusText(ex);
                // Reached only when neither status produced text; a bare throw rethrows the
                // original exception with its stack trace intact.
                throw;
            }
        }

        /// <summary>
        /// One step of the token exchange: the given token and the stored session go to
        /// SecurityHelper.GetGssSecurityToken, and its byte array is returned as is.
        /// </summary>
        internal byte[] ProcessToken(byte[] token) {
            try {
                // The session must still be open here; after Dispose the stored object has already
                // been passed to CloseGssSession.
                return SecurityHelper.GetGssSecurityToken(this.m_gssInstance, token);
            } catch (InvalidOperationException ex) {
                // Same translation as in the constructor: a recognized status becomes a GSS error,
                // and otherwise the original exception is rethrown on the next line.
                ThrowWithStatusText(ex);
                throw;
            }
        }

        #region IDisposable Pattern Implementation

        /// <summary>
        /// Closes the session only if one was opened. A failure while closing is translated the
        /// same way as in the other calls, so Dispose itself can throw.
        /// </summary>
        public void Dispose() {
            if (this.m_gssInstance != null) {
                try {
                    // The stored session is passed to CloseGssSession.
                    SecurityHelper.CloseGssSession(this.m_gssInstance);
                } catch (InvalidOperationException ex) {
                    ThrowWithStatusText(ex);
                    // Rethrows the original exception when neither status number gave any text.
                    throw;
                }
            }
        }

        #endregion IDisposable Pattern Implementation

        /// <summary>
        /// Takes bits 16 through 23 of the major status. For example, 0x00070000 masks to 0x70000
        /// and shifts right by 16 to 7, which matches GSS_S_NO_CRED. Bits outside that byte are
        /// ignored, so 0x00070001 also gives 7.
        /// </summary>
        private static int GetRoutineError(uint status) {
            // The uint is cast to int before masking. Because the mask keeps only bits 16 to 23,
            // the sign bit is dropped and the result is always between 0 and 255.
            return ((int)status & 0xff0000) >> GSS_S_UNAVAILABLE;
        }

        /// <summary>
        /// Reads the status codes from the exception's Data under the "BriveNia.GssMajorStatus" and
        /// "BriveNia.GssMinorStatus" keys; both must be boxed uint, or the casts throw
        /// InvalidCastException.
        /// </summary>
        private static void ThrowWithStatusText(InvalidOperationException ex) {
            // Both texts start empty, so a missing Data entry, or a status number with no matching
            // case, adds nothing to the final message.
            String majorText = string.Empty;
            // Data returns null for an absent key, which skips the lookup below.
            Object majorStatus = ex.Data["BriveNia.GssMajorStatus"];
            if (majorStatus != null) {
                // The status is unboxed and given to GetMajorStatusText, which looks only at its
                // routine-error byte.
                majorText = GetMajorStatusText((uint)majorStatus);
            }

            // The minor status is decoded independently of the major one, so either may give text
            // while the other stays empty.
            String minorText = string.Empty;
            Object minorStatus = ex.Data["BriveNia.GssMinorStatus"];
            if (minorStatus != null) {
                // The full minor value is used; GetMinorStatusText does its own offset arithmetic.
                minorText = GetMinorStatusText((uint)minorStatus);
            }

            // The GSS error is thrown as soon as either lookup produced text. When both are empty,
            // the method returns normally and the caller's bare throw rethrows the original
            // exception.
            if (majorText != string.Empty || minorText != string.Empty) {
                // The message joins the two texts with one space, so major text alone ends with a
                // trailing space. The original exception is passed as the second argument to the
                // factory.
                throw ExceptionFactory.CreateGssError(majorText + " " + minorText, ex);
            }
        }

        /// <summary>
        /// Maps the routine-error byte of a major status to a localized message. A value of 0, or
        /// any value without a case, yields an empty string, which ThrowWithStatusText treats as no
        /// text.
        /// </summary>
        private static String GetMajorStatusText(uint status) {
            // The empty default is returned when no case matches.
            String text = string.Empty;

            // The switch is on the extracted byte rather than the full status, so bits outside 16
            // to 23 never affect which message is chosen.
            switch (GetRoutineError(status)) {
            case GSS_S_BAD_MECH:
                text = Strings.UtGssBadMech();
                break;
            case GSS_S_BAD_NAME:
                text = Strings.UtGssBadName();
                break;
            case GSS_S_BAD_NAMETYPE:
                text = Strings.UtGssBadNametype();
                break;
            case GSS_S_BAD_BINDINGS:
                text = Strings.UtGssBadBindings();
                break;
            case GSS_S_BAD_STATUS:
                text = Strings.UtGssBadStatus();
                break;
            case GSS_S_BAD_SIG:
                text = Strings.UtGssBadSig();
                break;
            case GSS_S_NO_CRED:
                text = Strings.UtGssNoCred();
                break;
            case GSS_S_NO_CONTEXT:
                text = Strings.UtGssNoContext();
                break;
            case GSS_S_DEFECTIVE_TOKEN:
                text = Strings.UtGssDefectiveToken();
                break;
            case GSS_S_DEFECTIVE_CREDENTIAL:
                text = Strings.UtGssDefectiveCredential();
                break;
            case GSS_S_CREDENTIALS_EXPIRED:
                text = Strings.UtGssCredentialsExpired();
                break;
            case GSS_S_CONTEXT_EXPIRED:
                text = Strings.UtGssContextExpired();
                break;
            case GSS_S_BAD_QOP:
                text = Strings.UtGssBadQop();
                break;
            case GSS_S_UNAUTHORIZED:
                text = Strings.UtGssUnauthorized();
                break;
            case GSS_S_UNAVAILABLE:
                text = Strings.UtGssUnavailable();
                break;
            case GSS_S_DUPLICATE_ELEMENT:
                text = Strings.UtGssDuplicateElement();
                break;
            case GSS_S_NAME_NOT_MN:
                text = Strings.UtGssNameNotMn();
                break;
            }

            // Empty unless one case assigned a message.
            return text;
        }

        /// <summary>
        /// Maps a minor status to a localized message by its offset from a fixed base; any offset
        /// without a case gives an empty string.
        /// </summary>
        private static String GetMinorStatusText(uint status) {
            // In the default unchecked context this subtraction wraps: 0x96c73a05 gives code 5,
            // while a status below the base wraps to a value above four billion that matches no
            // case.
            uint code = status - 0x96c73a00;
            // Stays empty for any code not listed below.
            String text = string.Empty;

            // The cases form runs, and the gaps between them, such as 27 to 30 and 62 to 127, fall
            // through with empty text.
            switch (code) {
            // Codes 1 through 26 select the GssKrb5kdcErr messages in order.
            case 1:
                text = Strings.GssKrb5kdcErrNameExp();
                break;
            case 2:
                text = Strings.GssKrb5kdcErrServiceExp();
                break;
            case 3:
                text = Strings.GssKrb5kdcErrBadPvno();
                break;
            case 4:
                text = Strings.GssKrb5kdcErrCOldMastKvno();
                break;
            case 5:
                text = Strings.GssKrb5kdcErrSOldMastKvno();
                break;
            case 6:
                text = Strings.GssKrb5kdcErrCPrincipalUnknown();
                break;
            case 7:
                text = Strings.GssKrb5kdcErrSPrincipalUnknown();
                break;
            case 8:
                text = Strings.GssKrb5kdcErrPrincipalNotUnique();
                break;
            case 9:
                text = Strings.GssKrb5kdcErrNullKey();
                break;
            case 10:
                text = Strings.GssKrb5kdcErrCannotPostdate();
                break;
            case 11:
                text = Strings.GssKrb5kdcErrNeverValid();
                break;
            case 12:
                text = Strings.GssKrb5kdcErrPolicy();
                break;
            case 13:
                text = Strings.GssKrb5kdcErrBadoption();
                break;
            case 14:
                text = Strings.GssKrb5kdcErrEtypeNosupp();
                break;
            case 15:
                text = Strings.GssKrb5kdcErrSumtypeNosupp();
                break;
            case 16:
                text = Strings.GssKrb5kdcErrPadataTypeNosupp();
                break;
            case 17:
                text = Strings.GssKrb5kdcErrTrtypeNosupp();
                break;
            case 18:
                text = Strings.GssKrb5kdcErrClientRevoked();
                break;
            case 19:
                text = Strings.GssKrb5kdcErrServiceRevoked();
                break;
            case 20:
                text = Strings.GssKrb5kdcErrTgtRevoked();
                break;
            case 21:
                text = Strings.GssKrb5kdcErrClientNotyet();
                break;
            case 22:
                text = Strings.GssKrb5kdcErrServiceNotyet();
                break;
            case 23:
                text = Strings.GssKrb5kdcErrKeyExp();
                break;
            case 24:
                text = Strings.GssKrb5kdcErrPreauthFailed();
                break;
            case 25:
                text = Strings.GssKrb5kdcErrPreauthRequired();
                break;
            case 26:
                text = Strings.GssKrb5kdcErrServerNomatch();
                break;
            // Codes 31 through 51 select the GssKrb5krbAp messages. Codes 52, 60 and 61 select
            // GssKrb5krbErr messages, and 53 to 59 have no case.
            case 31:
                text = Strings.GssKrb5krbApErrBadIntegrity();
                break;
            case 32:
                text = Strings.GssKrb5krbApErrTktExpired();
                break;
            case 33:
                text = Strings.GssKrb5krbApErrTktNyv();
                break;
            case 34:
                text = Strings.GssKrb5krbApErrRepeat();
                break;
            case 35:
                text = Strings.GssKrb5krbApErrNotUs();
                break;
            case 36:
                text = Strings.GssKrb5krbApErrBadmatch();
                break;
            case 37:
                text = Strings.GssKrb5krbApErrSkew();
                break;
            case 38:
                text = Strings.GssKrb5krbApErrBadaddr();
                break;
            case 39:
                text = Strings.GssKrb5krbApErrBadversion();
                break;
            case 40:
                text = Strings.GssKrb5krbApErrMsgType();
                break;
            case 41:
                text = Strings.GssKrb5krbApErrModified();
                break;
            case 42:
                text = Strings.GssKrb5krbApErrBadorder();
                break;
            case 43:
                text = Strings.GssKrb5krbApErrIllCrTkt();
                break;
            case 44:
                text = Strings.GssKrb5krbApErrBadkeyver();
                break;
            case 45:
                text = Strings.GssKrb5krbApErrNokey();
                break;
            case 46:
                text = Strings.GssKrb5krbApErrMutFail();
                break;
            case 47:
                text = Strings.GssKrb5krbApErrBaddirection();
                break;
            case 48:
                text = Strings.GssKrb5krbApErrMethod();
                break;
            case 49:
                text = Strings.GssKrb5krbApErrBadseq();
                break;
            case 50:
                text = Strings.GssKrb5krbApErrInappCksum();
                break;
            case 51:
                text = Strings.GssKrb5krbApPathNotAccepted();
                break;
            case 52:
                text = Strings.GssKrb5krbErrResponseTooBig();
                break;
            case 60:
                text = Strings.GssKrb5krbErrGeneric();
                break;
            case 61:
                text = Strings.GssKrb5krbErrFieldToolong();
                break;
            // From 128 the codes run without gaps up to 239, the highest code handled; anything
            // above it yields empty text.
            case 128:
                text = Strings.GssKrb5ErrRcsid();
                break;
            case 129:
                text = Strings.GssKrb5LibosBadlockflag();
                break;
            case 130:
                text = Strings.GssKrb5LibosCantreadpwd();
                break;
            case 131:
                text = Strings.GssKrb5LibosBadpwdmatch();
                break;
            case 132:
                text = Strings.GssKrb5LibosPwdintr();
                break;
            case 133:
                text = Strings.GssKrb5ParseIllchar();
                break;
            case 134:
                text = Strings.GssKrb5ParseMalformed();
                break;
            case 135:
                text = Strings.GssKrb5ConfigCantopen();
                break;
            case 136:
                text = Strings.GssKrb5ConfigBadformat();
                break;
            case 137:
                text = Strings.GssKrb5ConfigNotenufspace();
                break;
            case 138:
                text = Strings.GssKrb5Badmsgtype();
                break;
            case 139:
                text = Strings.GssKrb5CcBadname();
                break;
            case 140:
                text = Strings.GssKrb5CcUnknownType();
                break;
            case 141:
                text = Strings.GssKrb5CcNotfound();
                break;
            case 142:
                text = Strings.GssKrb5CcEnd();
                break;
            case 143:
                text = Strings.GssKrb5NoTktSupplied();
                break;
            case 144:
                text = Strings.GssKrb5krbApWrongPrinc();
                break;
            case 145:
                text = Strings.GssKrb5krbApErrTktInvalid();
                break;
            case 146:
                text = Strings.GssKrb5PrincNomatch();
                break;
            case 147:
                text = Strings.GssKrb5KdcrepModified();
                break;
            case 148:
                text = Strings.GssKrb5KdcrepSkew();
                break;
            case 149:
                text = Strings.GssKrb5InTktRealmMismatch();
                break;
            case 150:
                text = Strings.GssKrb5ProgEtypeNosupp();
                break;
            case 151:
                text = Strings.GssKrb5ProgKeytypeNosupp();
                break;
            case 152:
                text = Strings.GssKrb5WrongEtype();
                break;
            case 153:
                text = Strings.GssKrb5ProgSumtypeNosupp();
                break;
            case 154:
                text = Strings.GssKrb5RealmUnknown();
                break;
            case 155:
                text = Strings.GssKrb5ServiceUnknown();
                break;
            case 156:
                text = Strings.GssKrb5KdcUnreach();
                break;
            case 157:
                text = Strings.GssKrb5NoLocalname();
                break;
            case 158:
                text = Strings.GssKrb5MutualFailed();
                break;
            case 159:
                text = Strings.GssKrb5RcTypeExists();
                break;
            case 160:
                text = Strings.GssKrb5RcMalloc();
                break;
            case 161:
                text = Strings.GssKrb5RcTypeNotfound();
                break;
            case 162:
                text = Strings.GssKrb5RcUnknown();
                break;
            case 163:
                text = Strings.GssKrb5RcReplay();
                break;
            case 164:
                text = Strings.GssKrb5RcIo();
                break;
            case 165:
                text = Strings.GssKrb5RcNoio();
                break;
            case 166:
                text = Strings.GssKrb5RcParse();
                break;
            case 167:
                text = Strings.GssKrb5RcIoEof();
                break;
            case 168:
                text = Strings.GssKrb5RcIoMalloc();
                break;
            case 169:
                text = Strings.GssKrb5RcIoPerm();
                break;
            case 170:
                text = Strings.GssKrb5RcIoIo();
                break;
            case 171:
                text = Strings.GssKrb5RcIoUnknown();
                break;
            case 172:
                text = Strings.GssKrb5RcIoSpace();
                break;
            case 173:
                text = Strings.GssKrb5TransCantopen();
                break;
            case 174:
                text = Strings.GssKrb5TransBadformat();
                break;
            case 175:
                text = Strings.GssKrb5LnameCantopen();
                break;
            case 176:
                text = Strings.GssKrb5LnameNotrans();
                break;
            case 177:
                text = Strings.GssKrb5LnameBadformat();
                break;
            case 178:
                text = Strings.GssKrb5CryptoInternal();
                break;
            case 179:
                text = Strings.GssKrb5KtBadname();
                break;
            case 180:
                text = Strings.GssKrb5KtUnknownType();
                break;
            case 181:
                text = Strings.GssKrb5KtNotfound();
                break;
            case 182:
                text = Strings.GssKrb5KtEnd();
                break;
            case 183:
                text = Strings.GssKrb5KtNowrite();
                break;
            case 184:
                text = Strings.GssKrb5KtIoerr();
                break;
            case 185:
                text = Strings.GssKrb5NoTktInRlm();
                break;
            case 186:
                text = Strings.GssKrb5DesBadKeypar();
                break;
            case 187:
                text = Strings.GssKrb5DesWeakKey();
                break;
            case 188:
                text = Strings.GssKrb5BadEnctype();
                break;
            case 189:
                text = Strings.GssKrb5BadKeysize();
                break;
            case 190:
                text = Strings.GssKrb5BadMsize();
                break;
            case 191:
                text = Strings.GssKrb5CcTypeExists();
                break;
            case 192:
                text = Strings.GssKrb5KtTypeExists();
                break;
            case 193:
                text = Strings.GssKrb5CcIo();
                break;
            case 194:
                text = Strings.GssKrb5FccPerm();
                break;
            case 195:
                text = Strings.GssKrb5FccNofile();
                break;
            case 196:
                text = Strings.GssKrb5FccInternal();
                break;
            case 197:
                text = Strings.GssKrb5CcWrite();
                break;
            case 198:
                text = Strings.GssKrb5CcNomem();
                break;
            case 199:
                text = Strings.GssKrb5CcFormat();
                break;
            case 200:
                text = Strings.GssKrb5InvalidFlags();
                break;
            case 201:
                text = Strings.GssKrb5No2ndTkt();
                break;
            case 202:
                text = Strings.GssKrb5NocredsSupplied();
                break;
            case 203:
                text = Strings.GssKrb5SendauthBadauthvers();
                break;
            case 204:
                text = Strings.GssKrb5SendauthBadapplvers();
                break;
            case 205:
                text = Strings.GssKrb5SendauthBadresponse();
                break;
            case 206:
                text = Strings.GssKrb5SendauthRejected();
                break;
            case 207:
                text = Strings.GssKrb5PreauthBadType();
                break;
            case 208:
                text = Strings.GssKrb5PreauthNoKey();
                break;
            case 209:
                text = Strings.GssKrb5PreauthFailed();
                break;
            case 210:
                text = Strings.GssKrb5RcacheBadvno();
                break;
            case 211:
                text = Strings.GssKrb5CcacheBadvno();
                break;
            case 212:
                text = Strings.GssKrb5KeytabBadvno();
                break;
            case 213:
                text = Strings.GssKrb5ProgAtypeNosupp();
                break;
            case 214:
                text = Strings.GssKrb5RcRequired();
                break;
            case 215:
                text = Strings.GssKrb5ErrBadHostname();
                break;
            case 216:
                text = Strings.GssKrb5ErrHostRealmUnknown();
                break;
            case 217:
                text = Strings.GssKrb5SnameUnsuppNametype();
                break;
            case 218:
                text = Strings.GssKrb5krbApErrV4Reply();
                break;
            case 219:
                text = Strings.GssKrb5RealmCantResolve();
                break;
            case 220:
                text = Strings.GssKrb5TktNotForwardable();
                break;
            case 221:
                text = Strings.GssKrb5FwdBadPrincipal();
                break;
            case 222:
                text = Strings.GssKrb5GetInTktLoop();
                break;
            case 223:
                text = Strings.GssKrb5ConfigNodefrealm();
                break;
            case 224:
                text = Strings.GssKrb5SamUnsupported();
                break;
            case 225:
                text = Strings.GssKrb5KtNameToolong();
                break;
            case 226:
                text = Strings.GssKrb5KtKvnonotfound();
                break;
            case 227:
                text = Strings.GssKrb5ApplExpired();
                break;
            case 228:
                text = Strings.GssKrb5LibExpired();
                break;
            case 229:
                text = Strings.GssKrb5ChpwPwdnull();
                break;
            case 230:
                text = Strings.GssKrb5ChpwFail();
                break;
            case 231:
                text = Strings.GssKrb5KtFormat();
                break;
            case 232:
                text = Strings.GssKrb5NopermEtype();
                break;
            case 233:
                text = Strings.GssKrb5ConfigEtypeNosupp();
                break;
            case 234:
                text = Strings.GssKrb5ObsoleteFn();
                break;
            case 235:
                text = Strings.GssKrb5EaiFail();
                break;
            case 236:
                text = Strings.GssKrb5EaiNodata();
                break;
            case 237:
                text = Strings.GssKrb5EaiNoname();
                break;
            case 238:
                text = Strings.GssKrb5EaiService();
                break;
            case 239:
                text = Strings.GssKrb5ErrNumericRealm();
                break;
            }
            // Returns the empty string rather than null when nothing matched, so the string.Empty
            // comparison in ThrowWithStatusText works.
            return text;
        }
    }
}
