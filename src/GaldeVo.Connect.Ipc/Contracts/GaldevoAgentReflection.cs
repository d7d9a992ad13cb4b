/*
 * Builds, once per process, the protobuf FileDescriptor for the agent IPC contract and binds each
 * message in it to its C# class. A static constructor turns the embedded Base64 text into
 * descriptor bytes. It passes them to the Google.Protobuf runtime together with the Timestamp
 * descriptor they depend on. It also supplies a table that pairs every message with its C# type,
 * parser and property names, plus the single enum ApprovalDecisionValue. The built descriptor is
 * cached in a private static field and exposed through the read-only Descriptor property, so every
 * caller shares one instance.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace GaldeVo.Connect.Ipc.Contracts {

  /// <summary>Holder for reflection information generated from Protos/galdevo_agent.proto</summary>
  public static class GaldevoAgentReflection {

    #region Descriptor
    /// <summary>File descriptor for Protos/galdevo_agent.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this property is what first forces the static constructor to run, so the first
      // caller pays the cost of decoding and linking, and later reads return the same cached
      // object. Callers never see a partly built or null descriptor from a successful start: if
      // construction threw, the CLR does not retry a failed static constructor, and every access
      // to the class throws TypeInitializationException instead. A value returned here therefore
      // always has the Timestamp dependency resolved and the enum and all message types already
      // bound.
      get { return descriptor; }
    }
    /// <summary>
    /// Only the static constructor assigns this field, and nothing in the shown code writes it
    /// afterwards. Because it is private, no outside code can replace the descriptor that the
    /// message types were bound to. It is not marked readonly, so keeping it single-assignment
    /// depends on maintainers not adding other writes. The getter returns whatever this field
    /// holds, and any second assignment would change what callers see.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The CLR runs this constructor once, under its own lock, before the first access to any
    /// static member, so concurrent first reads of Descriptor wait for one fully built result
    /// rather than racing. The order of steps matters. The bytes are decoded first. The Timestamp
    /// dependency is then read while the argument list is being built, which runs that class's own
    /// initialization before this descriptor is linked. Any exception here, such as malformed
    /// Base64 or bytes that disagree with the type table, leaves this class unusable for the rest
    /// of the process.
    /// </summary>
    static GaldevoAgentReflection() {
      // The text is kept as short literal pieces and joined with string.Concat before decoding.
      // The boundaries between pieces carry no meaning; only the joined string is decoded. In
      // Base64 every four characters give three bytes, so a 60-character stretch yields 45 bytes,
      // and trailing '=' padding shortens the final group. Editing, reordering or trimming any
      // piece, including that padding, either throws FormatException or produces bytes that no
      // longer match the type table below. The decoded array is passed unchanged to the runtime as
      // the serialized file descriptor.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiBQcm90b3MvbG9jYWxlbmRwb2ludF9hZ2VudC5wcm90bxIZbG9jYWxlbmRw",
            "b2ludC5jb25uZWN0LmlwYxofZ29vZ2xlL3Byb3RvYnVmL3RpbWVzdGFtcC5w",
            "cm90byIUChJBZ2VudFN0YXR1c1JlcXVlc3QijQQKEEFnZW50U3RhdHVzUmVw",
            "bHkSDgoGc3RhdHVzGAEgASgJEiAKGHJ1bnRpbWVfY29ubmVjdG9yX3N0YXR1",
            "cxgCIAEoCRIYChBtY3BfcmVsYXlfc3RhdHVzGAMgASgJEiAKGGNvbW1hbmRf",
            "ZXhlY3V0aW9uX3N0YXR1cxgEIAEoCRIwCgxvYnNlcnZlZF91dGMYBSABKAsy",
            "Gi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEiEKGW1jcF90b29sX2V4ZWN1",
            "dGlvbl9zdGF0dXMYBiABKAkSIwobYWN0aXZlX3Rva2VuX3BvbGxpbmdfc3Rh",
            "dHVzGAcgASgJEiMKG3ByaXZhdGVfbmV0d29ya19zY2FuX3N0YXR1cxgIIAEo",
            "CRIeChZlbmRwb2ludF9yZXBsYXlfc3RhdHVzGAkgASgJEh8KF3JlYWxfZm9s",
            "ZGVyX3JlYWRfc3RhdHVzGAogASgJEiMKG3JlYWxfbG9jYWxob3N0X2ZldGNo",
            "X3N0YXR1cxgLIAEoCRIkChxhcmJpdHJhcnlfZmlsZV9hY2Nlc3Nfc3RhdHVz",
            "GAwgASgJEiIKGmNyZWRlbnRpYWxfc2NyYXBpbmdfc3RhdHVzGA0gASgJEh4K",
            "FnNoZWxsX2V4ZWN1dGlvbl9zdGF0dXMYDiABKAkSHAoUaXBjX3RyYW5zcG9y",
            "dF9zdGF0dXMYDyABKAkiNQodTGlzdFBlcm1pc3Npb25SZXF1ZXN0c1JlcXVl",
            "c3QSFAoMcGVuZGluZ19vbmx5GAEgASgIIpoEChhQZXJtaXNzaW9uUmVxdWVz",
            "dE1lc3NhZ2USFgoOc2NoZW1hX3ZlcnNpb24YASABKAkSEgoKcmVxdWVzdF9p",
            "ZBgCIAEoCRIUCgxyZXF1ZXN0ZWRfYnkYAyABKAkSLwoLY3JlYXRlZF91dGMY",
            "BCABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEi8KC2V4cGlyZXNf",
            "dXRjGAUgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBIUCgxyZXF1",
            "ZXN0X3R5cGUYBiABKAkSFQoNc2NvcGVfc3VtbWFyeRgHIAEoCRIUCgxyaXNr",
            "X3N1bW1hcnkYCCABKAkSGAoQcmVkYWN0aW9uX3BvbGljeRgJIAEoCRIZChFh",
            "cHByb3ZhbF9yZXF1aXJlZBgKIAEoCBIOCgZzdGF0dXMYCyABKAkSEgoKc2Nv",
            "cGVfdHlwZRgMIAEoCRITCgtmb2xkZXJfcGF0aBgNIAEoCRIMCgRob3N0GA4g",
            "ASgJEgwKBHBvcnQYDyABKAUSDAoEcGF0aBgQIAEoCRIXCg9sb2FkX3Nlc3Np",
            "b25faWQYESABKAkSFAoMd2lraV9yb290X2lkGBIgASgJEhEKCWFjdGlvbl9p",
            "ZBgTIAEoCRIgChhvcGVyYXRvcl9yZXZpZXdfcmVxdWlyZWQYFCABKAgSGwoT",
            "Z2F0ZV9yZWNlaXB0X3NoYTI1NhgVIAEoCSJkChtMaXN0UGVybWlzc2lvblJl",
            "cXVlc3RzUmVwbHkSRQoIcmVxdWVzdHMYASADKAsyMy5sb2NhbGVuZHBvaW50",
            "LmNvbm5lY3QuaXBjLlBlcm1pc3Npb25SZXF1ZXN0TWVzc2FnZSIyChtMaXN0",
            "UGVybWlzc2lvbkdyYW50c1JlcXVlc3QSEwoLYWN0aXZlX29ubHkYASABKAgi",
            "ywMKFlBlcm1pc3Npb25HcmFudE1lc3NhZ2USEAoIZ3JhbnRfaWQYASABKAkS",
            "EgoKcmVxdWVzdF9pZBgCIAEoCRIUCgxyZXF1ZXN0ZWRfYnkYAyABKAkSFAoM",
            "cmVxdWVzdF90eXBlGAQgASgJEhUKDXNjb3BlX3N1bW1hcnkYBSABKAkSEgoK",
            "c2NvcGVfdHlwZRgGIAEoCRITCgtmb2xkZXJfcGF0aBgHIAEoCRIMCgRob3N0",
            "GAggASgJEgwKBHBvcnQYCSABKAUSDAoEcGF0aBgKIAEoCRIwCgxhcHByb3Zl",
            "ZF91dGMYCyABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEi8KC3Jl",
            "dm9rZWRfdXRjGAwgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBIR",
            "Cglpc19hY3RpdmUYDSABKAgSFwoPbG9hZF9zZXNzaW9uX2lkGA4gASgJEhQK",
            "DHdpa2lfcm9vdF9pZBgPIAEoCRIRCglhY3Rpb25faWQYECABKAkSIAoYb3Bl",
            "cmF0b3JfcmV2aWV3X3JlcXVpcmVkGBEgASgIEhsKE2dhdGVfcmVjZWlwdF9z",
            "aGEyNTYYEiABKAkiXgoZTGlzdFBlcm1pc3Npb25HcmFudHNSZXBseRJBCgZn",
            "cmFudHMYASADKAsyMS5sb2NhbGVuZHBvaW50LmNvbm5lY3QuaXBjLlBlcm1p",
            "c3Npb25HcmFudE1lc3NhZ2UijQEKH1N1Ym1pdFBlcm1pc3Npb25EZWNpc2lv",
            "blJlcXVlc3QSEgoKcmVxdWVzdF9pZBgBIAEoCRJCCghkZWNpc2lvbhgCIAEo",
            "DjIwLmxvY2FsZW5kcG9pbnQuY29ubmVjdC5pcGMuQXBwcm92YWxEZWNpc2lv",
            "blZhbHVlEhIKCmRlY2lkZWRfYnkYAyABKAki0AEKHVN1Ym1pdFBlcm1pc3Np",
            "b25EZWNpc2lvblJlcGx5EhYKDnNjaGVtYV92ZXJzaW9uGAEgASgJEhIKCnJl",
            "cXVlc3RfaWQYAiABKAkSQgoIZGVjaXNpb24YAyABKA4yMC5sb2NhbGVuZHBv",
            "aW50LmNvbm5lY3QuaXBjLkFwcHJvdmFsRGVjaXNpb25WYWx1ZRIvCgtkZWNp",
            "ZGVkX3V0YxgEIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1lc3RhbXASDgoG",
            "cmVhc29uGAUgASgJIoYBChZMaXN0QXVkaXRFdmVudHNSZXF1ZXN0EhIKCmV2",
            "ZW50X3R5cGUYASABKAkSLAoIZnJvbV91dGMYAiABKAsyGi5nb29nbGUucHJv",
            "dG9idWYuVGltZXN0YW1wEioKBnRvX3V0YxgDIAEoCzIaLmdvb2dsZS5wcm90",
            "b2J1Zi5UaW1lc3RhbXAihAIKEUF1ZGl0RXZlbnRNZXNzYWdlEhAKCGV2ZW50",
            "X2lkGAEgASgJEhIKCmV2ZW50X3R5cGUYAiABKAkSDQoFYWN0b3IYAyABKAkS",
            "MQoNdXRjX3RpbWVzdGFtcBgEIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1l",
            "c3RhbXASEgoKcmVxdWVzdF9pZBgFIAEoCRJCCghkZWNpc2lvbhgGIAEoDjIw",
            "LmxvY2FsZW5kcG9pbnQuY29ubmVjdC5pcGMuQXBwcm92YWxEZWNpc2lvblZh",
            "bHVlEhUKDXNjb3BlX3N1bW1hcnkYByABKAkSGAoQcmVkYWN0aW9uX3N0YXR1",
            "cxgIIAEoCSJUChRMaXN0QXVkaXRFdmVudHNSZXBseRI8CgZldmVudHMYASAD",
            "KAsyLC5sb2NhbGVuZHBvaW50LmNvbm5lY3QuaXBjLkF1ZGl0RXZlbnRNZXNz",
            "YWdlIj8KF1Jldm9rZVBlcm1pc3Npb25SZXF1ZXN0EhAKCGdyYW50X2lkGAEg",
            "ASgJEhIKCnJldm9rZWRfYnkYAiABKAkinQEKFVJldm9rZVBlcm1pc3Npb25S",
            "ZXBseRIWCg5zY2hlbWFfdmVyc2lvbhgBIAEoCRIQCghncmFudF9pZBgCIAEo",
            "CRISCgpyZXF1ZXN0X2lkGAMgASgJEi8KC3Jldm9rZWRfdXRjGAQgASgLMhou",
            "Z29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBIVCg1zY29wZV9zdW1tYXJ5GAUg",
            "ASgJIhgKFkdldEZlYXR1cmVGbGFnc1JlcXVlc3QiaAoSRmVhdHVyZUZsYWdN",
            "ZXNzYWdlEhMKC2ZlYXR1cmVfa2V5GAEgASgJEhIKCmlzX2VuYWJsZWQYAiAB",
            "KAgSEwoLZGVzY3JpcHRpb24YAyABKAkSFAoMc3RhdHVzX2xhYmVsGAQgASgJ",
            "IlQKFEdldEZlYXR1cmVGbGFnc1JlcGx5EjwKBWZsYWdzGAEgAygLMi0ubG9j",
            "YWxlbmRwb2ludC5jb25uZWN0LmlwYy5GZWF0dXJlRmxhZ01lc3NhZ2UqzQEK",
            "FUFwcHJvdmFsRGVjaXNpb25WYWx1ZRIgChxBUFBST1ZBTF9ERUNJU0lPTl9W",
            "QUxVRV9OT05FEAASJAogQVBQUk9WQUxfREVDSVNJT05fVkFMVUVfQVBQUk9W",
            "RUQQARIiCh5BUFBST1ZBTF9ERUNJU0lPTl9WQUxVRV9ERU5JRUQQAhIjCh9B",
            "UFBST1ZBTF9ERUNJU0lPTl9WQUxVRV9SRVZPS0VEEAMSIwofQVBQUk9WQUxf",
            "REVDSVNJT05fVkFMVUVfQkxPQ0tFRBAEMpEHChJMb2NhbEVuZHBvaW50QWdl",
            "bnQSbAoOR2V0QWdlbnRTdGF0dXMSLS5sb2NhbGVuZHBvaW50LmNvbm5lY3Qu",
            "aXBjLkFnZW50U3RhdHVzUmVxdWVzdBorLmxvY2FsZW5kcG9pbnQuY29ubmVj",
            "dC5pcGMuQWdlbnRTdGF0dXNSZXBseRKKAQoWTGlzdFBlcm1pc3Npb25SZXF1",
            "ZXN0cxI4LmxvY2FsZW5kcG9pbnQuY29ubmVjdC5pcGMuTGlzdFBlcm1pc3Np",
            "b25SZXF1ZXN0c1JlcXVlc3QaNi5sb2NhbGVuZHBvaW50LmNvbm5lY3QuaXBj",
            "Lkxpc3RQZXJtaXNzaW9uUmVxdWVzdHNSZXBseRKEAQoUTGlzdFBlcm1pc3Np",
            "b25HcmFudHMSNi5sb2NhbGVuZHBvaW50LmNvbm5lY3QuaXBjLkxpc3RQZXJt",
            "aXNzaW9uR3JhbnRzUmVxdWVzdBo0LmxvY2FsZW5kcG9pbnQuY29ubmVjdC5p",
            "cGMuTGlzdFBlcm1pc3Npb25HcmFudHNSZXBseRKQAQoYU3VibWl0UGVybWlz",
            "c2lvbkRlY2lzaW9uEjoubG9jYWxlbmRwb2ludC5jb25uZWN0LmlwYy5TdWJt",
            "aXRQZXJtaXNzaW9uRGVjaXNpb25SZXF1ZXN0GjgubG9jYWxlbmRwb2ludC5j",
            "b25uZWN0LmlwYy5TdWJtaXRQZXJtaXNzaW9uRGVjaXNpb25SZXBseRJ1Cg9M",
            "aXN0QXVkaXRFdmVudHMSMS5sb2NhbGVuZHBvaW50LmNvbm5lY3QuaXBjLkxp",
            "c3RBdWRpdEV2ZW50c1JlcXVlc3QaLy5sb2NhbGVuZHBvaW50LmNvbm5lY3Qu",
            "aXBjLkxpc3RBdWRpdEV2ZW50c1JlcGx5EngKEFJldm9rZVBlcm1pc3Npb24S",
            "Mi5sb2NhbGVuZHBvaW50LmNvbm5lY3QuaXBjLlJldm9rZVBlcm1pc3Npb25S",
            "ZXF1ZXN0GjAubG9jYWxlbmRwb2ludC5jb25uZWN0LmlwYy5SZXZva2VQZXJt",
            "aXNzaW9uUmVwbHkSdQoPR2V0RmVhdHVyZUZsYWdzEjEubG9jYWxlbmRwb2lu",
            "dC5jb25uZWN0LmlwYy5HZXRGZWF0dXJlRmxhZ3NSZXF1ZXN0Gi8ubG9jYWxl",
            "bmRwb2ludC5jb25uZWN0LmlwYy5HZXRGZWF0dXJlRmxhZ3NSZXBseUImqgIj",
            "TG9jYWxFbmRwb2ludC5Db25uZWN0LklwYy5Db250cmFjdHNiBnByb3RvMw=="));
      // FromGeneratedCode links the decoded bytes against the listed dependency descriptors, then
      // pairs the enum and message definitions in the bytes with the CLR entries by position. The
      // table must therefore list ApprovalDecisionValue and all eighteen message types in exactly
      // the order the bytes declare them. Within each entry, the property-name array is matched to
      // the message's fields by position. AgentStatusReply lists fifteen names, so its fifth field
      // binds to ObservedUtc. A null name array, as for AgentStatusRequest and
      // GetFeatureFlagsRequest, marks a message with no fields. The null after the enum array
      // declares no file-level extensions. The trailing nulls in each entry declare no oneofs,
      // nested enums, extensions or nested types.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::GaldeVo.Connect.Ipc.Contracts.ApprovalDecisionValue), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.AgentStatusRequest), global::GaldeVo.Connect.Ipc.Contracts.AgentStatusRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.AgentStatusReply), global::GaldeVo.Connect.Ipc.Contracts.AgentStatusReply.Parser, new[]{ "Status", "RuntimeConnectorStatus", "McpRelayStatus", "CommandExecutionStatus", "ObservedUtc", "McpToolExecutionStatus", "ActiveTokenPollingStatus", "PrivateNetworkScanStatus", "EndpointReplayStatus", "RealFolderReadStatus", "RealLocalhostFetchStatus", "ArbitraryFileAccessStatus", "CredentialScrapingStatus", "ShellExecutionStatus", "IpcTransportStatus" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.ListPermissionRequestsRequest), global::GaldeVo.Connect.Ipc.Contracts.ListPermissionRequestsRequest.Parser, new[]{ "PendingOnly" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.PermissionRequestMessage), global::GaldeVo.Connect.Ipc.Contracts.PermissionRequestMessage.Parser, new[]{ "SchemaVersion", "RequestId", "RequestedBy", "CreatedUtc", "ExpiresUtc", "RequestType", "ScopeSummary", "RiskSummary", "RedactionPolicy", "ApprovalRequired", "Status", "ScopeType", "FolderPath", "Host", "Port", "Path", "LoadSessionId", "WikiRootId", "ActionId", "OperatorReviewRequired", "GateReceiptSha256" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.ListPermissionRequestsReply), global::GaldeVo.Connect.Ipc.Contracts.ListPermissionRequestsReply.Parser, new[]{ "Requests" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.ListPermissionGrantsRequest), global::GaldeVo.Connect.Ipc.Contracts.ListPermissionGrantsRequest.Parser, new[]{ "ActiveOnly" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.PermissionGrantMessage), global::GaldeVo.Connect.Ipc.Contracts.PermissionGrantMessage.Parser, new[]{ "GrantId", "RequestId", "RequestedBy", "RequestType", "ScopeSummary", "ScopeType", "FolderPath", "Host", "Port", "Path", "ApprovedUtc", "RevokedUtc", "IsActive", "LoadSessionId", "WikiRootId", "ActionId", "OperatorReviewRequired", "GateReceiptSha256" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.ListPermissionGrantsReply), global::GaldeVo.Connect.Ipc.Contracts.ListPermissionGrantsReply.Parser, new[]{ "Grants" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.SubmitPermissionDecisionRequest), global::GaldeVo.Connect.Ipc.Contracts.SubmitPermissionDecisionRequest.Parser, new[]{ "RequestId", "Decision", "DecidedBy" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.SubmitPermissionDecisionReply), global::GaldeVo.Connect.Ipc.Contracts.SubmitPermissionDecisionReply.Parser, new[]{ "SchemaVersion", "RequestId", "Decision", "DecidedUtc", "Reason" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.ListAuditEventsRequest), global::GaldeVo.Connect.Ipc.Contracts.ListAuditEventsRequest.Parser, new[]{ "EventType", "FromUtc", "ToUtc" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.AuditEventMessage), global::GaldeVo.Connect.Ipc.Contracts.AuditEventMessage.Parser, new[]{ "EventId", "EventType", "Actor", "UtcTimestamp", "RequestId", "Decision", "ScopeSummary", "RedactionStatus" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.ListAuditEventsReply), global::GaldeVo.Connect.Ipc.Contracts.ListAuditEventsReply.Parser, new[]{ "Events" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.RevokePermissionRequest), global::GaldeVo.Connect.Ipc.Contracts.RevokePermissionRequest.Parser, new[]{ "GrantId", "RevokedBy" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.RevokePermissionReply), global::GaldeVo.Connect.Ipc.Contracts.RevokePermissionReply.Parser, new[]{ "SchemaVersion", "GrantId", "RequestId", "RevokedUtc", "ScopeSummary" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.GetFeatureFlagsRequest), global::GaldeVo.Connect.Ipc.Contracts.GetFeatureFlagsRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.FeatureFlagMessage), global::GaldeVo.Connect.Ipc.Contracts.FeatureFlagMessage.Parser, new[]{ "FeatureKey", "IsEnabled", "Description", "StatusLabel" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::GaldeVo.Connect.Ipc.Contracts.GetFeatureFlagsReply), global::GaldeVo.Connect.Ipc.Contracts.GetFeatureFlagsReply.Parser, new[]{ "Flags" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
