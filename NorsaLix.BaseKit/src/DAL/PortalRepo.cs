/*
 * Backs the generic repository with calls to a remote portal: each method compares typeof(T) with
 * a few known types, calls the matching endpoint through a lazily resolved client, and maps the
 * response into app models. Endpoint templates come from PortalConfig. The ids placed into the
 * client-data template come from a ServiceMapping, which must be given through the constructor or
 * WebServiceMapping before DeviceSetup or OnBoardingConfig are loaded; Load<ServiceMapping>
 * fetches one. Failures are posted as NoConnectionMessage or InformationMessage on
 * MessagingCenter's "Notify" channel and end in false, 0 or null. Types that are not handled fall
 * through to those defaults.
 */
using System;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Notifications;
using NorsaLix.BaseKit.Services.Impl;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.Services.Impl.Requests;
using Xamarin.Forms;

namespace NorsaLix.BaseKit.DAL
{
    public class PortalRepo : IRepository
    {
        /// <summary>
        /// Stays null until the Client property first resolves it.
        /// </summary>
        private ITMatixClient _norsaLixClient;
        private ICertificateService _certService;

        /// <summary>
        /// Maps a slot number to the id placed in the ClientData template; Load reads slots 0, 1
        /// and 2. Both the setter and the constructor ignore null, so once set it cannot be
        /// cleared.
        /// </summary>
        private ServiceMapping _serviceMapping;

        private PortalConfig _config;

        // When set, the IoT device's address in place of the one the configuration names.
        public static string DeviceHost;

        public PortalRepo()
        {
            _config = new PortalConfig();
        } 

        /// <summary>
        /// A null mapping leaves the field unset, so ServiceMappingNotInstantiated keeps returning
        /// true.
        /// </summary>
        public PortalRepo(ServiceMapping mapping)
        {
            _config = new PortalConfig();
            if (mapping != null)
            {
                _serviceMapping = mapping;
            }
        }

        public ServiceMapping WebServiceMapping
        {
            get { return _serviceMapping; }
            set
            {
                if (value != null)
                {
                    _serviceMapping = value;
                }
            }
        }

        /// <summary>
        /// Resolves the client from the XLabs IoC container on first access and caches it; the
        /// assignment inside the return stores the instance for later calls.
        /// </summary>
        ITMatixClient Client
        {
            get
            {
                if (_norsaLixClient == null)
                    return _norsaLixClient = XLabs.Ioc.Resolver.Resolve<ITMatixClient>();
                return _norsaLixClient;
            }
        }

        /// <summary>
        /// Creates a WebCertificateService on first access; only Load&lt;Certificate&gt; uses it.
        /// </summary>
        ICertificateService CertificatService
        {
            get
            {
                if (_certService == null)
                    _certService = new WebCertificateService();
                return _certService;
            }
        }

        /// <summary>
        /// Joins two URL parts with a slash between them and always ends the result with a slash.
        /// Example: "api/groups" and "/7" give "api/groups/7/", and "api/" and "7" give "api/7/".
        /// </summary>
        private static string AppendUrlPath(string baseUrl, string urlExtension)
        {
            string url;

            if (baseUrl.EndsWith("/"))
            {
                if (urlExtension.StartsWith("/"))
                {
                    url = baseUrl + urlExtension.Substring(1);
                }
                else
                {
                    url = baseUrl + urlExtension;
                }
            }
            else
            {
                if (urlExtension.StartsWith("/"))
                {
                    url = baseUrl + urlExtension;
                }
                else
                {
                    url = baseUrl + "/" + urlExtension;
                }
            }

            if (!url.EndsWith("/"))
            {
                return url + "/";
            }

            return url;
        }

