/*
 * Turns report containers and domain objects into request payloads for trip, trip-point,
 * time-series, device-data, device-status and cost-center queries. The builder holds no state, and
 * each method creates a fresh request from its arguments. The trip and trip-point builders read
 * the current device UUID from the key-value store resolved through the XLabs Resolver. They
 * restrict results to that one device under a condition placeholder named
 * DEFAULT_SEARCH_PLACEHOLDER. The time-series and device-data builders instead take the device
 * list from the caller and wrap their request in a PaginatedRequest with the given page and page
 * size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaLix.BaseKit.DTOs.Reporting;
using NorsaLix.BaseKit.Elements.Reporting.Renderers;
using NorsaLix.BaseKit.Elements.Reporting.Selectors;
using NorsaLix.BaseKit.Services;
using NorsaLix.BaseKit.Services.CostCenters;
using NorsaLix.BaseKit.Services.CostCenters.Contacts;
using NorsaLix.BaseKit.Services.CostCenters.Requests;
using NorsaLix.BaseKit.Services.Impl.Requests;
using NorsaLix.BaseKit.Services.Impl.Requests.Reporting;
using NorsaLix.BaseKit.Utils.Converters;
using NorsaLix.BaseKit.Utils.Tools;
using XLabs.Ioc;

namespace NorsaLix.BaseKit.Reporting.Utils
{
    /// <summary>
    /// No method reads or writes fields, so one instance can serve any number of builds, in any
    /// order.
    /// </summary>
    public class ReportingRequestPayloadBuilder
    {

        public ReportingRequestPayloadBuilder()
        {
        }

        /// <summary>
        /// Builds a trip list query with six fixed columns named by the container's
        /// TripsSelectionColumns, newest first, limited to the stored device and to the container's
        /// time window. Container and its TripsSelectionColumns must be non-null, or a
        /// NullReferenceException is thrown while the initializer runs.
        /// </summary>
        public TripsRequest BuildTripsRequestPayload(TripsSelectorContainer Container)
        {
            // The start-timestamp column from the container is used both as a selected column and
            // as the descending sort key, so changing that name in the container changes both.
            TripsRequest request = new TripsRequest()
            {
                TripPropertiesToSelect = new List<ColumnForSelect>()
                {
                    new ColumnForSelect() { ColumnName = Container.TripsSelectionColumns.StartTimestamp },
                    new ColumnForSelect() { ColumnName = Container.TripsSelectionColumns.EndTimestamp },
                    new ColumnForSelect() { ColumnName = Container.TripsSelectionColumns.DeviceUid },
                    new ColumnForSelect() { ColumnName = Container.TripsSelectionColumns.TripId },
                    new ColumnForSelect() { ColumnName = Container.TripsSelectionColumns.Mileage },
                    new ColumnForSelect() { ColumnName = Container.TripsSelectionColumns.Duration }
                },
                OrderingFilters = new List<OrderingFilter>()
                {
                    new OrderingFilter() { ColumnName = Container.TripsSelectionColumns.StartTimestamp , OrderingFilterType = "DESC"}
                }
            };

            // The device comes from persisted settings rather than from the container; whatever
            // Load returns is placed unchanged as the only value of the IN list below.
            string DeviceUUID = Resolver.Resolve<IKeyValueStoreService>().Load(DefaultSettings.UrlPlaceholderDeviceUUID);

            request.ConditionPlaceholders = new List<ConditionPlaceholder>()
            {
                new ConditionPlaceholder()
                {
                    // The trip and trip-point builders in this class all use this same literal
                    // placeholder name.
                    ConditionPlaceholderName = "DEFAULT_SEARCH_PLACEHOLDER",
                    ConditionsHolder = new ConditionsHolder()
                    {
                        MultiDimensionConditions = new List<Condition<List<object>>>()
                        {
                            new Condition<List<object>>()
                            {
                                // An IN condition with a one-element list restricts the trips to
                                // exactly one device while keeping the multi-dimension condition
                                // shape.
                                ColumnName = Container.TripsSelectionColumns.DeviceUid,
                                ConditionOperation = ConditionOperations.IN,
                                value = new List<object>()
                                {
                                    DeviceUUID
                                }
                            }
                        },
                        TimestampConditions = new List<Condition<long>>()
                        {
                            new Condition<long>()
                            {
                                // The window is inclusive and uses two columns: start at or after
                                // From and end at or before Last, so a trip must lie wholly inside
                                // the range. The DateTimeOffset(DateTime) constructor treats Local
                                // and Unspecified kinds as local time; a UTC DateTime one second
                                // past the Unix epoch gives 1000.
                                ColumnName = Container.TripsSelectionColumns.StartTimestamp,
                                ConditionOperation = ConditionOperations.GREATER_EQUALS,
                                value = new DateTimeOffset(DateTimeCodeConverter.CodeToDateTime(Container.FromTimeStamp)).ToUnixTimeMilliseconds()
                            },
                            new Condition<long>()
                            {
                                ColumnName = Container.TripsSelectionColumns.EndTimestamp,
                                ConditionOperation = ConditionOperations.LESS_EQUALS,
                                value = new DateTimeOffset(DateTimeCodeConverter.CodeToDateTime(Container.LastTimeStamp)).ToUnixTimeMilliseconds()
                            }
                        }
                    }
                }
            };
            // The total cap and the page size are both ResultMaxCount, so page 1 can hold every
            // allowed result. For example, ResultMaxCount 50 asks for at most 50 trip items,
            // delivered as page 1 with 50 results per page.
            request.MaxResultCount = new MaxResultCount()
            {
                MaxCount = Container.ResultMaxCount,
                ResultCountType = "TRIP_ITEMS"
            };
            request.PagingRequestParams = new PagingRequestParams()
            {
                Page = 1,
                ResultsPerPage = Container.ResultMaxCount
            };

            return request;
        }

        /// <summary>
        /// Builds a trip query whose selected columns and ordering come from the table container.
        /// The device and time conditions use fixed column names instead of names supplied by the
        /// container.
        /// </summary>
        public TripsRequest BuildTripsRequestPayload(TableReportContainer Container)
        {
            TripsRequest request = new TripsRequest();
            // Features must be non-null, because Select throws ArgumentNullException at once on a
            // null source. An empty Features gives a request with no selected columns. The feature
            // ids keep their container order.
            IEnumerable<string> selectedColumns = Container.Features.Select(feature => feature.Id);

            request.TripPropertiesToSelect = new List<ColumnForSelect>();
            foreach (string column in selectedColumns)
            {
                request.TripPropertiesToSelect.Add(new ColumnForSelect()
                {
                    ColumnName = column
                });
            }

            // The ordering type sent is SortType's ToString text, so renaming SortType's values
            // changes the request. OrderBy is used even when empty, whereas the device-data
            // builder skips an empty OrderBy.
            request.OrderingFilters = new List<OrderingFilter>()
                {
                    new OrderingFilter() { ColumnName = Container.OrderBy , OrderingFilterType = Container.SortType.ToString()}
                };

            // As in the other trip builders, the device comes from the key-value store and not
            // from the container.
            string DeviceUUID = Resolver.Resolve<IKeyValueStoreService>().Load(DefaultSettings.UrlPlaceholderDeviceUUID);

            request.ConditionPlaceholders = new List<ConditionPlaceholder>()
                {
                    new ConditionPlaceholder()
                    {
                        ConditionPlaceholderName = "DEFAULT_SEARCH_PLACEHOLDER",
                        ConditionsHolder = new ConditionsHolder()
                        {
                            MultiDimensionConditions = new List<Condition<List<object>>>()
                            {
                                new Condition<List<object>>()
                                {
                                    // Unlike the TripsSelectorContainer overload, this column name
                                    // is a fixed string rather than a container value.
                                    ColumnName = "device_uid",
                                    ConditionOperation = ConditionOperations.IN,
                                    value = new List<object>()
                                    {
                                        DeviceUUID
                                    }
                                }
                            },
                            TimestampConditions = new List<Condition<long>>()
                            {
                                new Condition<long>()
                                {
                                    // The window is the same inclusive pair as in the first
                                    // overload: start_ts at or after From and end_ts at or before
                                    // Last, each converted to Unix milliseconds through
                                    // DateTimeOffset.
                                    ColumnName = "start_ts",
                                    ConditionOperation = ConditionOperations.GREATER_EQUALS,
                                    value = new DateTimeOffset(DateTimeCodeConverter.CodeToDateTime(Container.FromTimeStamp)).ToUnixTimeMilliseconds()
                                },
                                new Condition<long>()
                                {
                                    ColumnName = "end_ts",
                                    ConditionOperation = ConditionOperations.LESS_EQUALS,
                                    value = new DateTimeOffset(DateTimeCodeConverter.CodeToDateTime(Container.LastTimeStamp)).ToUnixTimeMilliseconds()
                                }
                            }
                        }
                    }
                };
                // ResultMaxCount again serves as both the total cap and the size of the single
                // requested page.
                request.MaxResultCount = new MaxResultCount()
                {
                    MaxCount = Container.ResultMaxCount,
                    ResultCountType = "TRIP_ITEMS"
                };
                request.PagingRequestParams = new PagingRequestParams()
                {
                    Page = 1,
                    ResultsPerPage = Container.ResultMaxCount
                };

            return request;
        }

        /// <summary>
        /// Fetches the position points of one trip: five columns named by MapTripsColumnNames, an
        /// equality condition on the trip id, the stored device, and ascending start timestamps so
        /// the oldest points come first.
        /// </summary>
        public TripPointsRequest BuildTripPointsRequestPayload(string TripId, MapTripsContainer Container)
        {
            // Unlike the trip builders, the cap and the page size come from two separate values,
            // ResultMaxCount and ResultsPerPage, and the count type is "TRIP" rather than
            // "TRIP_ITEMS". With ResultMaxCount 1000 and ResultsPerPage 200, only the first 200
            // points are requested, because Page is fixed at 1.
            TripPointsRequest request = new TripPointsRequest()
            {
                ColumnsForSelect = new List<ColumnForSelect>()
                {
                    new ColumnForSelect(){ColumnName = Container.MapTripsColumnNames.TripId},
                    new ColumnForSelect(){ColumnName = Container.MapTripsColumnNames.StartTimestamp},
                    new ColumnForSelect(){ColumnName = Container.MapTripsColumnNames.EndTimestamp},
                    new ColumnForSelect(){ColumnName = Container.MapTripsColumnNames.Latitude},
                    new ColumnForSelect(){ColumnName = Container.MapTripsColumnNames.Longitude}
                },
                MaxResultCount = new MaxResultCount()
                {
                    MaxCount = Container.ResultMaxCount,
                    ResultCountType = "TRIP"
                },
                PagingRequestParams = new PagingRequestParams()
                {
                    Page = 1,
                    ResultsPerPage = Container.ResultsPerPage
                }
            };

            // The device filter is read from the key-value store, exactly as in the trip builders.
            string DeviceUUID = Resolver.Resolve<IKeyValueStoreService>().Load(DefaultSettings.UrlPlaceholderDeviceUUID);
            request.ConditionPlaceholders = new List<ConditionPlaceholder>()
            { 
                new ConditionPlaceholder()
                {
                    ConditionPlaceholderName = "DEFAULT_SEARCH_PLACEHOLDER",
                    ConditionsHolder = new ConditionsHolder()
                    {
                        DimensionConditions = new List<Condition<object>>()
                        {
                            new Condition<object>()
                            {
                                // The trip id goes into DimensionConditions as a single-value
                                // EQUALS, while the device stays in MultiDimensionConditions as an
                                // IN list; both conditions sit in the one placeholder.
                                ColumnName = Container.MapTripsColumnNames.TripId,
                                ConditionOperation = ConditionOperations.EQUALS,
                                value = TripId
                            }
                        },
                        MultiDimensionConditions = new List<Condition<List<object>>>()
                        {
                            new Condition<List<object>>()
                            {
                                ColumnName = Container.MapTripsColumnNames.DeviceUid,
                                ConditionOperation = ConditionOperations.IN,
                                value = new List<object>()
                                {
                                    DeviceUUID
                                }
                            }
                        }
                    }
                }
            };

            // Ascending start timestamp puts the points in chronological order; without this
            // ordering the request carries no sort.
            request.OrderingFilters = new List<OrderingFilter>()
            {
                new OrderingFilter()
                {
                    ColumnName = Container.MapTripsColumnNames.StartTimestamp,
                    OrderingFilterType = "ASC"
                }
            };

            return request;
        }

        /// <summary>
        /// Same request as the single-trip overload, except that the trip ids go into an IN
        /// condition. Points for several trips are therefore requested together, ordered only by
        /// start timestamp and not grouped by trip.
        /// </summary>
        public TripPointsRequest BuildTripPointsRequestPayload(List<string> TripIds, MapTripsContainer Container)
        {
            TripPointsRequest request = new TripPointsRequest()
            {
                ColumnsForSelect = new List<ColumnForSelect>()
                {
                    new ColumnForSelect(){ColumnName = Container.MapTripsColumnNames.TripId},
                    new ColumnForSelect(){ColumnName = Container.MapTripsColumnNames.StartTimestamp},
                    new ColumnForSelect(){ColumnName = Container.MapTripsColumnNames.EndTimestamp},
                    new ColumnForSelect(){ColumnName = Container.MapTripsColumnNames.Latitude},
                    new ColumnForSelect(){ColumnName = Container.MapTripsColumnNames.Longitude}
                },
                MaxResultCount = new MaxResultCount()
                {
                    MaxCount = Container.ResultMaxCount,
                    ResultCountType = "TRIP"
                },
                PagingRequestParams = new PagingRequestParams()
                {
                    Page = 1,
                    ResultsPerPage = Container.ResultsPerPage
                }
            };

            string DeviceUUID = Resolver.Resolve<IKeyValueStoreService>().Load(DefaultSettings.UrlPlaceholderDeviceUUID);
            request.ConditionPlaceholders = new List<ConditionPlaceholder>()
            {
                new ConditionPlaceholder()
                {
                    ConditionPlaceholderName = "DEFAULT_SEARCH_PLACEHOLDER",
                    ConditionsHolder = new ConditionsHolder()
                    {
                        MultiDimensionConditions = new List<Condition<List<object>>>()
                        {
                            new Condition<List<object>>()
                            {
                                // ToList<object> copies the id strings into a new object list. A
                                // null TripIds throws ArgumentNullException here, and an empty
                                // list gives an IN condition with no values.
                                ColumnName = Container.MapTripsColumnNames.TripId,
                                ConditionOperation = ConditionOperations.IN,
                                value = TripIds.ToList<object>()
                            },
                            new Condition<List<object>>()
                            {
                                ColumnName = Container.MapTripsColumnNames.DeviceUid,
                                ConditionOperation = ConditionOperations.IN,
                                value = new List<object>()
                                {
                                    DeviceUUID
                                }
                            }
                        }
                    }
                }
            };

            request.OrderingFilters = new List<OrderingFilter>()
            {
                new OrderingFilter()
                {
                    // The ordering is the same as in the single-trip overload; the trip id is not
                    // part of the sort key.
                    ColumnName = Container.MapTripsColumnNames.StartTimestamp,
                    OrderingFilterType = "ASC"
                }
            };

            return request;
        }

        /// <summary>
        /// Builds a paginated time-series query for the chart's measurements over the caller's
        /// devices. The time window is converted through the helper at the bottom rather than
        /// through DateTimeOffset as in the trip builders.
        /// </summary>
        public PaginatedRequest<TimeSeriesRequestDto> BuildTimeSeriesRequestPayload(int page, int pageSize, ChartReportContainer Container, List<string> devices, List<EntityColumns> entityColumns)
        {
            // Measurement ids are copied in container order, and duplicates are kept.
            List<string> feature_names = new List<string>();
            foreach (var measurement in Container.Measurements)
            {
                feature_names.Add(measurement.Id);
            }

            // devices is stored by reference in DeviceUids but copied into the entity filter, so a
            // later change to the caller's list shows up only in DeviceUids. A null devices throws
            // ArgumentNullException when the copy is made.
            var timeSeriesRequest = new TimeSeriesRequestDto()
            {
                DeviceUids = devices,
                MeasureNames = feature_names,
                StartUnixTsMs = GetUnixTimeStampInMilisecondsFromTimeStampString(Container.FromTimeStamp),
                EndUnixTsMs = GetUnixTimeStampInMilisecondsFromTimeStampString(Container.LastTimeStamp),
                TimeZoneString = DefaultSettings.TimeZoneUTC,
                EntityFilter = new List<EntityEntryIds>()
                    {
                        new EntityEntryIds()
                        {
                            // The entity id is fixed at 1 here and in the table overload; every
                            // device in devices becomes an entry uid for that entity.
                            EntityId = 1,
                            EntryUidsToFilterBy = new List<string>(devices)
                        }
                    },
                EntityColumnsToSelect = entityColumns
            };

            // page and pageSize pass through unchecked; this method validates neither value.
            return new PaginatedRequest<TimeSeriesRequestDto>()
            {
                Page = page,
                PageSize = pageSize,
                RequestParams = timeSeriesRequest
            };
        }

        /// <summary>
        /// Identical to the chart overload, except that the measure names come from the ids in the
        /// table container's Features. A null Features throws ArgumentNullException in Select.
        /// </summary>
        public PaginatedRequest<TimeSeriesRequestDto> BuildTimeSeriesRequestPayload(int page, int pageSize, TableReportContainer Container, List<string> devices, List<EntityColumns> entityColumns)
        {

            var timeSeriesRequest = new TimeSeriesRequestDto()
            {
                DeviceUids = devices,
                MeasureNames = Container.Features.Select(x => x.Id).ToList(),
                StartUnixTsMs = GetUnixTimeStampInMilisecondsFromTimeStampString(Container.FromTimeStamp),
                EndUnixTsMs = GetUnixTimeStampInMilisecondsFromTimeStampString(Container.LastTimeStamp),
                TimeZoneString = DefaultSettings.TimeZoneUTC,
                EntityFilter = new List<EntityEntryIds>()
                    {
                        new EntityEntryIds()
                        {
                            EntityId = 1,
                            EntryUidsToFilterBy = new List<string>(devices)
                        }
                    },
                EntityColumnsToSelect = entityColumns
            };

            return new PaginatedRequest<TimeSeriesRequestDto>()
            {
                Page = page,
                PageSize = pageSize,
                RequestParams = timeSeriesRequest
            };
        }

        /// <summary>
        /// Builds a paginated device-data query from the table container. Selected columns come
        /// from Features, and the container's filter and entity lists are merged in with duplicates
        /// dropped, so the first entry for each name or id wins.
        /// </summary>
        public PaginatedRequest<DeviceDataRequestDto> BuildDeviceDataRequestPayload(int page, int pageSize, TableReportContainer Container, List<string> devices)
        {
            // All four lists start empty and never null, so the request carries lists even when no
            // filter or sort applies.
            var columnFilters = new List<ColumnFilter>() { };
            var entityFilters = new List<EntityFilter>() { };
            var entityColumns = new List<EntityColumn>() { };
            var sortColumnNames = new List<SortOrder>() { };

            // Sorting is added only when OrderBy has text; with a null or empty OrderBy the
            // SortOrder list stays empty.
            if (!string.IsNullOrEmpty(Container.OrderBy))
            {
                sortColumnNames.Add(new SortOrder { Column = Container.OrderBy, Order = Container.SortType.ToString() });
            }

            List<string> selectedColumns = new List<string>() { };

            foreach (var feature in Container.Features)
            {
                selectedColumns.Add(feature.Id);
                // Features that must not show null values get an IsNotNull filter on their own
                // column. For example, feature A with ShowIfNull true and feature B with false
                // selects both A and B but filters only B.
                if (!feature.ShowIfNull)
                {
                    columnFilters.Add(new ColumnFilter()
                    {
                        ColumnName = feature.Id,
                        FilterType = FilterType.IsNotNull.Value
                    });
                }
            }

            // An additional filter is added only for a column that has no filter yet, so a
            // feature's IsNotNull filter wins over an additional filter on the same column. Among
            // additional filters, the first for each column wins. AdditionalColumnFilters must be
            // non-null, because Any throws on a null source.
            if(Container.AdditionalColumnFilters.Any())
            {
                foreach(var columnFilter in Container.AdditionalColumnFilters)
                {
                    if (!columnFilters.Any(x => x.ColumnName == columnFilter.ColumnName))
                    {
                        columnFilters.Add(new ColumnFilter()
                        {
                            ColumnName = columnFilter.ColumnName,
                            FilterType = columnFilter.FilterType
                        });
                    }
                }
            }

            // Entity filters are deduplicated by EntityId; a later filter with an id already
            // present is dropped whole rather than merged, so its EntityEntryIds are not sent.
            // EntityFilters must be non-null, whereas EntityColumns is null-checked below.
            if (Container.EntityFilters.Any())
            {
                foreach (var entityFilter in Container.EntityFilters)
                {
                    if (!entityFilters.Any(x => x.EntityId == entityFilter.EntityId))
                    {
                        entityFilters.Add(new EntityFilter()
                        {
                            EntityId = entityFilter.EntityId,
                            EntityEntryIds = entityFilter.EntityEntryIds
                        });
                    }
                }
            }

            // EntityColumns may be null or empty. Deduplication is by ColumnName alone, so when
            // two entities share a column name only the first entry is kept.
            if (Container.EntityColumns != null && Container.EntityColumns.Any())
            {
                foreach (var entityColumn in Container.EntityColumns)
                {
                    if (!entityColumns.Any(x => x.ColumnName == entityColumn.ColumnName))
                    {
                        // The source property is spelled EntitydId and is mapped to EntityId here.
                        entityColumns.Add(new EntityColumn()
                        {
                            ColumnName = entityColumn.ColumnName,
                            EntityId = entityColumn.EntitydId,
                            JoinColumnName = entityColumn.JoinColumnName
                        });
                    }
                }
            }

            // devices and the merged lists are passed by reference; DatasourceUid comes straight
            // from the container with no check.
            var deviceDataRequest = new DeviceDataRequestDto()
            {
                DatasourceUid = Container.DatasourceUUID,
                DeviceUids = devices,
                ColumnNames = selectedColumns,
                StartUnixTsMs = GetUnixTimeStampInMilisecondsFromTimeStampString(Container.FromTimeStamp),
                EndUnixTsMs = GetUnixTimeStampInMilisecondsFromTimeStampString(Container.LastTimeStamp),
                ColumnFilters = columnFilters,
                EntityFilters = entityFilters,
                EntityColumns = entityColumns,
                SortOrder = sortColumnNames
            };

            return new PaginatedRequest<DeviceDataRequestDto>()
            {
                Page = page,
                PageSize = pageSize,
                RequestParams = deviceDataRequest
            };
        }

        /// <summary>
        /// Wraps the given list by reference with no copy and no check; a null or empty list is
        /// passed on as is.
        /// </summary>
        public DeviceStatusRequest BuildDeviceStatusRequestPayload(List<string> deviceUUIDs)
        {
            DeviceStatusRequest request = new DeviceStatusRequest()
            {
                DeviceUids = deviceUUIDs
            };
            return request;
        }

        /// <summary>
        /// Copies the name, mobile phone number and email from the contact; contact must be
        /// non-null.
        /// </summary>
        public CostCentersContactsRequest BuildCostCentersContactsRequestPayload(Contact contact)
        {
            CostCentersContactsRequest request = new CostCentersContactsRequest
            {
                Name = contact.Name,
                MobilephoneNumber = contact.MobilephoneNumber,
                Email = contact.Email,
            };

            return request;
        }

        /// <summary>
        /// Only contact ids are sent, not full contacts. Contacts must be non-null, because Select
        /// throws on a null source; an empty collection gives an empty id list.
        /// </summary>
        public CostCenterRequest BuildUpdateCostCentersRequestPayload(CostCenter costCenter)
        {
            var contacts = costCenter.Contacts.Select(x => x.ContactId).ToList();

            CostCenterRequest request = new CostCenterRequest
            {
                Name = costCenter.Name,
                Description = costCenter.Description,
                Contacts = contacts
            };

            return request;
        }

        /// <summary>
        /// Parses the coded string, moves it to UTC with ToUniversalTime, then multiplies
        /// DateTimeToUnixTimeStamp's result by 1000 for the millisecond fields. ToUniversalTime
        /// treats a value of Unspecified kind as local time and leaves a Utc value unchanged, so
        /// the result depends on the device's time zone unless the converter returns UTC.
        /// </summary>
        private long GetUnixTimeStampInMilisecondsFromTimeStampString(String ts)
        {
            return DateTimeTools.DateTimeToUnixTimeStamp(DateTimeCodeConverter.CodeToDateTime(ts).ToUniversalTime()) * 1000;
        }
    }
}
