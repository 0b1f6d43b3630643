/*
 * Serialized by Newtonsoft as one JSON object mapping string keys to PositionUpdate values.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NorsaLix.BaseKit.DTOs;

namespace NorsaLix.BaseKit.Services.Impl.Requests
{
    public class PositionUpdateRequest : Dictionary<String, PositionUpdate>
    {
    }
}