        /// <summary>
        /// Returns true until a non-null mapping has been given, which the Load paths for
        /// DeviceSetup and OnBoardingConfig index into.
        /// </summary>
        public bool ServiceMappingNotInstantiated()
        {
            if (_serviceMapping != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only ExtendedDeviceGroup can be deleted, with a DELETE to ControlData/{Id}/. A response
        /// carrying an Error is posted to "Notify" and gives false; a null response counts as
        /// success. Any other T returns false without a request.
        /// </summary>
        public async Task<bool> Delete<T>(T item)
        {
            if (typeof(T) == typeof(ExtendedDeviceGroup))
            {
                var itemToDelete = item as ExtendedDeviceGroup;

                var response = await Client.DeleteAsync<AbstractResponse>(AppendUrlPath(_config.ControlData, itemToDelete.Id.ToString()));

                if (response != null && response.Error != null)
                {
                    MessagingCenter.Send(new NoConnectionMessage { Title = response.Error.ErrorCode.ToString(), Data = response.Error.ErrorDescription }, "Notify");

                    return false;
                }

                return true;
            }
            return false;
        }

        public Task DeleteAll<T>()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The endpoint is chosen from T. id is read only for Certificate and ExtendedDeviceGroup,
        /// while DeviceSetup and OnBoardingConfig depend on the service mapping.
        /// </summary>
        public async Task<T> Load<T>(string id) where T : class
        {
            var objType = typeof(T);

            if (objType == typeof(DeviceSetup))
            {
                ClientDataResponse deviceResponse = null;

                try
                {
                    // Mapping slot 0 gives the id for the device setup data; an exception or an
                    // error response gives null instead of throwing.
                    deviceResponse = await Client.GetDataAsync<ClientDataResponse>(string.Format(_config.ClientData, _serviceMapping.Mappings[0]));
                }
                catch (Exception e)
                {
                    return default(T);
                }

                if (deviceResponse == null || deviceResponse.Error != null)
                {
                    return default(T);
                }

                DeviceSetup deviceSetup = ProcessResponse(deviceResponse);

                // Slot 2 gives the id for the country list; this request is outside the try, so
                // its exceptions reach the caller.
                var countriesResponse = await Client.GetDataAsync<ClientDataResponse>(string.Format(_config.ClientData, _serviceMapping.Mappings[2]));
                ProcessCountriesResponse(countriesResponse, ref deviceSetup);
                return deviceSetup as T;
            }
            else if (objType == typeof(OnBoardingConfig))
            {
                ClientDataResponse configResponse = null;
                try
                {
                    // Mapping slot 1 gives the id for the onboarding configuration.
                    configResponse = await Client.GetDataAsync<ClientDataResponse>(string.Format(_config.ClientData, _serviceMapping.Mappings[1]));
                }
                catch (Exception e)
                {
                    return default(T);
                }

                if (configResponse == null || configResponse.Error != null)
                {
                    return default(T);
                }

                return ProcessConfig(configResponse) as T;
            }
            else if (objType == typeof(Certificate))
            {
                return (await CertificatService.Load(id)) as T;
            }
            else if (objType == typeof(ServiceMapping))
            {
                // The mapping is fetched with the fixed id 12, so it does not depend on a mapping
                // already being present.
                var response = await Client.GetDataAsync<ClientDataResponse>(string.Format(_config.ClientData, 12));
                
                if (response.Error != null)
                {
                    return default(T);
                }
                
                return ProcessMapping(response) as T;
            }
            else if (objType == typeof(ExtendedDeviceGroup))
            {
                // id fills the group tree template; an error response is posted to "Notify" and
                // gives null.
                var response = await Client.GetDataAsync<ExtendedDeviceDetailResponse>(string.Format(_config.DeviceGroupTree, (string)id));

                if (response.Error != null)
                {
                    MessagingCenter.Send(new NoConnectionMessage { Title = response.Error.ErrorCode.ToString(), Data = response.Error.ErrorDescription }, "Notify");

                    return default(T);
                }

                return ProcessDeviceGroup(response) as T;
            }

            return default(T);
        }

        /// <summary>
        /// Turns a binary expression such as g =&gt; g.Name == name into a query string; only its
        /// two operands are read. The first custom attribute on the left member supplies the query
        /// field name through its first constructor argument, so that attribute has to come first.
        /// The right side must be a member access.
        /// </summary>
        public async Task<T> Load<T>(Expression<Func<T, bool>> selector) where T : class
        {
            var exprBody = selector.Body as BinaryExpression;

            if (typeof(T) == typeof(ExtendedDeviceGroup))
            {
                ExtendedDeviceGroup group = null;

                var fieldName = (string)((exprBody.Left as MemberExpression).Member.CustomAttributes.ElementAt(0)).ConstructorArguments[0].Value;

                var rightBody = exprBody.Right as MemberExpression;
                object fieldValue;
                // A captured local is a field on a closure object held in a ConstantExpression, so
                // its value is read through FieldInfo on that object.
                if (rightBody.Expression is ConstantExpression)
                {
                    var objConst = (rightBody.Expression as ConstantExpression).Value;
                    fieldValue = ((FieldInfo)rightBody.Member).GetValue(objConst);
                }
                else
                {
                    // Otherwise the right member is taken to be a property: its owner expression
                    // is compiled and invoked to get the container, and the property is then read
                    // from it by name.
                    var prop = (PropertyInfo)rightBody.Member;
                    var container = System.Linq.Expressions.Expression.Lambda<Func<object>>(rightBody.Expression).Compile().Invoke();
                    fieldValue = container.GetType()
                                 .GetRuntimeProperty(prop.Name)
                                 .GetValue(container, null);
                }
    
                // Example: field "name" with value "Lab" requests ControlData + "?name=Lab"; the
                // value is inserted as it is, without URL encoding.
                var model = await Client.GetDataAsync<ListResponse<ExtendedDeviceGroup>>(_config.ControlData + string.Format("?{0}={1}", fieldName, fieldValue));

                if(model.Error != null)
                {
                    MessagingCenter.Send(new NoConnectionMessage { Title = model.Error.ErrorCode.ToString(), Data = model.Error.ErrorDescription }, "Notify");

                    // An error gives a group whose UUID is the empty Guid, while no match gives
                    // null.
                    var emptyGroup = new ExtendedDeviceGroup();
                    Guid guiD = System.Guid.Empty;
                    emptyGroup.UUID = guiD.ToString();
                    return emptyGroup as T;
                }

                // Only the first match is used.
                if (model.ResultList.Count > 0)
                {
                    group = model.ResultList[0];
                }

                return group as T;
            }

            return default(T);
        }

        /// <summary>
        /// Copies the detail response into a group and recurses into every descendant, so the whole
        /// child tree is built; Id is cast to int.
        /// </summary>
        private ExtendedDeviceGroup ProcessDeviceGroup(ExtendedDeviceDetailResponse msgDevice)
        {
            var msgResult = new ExtendedDeviceGroup();
            msgResult.Children = new List<ExtendedDeviceGroup>();
            msgResult.Id = (int)msgDevice.Id;
            msgResult.Description = msgDevice.Description;
            msgResult.Enabled = msgDevice.IsEnabled;
            msgResult.Name = msgDevice.Name;
            msgResult.ParentId = msgDevice.Parent;
            msgResult.UUID = msgDevice.UUID;

            foreach (var child in msgDevice.Descendants)
            {
                msgResult.Children.Add(ProcessDeviceGroup(child));
            }

            return msgResult;
        }

        /// <summary>
        /// Builds the mapping from the first result row. Keys that parse as integers become slots,
        /// and empty values become 0. Example: {"0":"15","1":"","x":"3"} gives {0:15, 1:0}. Two
        /// keys that parse to the same number, such as "1" and "01", make Add throw.
        /// </summary>
        private ServiceMapping ProcessMapping(ClientDataResponse msgResponse)
        {
            var msgMapping = new ServiceMapping();
            msgMapping.Mappings = new Dictionary<int, int>();
            foreach (var key in msgResponse.Results[0])
            {
                int count;
                if (int.TryParse(key.Key, out count))
                {
                    msgMapping.Mappings.Add(count, Convert.ToInt32(string.IsNullOrEmpty(key.Value) ? "0" : key.Value));
                }
            }
            return msgMapping;
        }

        /// <summary>
        /// Returns null when there is no first result row or fewer than two field infos. Otherwise
        /// each device URL is read from the result under the key of the field at a fixed position,
        /// with a built-in default when that position is out of range or the key is missing.
        /// </summary>
        private OnBoardingConfig ProcessConfig(ClientDataResponse msgResponse)
        {
            var msgConfig = new OnBoardingConfig { Device = new DeviceConfig() };

            if (msgResponse == null || msgResponse.Results == null || !msgResponse.Results.Any() || msgResponse.Results[0] == null)
            {
                return null;
            }

            if (msgResponse.Infos == null || msgResponse.Infos.Fields == null || msgResponse.Infos.Fields.Count() <= 1)
            {
                return null;
            }

            var result = msgResponse.Results[0];
            var infos = msgResponse.Infos.Fields;

            // Position n is read only when n < length, and length is the field count minus one.
            // Example: with 5 fields, length is 4, so positions 0 to 3 set Host, SetupUrl,
            // ReBootUrl and StatusUrl, and every other URL keeps its default. The last field is
            // never read.
            int length = msgResponse.Infos.Fields.Count() - 1;

            // A non-null static DeviceHost takes the place of any host in the response.
            msgConfig.Device.Host = DeviceHost ?? (length > 0 && result.ContainsKey(infos[0].Key.ToString()) ? result[infos[0].Key.ToString()] : "192.168.4.1");

            msgConfig.Device.SetupUrl = length > 1 && result.ContainsKey(infos[1].Key.ToString()) ? result[infos[1].Key.ToString()] : "/config/wifi/connect.cgi";

            msgConfig.Device.ReBootUrl = length > 2 && result.ContainsKey(infos[2].Key.ToString()) ? result[infos[2].Key.ToString()] : "/reboot.cgi";

            msgConfig.Device.StatusUrl = length > 3 && result.ContainsKey(infos[3].Key.ToString()) ? result[infos[3].Key.ToString()] : "/status.tpl";

            msgConfig.Device.TokenUrl = length > 7 && result.ContainsKey(infos[7].Key.ToString()) ? result[infos[7].Key.ToString()] : "/config/sec/token{0}.cgi";

            msgConfig.Device.AttachedDevicesUrl = length > 9 && result.ContainsKey(infos[9].Key.ToString()) ? result[infos[9].Key.ToString()] : "/config/att_dev.cgi";

            // Positions 4, 5, 6 and 8 supply the certificate URLs under the fixed keys default,
            // private, ca and carootcert.
            msgConfig.Device.CertificatsUrl = new Dictionary<string, string>
            {
                {"default", length > 4 && result.ContainsKey(infos[4].Key.ToString()) ? result[infos[4].Key.ToString()] : "/config/sec/standcert.cgi"}, 
                {"private",length > 5 && result.ContainsKey(infos[5].Key.ToString()) ? result[infos[5].Key.ToString()] : "/config/sec/privkey.cgi"}, 
                {"ca",length > 6 && result.ContainsKey(infos[6].Key.ToString()) ? result[infos[6].Key.ToString()] : "/config/sec/cacert.cgi"},
                {"carootcert",length > 8 && result.ContainsKey(infos[8].Key.ToString()) ? result[infos[8].Key.ToString()] : "/config/sec/carootcert.cgi"}
            };
            return msgConfig;
        }

        /// <summary>
        /// Replaces the setup's country list with the value under key "0" from every result row, in
        /// order.
        /// </summary>
        private void ProcessCountriesResponse(ClientDataResponse msgCResponse, ref DeviceSetup setup)
        {
            setup.Countries = new List<string>();
            foreach (var country in msgCResponse.Results)
            {
                setup.Countries.Add(country["0"]);
            }
        }


        /// <summary>
        /// Every field except one labelled "name" becomes a label-to-value entry taken from the
        /// first row, and a repeated label makes Add throw. Identifier is the value under the first
        /// field's key, whatever that field's label is.
        /// </summary>
        private DeviceSetup ProcessResponse(ClientDataResponse msgResponse)
        {
            var setups = new Dictionary<string, string>();
            foreach (var field in msgResponse.Infos.Fields)
            {
                if (field.Label.CompareTo("name") == 0) continue;

                setups.Add(field.Label, msgResponse.Results[0][field.Key.ToString()]);
            }
            return new DeviceSetup
            {
                Setup = setups,
                Identifier = msgResponse.Results[0][msgResponse.Infos.Fields[0].Key.ToString()]
            };
        }

        /// <summary>
        /// Certificate and any unhandled T give an empty list. For groups the response's ResultList
        /// is returned, cast through as; the type check makes that cast match.
        /// </summary>
        public async Task<List<T>> LoadAll<T>() where T : class
        {
            var items = new List<T>();
            if (typeof(T) == typeof(Certificate))
            {
            }
            else if (typeof(T) == typeof(ExtendedDeviceGroup))
            {
                var modelResult = await Client.GetDataAsync<ListResponse<ExtendedDeviceGroup>>(_config.ControlData);
                return modelResult.ResultList as List<T>;
            }

            return items;
        }

        /// <summary>
        /// Returns the created or updated id. It returns 0 for a reported failure, a device that
        /// already exists, or an unhandled T, and any exception is also turned into 0.
        /// </summary>
        public async Task<int> Save<T>(string key, T item)
        {
            try
            {
                var obType = typeof(T);

                // A device is added to its sensor group as default, and a main device also joins
                // its location group; zero ids are skipped.
                if (obType == typeof(DeviceRecord))
                {
                    var groups = new List<DeviceCreationRequest.DeviceGroup>();

                    var device = item as DeviceRecord;
                    if (device.SensorId != 0)
                    {
                        var group = new DeviceCreationRequest.DeviceGroup { Id = device.SensorId, IsDefault = true };
                        groups.Add(group);
                    }

                    if(device.LocationId != 0 && device.Type == SensorType.MainDevice)
                    {
                        var mainGroup = new DeviceCreationRequest.DeviceGroup { Id = device.LocationId, IsDefault = false };
                        groups.Add(mainGroup);
                    }

                    // The device ID fills both Id and TcuOnboardID.
                    var reqItem = new DeviceCreationRequest
                        {
                            Id = device.ID,
                            TcuOnboardID = device.ID,
                            Enabled = true,
                            TcuType = 7,
                            Interval = 1,
                            Groups = groups
                        };

                    // A device whose name already exists is reported and not posted; this check
                    // runs inside the try as well.
                    if (await CheckIfDeviceExists(device.ID))
                    {
                        MessagingCenter.Send(new InformationMessage { Title = reqItem.TcuOnboardID, Data = "Device already exists." }, "Notify");
                        
                        return 0; 
                    }
        
                    var deviceDetail = await Client.PostDataAsync<DeviceCreationRequest, DeviceDetailResponse>(_config.DeviceGroupCreation, reqItem);
                    if (deviceDetail.Error != null)
                    {
                        MessagingCenter.Send(new InformationMessage { Title = reqItem.TcuOnboardID, Data = deviceDetail.Error.ErrorDescription }, "Notify");

                        return 0;
                    }

                    // A list of Errors is checked after the single Error, and only the first
                    // message is posted.
                    if (deviceDetail.Errors != null && deviceDetail.Errors.Count() > 0)
                    {
                        MessagingCenter.Send(new InformationMessage { Title = reqItem.TcuOnboardID, Data = deviceDetail.Errors[0].Message }, "Notify");

                        return 0;
                    }

                    return (int)deviceDetail.Id;
                }
                else if (obType == typeof(ExtendedDeviceGroup))
                {
                    var group = item as ExtendedDeviceGroup;
                    var reqItem = new DeviceGroupCreationRequest { Name = group.Name, ParentId = group.ParentId, Enabled = true };

                    DeviceDetailResponse result = null;
                    // A positive Id updates the group with a PUT to ControlData/{Id}/, while zero
                    // or a negative Id creates it with a POST.
                    if (group.Id > 0)
                    {
                        var changeUrl = AppendUrlPath(_config.ControlData, group.Id.ToString());
                        result = await Client.PutDataAsync<DeviceGroupCreationRequest, DeviceDetailResponse>(changeUrl, reqItem);
                    }
                    else
                    {
                        result = await Client.PostDataAsync<DeviceGroupCreationRequest, DeviceDetailResponse>(_config.ControlData, reqItem);
                    }



                    return (int)result.Id;
                }
            }
            catch (Exception e)
            {
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// Queries devices filtered by name, then returns true only when a returned device's Name
        /// equals deviceName exactly, with a case-sensitive comparison.
        /// </summary>
        public async Task<bool> CheckIfDeviceExists(string deviceName)
        {
            var url = DefaultSettings.DevicesUrl + "?name=" + deviceName;
            var response = await Client.GetDataAsync<ListResponse<DeviceDto>>(url);

            if(response.ResultList.Any())
            {
                foreach(var device in response.ResultList)
                {
                    if (device.Name == deviceName)
                        return true;
                }

                return false;
            }

            return false;
        }

        public Task SaveAll<T>(List<T> items)
        {
            throw new NotImplementedException();
        }

        public Task InsertAllOrUpdate<T>(List<T> items)
        {
            throw new NotImplementedException();
        }

        public List<T> Query<T>(string query, params object[] args) where T : class
        {
            throw new NotImplementedException();
        }

        public Task Update<T>(T item)
        {
            throw new NotImplementedException();
        }
    }
}
