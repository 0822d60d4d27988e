/*
 * Opens a connected, authenticated session to the data source service, then hands out
 * ServerConnection objects built on it. Login drives the sequence: SetupChannel creates the
 * protocol provider and message chain, unlocks the channel and authenticates, SendSessionInfo
 * queues session details, and a connect-property exchange fills in settings the user left unset.
 * Those properties are cached in dsAttributes_ after the first successful login, so later Login
 * calls skip the handshake and reuse them. Ssp() and Chain() only work after SetupChannel has run,
 * which fixes the order of the steps.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

using App.Resources;
using App.Core;
using ConnectionPooling;
using App.Connections;
using Connections;
using BriveNia.SuiteAnalyticsConnect;
using BriveNia.SuiteAnalyticsConnect.auth;

namespace App.Security
{
    internal class DataSourceSession : RequestBase
    {
        /// <summary>
        /// Chooses the transport from the SessionManager app setting: "Unmanaged" selects
        /// NativeSession, and any other value selects IiopSession.
        /// </summary>
        internal DataSourceSession(ConnectionStringBuilderBase ctxtAttr, OpenAccessSession session)
            : base(ReferenceKind.kSSP_REFNUM_CONNECT)
        {
            ctxtAttr_ = ctxtAttr;
            session_ = session;
            // SessionManager is static, so the setting is read once and shared by all later
            // instances. AppSettings returns null for a missing key, which leaves the field null,
            // so the next constructor reads it again.
            if (SessionManager == null)
            {
                try
                {
                    SessionManager = ConfigurationManager.AppSettings["SessionManager"];
                }
                catch
                {
                    // If reading the configuration throws, the managed transport is used and the
                    // fallback is cached for the process.
                    SessionManager = "Managed";
                }
            }
            if ("Unmanaged".Equals(SessionManager))
            {
                netSession_ = new NativeSession(ctxtAttr);
            }
            else
            {
                netSession_ = new IiopSession(ctxtAttr);
            }
        }

        internal ServerEncoding GetServerEncoding(string name)
        {
            return Ssp().ResolveEncoding(name);
        }

        /// <summary>
        /// Callers lock on the session object itself to serialize cancel requests.
        /// </summary>
        internal object GetCancelLock()
        {
            return this;
        }

        internal ConnectionBase GetNetSession()
        {
            return netSession_;
        }

        /// <summary>
        /// cancelMutex_ is created only in SetupChannel, so this returns false until the first
        /// Login and stays false if the transport has cancel disabled.
        /// </summary>
        internal bool IsCancelSupported()
        {
            return cancelMutex_ != null;
        }

        /// <summary>
        /// The channel setup and property exchange run only while the session is inactive. Every
        /// call still returns a new ServerConnection and may send the application ID hash and the
        /// OEM id parameter again.
        /// </summary>
        internal ServerConnection Login(bool asyncCapable, bool setEnv, ErrorsHandler errors, OpenAccessSession session)
        {
            ServerConnection  conn;

            if (!base.IsActive())
            {
                // Must come first, because it creates the provider and chain that every later
                // Ssp() and Chain() call uses.
                SetupChannel(GetNetSession(), errors, session);
                // Only queues codecs on the chain. They go out with the attribute request in the
                // send below.
                SendSessionInfo(errors);

                AttributeMap entityParams = BuildConnectProperties(ctxtAttr_);

                if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine("Loging in to DataSource.");
                }

                // Requests attribute 77 with value 1, in addition to the defaults added by
                // BuildConnectProperties.
                entityParams.AddInteger(1, 77);

                AttributeRequest attributeParam = new AttributeRequest(ServiceOperation.ENTITYFINDATTRIB_THISCONN, 0, null, entityParams);
                ArrayList attributeParams = new ArrayList();
                attributeParams.Add(attributeParam);

                MessageBase msg = Ssp().PrepareCommand(this, attributeParams);
                base.Chain().AddCodec(msg);
                base.Chain().send(GetNetSession(), errors);

                // The attributes are read back from the same request object after the send.
                dsAttributes_ = attributeParam.GetAttributes();

                ApplyConnectProperties(ctxtAttr_, dsAttributes_, session_);

                // Marks the handshake as done, so later Login calls reuse dsAttributes_.
                SetActive(true);
            }

            conn = new ServerConnection(this, ctxtAttr_, dsAttributes_, asyncCapable, errors, session_);

            // Reads the options from the session parameter, not from session_.
            if (!String.IsNullOrEmpty( ((ConnectionSettings)session.GetOptions()).ApplicationID))
            {
                SendApplicationIdHash(((ConnectionSettings)session.GetOptions()).ApplicationID, errors);
            }

            if (setEnv)
            {
                Dispatch(new ProtocolParameter[] { new ProtocolParameter(ConnectionPropertyId.kSSP_PID_OEMID, 0) }, GetNetSession(), errors);
            }
            if (TraceLog.EnableTrace > 0)
            {
                TraceLog.WriteLine("DataSource Loging in Complete.");
            }

            return conn;
        }


        /// <summary>
        /// Processing this request closes the underlying network session.
        /// </summary>
        internal override void Process(ErrorsHandler errors)
        {
            netSession_.Disconnect(true);
        }

        /// <summary>
        /// Sends only the SHA-1 digest of the application ID, encoded with the server encoding,
        /// never the ID itself.
        /// </summary>
        internal void SendApplicationIdHash(string value, ErrorsHandler errors)
        {
            byte[] hashAsByte = HashString(value, true);
            ProtocolParameter pidClosedId = new ProtocolParameter(ConnectionPropertyId.kSSP_PID_CLOSEDID, hashAsByte);

            ProtocolParameter[] nameValue = new ProtocolParameter[] { pidClosedId };

            Dispatch(nameValue, GetNetSession(), errors);
        }

        /// <summary>
        /// When useServerEncoding is true, the text is encoded by the protocol provider. Otherwise
        /// only the low byte of each char is kept, so 'A' (0x41) becomes 0x41 and any char above
        /// 0xFF loses its high byte.
        /// </summary>
        private byte[] HashString(string text, bool useServerEncoding)
        {
            byte[] source;

            if (useServerEncoding)
            {
                source = Ssp().EncodeString(text);
            }
            else
            {
                int l = text.Length;
                source = new byte[l];
                for (int i = 0; i < l; i++)
                {
                    source[i] = (byte)(text[i] & 0xFF);
                }
            }

            // SHA-1 yields 20 bytes, and SetupChannel copies exactly 20 bytes from this result.
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            return sha1.ComputeHash(source, 0, source.Length);
        }

        /// <summary>
        /// Produces 24 chars from the first 32 bytes of source. It skips every index where si % 4
        /// == 2 (2, 6, 10 … 30), which leaves 24 indices. The running Int16 key starts at 25 plus
        /// the char codes of text, so "AB" gives 25 + 65 + 66 = 156; overflow wraps in an unchecked
        /// context.
        /// </summary>
        private string DecodeBrandKey(string text, byte[] source)
        {
            char[] outBuf = new char[24];
            Int16 add = 25;
            int si, di;
            int ki = text.Length;
            for (si = 0; si < ki; si++)
            {
                char c = text[si];
                add += (Int16)(int)c;
            }
            si = 0;
            di = 0;
            // source must hold at least 32 bytes, or the index goes out of range.
            for (; si < 32; si++)
            {
                if ((si & 3) != 2)
                {
                    outBuf[di] = (char)(byte)(source[si] ^ add);
                    // After each output char, the key is multiplied by (17 ^ si). It then adds the
                    // char on odd indices and subtracts it on even ones, so every char depends on
                    // all earlier ones.
                    add *= (Int16)(17 ^ si);
                    if ((si & 1) != 0)
                    {
                        add += (Int16)outBuf[di];
                    }
                    else
                    {
                        add -= (Int16)outBuf[di];
                    }
                    di++;
                }
            }
            return new String(outBuf);
        }

        /// <summary>
        /// Unlock and capability query are queued together and sent in one round trip.
        /// Authentication follows on the same chain.
        /// </summary>
        private void SetupChannel(ConnectionBase session, ErrorsHandler errors, OpenAccessSession session_)
        {
            MessageBase msg;
            ProviderBase sspConn;

            sspConn = SspConnector.CreateProvider(session, session_);

            SetSsp(sspConn);

            // Cancel support depends on the transport at setup time. IsCancelSupported reflects
            // this choice.
            if (session.IsCancelEnabled())
            {
                cancelMutex_ = new Object();
            }

            SetChain(sspConn.CreateSspSession());

            // Identify broanded driver i.e. which service going to support.
            string BP = BrandedPrefixEyeCatcher.Substring(23);
            String BKEY;
            // BP is the two characters after the 23-character prefix of the eye-catcher. Only "OA"
            // skips the key decoding.
            if ("OA".Equals(BP))
            {
                BKEY = "(not important for now)";
                BKEY = "BRANDED_KEY_PLACEHOLDER";
            }
            else
            {
                BKEY = "OA" + BP + ".LIC";
                BKEY = DecodeBrandKey(BKEY, BrandedEncryptedPassword);
            }
            byte[] data = HashString(BP + BKEY, false);
            // The unlock payload is 22 bytes: the two BP chars, each truncated to a byte, followed
            // by the 20-byte SHA-1 digest.
            byte[] opUnlockData = new byte[22];
            opUnlockData[0] = (byte)BP[0];
            opUnlockData[1] = (byte)BP[1];

            for (int i = 0; i < 20; i++)
            {
                opUnlockData[i + 2] = data[i];
            }
            ProtocolParameter[] opUnlockArray = new ProtocolParameter[] { new ProtocolParameter(ConnectionPropertyId.kSSP_PID_OAIPUNLOCK, opUnlockData) };

            msg = sspConn.CreateProvideSetCall( opUnlockArray, this);
            base.Chain().AddCodec(msg);
            if (TraceLog.EnableTrace > 0)
            {
                TraceLog.WriteLine("Trying to Authenticate to service.");
            }

            // Asks the server for attribute 76, whose string values are read back below as the
            // supported authentication modes.
            AttributeMap interParam = new AttributeMap();
            interParam.AddInteger(1, 76);

            AttributeRequest attributeParam = new AttributeRequest(ServiceOperation.ENTITYFINDATTRIB_THISCONN, 0, null, interParam);
            ArrayList attributeParams = new ArrayList();
            attributeParams.Add(attributeParam);

            msg = sspConn.PrepareCommand(this, attributeParams);
            base.Chain().AddCodec(msg);
            //Serialize message to server
            base.Chain().send(session, errors);

            interParam = attributeParam.GetAttributes();
            
            String[] supportedModes = interParam.GetAllStrings(76);
            if (TraceLog.EnableTrace > 0)
            {
                TraceLog.WriteLine("Following Authentication Methods are supported by Service :");
                foreach (String mode in supportedModes)
                {
                    TraceLog.WriteLine(mode);
                }
            }
            // Attribute 276 is passed to every NegotiateToken call as the principal.
            String kerberosPrincipal = interParam.GetString(276);
            
            AuthenticateUser(errors, supportedModes, kerberosPrincipal);
            if (TraceLog.EnableTrace > 0)
            {
                TraceLog.WriteLine("Authentication Complete.");
            }

        }


        /// <summary>
        /// Picks a mechanism from the server's supported modes and exchanges tokens until the
        /// mechanism reports it is established. AuthException from any step is rethrown as
        /// AUTH_FAILED.
        /// </summary>
        private void AuthenticateUser(ErrorsHandler errors, String[] supportedModes, String kerberosPrincipal)
        {
            // The pooled table goes to ProviderRegistry. The credentials go in a separate table
            // that is passed to each negotiation step.
            Hashtable hostUIDProvider = HashtablePool.GetInstance();
            try
            {

                #region Build Host User Provider

                // Only credentials that are actually set are added. Each key is added at most
                // once, so Hashtable.Add cannot hit a duplicate here.
                Hashtable hostUIDPasswordTable = new Hashtable();

                ProtectedString info;

                if ((info = ctxtAttr_.GetUserId()) != null)
                {
                    hostUIDPasswordTable.Add(HostUIDProvider.CredentialField.UID, info);
                }

                if ((info = ctxtAttr_.GetPassword()) != null)
                {
                    hostUIDPasswordTable.Add(HostUIDProvider.CredentialField.PWD, info);
                }

                if (!((ConnectionSettings)ctxtAttr_).HostUser.IsNull())
                {
                    info = ((ConnectionSettings)ctxtAttr_).HostUser;
                    hostUIDPasswordTable.Add(HostUIDProvider.CredentialField.HUID, info);
                }

                if (!((ConnectionSettings)ctxtAttr_).HostPassword.IsNull())
                {
                    info = ((ConnectionSettings)ctxtAttr_).HostPassword;
                    hostUIDPasswordTable.Add(HostUIDProvider.CredentialField.HPWD, info);
                }

                if (!((ConnectionSettings)ctxtAttr_).NewPassword.IsNull())
                {
                    info = ((ConnectionSettings)ctxtAttr_).NewPassword;
                    hostUIDPasswordTable.Add(HostUIDProvider.CredentialField.NEWPWD, info);
                }

                #endregion

                using (AuthMechanism authStrategy = new ProviderRegistry(hostUIDProvider).FindProviderForAny(supportedModes))
                {
                    // No registered provider matches any mode the server listed.
                    if (authStrategy == null)
                    {
                        throw OpenAccessException.FromCode(ErrorCode.UNSUPP_AUTHENTICATION);
                    }

                    if (TraceLog.EnableTrace > 0)
                    {
                        TraceLog.WriteLine("Trying to use {0} as Service Authentication Mechanism.", authStrategy.GetMechanism());
                    }

                    ISecurityToken out_val = null;

                    // Each round feeds the token the server returned back into NegotiateToken. A
                    // null token sends nothing and loops again with null.
                    while (!authStrategy.IsEstablished())
                    {
                        out_val = authStrategy.NegotiateToken(null, kerberosPrincipal, out_val, hostUIDPasswordTable);

                        if (out_val != null)
                        {
                            PreparedQuery authMessage = Ssp().CreateAuthenticateCall(this, authStrategy, out_val, 0);
                            base.Chain().AddCodec(authMessage);
                            base.Chain().send(GetNetSession(), errors);

                            // The server's reply token becomes the input for the next negotiation
                            // round.
                            out_val = authMessage.getInputToken();
                        }
                    }
                }
            }
            catch (AuthException ex)
            {
                throw OpenAccessException.FromCodeWithInner(ErrorCode.AUTH_FAILED, ex);
            }
        }

        /// <summary>
        /// Queues codecs without sending them, so Login's attribute request carries them to the
        /// server.
        /// </summary>
        private void SendSessionInfo(ErrorsHandler errors)
        {
            MessageBase msg;

            string ds = ((ConnectionSettings)ctxtAttr_).ServerDataSource;

            // The data source name is sent only when one is configured.
            if (ds != null)
            {
                ProtocolParameter[] nameValues = new ProtocolParameter[1];
                nameValues[0] = new ProtocolParameter(ConnectionPropertyId.kSSP_PID_DATASOURCENAME, ds);
                msg = Ssp().CreateProvideSetCall(nameValues, this);
                base.Chain().AddCodec(msg);
            }

            // Only servers reporting at least this version receive the process name as the
            // application name. An empty string is sent if the name is null.
            if (Ssp().GetServerVersion() >= 84082688)
            {
                string appName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
                ProtocolParameter[] appNames = new ProtocolParameter[1];
                appName = (appName != null) ? appName : String.Empty;
                appNames[0] = new ProtocolParameter(ConnectionPropertyId.kSSP_PID_APPLICATIONNAME, appName);

                msg = Ssp().CreateProvideSetCall(appNames, this);
                base.Chain().AddCodec(msg);
            }
        }

        /// <summary>
        /// Requests each server-side default only when the user left the matching setting unset.
        /// The first AddInteger argument is the value and the second is the attribute id, as
        /// ApplyConnectProperties reads ids 292, 36 and so on back.
        /// </summary>
        private static AttributeMap BuildConnectProperties(ConnectionStringBuilderBase cntxtAttr)
        {
            ConnectionSettings connectAttribs = (ConnectionSettings)cntxtAttr;
            AttributeMap connProp = new AttributeMap();

            if (connectAttribs.GetValue("QUERYTIMEOUT") == null)
            {
                connProp.AddInteger(0, 292);
            }

            if (string.IsNullOrEmpty(connectAttribs.DatabaseName))
            {
                connProp.AddInteger(1, 36);
            }

            if (connectAttribs.BlockFetchForUpdate == ConnectionSettings.ConnectionDefaults.BlockFetchForUpdate)
            {
                connProp.AddInteger(1, 72);
            }

            if (connectAttribs.GetValue("DATASOURCEORANUMBER0ISNUMERIC") == null)
            {
                connProp.AddInteger(1, 173);
            }

            if (connectAttribs.GetValue("DATASOURCEMSSMAPLONGTODECIMAL") == null)
            {
                connProp.AddInteger(1, 174);
            }

            if (connectAttribs.GetValue("DATASOURCEDEFERDESCRIBEPARAM") == null)
            {
                connProp.AddInteger(1, 236);
            }

            if (connectAttribs.GetValue("SERVICE_SSLENABLED") == null)
            {
                connProp.AddInteger(1, 176);
            }

            // Attributes 112 and 291 are always requested.
            connProp.AddInteger(1, 112);
            connProp.AddInteger(1, 291);

            return connProp;
        }

        /// <summary>
        /// Writes the server's replies back into the settings and session. For most keys it repeats
        /// the "still unset" check, so user values are never overwritten.
        /// </summary>
        private static void ApplyConnectProperties(ConnectionStringBuilderBase cntxtAttr, AttributeMap connProp, OpenAccessSession session)
        {
            ConnectionSettings connectAttribs = (ConnectionSettings)cntxtAttr;

            // An unboxing cast, so the reply value must be a boxed int or this throws
            // InvalidCastException.
            Object o = connProp.FindObject(292);
            if (o != null)
            {
                connectAttribs.SetValue("QUERYTIMEOUT", ((int)o).ToString());
            }

            // The server's catalog becomes the current database only when no database name was
            // given.
            string catalog = connProp.GetString(36);
            if (string.IsNullOrEmpty(connectAttribs.DatabaseName) && catalog != null)
            {
                session.currentDatabase = catalog;
            }

            // Attribute 72 is requested only when BlockFetchForUpdate has its default value, and
            // any reply overwrites that value.
            o = connProp.FindObject(72);
            if (o != null)
            {
                connectAttribs.BlockFetchForUpdate = (int)o;
            }

            o = connProp.FindObject(173);
            if (connectAttribs.GetValue("DATASOURCEORANUMBER0ISNUMERIC") == null && o != null)
            {
                connectAttribs.SetValue("DATASOURCEORANUMBER0ISNUMERIC", ((int)o).ToString());
            }

            o = connProp.FindObject(174);
            if (connectAttribs.GetValue("DATASOURCEMSSMAPLONGTODECIMAL") == null && o != null)
            {
                connectAttribs.SetValue("DATASOURCEMSSMAPLONGTODECIMAL", ((int)o).ToString());
            }

            o = connProp.FindObject(236);
            if (connectAttribs.GetValue("DATASOURCEDEFERDESCRIBEPARAM") == null && o != null)
            {
                connectAttribs.SetValue("DATASOURCEDEFERDESCRIBEPARAM", ((int)o).ToString());
            }

            o = connProp.FindObject(176);
            // Applies only when the client asked for SSL and the server returned 0 for attribute
            // 176.
            if (connectAttribs.EncryptionMethod == EncryptionMode.SSL && o != null && (int)o == 0)
            {
                //Logon Only is configured on Server.
                if (TraceLog.EnableTrace > 0)
                {
                    TraceLog.WriteLine("Service is configured for Logon Only SSL.");
                }

                //If Logon only is enabled on server then we should come out of SSL during SSP Channel Setup when data source loguins sucessfully.
                session.IsLogonSSL = true;
            }

            // Attribute 112 is read with GetObject and cast to string, not int.
            o = connProp.GetObject(112);
            if (o != null)
            {
                connectAttribs.SetValue("SOCKET_MSSCURSORTYPE", (string)o);
            }

            // Set on every login, even when attribute 291 is absent and GetString returns null.
            connectAttribs.SetValue("CUSTOMPROPERTIES_SERVER",connProp.GetString(291));
        }

        /// <summary>
        /// SetupChannel reads characters from offset 23 onward as the brand prefix.
        /// </summary>
        const String BrandedPrefixEyeCatcher = "OpenAccessBrandedPrefixNQ";

        /// <summary>
        /// Its 32-byte length matches the 32 indices DecodeBrandKey walks.
        /// </summary>
        byte[] BrandedEncryptedPassword = new byte[32];

        ConnectionStringBuilderBase ctxtAttr_;
        OpenAccessSession session_;
        static String SessionManager;
        /// <summary>
        /// Set once in the constructor. Login, Process and Dispatch all go through it.
        /// </summary>
        ConnectionBase netSession_;
        /// <summary>
        /// Null until the first successful Login, then reused by every ServerConnection.
        /// </summary>
        AttributeMap dsAttributes_;

        //Object used to handle Cancel Query.
        private Object cancelMutex_;
    }
}
