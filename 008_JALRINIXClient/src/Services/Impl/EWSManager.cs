using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;
using JALRINIX.Common.Model;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace JALRINIX.Client.Services.Impl
{
    public partial class EWSManager
    {
        private static ILoggerFactory _loggerFactory = NullLoggerFactory.Instance;

        /// <summary>
        /// RPC_E_SERVERCALL_RETRYLATER (0x8001010A): Der Server ist ausgelastet,
        /// der Aufruf soll später erneut versucht werden.
        /// 
        /// https://support.microsoft.com/de-de/help/249860/predefined-hresult-codes
        /// </summary>
        static readonly int errorCode_RPC_E_SERVERCALL_RETRYLATER = unchecked((int)0x8001010A);

        /// <summary>
        /// Gibt den Logger Factory Objekt an
        /// </summary>
        public static ILoggerFactory LoggerFactory {
            set
            {
                _loggerFactory = value;
            }
        }

        /// <summary>
        /// Outlook is only instantiated in Auto or OutlookDesktop mode; in Auto it stays null when
        /// no Outlook is registered or creation fails, and the Auto choice in CreateMessage later
        /// depends on that.
        /// </summary>
        public EWSManager(ExchangeVersion version, ExchangeCredentials credential, string mailURL, string mailAddress, string username, string password, TraceFlags TF, ExchangeMode mode, ILogger logger)
        {
            _logger = logger;
            _mode = mode;

            if (mode == ExchangeMode.Auto || mode == ExchangeMode.Outlook)
                _appOutlook = GetOutlookInstance();

            // The address is read from the Outlook profile only when none was passed and Outlook
            // is the intended client; in OutlookDesktop mode this runs even if Outlook could not
            // be created, and GetCurrentUserEmail then falls back to an empty string.
            if (string.IsNullOrWhiteSpace(mailAddress) && ((mode == ExchangeMode.Auto && _appOutlook != null) || (mode == ExchangeMode.Outlook)))
                _strMailAddress = GetCurrentUserEmail();
            else
                _strMailAddress = mailAddress;

            _strUsername = username;
            _strPassword = password;

            // An ExchangeService is built only for OutlookEWS, or for Auto once an address is
            // known, because autodiscover needs an address; in every other case _service stays
            // null and EWS calls cannot work.
            if ((mode == ExchangeMode.Auto && !string.IsNullOrWhiteSpace(_strMailAddress)) || mode == ExchangeMode.OWA)
            {
                _service = new ExchangeService(version);

                if (credential != null)
                    _service.Credentials = credential;
                else
                    _service.UseDefaultCredentials = true;

                _service.TraceEnabled = true;
                _service.TraceFlags = TF;

                if (string.IsNullOrWhiteSpace(mailURL))
                {
                    _service.AutodiscoverUrl(_strMailAddress, RedirectionUrlValidationCallback);

                    _strPortalUrl = _service.Url.Authority;
                    _strOWAUrl = "https://" + _service.Url.Authority + "/owa";
                }
                else
                {
                    if (mailURL.StartsWith("http"))
                        _strOWAUrl = mailURL;
                    else
                        _strOWAUrl = "https://" + mailURL;

                    _strPortalUrl = _strOWAUrl;

                    _service.Url = new Uri(_strOWAUrl + "/ews/exchange.asmx");

                    // The suffix test looks at the raw mailURL, not the normalized one; a trailing
                    // slash avoids a doubled slash before "owa".
                    if (!mailURL.EndsWith("owa"))
                    {
                        if (mailURL.EndsWith("/"))
                            _strOWAUrl += "owa";
                        else
                            _strOWAUrl += "/owa";
                    }
                }
            }

            setHandler();
        }

        public static EWSManager GetManager(string mailURL, string mailFrom, string mailUser, string pw, ExchangeMode mode)
        {
            WebCredentials wc = null;

            // Without a password no explicit credentials are set and the service uses the Windows
            // default credentials; the user name falls back to the sender address.
            if (string.IsNullOrWhiteSpace(pw))
                wc = null;
            else
            {
                if (!string.IsNullOrWhiteSpace(mailUser))
                    wc = new WebCredentials(mailUser, pw);
                else
                    wc = new WebCredentials(mailFrom, pw);
            }

            return new EWSManager(ExchangeVersion.Exchange2010_SP2, wc, mailURL, mailFrom, mailUser, pw, TraceFlags.None, mode, _loggerFactory.CreateLogger<EWSManager>());
        }

        private readonly Microsoft.Office.Interop.Outlook.Application _appOutlook;
        private NameSpace _mapiNameSpace;
        private MAPIFolder _draftFolder;

        private ExchangeMode _mode;

        private ExchangeService _service;

        private string _strMailAddress;
        private string _strOWAUrl;
        private string _strPortalUrl;
        private string _strPreparedURL;
        private string _strUsername;
        private string _strPassword;
        private bool handlerSet;

        private EmailMessage _current_EWS;
        private MailItem _current_OL;
        private BasicMailItem _current_Thunderbird;

        private ILogger _logger;

        public bool CreateMessage(string to, string subject, string Body, bool bSave = false)
        {
            // Auto is resolved once, on the first message, in the order Outlook desktop, then
            // Thunderbird, then EWS, and the choice is stored in Mode; later calls then skip the
            // Auto branches.
            if (Mode == ExchangeMode.Auto)
            {
                if (_appOutlook != null)
                    Mode = ExchangeMode.Outlook;
                else if (!string.IsNullOrWhiteSpace(GetThunderbirdPath())) //Thunderbird
                    Mode = ExchangeMode.Thunderbird;
                else
                    Mode = ExchangeMode.OWA;
            }

            if (Mode == ExchangeMode.OWA)
            {
                EmailMessage msg = CreateEmailMessage_EWS();

                if (_strMailAddress != null)
                    msg.From = new EmailAddress(_strMailAddress);

                msg.ToRecipients.Add(to);

                msg.Body = new MessageBody(Body);
                msg.Subject = subject;

                // An EWS draft exists on the server only once saved; without bSave it is saved
                // later by OpenMail_EWS or SaveCurrentMessage.
                if (bSave)
                    msg.Save();

                _logger.Log(LogLevel.Debug, "E-Mail wurde in OWA angelegt.");
            }
            else if (Mode == ExchangeMode.Thunderbird)
            {
                _current_Thunderbird = new BasicMailItem();

                if (_strMailAddress != null)
                    _current_Thunderbird.From = _strMailAddress;

                _current_Thunderbird.To = to;

                _current_Thunderbird.Subject = subject;
                _current_Thunderbird.Content = Body;

                _logger.Log(LogLevel.Debug, "E-Mail wurde in Thunderbird angelegt.");
            }
            else
            {
                Microsoft.Office.Interop.Outlook.Application outlook = OpenOutlook();

                if (outlook != null)
                {
                    MailItem mailItem = (MailItem)outlook.CreateItem(OlItemType.olMailItem);

                    mailItem.To = to;

                    if (_strMailAddress != null)
                    {
                        Account ac = GetAccount(outlook, _strMailAddress);

                        if (ac != null)
                            mailItem.SendUsingAccount = ac;
                    }

                    mailItem.Subject = subject;
                    mailItem.BodyFormat = OlBodyFormat.olFormatHTML;
                    mailItem.HTMLBody = Body;

                    _current_OL = mailItem;

                    // Forcing collection and finalizers releases leftover COM wrappers so Outlook
                    // is not kept alive by unreferenced proxies.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    _logger.Log(LogLevel.Debug, "E-Mail wurde in Outlook angelegt.");
                }
                else
                    return false;
            }

            return true;
        }

        private Account GetAccount(Microsoft.Office.Interop.Outlook.Application olkApp, string name)
        {
            if (olkApp?.Session?.Accounts == null)
                return null;

            foreach (Account ac in olkApp?.Session?.Accounts)
                if (ac.SmtpAddress != null)
                    if (ac.SmtpAddress.Contains(name))
                        return ac;

            return null;
        }

        private Microsoft.Office.Interop.Outlook.Application OpenOutlook()
        {
            try
            {
                NameSpace oNS = _appOutlook.GetNamespace("MAPI");
                // Logon with a profile dialog and new session; an Explorer is then opened on the
                // Inbox so Outlook has a visible window to show the mail in.
                oNS.Logon(Missing.Value, Missing.Value, true, true);

                if (_appOutlook.Explorers.Count == 0)
                {
                    Explorer oExp = _appOutlook.Explorers.Add(oNS.GetDefaultFolder(OlDefaultFolders.olFolderInbox), OlFolderDisplayMode.olFolderDisplayNormal);
                    oExp.Display();
                }
                
                return _appOutlook;
#pragma warning disable CA1031 // Do not catch general exception types
            } catch (System.Exception e) {
                _logger.LogError(e, "Fehler beim Öffnen von Outlook");
                return null;
            }
#pragma warning restore CA1031 // Do not catch general exception types
        }

        [DebuggerHidden]
        public string GetCurrentUserEmail()
        {
            try
            {
                // The Exchange user's primary SMTP address is tried first; for non-Exchange
                // accounts GetExchangeUser fails or returns null, and the raw address entry is
                // used instead.
                return _appOutlook.Session.CurrentUser.AddressEntry.GetExchangeUser().PrimarySmtpAddress;
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch
            {
                try
                {
                    return _appOutlook.Session.CurrentUser.Address;
                }
                catch (System.Exception x)
                {
                    _logger.LogError(x, "Beim Auslesen des Outlook Benutzers ist ein Fehler aufgetreten");
                    return "";
                }
            } 
#pragma warning restore CA1031 // Do not catch general exception types
        }

        public void OpenMailInOwa(EmailMessage e)
        {
            if (e == null)
                return;

            PropertySet psPropset = new PropertySet();
            psPropset.Add(ItemSchema.Id);
            psPropset.Add(ItemSchema.WebClientReadFormQueryString);
            psPropset.Add(ItemSchema.WebClientEditFormQueryString);

            // The edit-form query string is loaded from the server because a freshly created
            // message does not carry it.
            Item item = Item.Bind(_service, e.Id, psPropset);

            // Some servers return an absolute URL and others a relative query that has to be
            // joined to the OWA base.
            if (item.WebClientEditFormQueryString.StartsWith("http"))
            {
                _strPreparedURL = item.WebClientEditFormQueryString;
                return;
            }

            _strPreparedURL = _strOWAUrl + "/" + item.WebClientEditFormQueryString;
        }

        public string PreparedURL
        {
            get
            {
                return _strPreparedURL;
            }
            set
            {
                _strPreparedURL = value;
            }
        }

        public EmailMessage Current_EWS
        {
            get
            {
                return _current_EWS;
            }
        }

        public MailItem Current_OL
        {
            get
            {
                return _current_OL;
            }
        }

        public BasicMailItem Current_Thunderbird
        {
            get
            {
                return _current_Thunderbird;
            }
        }
        public ExchangeMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
            }
        }

        public void OpenMail()
        {
            // In Auto the first existing draft wins in the order EWS, Outlook, Thunderbird; if
            // none exists the EWS branch is reached with null and does nothing.
            if (Mode == ExchangeMode.Auto && Current_EWS != null)
            {
                OpenMail_EWS(Current_EWS);
            }
            else if (Mode == ExchangeMode.Auto && Current_OL != null)
            {
                OpenMail_Outlook(Current_OL);
            }
            else if (Mode == ExchangeMode.Auto && Current_Thunderbird != null)
                OpenMail_Thunderbird(Current_Thunderbird);
            else if (Mode == ExchangeMode.OWA)
            {
                OpenMail_EWS(Current_EWS);
            }
            else if (Mode == ExchangeMode.Outlook)
            {
                OpenMail_Outlook(Current_OL);
            }
            else if (Mode == ExchangeMode.Thunderbird)
            {
                OpenMail_Thunderbird(Current_Thunderbird);
            }
            else
                OpenMail_EWS(Current_EWS);
        }

        public void OpenMail_EWS(EmailMessage e)
        {
            if (e == null)
                return;

            // A message without an Id has never been stored, so it is created; otherwise local
            // changes are merged into the existing item.
            if (e.Id == null)
                e.Save();
            else
                e.Update(ConflictResolutionMode.AutoResolve);

            OpenMailInOwa(e);

            _logger.Log(LogLevel.Debug, "E-Mail wurde in OWA geöffnet.");
        }

        public void OpenMail_Outlook(MailItem e)
        {
            if (e == null)
                return;

            e.Save();

            if (!OpenMailInOutlook(e))
            {
                _logger.Log(LogLevel.Debug, "Fehler beim Öffnen der Mail in Outlook.");
            }
        }

        public void OpenMail_Thunderbird(BasicMailItem e)
        {
            if (e == null)
                return;

            if (!OpenMailInThunderbird(e))
            {
                _logger.Log(LogLevel.Debug, "Fehler beim Öffnen der Mail in Thunderbird.");
            }
        }

        private Microsoft.Office.Interop.Outlook.Application GetOutlookInstance()
        {
            TimeSpan delay = TimeSpan.FromMilliseconds(100);

            // Only RPC_E_SERVERCALL_RETRYLATER is retried, up to three attempts 100 ms apart; any
            // other error ends the attempt with null at once.
            for (int i = 0; i < 3; ++i)
            {
                try
                {
                    // Get the Type for the Outlook.Application object.
                    var type = Type.GetTypeFromProgID("Outlook.Application");
                    return type != null ? Activator.CreateInstance(type) as Microsoft.Office.Interop.Outlook.Application : null;
#pragma warning disable CA1031 // Do not catch general exception types
                }
                catch (System.Exception ex) {
                    // Common that Outlook crashes, that Access Denied etc.
                    COMException coEx = ex as COMException;
                    if (coEx != null && coEx.ErrorCode == errorCode_RPC_E_SERVERCALL_RETRYLATER)
                    {
                        if (i == 2)
                        {
                            _logger.LogError(ex, "Beim Instanziieren von Outlook ist zurückgekommen, dass es später noch ein mal probiert werden soll." +
                           $" Dies war der letzte Versuch: {i}. ");
                        }
                        else
                        {
                            _logger.LogWarning(ex, "Beim Instanziieren von Outlook ist zurückgekommen, dass es später noch ein mal probiert werden soll." +
                           $" Nächster Versuch in {delay}. Dies war Versuch: {i}. ");
                            // https://blogs.msdn.microsoft.com/ukoffice/2015/10/19/steps-to-resolve-mso20infoerrorerror473-while-load-office-powerpoint-2013-object-model/
                            Thread.Sleep(delay);
                        }
                    }
                    else
                    {
                        _logger.LogError(ex, "Beim Instanziieren von Outlook ist ein Fehler aufgetreten.");
                        return null;
                    }
                }
#pragma warning restore CA1031 // Do not catch general exception types
            }

            return null;
        }

        public bool OpenMailInOutlook(Microsoft.Office.Interop.Outlook.MailItem e)
        {
            if (e == null)
                return false;

            e.Display(false);
            return true;
        }

        public bool OpenMailInThunderbird(BasicMailItem e)
        {
            if (e == null)
                return false;

            string azFilePath = GetThunderbirdPath();

            if (!string.IsNullOrWhiteSpace(azFilePath))
            {
                if (System.IO.File.Exists(azFilePath))
                {
                    Process p = new Process();

                    p.StartInfo.FileName = azFilePath;
                    string str = "";

                    foreach (string item in e.Attachments)
                        AddSeper(ref str, item, ",");

                    // Quotes are removed because they delimit the -compose fields, and CRLF is
                    // dropped from the body; attachments are joined with commas, so a path
                    // containing a comma would be split.
                    p.StartInfo.Arguments = "-compose \"to='" + e.To?.Replace("'", "").Replace("\"", "") + "',subject='" + e.Subject?.Replace("'", "").Replace("\"", "") + "',body='" + e.Content?.Replace("'", "").Replace("\"", "").Replace("\r\n", "") + "',attachment='" + str?.Replace("'", "").Replace("\"", "") + "'";
                    p.Start();
                }
            }
            else //Es ist nicht Thunderbird installiert
                return false;

            return true;
        }

        /// <summary>
        /// Appends with the separator only when result is non-empty, e.g. "" then "a" then "b"
        /// gives "a,b".
        /// </summary>
        public static string AddSeper(ref string result, string add, string seper)
        {
            if (result.Length > 0)
                result += seper + add;
            else
                result = add;

            return result;
        }


        public static string GetThunderbirdPath()
        {
            // The 64-bit registry view is searched first, then the 32-bit view, so either
            // Thunderbird install is found.
            string cand = GetThunderbirdPath(RegistryView.Registry64);
            
            if (!string.IsNullOrWhiteSpace(cand))
                return cand;

            cand = GetThunderbirdPath(RegistryView.Registry32);
            if (!string.IsNullOrWhiteSpace(cand))
                return cand;

            return null;
        }

        private static string GetThunderbirdPath(RegistryView registryView)
        {
            RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);

            if (key == null)
                return null;

            return GetSubKeys(key.OpenSubKey(@"Software\Mozilla", false), "Thunderbird", "PathToExe");
        }

        /// <summary>
        /// A depth-first search under Software\Mozilla returns the first PathToExe found below a
        /// key whose path contains the given text; "[null]" marks a missing value.
        /// </summary>
        private static string GetSubKeys(RegistryKey SubKey, string contains, string strSearchedKey)
        {
            if (SubKey != null)
            {
                foreach (string skName in SubKey.GetSubKeyNames())
                {
                    RegistryKey sk = SubKey.OpenSubKey(skName, false);

                    if (SubKey.ToString().Contains(contains))
                    {
                        string azCand = sk.GetValue(strSearchedKey, "[null]").ToString();
                        if (azCand != "[null]")
                            return azCand;
                    }

                    string azSubKeyResult = GetSubKeys(sk, contains, strSearchedKey);
                    if (azSubKeyResult != null)
                        return azSubKeyResult;
                }
            }

            return null;
        }

        private void OnItemAdd(object Item)
        {
            if (handler != null)
                handler(Item, null);
        }

        private EventHandler handler;

        /// <summary>
        /// Erstellt eine neue Mail
        /// </summary>
        /// <returns></returns>
        public EmailMessage CreateEmailMessage_EWS()
        {
            EmailMessage msg = new EmailMessage(_service);

            _current_EWS = msg;

            return msg;
        }
        
        

        /// <summary>
        /// Konvertiert die Id eine Mail in ein bestimmtes Format
        /// </summary>
        /// <param name="message">Die Mailnachricht</param>
        /// <param name="format">Das Zielformat</param>
        /// <returns></returns>
        public string GetMessageId(EmailMessage message, IdFormat format)
        {
            if (message == null)
                return null;

            // The Id is converted in the sender's mailbox context, so _strMailAddress must be set;
            // a message that has never been saved has no Id.
            AlternateId id = new AlternateId(IdFormat.EwsId, message.Id.ToString(), _strMailAddress);

            return (_service.ConvertId(id, format) as AlternateId).UniqueId;
        }


        #region local methods

        /// <summary>
        /// Prüft die URL
        /// </summary>
        /// <param name="redirectionUrl"></param>
        /// <returns></returns>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;
            Uri redirectionUri = new Uri(redirectionUrl);

            // Validate the contents of the redirection URL. In this simple validation
            // callback, the redirection URL is considered valid if it is using HTTPS
            // to encrypt the authentication credentials. 
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }

            return result;
        }



        public void AddAttachmentToCurrentMail(string Name, byte[] content)
        {
            // Attachments go to whichever draft matches the mode; with no draft for the active
            // mode, or none at all in Auto, nothing happens and no error is raised.
            if ((Mode == ExchangeMode.Auto && Current_EWS != null) || Mode == ExchangeMode.OWA)
                Current_EWS.Attachments.AddFileAttachment(Name, content);
            else if ((Mode == ExchangeMode.Auto && Current_OL != null) || Mode == ExchangeMode.Outlook)
            {
                string filename = "";
                
                // A bare name is written to the temp folder, e.g. "a.pdf" becomes %TEMP%\a.pdf;
                // the extra backslash gives a doubled separator, which Windows accepts. A name
                // with a backslash is used as the target path and may overwrite an existing file.
                if (!Name.Contains("\\"))
                    filename = Path.GetTempPath() + "\\" + Name;
                else
                    filename = Name;

                File.WriteAllBytes(filename, content);

                Current_OL.Attachments.Add(filename, OlAttachmentType.olByValue, Current_OL.Attachments.Count + 1, Name);
            }
            else if ((Mode == ExchangeMode.Auto && Current_Thunderbird != null) || Mode == ExchangeMode.Thunderbird)
            {
                string filename = "";

                if (!Name.Contains("\\"))
                    filename = Path.GetTempPath() + "\\" + Name;
                else
                    filename = Name;
                
                File.WriteAllBytes(filename, content);

                Current_Thunderbird.Attachments.Add(filename);
            }

        }

        // Attachment mit Namen aus Fileadress hinzufügen
        public void AddAttachmentToCurrentMail(string Name, string strFileName)
        {
            // Doubled backslashes are collapsed, which also turns a leading UNC "\\server" into
            // "\server".
            strFileName = strFileName.Replace("\\\\", "\\");

            if ((Mode == ExchangeMode.Auto && Current_EWS != null) || Mode == ExchangeMode.OWA)
                Current_EWS.Attachments.AddFileAttachment(Name, strFileName);
            else if ((Mode == ExchangeMode.Auto && Current_OL != null) || Mode == ExchangeMode.Outlook)
                Current_OL.Attachments.Add(strFileName, OlAttachmentType.olByValue, Current_OL.Attachments.Count + 1, Name);
            else if ((Mode == ExchangeMode.Auto && Current_Thunderbird != null) || Mode == ExchangeMode.Thunderbird)
                Current_Thunderbird.Attachments.Add(strFileName);
        }

        public void SaveCurrentMessage()
        {
            if ((Mode == ExchangeMode.Auto && Current_EWS != null) || Mode == ExchangeMode.OWA)
            {
                Current_EWS.Save();

                _logger.Log(LogLevel.Debug, "E-Mail wurde in OWA gespeichert.");
            }
            else if ((Mode == ExchangeMode.Auto && Current_OL != null) || Mode == ExchangeMode.Outlook)
            {
                Current_OL.Save();

                _logger.Log(LogLevel.Debug, "E-Mail wurde in Outlook gespeichert.");
            }
            else if ((Mode == ExchangeMode.Auto && Current_OL != null) || Mode == ExchangeMode.Thunderbird)
            {
                _logger.Log(LogLevel.Debug, "E-Mail wurde in Thunderbird gespeichert.");
            }
        }

        public string GetOwaURL()
        {
            return _strOWAUrl;
        }

        public string GetPortalURL()
        {
            return _strPortalUrl;
        }

        public string GetUsername()
        {
            if (string.IsNullOrWhiteSpace(_strUsername))
                return _strMailAddress;

            return _strUsername;
        }

        public string GetPassword()
        {
            return _strPassword;
        }

        public class BasicMailItem
        {
            public string From {get; set; } = null;

            public string To { get; set; } = null;

            public string Subject { get; set; } = null;
            public string Content { get; set; } = null;
            public List<string> Attachments = new List<string>();
        }
        #endregion
    }
}
