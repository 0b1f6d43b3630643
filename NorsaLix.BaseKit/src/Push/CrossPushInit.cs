using XLabs.Ioc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Plugin.PushNotification;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Utils.Helpers.InstructionHandler;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.Push
{
    public class CrossPushInitializer
    {
        public static void InitPushNotifications(Action preInit, Action postInit)
        {
            preInit();
            
            CrossPushNotification.Current.OnTokenRefresh += async (o, a) =>  {
                var infos = new PushRegistrationInfos();
                infos.DeviceName = Resolver.Resolve<XLabs.Platform.Device.IDevice>().Name;                              
                infos.Token = a.Token; 
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        infos.DeviceType = DeviceType.iOS;
                        break;
                    case Device.Android:
                        infos.DeviceType = DeviceType.Android;
                        break;
                    default:
                        throw new ArgumentException("unknown device type: not iOS nor Android...");
                }
                infos.AppId = DefaultSettings.PushNotificationApplicationId;
                Resolver.Resolve<IDataPersistenceService>().Save("push_registration_infos.json", infos); 
                await Resolver.Resolve<ITMatixClient>().ForwardPushTokenInfo(infos);
                
            };
            CrossPushNotification.Current.OnNotificationReceived += Current_OnNotificationReceived;
            CrossPushNotification.Current.OnNotificationOpened += Current_OnNotificationOpened;
            postInit();
        }

        private static void Current_OnNotificationOpened(object source, PushNotificationResponseEventArgs e)
        {
        }

        static public void Current_OnNotificationReceived(object source, PushNotificationDataEventArgs p)
        {
            var data = p.Data;
           
            HandlePush(source, data);
        }

        public static async void HandlePush(object source, IDictionary<string, object> data)
        {
            try
            {
                bool _shouldShowPush = true;
                var payload = new PushPayload();
                var typeStr = GetParameterFromPayload(data, "type");

                PushPayload.PushType type = PushPayload.PushType.Info;
                Enum.TryParse<PushPayload.PushType>(typeStr, true, out type);

                payload.Type = type;
                payload.DataUrl = GetParameterFromPayload(data, "callback");
                payload.Key = GetParameterFromPayload(data, "key");
                payload.Message = GetParameterFromPayload(data, "message");
                payload.Message = string.IsNullOrEmpty(payload.Message) ? GetParameterFromPayload(data, "body") : payload.Message;
                payload.Message = string.IsNullOrEmpty(payload.Message) ? GetParameterFromPayload(data, "content") : payload.Message;
                payload.Url = GetParameterFromPayload(data, "url");


                //check if it is a remote commmand
                if (payload.Message != null && payload.Message.Contains("cmd"))
                {
                    var content = JsonConvert.DeserializeObject<Dictionary<string, string>>(payload.Message);
                   
                    //handle the command
                    var instruction = new Instruction<double>
                    {
                        Cmd = content["cmd"],
                        Parameters = content
                    };
                    await  Resolver.Resolve<InstructionHandler>().Execute(instruction).ContinueWith(async (x) =>
                        {
                            if (instruction.Parameters.ContainsKey("silent") &&
                                Convert.ToBoolean(instruction.Parameters["silent"]))
                            {
                                payload.Type = PushPayload.PushType.Silent;
                                _shouldShowPush = false;
                            }
                        }
                    );
                    if (content.ContainsKey("msg"))
                    {
                        payload.Message = content["msg"];
                    }
                }
                var player = Resolver.Resolve<IJobService>();
                if (player != null)
                {
                    player.ShowPush(payload, null, _shouldShowPush);
                }
            }
            catch (Exception)
            {
            }
        }

        private static string GetParameterFromPayload(IDictionary<string, object> parameters, string name)
        {
            if (parameters.ContainsKey(name))
            {
                return parameters[name].ToString();
            }
            return null;
        }
    }

    public class PushConfirmRequest : Dictionary<string, Dictionary<string, string>>
    {

    }

    public class PushPayload
    {
        public enum PushType
        {
            Url,
            Info,
            YesNo,
            Silent
        }

        [JsonProperty("type")]
        public PushType Type { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("identifier")]
        public string Key { get; set; }

        [JsonProperty("callback")]
        public string DataUrl { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }


    }

    public class PushRegistrationInfos
    {
        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("device-type")]
        public DeviceType DeviceType { get; set; }

        [JsonProperty("device-name")]
        public string DeviceName { get; set; }

        [JsonProperty("app-id")]
        public string AppId { get; set; }
    }
}
