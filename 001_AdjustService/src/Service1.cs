/*
 * Runs three independent timer jobs as a Windows service, started in OnStart and stopped in
 * OnStop. The clock job checks a registry flag and probes the web. It then asks an NTP server for
 * the time and sets the local clock when it differs by a whole second or more. The one-shot
 * language job reads the firmware language through UEFI variables and compares it with the OS
 * culture. If the firmware lists the OS language, it writes it and reads it back. The autorun job
 * adds a RunOnce entry for PreRun when a registry flag asks for it. iType is shared state: the
 * language job sets it, and GetLangCode reads it to pick the code format.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Diagnostics;
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;
using System.Threading;
using System.Timers;
using Microsoft.Win32;

namespace AdjustService
{
    /// <summary>
    /// TimeCorrectionTimer corrects the clock every 60 s, SetBiosLangTimer sets the firmware
    /// language once 3 s after start, and AutoRunTimer checks the RunOnce entry every 5 s.
    /// System.Timers.Timer raises Elapsed on thread-pool threads and repeats until it is stopped.
    /// </summary>
    public class Service1 : ServiceBase
    {
        private const uint ERROR_SUCCESS = 0;
        /// <summary>
        /// Together with 0, this is the return value that marks a failed native UEFI get call.
        /// </summary>
        private const uint ERROR_INVALID_OPERATION = 0x10DD;

        private System.ComponentModel.IContainer components = null;

        System.Timers.Timer TimeCorrectionTimer = new System.Timers.Timer();
        System.Timers.Timer SetBiosLangTimer = new System.Timers.Timer();
        System.Timers.Timer AutoRunTimer = new System.Timers.Timer();

        private bool bMsgShowed = false;
        /// <summary>
        /// 1 means the firmware answered on PlatformLang and takes language-region tags such as
        /// "en-US". SetBiosLangThread sets 0 when only the older Lang variable answers, and
        /// GetLangCode then passes three-letter codes such as "jpn" through unchanged.
        /// </summary>
        private int iType = 1;

        public Service1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The timers keep AutoReset at its default of true. A handler that runs longer than its
        /// interval can therefore overlap the next Elapsed on another pool thread, for example a
        /// slow web probe followed by two 10 s NTP timeouts.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            TimeCorrectionTimer.Elapsed += new ElapsedEventHandler(TimeCorrectionTimer_Handler);
            TimeCorrectionTimer.Interval = 60000;
            TimeCorrectionTimer.Start();

            SetBiosLangTimer.Elapsed += new ElapsedEventHandler(SetBiosLangTimer_Handler);
            SetBiosLangTimer.Interval = 3000;
            SetBiosLangTimer.Start();

            AutoRunTimer.Elapsed += new ElapsedEventHandler(AutoRunTimer_Handler);
            AutoRunTimer.Interval = 5000;
            AutoRunTimer.Start();

            // Inside ServiceBase this resolves to the instance EventLog property, whose source is
            // the service name, so no source argument is passed.
            EventLog.WriteEntry(this.ServiceName + " Service started.", EventLogEntryType.Information);
        }

        /// <summary>
        /// Stop only prevents further Elapsed events; a handler already running on a pool thread
        /// can still finish after the stop entry is written.
        /// </summary>
        protected override void OnStop()
        {
            TimeCorrectionTimer.Stop();
            SetBiosLangTimer.Stop();
            AutoRunTimer.Stop();
            EventLog.WriteEntry(this.ServiceName + " Service stopped.", EventLogEntryType.Information);
        }

        private bool GetTimeCorrectionFlag()
        {
            bool bResult = false;
            // regkey starts as the HKLM root and is replaced by the opened subkey; the finally
            // closes whatever it holds at that point.
            RegistryKey regkey = Registry.LocalMachine;
            string subkey = @"Software\Gigabyte\AppCenter";
            int iVal = 0;
    
            try
            {
                regkey = regkey.OpenSubKey(subkey);
                if (regkey != null)
                {
                    // A missing value yields the default 0. A value stored as something other than
                    // a DWORD makes the cast throw, which is logged and leaves the result false,
                    // so only DWORD 1 enables correction.
                    iVal = (int)regkey.GetValue("TimeCorrection", 0);
                    bResult = (iVal == 1) ? true : false;
                }
                else
                {
                    LogFile.wrLog("Open Software\\Gigabyte\\AppCenter key fail");
                }
            }
            catch (Exception ex)
            {
                LogFile.wrLog("[ex17]: Get TimeCorrection flag form Registry fail, " + ex.Message);
            }
            finally
            {
                if (regkey != null)
                {
                    regkey.Close();
                }
            }

            return bResult;
        }

        private void TimeCorrectionTimer_Handler(object sender, ElapsedEventArgs e)
        {
            // The flag is read on every tick, so changing TimeCorrection in the registry takes
            // effect within a minute without a restart.
            if (GetTimeCorrectionFlag() == false)
            {
                LogFile.wrLog("Skip Time Correction");
                return;
            }

            if (CheckForInternetConnection())
            {
                // LocalTime is taken before the web probe's result is used and before the NTP
                // round trip, so the compared difference also includes the query delay; only the
                // NTP value is ever written.
                DateTime LocalTime = DateTime.Now;
                DateTime NTPTime = GetNTPTime();

                LogFile.wrLog("Internet time is " + NTPTime.ToString("MMMM dd, yyyy"));

                // GetNTPTime returns MinValue on any failure. Requiring a year after 2014 also
                // rejects MinValue and a reply whose seconds field is zero, which lands at the
                // 1900 epoch.
                if (NTPTime != DateTime.MinValue &&
                    NTPTime.Year != 1900 &&
                    NTPTime.Year > 2014)
                {
                    TimeSpan ts = LocalTime - NTPTime;
                    // The cast truncates toward zero, so differences under a second are ignored:
                    // 0.9 s gives 0 and nothing is set, while -1.2 s gives -1 and the clock is
                    // set.
                    if ((int)ts.TotalSeconds != 0)
                    {
                        // wMilliseconds and wDayOfWeek stay 0; GetNTPTime reads only whole
                        // seconds, so no fraction is lost.
                        SYSTEMTIME st = new SYSTEMTIME();
                        st.wYear = (short)NTPTime.Year; // must be short
                        st.wMonth = (short)NTPTime.Month;
                        st.wDay = (short)NTPTime.Day;
                        st.wHour = (short)NTPTime.Hour;
                        st.wMinute = (short)NTPTime.Minute;
                        st.wSecond = (short)NTPTime.Second;
                        // NTPTime has already been converted to local time, so SetLocalTime, not
                        // SetSystemTime, is the matching call.
                        Program.SetLocalTime(ref st);
                        EventLog.WriteEntry(this.ServiceName + " Correction time finish.", EventLogEntryType.Information);
                    }
                }               
            }

        }

        private void SetBiosLangTimer_Handler(object sender, ElapsedEventArgs e)
        {
            // Stopping first makes this a one-shot job; without it the language check would repeat
            // every 3 s.
            SetBiosLangTimer.Stop();
            SetBiosLangThread();
        }

        private void AutoRunTimer_Handler(object sender, ElapsedEventArgs e)
        {
            // Only the DWORD 1 triggers the write; ChkAutoRunFlag reports -1 for a missing key, a
            // missing value or a read error.
            if (ChkAutoRunFlag() == 1)
            {
                SetRunOnce();
            }
        }

        private int ChkAutoRunFlag()
        {
            RegistryKey regkey = Registry.LocalMachine;
            int iVal = -1;

            try
            {
                regkey = regkey.OpenSubKey(@"SOFTWARE\GIGABYTE\AppCenter");
                if (regkey == null)
                {
                    LogFile.wrLog("ChkAutoRun(): OpenSubKey fail");
                    return iVal;
                }
                // A missing value yields -1. A non-DWORD value makes the cast throw, which is
                // caught and leaves iVal at -1.
                iVal = (int)regkey.GetValue("autorun", -1);
            }
            catch (Exception ex)
            {
                LogFile.wrLog("[ex53]: " + ex.Message);
            }
            finally
            {
                if (regkey != null)
                {
                    regkey.Close();
                }
            }

            return iVal;
        }

        private void SetRunOnce()
        {
            RegistryKey regkey = Registry.LocalMachine;

            // Windows removes a RunOnce value when it runs it, so this check every 5 s adds the
            // entry again after it has been consumed, for as long as the autorun flag stays 1.
            if (false == RunOnceValExist()) 
            {
                try
                {
                    // The second argument opens the key for writing.
                    regkey = regkey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", true);
                    if (regkey == null)
                    {
                        LogFile.wrLog("SetRunOnce() - OpenSubKey return null");
                        return;
                    }
                    // Program.PreRun already holds the full path, because Main prefixed it with
                    // the executable's folder.
                    regkey.SetValue("PreRun", Program.PreRun, RegistryValueKind.String);
                    regkey.Flush();
                }
                catch (Exception ex)
                {
                    LogFile.wrLog("[ex34]: " + ex.Message);
                }
                finally
                {
                    if (regkey != null)
                    {
                        regkey.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Compares lowered value names, so "PreRun" and "PRERUN" both count as present. A missing
        /// key or any error also returns true, which makes SetRunOnce skip the write instead of
        /// attempting it.
        /// </summary>
        private bool RunOnceValExist()
        {
            RegistryKey regkey = Registry.LocalMachine;
            bool bVal = false;

            try
            {
                regkey = regkey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce");
                if (regkey == null)
                {
                    LogFile.wrLog("RunOnceValExist() Open RunOnce key fail");
                    return true;
                }
                string[] valueNames = regkey.GetValueNames();
                foreach (string valueName in valueNames)
                {
                    string _name = valueName.ToLower();

                    if (_name == "prerun")
                    {
                        bVal = true;
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                bVal = true;
                LogFile.wrLog("[ex19]: " + ex.Message);
            }
            finally
            {
                if (regkey != null)
                {
                    regkey.Close();
                }
            }

            return bVal;
        }


        /// <summary>
        /// Reachable means a response stream could be opened. Any exception, such as a DNS failure
        /// or an HTTP error status, gives false; the stream is disposed without being read.
        /// </summary>
        private bool ConnectToWeb(string webSite)
        {
            try
            {
                using (WebClient client = new WebClient())
                using (client.OpenRead(webSite)) return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A string value named after the host under the AppCenter key replaces it, e.g.
        /// "pool.ntp.org" = "localhost"; without one the host is used as it is.
        /// </summary>
        private static string Host(string host)
        {
            // Registry.GetValue returns null when the key itself is missing, and "as" turns a
            // non-string value into null; in both cases ?? falls back to the host as given.
            return (Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Gigabyte\AppCenter", host, host) as string) ?? host;
        }

        private bool CheckForInternetConnection()
        {
            // The second address is tried only if the first cannot be opened, and Host can
            // redirect either one through the registry.
            if (ConnectToWeb(Host("http://www.contoso.example"))) return true;
            if (ConnectToWeb(Host("http://www.microsoft.com"))) return true;

            return false;
        }

        private DateTime GetNTPTime()
        {
            DateTime ntpTime;
            ntpTime = new System.DateTime();

            // The request is a 48-byte NTP header. The low three bits of byte 0 give mode 3, a
            // client request, which IsValidNtpReply expects to be answered with mode 4.
            byte[] ntpData = new byte[48];
            ntpData[0] = 0x1B;
            byte[] requestStamp = new byte[8];
            try
            {
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(requestStamp);
                }
                // Random bytes go into the transmit-timestamp field at offset 40. A server copies
                // them into the originate field at offset 24, which lets IsValidNtpReply reject
                // any reply that does not answer this request.
                Buffer.BlockCopy(requestStamp, 0, ntpData, 40, 8);
                // Only the first resolved address is queried, and an empty address list gives
                // MinValue without sending anything.
                IPAddress[] ntpHost = Dns.GetHostEntry(Host("pool.ntp.org")).AddressList;

                if (ntpHost.Length == 0)
                {
                    return DateTime.MinValue;
                }
                IPEndPoint ipEndPoint = new IPEndPoint(ntpHost[0], 123);
                byte[] reply;
                using (UdpClient udpClient = new UdpClient())
                {
                    // A send or receive that exceeds 10 s throws and ends in the catch below, which
                    // returns MinValue; the socket is closed either way.
                    udpClient.Client.SendTimeout = 10000;
                    udpClient.Client.ReceiveTimeout = 10000;
                    udpClient.Connect(ipEndPoint);
                    udpClient.Send(ntpData, ntpData.Length);
                    reply = udpClient.Receive(ref ipEndPoint);
                    udpClient.Close();
                }
                if (!IsValidNtpReply(reply, requestStamp))
                {
                    LogFile.wrLog("NTP server reply is invalid.");
                    return DateTime.MinValue;
                }
                ntpData = reply;
                // Bytes 32 to 35 are the integer seconds of the receive timestamp, big-endian on
                // the wire. They are reversed because BitConverter reads in the machine's byte
                // order, which this code takes to be little-endian.
                byte[] intPart = new byte[] { ntpData[35], ntpData[34], ntpData[33], ntpData[32] };
                uint seconds = BitConverter.ToUInt32(intPart, 0);
                ntpTime = ((new DateTime(1900, 1, 1)).AddSeconds(seconds));
                // new DateTime(1900, 1, 1) has Kind Unspecified, which ToLocalTime treats as UTC,
                // so the server's UTC seconds become this machine's local time.
                ntpTime = ntpTime.ToLocalTime();
            }
            catch (Exception)
            {
                ntpTime = DateTime.MinValue;
                LogFile.wrLog("Get time form NTP server fail.");
            }

            return ntpTime;
        }

        private static bool IsValidNtpReply(byte[] reply, byte[] requestStamp)
        {
            if (reply == null || reply.Length < 48)
            {
                return false;
            }
            // Following NTP, leap 3 flags an unsynchronized server clock, mode 4 is a server
            // reply, and a stratum outside 1 to 15 is not a usable time source.
            int leap = reply[0] >> 6;
            int mode = reply[0] & 0x07;
            int stratum = reply[1];
            if (leap == 3 || mode != 4 || stratum < 1 || stratum > 15)
            {
                return false;
            }
            // The server echoes the request's transmit timestamp in the originate field.
            for (int i = 0; i < 8; i++)
            {
                if (reply[24 + i] != requestStamp[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// With iType 0 the three-letter code comes back unchanged, so "per" stays "per". Otherwise
        /// it maps to a language-region tag, for example "jpn" to "ja-JP". Any code not listed,
        /// including "eng", falls back to "en-US".
        /// </summary>
        private string GetLangCode(string _str_code)
        {
            string en_US = "en-US"; // English-United States

            if (iType == 0)
            {
                return _str_code;
            }

            switch (_str_code)
            {
                case "zho":
                    return "zh-chs"; // Chinese-Simplified
                case "chi":             // 華語
                    return "zh-cht"; // Chinese-Traditional

                case "rus":
                    return "ru-RU"; // Russian-Russia
                case "jpn":
                    return "ja-JP"; // Japanese-Japan
                case "kor":
                    return "ko-KR"; // Korean-Korea
                case "spa":
                    return "es-ES"; // Spanish-Spain
                case "fra":
                    return "fr-FR"; // French-France
                case "swe":
                    return "sv-SE"; // Swedish-Sweden
                case "por":
                    return "pt-PT"; // Portuguese-Portugal
                case "vie":
                    return "vi-VN"; // Vietnamese-Vietnam
                case "tur":
                    return "tr-TR"; // Turkish
                case "pol":
                    return "pl-PL"; // Polish
                case "tha":
                    return "th-TH"; // Thai
                case "per":
                    return "fa-IR"; // Persian
                case "ara":
                    return "ar-AE"; // Arabic
                case "ger":
                    return "de-DE"; // Germany
                case "ind":
                    return "id-ID"; // Indonesia
                case "ita":
                    return "it-IT"; // Italy

                default: 
                    return en_US;
            }
        }

        /// <summary>
        /// The language comes from CurrentCulture, but the Chinese variant comes from the UI
        /// culture's LCID. For example, "zho" with LCID 0x0404 gives "chi" and then "zh-cht" when
        /// iType is 1, while 0x0804 or an unlisted LCID gives "zho" and then "zh-chs".
        /// </summary>
        private string GetOSCurrentLang()
        {
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            int lcid = System.Globalization.CultureInfo.CurrentUICulture.LCID;

            LogFile.wrLog("OS ThreeLetterISOLanguageName = " + culture.ThreeLetterISOLanguageName);
            LogFile.wrLog("OS LCID = 0x" + string.Format("{0:X4}", lcid));

            switch (culture.ThreeLetterISOLanguageName)
            {
                case "zho":
                    switch (lcid)
                    {
                        case 0x0804: // CHINA 
                            return GetLangCode("zho");
                        case 0x0404: // TAIWAN 
                        case 0x0C04: // HONG KONG 
                        case 0x1004: // SINGAPORE 
                        case 0x1404: // MACAO 
                            return GetLangCode("chi");
                        default:
                            return GetLangCode("zho");
                    }

                case "rus":
                    return GetLangCode("rus");

                case "jpn":
                    return GetLangCode("jpn");

                case "kor":
                    return GetLangCode("kor");

                case "spa":
                    return GetLangCode("spa");

                case "fra":
                    return GetLangCode("fra");

                case "swe":
                    return GetLangCode("swe");

                case "por":
                    return GetLangCode("por");

                case "vie":
                    return GetLangCode("vie");

                case "tur":
                    return GetLangCode("tur");

                case "pol":
                    return GetLangCode("pol");

                case "tha":
                    return GetLangCode("tha");

                // The .NET three-letter names for Persian and German ("fas", "deu") differ from
                // the keys GetLangCode uses ("per", "ger"), hence the renaming.
                case "fas":
                    return GetLangCode("per");

                case "ara":
                    return GetLangCode("ara");

                case "deu":
                    return GetLangCode("ger");

                case "ind":
                    return GetLangCode("ind");

                case "ita":
                    return GetLangCode("ita");

                default:
                    return GetLangCode("eng");
            }
        }

        /// <summary>
        /// Reads the current firmware language, preferring PlatformLang and falling back to Lang.
        /// If it differs from the OS choice, checks the supported-codes list, writes the OS code
        /// and reads it back to confirm. Every failure logs and returns, so the job ends without
        /// retrying.
        /// </summary>
        private void SetBiosLangThread()
        {
            int iret;
            byte[] myValue = new byte[512];
            uint myRet = 0;
            string current_os_lang = "";
            string biosCurrent = "";
            string biosLang = "";

            if (GetSetBiosLangFlag() == false)
            {
                LogFile.wrLog("SetBiosLang = 0, skip action");
                return;
            }

            try
            {
                myRet = Program.piUefiGetVariable("PlatformLang", myValue, myValue.Length); 
                // iType drops to 0 only when PlatformLang fails and Lang succeeds, and nothing
                // here sets it back to 1. It must be settled before GetOSCurrentLang runs, because
                // it decides the code format that GetOSCurrentLang returns.
                if (myRet == ERROR_INVALID_OPERATION || myRet == 0)
                {
                    myRet = Program.piUefiGetVariable("Lang", myValue, myValue.Length);
                    if (myRet != ERROR_INVALID_OPERATION && myRet > 0)
                    {
                        iType = 0;
                    }
                }
                if (myRet == ERROR_INVALID_OPERATION || myRet == 0)
                {
                    LogFile.wrLog("Get BIOS Current Language fail");
                    return;
                }
            }
            catch (Exception ex)
            {
                LogFile.wrLog("[ex42]:Call GetEFIGlobVariable for Lang fail");
                return;
            }

            // The whole 512-byte buffer is decoded, so the zero padding after the value is
            // stripped here, for example "en-US\0\0..." becomes "en-US".
            biosCurrent = System.Text.Encoding.ASCII.GetString(myValue);
            biosCurrent = biosCurrent.TrimEnd(new Char[] { '\0' });
            LogFile.wrLog("Get BIOS Current Language is " + biosCurrent);

            current_os_lang = GetOSCurrentLang();
            LogFile.wrLog("Current OS Language is " + current_os_lang);

            // The comparison is exact and case-sensitive, so "en-us" stored by the firmware would
            // count as different from "en-US" and lead to a write attempt.
            if (biosCurrent != current_os_lang) // need to set lang to OS lang
            {
                try
                {
                    if (iType == 1)
                    {
                        myRet = Program.piUefiGetVariable("PlatformLangCodes", myValue, myValue.Length);
                    }
                    else
                    {
                        myRet = Program.piUefiGetVariable("LangCodes", myValue, myValue.Length);
                    }
                }
                catch (Exception ex)
                {
                    LogFile.wrLog("[ex43]:Call GetEFIGlobVariable for LangCodes fail");
                    return;
                }
                if (myRet == ERROR_INVALID_OPERATION || myRet == 0)
                {
                    LogFile.wrLog("Get BIOS supported language list fail");
                    return;
                }

                biosLang = System.Text.Encoding.ASCII.GetString(myValue);
                biosLang = biosLang.TrimEnd(new Char[] { '\0' });
                LogFile.wrLog("BIOS supported languages : " + biosLang);

                // This is a plain substring test on the list. For example, a list
                // "en-US;ja-JP;zh-chs" contains the OS code "ja-JP", so the write proceeds.
                if (biosLang.Contains(current_os_lang))
                {
                    try
                    {
                        // The value is NUL-terminated and its length counts the NUL, so "ja-JP" is
                        // written as 6 bytes.
                        byte[] value = System.Text.Encoding.ASCII.GetBytes(current_os_lang + "\0");

                        if (iType == 1)
                        {
                            iret = Program.piUefiSetVariable("PlatformLang", value, value.Length);
                        }
                        else
                        {
                            iret = Program.piUefiSetVariable("Lang", value, value.Length);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogFile.wrLog("[ex44]:Call SetEFIGlobVariable for Lang fail");
                        return;
                    }

                    // Unlike the get calls, which accept any value other than 0 and 0x10DD, the
                    // set call counts only 1 as success.
                    if (iret != 1)
                    {
                        LogFile.wrLog("[msg_0144]: Set BIOS language fail 1");
                        return;
                    }

                    try
                    {
                        // Cleared so the read-back is not mixed with bytes left from the longer
                        // supported-codes string already in the buffer.
                        Array.Clear(myValue, 0, myValue.Length);
                        if (iType == 1)
                        {
                            myRet = Program.piUefiGetVariable("PlatformLang", myValue, myValue.Length);
                        }
                        else
                        {
                            myRet = Program.piUefiGetVariable("Lang", myValue, myValue.Length);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogFile.wrLog("[ex45]:Call GetEFIGlobVariable for Lang fail after set");
                        return;
                    }
                    if (myRet == ERROR_INVALID_OPERATION || myRet == 0)
                    {
                        LogFile.wrLog("Get BIOS Current Language fail after set");
                        return;
                    }
                    biosCurrent = System.Text.Encoding.ASCII.GetString(myValue);
                    biosCurrent = biosCurrent.TrimEnd(new Char[] { '\0' });
                    LogFile.wrLog("Get BIOS Current Language after set : " + biosCurrent);

                    // Only an exact match after reading back counts as success; a set call that
                    // returned 1 but left another value is logged as a failure.
                    if (biosCurrent == current_os_lang)
                    {
                        LogFile.wrLog("Set BIOS language success");
                    }
                    else
                    {
                        LogFile.wrLog("[msg_0514]: Set BIOS language fail 2");
                    }
                }
                else
                {
                    LogFile.wrLog("BIOS is not supported this language");
                }
            }
            else
            {
                LogFile.wrLog("BIOS Current Language is the same with OS " + biosCurrent);
            }
        }

        /// <summary>
        /// Same pattern as GetTimeCorrectionFlag, but reads SetBiosLang. Only DWORD 1 enables the
        /// job; a missing key or value, a non-DWORD value or a read error gives false.
        /// </summary>
        private bool GetSetBiosLangFlag()
        {
            bool bResult = false;
            RegistryKey regkey = Registry.LocalMachine;
            string subkey = @"Software\Gigabyte\AppCenter";
            int iVal = 0;

            try
            {
                regkey = regkey.OpenSubKey(subkey);
                if (regkey != null)
                {
                    iVal = (int)regkey.GetValue("SetBiosLang", 0);
                    bResult = (iVal == 1) ? true : false;
                }
                else
                {
                    LogFile.wrLog("Open Software\\Gigabyte\\AppCenter key fail");
                }
            }
            catch (Exception ex)
            {
                LogFile.wrLog("[ex17]: Get SetBiosLang flag form Registry fail, " + ex.Message);
            }
            finally
            {
                if (regkey != null)
                {
                    regkey.Close();
                }
            }

            return bResult;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Matches the name both installer classes register; OnStart and OnStop also use it in
        /// their event-log messages.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "gadjservice";
        }
    }
}
