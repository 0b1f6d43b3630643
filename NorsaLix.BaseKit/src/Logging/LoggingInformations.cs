using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Logging
{
    public class LoggingInformations
    {
        private static LoggingInformations _instance;
        public static LoggingInformations Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new LoggingInformations();
                }
                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }

        public const string USER_NAME = "user";
        public const string COMPANY_KEY = "company-key";

        protected LoggingInformations()
        {
        }

        public IDictionary<string, string> GetAppStateInformations(string appId = null, string containerId = null)
        {
            var appData = new ApplicationData();
            appData.Load();
            var tmp = new Dictionary<string, string>();

            tmp.Add(COMPANY_KEY, appData.Credentials?.CompanyKey);
            tmp.Add(USER_NAME, appData.Credentials?.UserName);

            if (appId != null)
            {
                tmp.Add("app-id", appId);
            }
            else
            {
                var appData2 = new ApplicationData();
                appData2.Load();
                tmp.Add("app-id",  appData2.CurrentApp?.Id ?? "-");
            }

            if (containerId != null)
            {
                tmp.Add("container-id", containerId);
            }

            return tmp;
        }

        public void SendAppCenterError(Exception ex, object attachment)
        {
            try
            {
                string res = string.Empty;
                if (attachment is System.Net.Http.HttpResponseMessage)
                {
                    var customAttachment = attachment as System.Net.Http.HttpResponseMessage;
                    try
                    {
                        res = "Request:\n" + customAttachment.RequestMessage.ToString() +
                                        "\n\nResponse:\n" + customAttachment.ToString() +
                                        "\n\nRequest Content:\n" +
                                        (customAttachment.RequestMessage?.Content?.ReadAsStringAsync().Result ?? "-") +
                                        "\n\nResponse Content:\n" +
                                        (customAttachment.Content?.ReadAsStringAsync().Result ?? "-");
                    }
                    catch
                    {
                        res += customAttachment.ToString();
                    }
                }
                else if (attachment is string)
                {
                    res = ((string)attachment);
                }
                else
                {
                    res = attachment.ToString();
                }

                //Get most inner exception, since this one has the real reason
                var exex = ex;
                while(exex.InnerException != null)
                {
                    exex = exex.InnerException;
                }

                var messageAttachment = ErrorAttachmentLog.AttachmentWithText(res, "HttpMessages.txt");
                Crashes.TrackError(exex, properties: GetAppStateInformations(), messageAttachment);
            }
            catch (Exception ex1)
            {
                Crashes.TrackError(ex1, new Dictionary<string, string> { { "crashed on", "SendAppCenterError" }, {"previous exception", ex.ToString() } });
            }
        }
    }
    
}
