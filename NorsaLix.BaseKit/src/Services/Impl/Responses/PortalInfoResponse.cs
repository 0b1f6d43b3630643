/*
 * Reads source-control details reported by the portal: commit hash, branch, closest tag, commit
 * message and author.
 */
using System;
using Newtonsoft.Json;

namespace NorsaLix.BaseKit.Services.Impl.Responses
{
    public class PortalInfoResponse : AbstractResponse
    {
        [JsonProperty("last_commit_sha")]
        public String LastCommitSha { get; set; }
        [JsonProperty("branch")]
        public String Branch { get; set; }
        [JsonProperty("closest_tag")]
        public String ClosestTag { get; set; }
        [JsonProperty("last_commit_message")]
        public String LastCommitMessage { get; set; }
        [JsonProperty("last_commit_author")]
        public String LastCommitAuthor { get; set; }
        /// <summary>
        /// Parsed as DateTimeOffset, so the offset is kept; an absent key leaves DateTimeOffset's
        /// default value.
        /// </summary>
        [JsonProperty("last_commit_date")]
        public DateTimeOffset LastCommitDate { get; set; }
    }
}
