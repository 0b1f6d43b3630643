/*
 * Streams reporting data as server-sent events and raises each data line as a ReportingMessageBase
 * through MessageReceived. ValidateReportingClientConfig checks a config against the server's
 * datasource definition and the customer's device groups. SetConfigAndStartDataStream asks the
 * server for a datasource UUID, builds a GET carrying session and CSRF cookies plus the customer
 * UUID, and reads the response line by line. Reading stops when the stream ends, when
 * StopDataStream is called, or when the request is cancelled. The ITMatixClient is resolved lazily
 * and reused by all calls, and each instance owns one HttpClient for the stream, which
 * StopDataStream cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Text;
using NorsaLix.BaseKit.DTOs;
using NorsaLix.BaseKit.Services.Impl.Responses;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Core;
using NorsaLix.BaseKit.Exceptions;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.Impl.Requests;

namespace NorsaLix.BaseKit.Services.Impl
{
    public class ReportingClientSSE
    {
        private const string DefaultEventType = "message";
        /// <summary>
        /// Updated from each id line and only written to debug output.
        /// </summary>
        private string LastEventId = string.Empty;
        public string StreamConfigKey;
        /// <summary>
        /// Set by StopDataStream and checked once per loop iteration in ReadAsync; cleared each
        /// time a stream is started.
        /// </summary>
        private bool STOP_SEMAPHORE = false;
        /// <summary>
        /// Upper bound on consecutive blank lines that ReadAsync tolerates before throwing.
        /// </summary>
        private int MAX_LOOP_GUARD_VALUE = 1000;

        public delegate void MessageReceivedHandler(object sender, ReportingMessageBase data);

        public event MessageReceivedHandler MessageReceived;

        protected ErrorMessageService ErrorMessageService;
        private HttpClient HttpClient;
        private ITMatixClient NorsalixClient;
        /// <summary>
        /// Its Id scopes the device and device group lookups during validation.
        /// </summary>
        private LandaRialication LandaRialication { get; set; }

        /// <summary>
        /// StreamConfigKey stays null with this constructor.
        /// </summary>
        public ReportingClientSSE(LandaRialication landaRia)
        {
            this.HttpClient = this.CreateHttpClient();
            this.LandaRialication = landaRia;
            this.ErrorMessageService = XLabs.Ioc.Resolver.Resolve<ErrorMessageService>();
        }

        public ReportingClientSSE(string streamConfigKey, LandaRialication landaRia)
        {
            this.HttpClient = this.CreateHttpClient();
            this.StreamConfigKey = streamConfigKey;
            this.LandaRialication = landaRia;
            this.ErrorMessageService = XLabs.Ioc.Resolver.Resolve<ErrorMessageService>();
        }

        /// <summary>
        /// The returned task completes only when the stream ends, so awaiting it holds the caller
        /// for the stream's whole lifetime; a null or empty UUID throws DatasourceNotFound before
        /// any stream request is made.
        /// </summary>
        public async Task SetConfigAndStartDataStream(ReportingClientConfig config)
        {
            this.SetNorsalixClient();

            var datasourceUUID = await this.GetStreamSourceUUID(config);

            if (string.IsNullOrEmpty(datasourceUUID))
            {
                throw new NorsaLixException(ErrorTypes.DatasourceNotFound);
            }

            await this.ConnectToDatasourceAndStartStreaming(this.NorsalixClient.GetBaseUri(),
                 datasourceUUID,
                 this.NorsalixClient.GetCurrentUser());

        }

        private async Task<string> GetStreamSourceUUID(ReportingClientConfig config)
        {
            // The ids from config are posted unchanged, and only DatasourceUUID is taken from the
            // reply.
            ReportingDataSourceRequest dataSourceRequest = new ReportingDataSourceRequest
            {
                DeviceUUIDs = config.DeviceUUIDs,
                FeatureIds = config.FeatureIds,
                DatasourceUUID = config.DatasourceUUID
            };

            ReportingDataSourceResponse reportingDataSourceResponse = await this.NorsalixClient.
                PerformReportingRequestPost<ReportingDataSourceResponse>(DefaultSettings.SSEventsReportingSourcePath, dataSourceRequest);

            return reportingDataSourceResponse.DatasourceUUID;
        }

        public async Task ValidateReportingClientConfig(ReportingClientConfig config)
        {
            //It is required to have at least one device  for the stream source
            if (config.DeviceUUIDs == null || config.DeviceUUIDs.Count == 0)
            {
                throw new NorsaLixException(ErrorTypes.NoDevicesSelected);
            }

            // The client is resolved here as well, because validation can run before
            // SetConfigAndStartDataStream has resolved it.
            this.SetNorsalixClient();

            var streamSourceDefinitionStr = await this.NorsalixClient.PerformReportingRequestGet<ReportingDataSourceDefinitionResponse>(DefaultSettings.SSEventsReportingSourceDefinitionPath + config.DatasourceUUID);

            //If the user has an error to retrive the source definition MAYBE he doesn't have
            //configured a reporting feature
            if (streamSourceDefinitionStr.DeviceGroupsToInclude == null && streamSourceDefinitionStr.DatasourceUUID == null)
            {
                throw new NorsaLixException(ErrorTypes.NoDatasourceForCustomer);
            }

            ListResponse<DeviceGroup> devicesInGroupsResponse = await this.NorsalixClient.GetDevicesAsync(this.LandaRialication.Id, true, true, false);
            // Errors here are shown but not thrown; execution continues and reads ResultList from
            // the error response.
            if (devicesInGroupsResponse.IsError())
            {
                this.ErrorMessageService.ShowErrorMessage(devicesInGroupsResponse.Error);
            }
            List<DeviceGroup> devicesInGroups = devicesInGroupsResponse.ResultList;

            // getting all the device groups of the system
            ListResponse<DeviceGroup> alldeviceGroups = await this.NorsalixClient.GetDeviceGroupsAsync(this.LandaRialication.Id, true);
            if (alldeviceGroups.IsError())
            {
                this.ErrorMessageService.ShowErrorMessage(alldeviceGroups.Error);
            }

            // creating a real device from by mapping the information with the devices in groups
            foreach (DeviceGroup deviceGroup in alldeviceGroups.ResultList)
            {
                // Copies each group's UUID onto the group with the same Id in the
                // devices-in-groups list, skipping groups with no match; for example, group Id 7
                // found in both lists gets its UUID from alldeviceGroups.
                DeviceGroup realDeviceGroup = devicesInGroups.FirstOrDefault(x => x.Id == deviceGroup.Id);
                if (realDeviceGroup != null)
                {
                    realDeviceGroup.UUID = deviceGroup.UUID;
                }
            }

            //checks if the datasource supports the select device group features
            foreach (int featureId in config.FeatureIds)
            {
                // Each requested feature must appear in the definition's FeatureIdsToInclude, and
                // the first missing one throws; an empty FeatureIds list passes.
                if (!streamSourceDefinitionStr.FeatureIdsToInclude.Any(x => x == featureId))
                {
                    throw new NorsaLixException(ErrorTypes.FeatureNotInStreamDefinition);
                }
            }
        }

        private async Task ConnectToDatasourceAndStartStreaming(Uri baseUri, string sourceUUID, User currentUser)
        {
            // If SSEventsReportingPath is relative and the base path has no trailing slash, Uri
            // resolution replaces its last segment: /api/v1 plus events/x gives /api/events/x,
            // while /api/v1/ gives /api/v1/events/x.
            Uri requestUri = new Uri(baseUri, DefaultSettings.SSEventsReportingPath + sourceUUID);
            string currentCustomerUUID = await this.NorsalixClient.GetCurrentCustomerUUID();

            // Reset here so that an instance stopped earlier can stream again; it must be cleared
            // before ReadAsync starts looping.
            this.STOP_SEMAPHORE = false;

            var httpRequest = new HttpRequestMessage(HttpMethod.Get, requestUri);
            httpRequest = this.AddRequestHeaders(httpRequest, currentCustomerUUID, currentUser);

            await ReadAsync(httpRequest);
        }

        /// <summary>
        /// This method wire the http client timeout using the default 
        /// request timeout setting
        /// </summary>
        /// <returns></returns>
        private HttpClient CreateHttpClient()
        {
            return new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(DefaultSettings.HttpRequestTimeoutSeconds)
            };
        }

        /// <summary>
        /// This method will wire the dependency injection to the norsalix client
        /// </summary>
        private void SetNorsalixClient()
        {
            if (this.NorsalixClient == null)
            {
                // Resolved at most once per instance and reused after that.
                this.NorsalixClient = XLabs.Ioc.Resolver.Resolve<ITMatixClient>();
            }
        }
        
        /// <summary>
        /// This method will add the request headers to the HttpMessageRequest and return the message with
        /// all the headers
        /// </summary>
        /// <param name="httpRequest"></param>
        /// <param name="customerUUID"></param>
        /// <param name="currentUser"></param>
        /// <returns></returns>
        private HttpRequestMessage AddRequestHeaders(HttpRequestMessage httpRequest, string customerUUID, User currentUser)
        {
            // Session and CSRF values share one cookie header in name=value;name=value form; with
            // session abc and token xyz it reads SessionName=abc;CsrfName=xyz, using the names
            // from DefaultSettings.
            httpRequest.Headers.Add("cookie",
                DefaultSettings.CookieSessionId +
                "=" +
                currentUser.SessionId +
                ";" +
                DefaultSettings.CookieCSRFToken +
                "=" +
                currentUser.CsrfToken);

            httpRequest.Headers.Add("customer-uuid", customerUUID);
            httpRequest.Headers.Add("accept", DefaultSettings.ContentTypeTextEventStream);

            return httpRequest;
        }

        private async Task ReadAsync(HttpRequestMessage request)
        {
            try
            {
                // ResponseHeadersRead makes SendAsync return once the headers arrive, so the body
                // can be read as a live stream instead of being buffered to its end.
                using (HttpResponseMessage response = await this.HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
                {
                    // A non-success status throws HttpRequestException, which is not caught here
                    // and reaches the caller after the finally block has run.
                    response.EnsureSuccessStatusCode();

                    IEnumerable<string> contentTypes;
                    if (response.Headers.TryGetValues("content-type", out contentTypes) || contentTypes != null && !contentTypes.Contains(DefaultSettings.ContentTypeTextEventStream))
                    {
                        throw new ArgumentException("Specified URI does not return server-sent events");
                    }

                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                        using (StreamReader streamReader = new StreamReader(stream))
                        {
                            StringBuilder data = new StringBuilder(String.Empty);

                            // Counts consecutive blank lines; any non-empty line resets it to
                            // zero.
                            int WhileLoopGuard = 0;

                            while (!this.STOP_SEMAPHORE)
                            {
                                string line = await streamReader.ReadLineAsync();

                                // A null line means the server closed the stream, which ends
                                // reading normally.
                                if (line == null)
                                {
                                    break;
                                }

                                if (string.IsNullOrEmpty(line))
                                {
                                    // With the limit at 1000, 1001 consecutive blank lines are
                                    // tolerated and the 1002nd throws; each one waits 999 ms, so
                                    // about 16.7 minutes of blank lines pass first.
                                    if (WhileLoopGuard > MAX_LOOP_GUARD_VALUE)
                                    {
                                        throw new Exception("Inifnite loop...");
                                    }

                                    WhileLoopGuard++;
                                    // A blank line ends an event, but here it only clears the
                                    // builder, because each data line is dispatched as soon as it
                                    // is read below.
                                    data.Clear();

                                    await Task.Delay((1000 - 1));

                                    continue;
                                }

                                WhileLoopGuard = 0;

                                // The field name is the text before the first colon and the value
                                // is the rest, trimmed: data: abc gives field data and value abc;
                                // a bare data line gives an empty value; a line starting with a
                                // colon has an empty field name and matches no case.
                                int valueIndex = line.IndexOf(':');

                                string fieldName;
                                if (valueIndex == -1)
                                {
                                    fieldName = line;
                                    valueIndex = line.Length;
                                }
                                else
                                {
                                    fieldName = line.Substring(0, valueIndex);
                                    ++valueIndex;
                                }

                                var value = line.Substring(valueIndex).Trim();
                                switch (fieldName)
                                {
                                    case "data":
                                        // Handlers run synchronously inside the reading loop, so a
                                        // slow handler delays reading; each data line becomes its
                                        // own message, with no event type attached.
                                        if (this.MessageReceived != null)
                                        {
                                            this.MessageReceived(this, new ReportingMessageBase() { jsonRawData = value });
                                        }
                                        
                                        // After each data message the loop pauses 2000 ms, on top
                                        // of the 10 ms pause that follows every non-empty line.
                                        await Task.Delay(2000);

                                        break;

                                    case "id":
                                        LastEventId = value;

                                        Debug.WriteLine(LastEventId);
                                        break;

                                    // Event names are read but ignored, so data from every event
                                    // type goes to MessageReceived.
                                    case "event":
                                        break;
                                }

                                await Task.Delay(10);
                            }
                        }
                    }
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                // Cancellation, whether from StopDataStream or the HttpClient timeout, ends the
                // stream quietly instead of reaching the caller.
                Debug.WriteLine("Http request is cancelled...finishing stream");
                return;
            }
            finally
            {
                // Runs on every exit path, errors included, and cancels all pending requests on
                // this instance's HttpClient.
                this.HttpClient.CancelPendingRequests();

                Debug.WriteLine("Finished stream...");
            }
        }

        public void StopDataStream()
        {
            // The flag is checked only between lines, so pending requests are also cancelled; the
            // TaskCanceledException this can cause is caught in ReadAsync.
            this.STOP_SEMAPHORE = true;
            this.HttpClient.CancelPendingRequests();
        }
    }
}
