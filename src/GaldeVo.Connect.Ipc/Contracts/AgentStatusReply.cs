/*
 * Defines the reply message that carries an agent's status, as fifteen Protocol Buffers fields,
 * and handles its binary encoding, copying, merging and equality through the Google.Protobuf
 * runtime. Fourteen fields are strings, and one is an optional Timestamp at field 5. Callers parse
 * bytes with the static Parser, whose InternalMergeFrom fills the fields by wire tag. The reverse
 * path is WriteTo, InternalWriteTo and CalculateSize. All of these paths skip empty strings and a
 * null timestamp, so a field left at its default never reaches the wire, and any tag this class
 * does not recognise is kept in _unknownFields and written back out unchanged.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace GaldeVo.Connect.Ipc.Contracts {

#region Messages
[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class AgentStatusReply : pb::IMessage<AgentStatusReply>
    , pb::IBufferMessage
{
  /// <summary>
  /// One shared parser per process, whose factory builds an empty reply that parsing then fills.
  /// Parse calls made through it never reuse an instance.
  /// </summary>
  private static readonly pb::MessageParser<AgentStatusReply> _parser = new pb::MessageParser<AgentStatusReply>(() => new AgentStatusReply());
  /// <summary>
  /// Holds fields read from the wire whose tags match none of the cases below, so re-serialising a
  /// reply keeps data from a newer schema. It stays null until the first such field is seen.
  /// </summary>
  private pb::UnknownFieldSet _unknownFields;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public static pb::MessageParser<AgentStatusReply> Parser { get { return _parser; } }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public static pbr::MessageDescriptor Descriptor {
    // Index 1 selects the second message type registered in the file-level reflection class. It
    // must stay in step with the declaration order of messages in the schema that class was built
    // from.
    get { return global::GaldeVo.Connect.Ipc.Contracts.GaldevoAgentReflection.Descriptor.MessageTypes[1]; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  pbr::MessageDescriptor pb::IMessage.Descriptor {
    get { return Descriptor; }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public AgentStatusReply() {
    OnConstruction();
  }

  /// <summary>
  /// Partial hook run by every constructor, including the copy constructor before it copies fields.
  /// If no other part of the class implements it, the call compiles away.
  /// </summary>
  partial void OnConstruction();

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public AgentStatusReply(AgentStatusReply other) : this() {
    // Strings are immutable, so copying references is enough for the fourteen string fields; only
    // the timestamp and unknown fields need real copies.
    status_ = other.status_;
    runtimeConnectorStatus_ = other.runtimeConnectorStatus_;
    mcpRelayStatus_ = other.mcpRelayStatus_;
    commandExecutionStatus_ = other.commandExecutionStatus_;
    // The timestamp is a mutable message, so it is cloned rather than shared, and a later change
    // to one reply's ObservedUtc cannot alter the other. Null stays null.
    observedUtc_ = other.observedUtc_ != null ? other.observedUtc_.Clone() : null;
    mcpToolExecutionStatus_ = other.mcpToolExecutionStatus_;
    activeTokenPollingStatus_ = other.activeTokenPollingStatus_;
    privateNetworkScanStatus_ = other.privateNetworkScanStatus_;
    endpointReplayStatus_ = other.endpointReplayStatus_;
    realFolderReadStatus_ = other.realFolderReadStatus_;
    realLocalhostFetchStatus_ = other.realLocalhostFetchStatus_;
    arbitraryFileAccessStatus_ = other.arbitraryFileAccessStatus_;
    credentialScrapingStatus_ = other.credentialScrapingStatus_;
    shellExecutionStatus_ = other.shellExecutionStatus_;
    ipcTransportStatus_ = other.ipcTransportStatus_;
    // Unknown fields are cloned too, so merging more unknown data into the copy leaves the source
    // untouched.
    _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public AgentStatusReply Clone() {
    // Deep copy made through the copy constructor, with the same sharing rules as that
    // constructor.
    return new AgentStatusReply(this);
  }

  /// <summary>Field number for the "status" field.</summary>
  public const int StatusFieldNumber = 1;
  /// <summary>
  /// Starts as the empty string, the proto3 default. Every string field keeps this rule: it is
  /// never null, and empty means "not set" for encoding.
  /// </summary>
  private string status_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public string Status {
    get { return status_; }
    set {
      // CheckNotNull throws ArgumentNullException on null, which keeps the never-null rule that
      // the Length checks in GetHashCode, InternalWriteTo, CalculateSize and MergeFrom depend on.
      // The other thirteen string setters work the same way.
      status_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "runtime_connector_status" field.</summary>
  public const int RuntimeConnectorStatusFieldNumber = 2;
  private string runtimeConnectorStatus_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public string RuntimeConnectorStatus {
    get { return runtimeConnectorStatus_; }
    set {
      runtimeConnectorStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "mcp_relay_status" field.</summary>
  public const int McpRelayStatusFieldNumber = 3;
  private string mcpRelayStatus_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public string McpRelayStatus {
    get { return mcpRelayStatus_; }
    set {
      mcpRelayStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "command_execution_status" field.</summary>
  public const int CommandExecutionStatusFieldNumber = 4;
  private string commandExecutionStatus_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public string CommandExecutionStatus {
    get { return commandExecutionStatus_; }
    set {
      commandExecutionStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "observed_utc" field.</summary>
  public const int ObservedUtcFieldNumber = 5;
  /// <summary>
  /// The one message-typed field. Unlike the strings, it may be null, and null is how "absent" is
  /// expressed for it.
  /// </summary>
  private global::Google.Protobuf.WellKnownTypes.Timestamp observedUtc_;
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public global::Google.Protobuf.WellKnownTypes.Timestamp ObservedUtc {
    get { return observedUtc_; }
    set {
      // No null check here: assigning null clears the field, so it is left out of serialisation,
      // sizing and hashing.
      observedUtc_ = value;
    }
  }

  /// <summary>Field number for the "mcp_tool_execution_status" field.</summary>
  public const int McpToolExecutionStatusFieldNumber = 6;
  private string mcpToolExecutionStatus_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public string McpToolExecutionStatus {
    get { return mcpToolExecutionStatus_; }
    set {
      mcpToolExecutionStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "active_token_polling_status" field.</summary>
  public const int ActiveTokenPollingStatusFieldNumber = 7;
  private string activeTokenPollingStatus_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public string ActiveTokenPollingStatus {
    get { return activeTokenPollingStatus_; }
    set {
      activeTokenPollingStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "private_network_scan_status" field.</summary>
  public const int PrivateNetworkScanStatusFieldNumber = 8;
  private string privateNetworkScanStatus_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public string PrivateNetworkScanStatus {
    get { return privateNetworkScanStatus_; }
    set {
      privateNetworkScanStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "endpoint_replay_status" field.</summary>
  public const int EndpointReplayStatusFieldNumber = 9;
  private string endpointReplayStatus_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public string EndpointReplayStatus {
    get { return endpointReplayStatus_; }
    set {
      endpointReplayStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "real_folder_read_status" field.</summary>
  public const int RealFolderReadStatusFieldNumber = 10;
  private string realFolderReadStatus_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public string RealFolderReadStatus {
    get { return realFolderReadStatus_; }
    set {
      realFolderReadStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "real_localhost_fetch_status" field.</summary>
  public const int RealLocalhostFetchStatusFieldNumber = 11;
  private string realLocalhostFetchStatus_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public string RealLocalhostFetchStatus {
    get { return realLocalhostFetchStatus_; }
    set {
      realLocalhostFetchStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "arbitrary_file_access_status" field.</summary>
  public const int ArbitraryFileAccessStatusFieldNumber = 12;
  private string arbitraryFileAccessStatus_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public string ArbitraryFileAccessStatus {
    get { return arbitraryFileAccessStatus_; }
    set {
      arbitraryFileAccessStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "credential_scraping_status" field.</summary>
  public const int CredentialScrapingStatusFieldNumber = 13;
  private string credentialScrapingStatus_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public string CredentialScrapingStatus {
    get { return credentialScrapingStatus_; }
    set {
      credentialScrapingStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "shell_execution_status" field.</summary>
  public const int ShellExecutionStatusFieldNumber = 14;
  private string shellExecutionStatus_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public string ShellExecutionStatus {
    get { return shellExecutionStatus_; }
    set {
      shellExecutionStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "ipc_transport_status" field.</summary>
  public const int IpcTransportStatusFieldNumber = 15;
  private string ipcTransportStatus_ = "";
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public string IpcTransportStatus {
    get { return ipcTransportStatus_; }
    set {
      ipcTransportStatus_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public override bool Equals(object other) {
    // Casting with "as" turns any object that is not an AgentStatusReply into null, which the
    // typed overload then rejects.
    return Equals(other as AgentStatusReply);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public bool Equals(AgentStatusReply other) {
    if (ReferenceEquals(other, null)) {
      return false;
    }
    if (ReferenceEquals(other, this)) {
      return true;
    }
    // String != compares by value, ordinally. An empty string on one side matches an unset field
    // on the other, because both are "".
    if (Status != other.Status) return false;
    if (RuntimeConnectorStatus != other.RuntimeConnectorStatus) return false;
    if (McpRelayStatus != other.McpRelayStatus) return false;
    if (CommandExecutionStatus != other.CommandExecutionStatus) return false;
    // object.Equals treats two null timestamps as equal and one null as unequal. Otherwise it
    // falls through to the Timestamp's own value equality.
    if (!object.Equals(ObservedUtc, other.ObservedUtc)) return false;
    if (McpToolExecutionStatus != other.McpToolExecutionStatus) return false;
    if (ActiveTokenPollingStatus != other.ActiveTokenPollingStatus) return false;
    if (PrivateNetworkScanStatus != other.PrivateNetworkScanStatus) return false;
    if (EndpointReplayStatus != other.EndpointReplayStatus) return false;
    if (RealFolderReadStatus != other.RealFolderReadStatus) return false;
    if (RealLocalhostFetchStatus != other.RealLocalhostFetchStatus) return false;
    if (ArbitraryFileAccessStatus != other.ArbitraryFileAccessStatus) return false;
    if (CredentialScrapingStatus != other.CredentialScrapingStatus) return false;
    if (ShellExecutionStatus != other.ShellExecutionStatus) return false;
    if (IpcTransportStatus != other.IpcTransportStatus) return false;
    // Unknown fields take part in equality, so two replies with identical known fields but
    // different unrecognised data compare unequal.
    return Equals(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public override int GetHashCode() {
    // Starts at 1 and XORs in the hash of each non-empty field. Skipping empty strings keeps the
    // hash consistent with Equals, which treats them as default values.
    int hash = 1;
    if (Status.Length != 0) hash ^= Status.GetHashCode();
    if (RuntimeConnectorStatus.Length != 0) hash ^= RuntimeConnectorStatus.GetHashCode();
    if (McpRelayStatus.Length != 0) hash ^= McpRelayStatus.GetHashCode();
    if (CommandExecutionStatus.Length != 0) hash ^= CommandExecutionStatus.GetHashCode();
    // Checks the backing field, not the property, because a null timestamp contributes nothing to
    // the hash.
    if (observedUtc_ != null) hash ^= ObservedUtc.GetHashCode();
    if (McpToolExecutionStatus.Length != 0) hash ^= McpToolExecutionStatus.GetHashCode();
    if (ActiveTokenPollingStatus.Length != 0) hash ^= ActiveTokenPollingStatus.GetHashCode();
    if (PrivateNetworkScanStatus.Length != 0) hash ^= PrivateNetworkScanStatus.GetHashCode();
    if (EndpointReplayStatus.Length != 0) hash ^= EndpointReplayStatus.GetHashCode();
    if (RealFolderReadStatus.Length != 0) hash ^= RealFolderReadStatus.GetHashCode();
    if (RealLocalhostFetchStatus.Length != 0) hash ^= RealLocalhostFetchStatus.GetHashCode();
    if (ArbitraryFileAccessStatus.Length != 0) hash ^= ArbitraryFileAccessStatus.GetHashCode();
    if (CredentialScrapingStatus.Length != 0) hash ^= CredentialScrapingStatus.GetHashCode();
    if (ShellExecutionStatus.Length != 0) hash ^= ShellExecutionStatus.GetHashCode();
    if (IpcTransportStatus.Length != 0) hash ^= IpcTransportStatus.GetHashCode();
    if (_unknownFields != null) {
      hash ^= _unknownFields.GetHashCode();
    }
    return hash;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public override string ToString() {
    // Produces the JSON diagnostic form that the DebuggerDisplay attribute on the class also
    // shows.
    return pb::JsonFormatter.ToDiagnosticString(this);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public void WriteTo(pb::CodedOutputStream output) {
    // WriteRawMessage ends up calling InternalWriteTo below through the IBufferMessage interface,
    // so the encoding logic exists only once.
    output.WriteRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
    // Fields are written in ascending field-number order and only when non-empty. A reply with
    // every field at its default encodes to zero bytes, plus any unknown fields.
    if (Status.Length != 0) {
      // Each tag is (field number << 3) | 2, with wire type 2 meaning length-delimited. For Status
      // that is 1 << 3 | 2 = 10; for McpRelayStatus it is 3 << 3 | 2 = 26.
      output.WriteRawTag(10);
      output.WriteString(Status);
    }
    if (RuntimeConnectorStatus.Length != 0) {
      output.WriteRawTag(18);
      output.WriteString(RuntimeConnectorStatus);
    }
    if (McpRelayStatus.Length != 0) {
      output.WriteRawTag(26);
      output.WriteString(McpRelayStatus);
    }
    if (CommandExecutionStatus.Length != 0) {
      output.WriteRawTag(34);
      output.WriteString(CommandExecutionStatus);
    }
    // Tag 42 is 5 << 3 | 2. An embedded message uses the same length-delimited wire type as a
    // string, so WriteMessage emits the timestamp's length and then its own encoded fields.
    if (observedUtc_ != null) {
      output.WriteRawTag(42);
      output.WriteMessage(ObservedUtc);
    }
    if (McpToolExecutionStatus.Length != 0) {
      output.WriteRawTag(50);
      output.WriteString(McpToolExecutionStatus);
    }
    if (ActiveTokenPollingStatus.Length != 0) {
      output.WriteRawTag(58);
      output.WriteString(ActiveTokenPollingStatus);
    }
    if (PrivateNetworkScanStatus.Length != 0) {
      output.WriteRawTag(66);
      output.WriteString(PrivateNetworkScanStatus);
    }
    if (EndpointReplayStatus.Length != 0) {
      output.WriteRawTag(74);
      output.WriteString(EndpointReplayStatus);
    }
    if (RealFolderReadStatus.Length != 0) {
      output.WriteRawTag(82);
      output.WriteString(RealFolderReadStatus);
    }
    if (RealLocalhostFetchStatus.Length != 0) {
      output.WriteRawTag(90);
      output.WriteString(RealLocalhostFetchStatus);
    }
    if (ArbitraryFileAccessStatus.Length != 0) {
      output.WriteRawTag(98);
      output.WriteString(ArbitraryFileAccessStatus);
    }
    if (CredentialScrapingStatus.Length != 0) {
      output.WriteRawTag(106);
      output.WriteString(CredentialScrapingStatus);
    }
    if (ShellExecutionStatus.Length != 0) {
      output.WriteRawTag(114);
      output.WriteString(ShellExecutionStatus);
    }
    if (IpcTransportStatus.Length != 0) {
      // The highest tag, 122 = 15 << 3 | 2, still fits in one varint byte. CalculateSize relies on
      // this by counting each tag as exactly 1.
      output.WriteRawTag(122);
      output.WriteString(IpcTransportStatus);
    }
    // Unrecognised fields are appended after all known fields, in the order they were stored while
    // parsing.
    if (_unknownFields != null) {
      _unknownFields.WriteTo(ref output);
    }
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public int CalculateSize() {
    // Must agree byte for byte with InternalWriteTo: every condition and tag width here mirrors a
    // write there. Callers use the result to size buffers and length prefixes.
    int size = 0;
    if (Status.Length != 0) {
      // Adds 1 tag byte, then ComputeStringSize, which counts the varint length prefix plus the
      // UTF-8 bytes. Status "ok", for example, adds 1 + 1 + 2 = 4.
      size += 1 + pb::CodedOutputStream.ComputeStringSize(Status);
    }
    if (RuntimeConnectorStatus.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(RuntimeConnectorStatus);
    }
    if (McpRelayStatus.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(McpRelayStatus);
    }
    if (CommandExecutionStatus.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(CommandExecutionStatus);
    }
    if (observedUtc_ != null) {
      // ComputeMessageSize likewise includes the timestamp's length prefix and its own encoded
      // size, so a Timestamp that encodes to 6 bytes adds 1 + 1 + 6 = 8.
      size += 1 + pb::CodedOutputStream.ComputeMessageSize(ObservedUtc);
    }
    if (McpToolExecutionStatus.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(McpToolExecutionStatus);
    }
    if (ActiveTokenPollingStatus.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ActiveTokenPollingStatus);
    }
    if (PrivateNetworkScanStatus.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(PrivateNetworkScanStatus);
    }
    if (EndpointReplayStatus.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(EndpointReplayStatus);
    }
    if (RealFolderReadStatus.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(RealFolderReadStatus);
    }
    if (RealLocalhostFetchStatus.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(RealLocalhostFetchStatus);
    }
    if (ArbitraryFileAccessStatus.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ArbitraryFileAccessStatus);
    }
    if (CredentialScrapingStatus.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(CredentialScrapingStatus);
    }
    if (ShellExecutionStatus.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(ShellExecutionStatus);
    }
    if (IpcTransportStatus.Length != 0) {
      size += 1 + pb::CodedOutputStream.ComputeStringSize(IpcTransportStatus);
    }
    if (_unknownFields != null) {
      // Unknown fields are measured by their own set, matching the bytes appended at the end of
      // InternalWriteTo.
      size += _unknownFields.CalculateSize();
    }
    return size;
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public void MergeFrom(AgentStatusReply other) {
    // Merging from null does nothing and does not throw.
    if (other == null) {
      return;
    }
    // A non-empty source string overwrites the target's value; an empty one leaves the target
    // untouched. Merging therefore cannot clear a string field back to "".
    if (other.Status.Length != 0) {
      Status = other.Status;
    }
    if (other.RuntimeConnectorStatus.Length != 0) {
      RuntimeConnectorStatus = other.RuntimeConnectorStatus;
    }
    if (other.McpRelayStatus.Length != 0) {
      McpRelayStatus = other.McpRelayStatus;
    }
    if (other.CommandExecutionStatus.Length != 0) {
      CommandExecutionStatus = other.CommandExecutionStatus;
    }
    if (other.observedUtc_ != null) {
      // The timestamp is merged rather than replaced. An empty Timestamp is created on first use,
      // and the source's non-default seconds and nanos are folded into it.
      if (observedUtc_ == null) {
        ObservedUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
      }
      // Merging copies values out of the source timestamp, so the two replies never share a
      // Timestamp instance.
      ObservedUtc.MergeFrom(other.ObservedUtc);
    }
    if (other.McpToolExecutionStatus.Length != 0) {
      McpToolExecutionStatus = other.McpToolExecutionStatus;
    }
    if (other.ActiveTokenPollingStatus.Length != 0) {
      ActiveTokenPollingStatus = other.ActiveTokenPollingStatus;
    }
    if (other.PrivateNetworkScanStatus.Length != 0) {
      PrivateNetworkScanStatus = other.PrivateNetworkScanStatus;
    }
    if (other.EndpointReplayStatus.Length != 0) {
      EndpointReplayStatus = other.EndpointReplayStatus;
    }
    if (other.RealFolderReadStatus.Length != 0) {
      RealFolderReadStatus = other.RealFolderReadStatus;
    }
    if (other.RealLocalhostFetchStatus.Length != 0) {
      RealLocalhostFetchStatus = other.RealLocalhostFetchStatus;
    }
    if (other.ArbitraryFileAccessStatus.Length != 0) {
      ArbitraryFileAccessStatus = other.ArbitraryFileAccessStatus;
    }
    if (other.CredentialScrapingStatus.Length != 0) {
      CredentialScrapingStatus = other.CredentialScrapingStatus;
    }
    if (other.ShellExecutionStatus.Length != 0) {
      ShellExecutionStatus = other.ShellExecutionStatus;
    }
    if (other.IpcTransportStatus.Length != 0) {
      IpcTransportStatus = other.IpcTransportStatus;
    }
    // Unknown fields from both sides are combined, with the source's entries added to whatever the
    // target already holds.
    _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
  }

  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  public void MergeFrom(pb::CodedInputStream input) {
    // ReadRawMessage drives InternalMergeFrom below. Reading into an instance that already has
    // values merges into it rather than resetting it.
    input.ReadRawMessage(this);
  }
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
  [global::System.CodeDom.Compiler.GeneratedCode("protoc", "$PROTOBUF_GENERATOR_VERSION$")]
  void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    uint tag;
    // ReadTag returns 0 at the end of the input, which ends the loop. Each pass reads one field's
    // tag and then that field's value.
    while ((tag = input.ReadTag()) != 0) {
    // Wire type 4 (tag & 7 == 4) marks the end of a group. Returning here stops this message's
    // fields at that point, without consuming further input.
    if ((tag & 7) == 4) {
      // Abort on any end group tag.
      return;
    }
    // The switch matches full tags, so a known field number arriving with an unexpected wire type
    // falls to default and is kept as an unknown field instead of being misread.
    switch(tag) {
        default:
          // Reads the field's value according to its wire type and stores it, so the unknown data
          // survives a later WriteTo.
          _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
          break;
        case 10: {
          // If the same field appears more than once in the input, each read overwrites the last,
          // so the final occurrence wins. All fourteen string cases behave this way.
          Status = input.ReadString();
          break;
        }
        case 18: {
          RuntimeConnectorStatus = input.ReadString();
          break;
        }
        case 26: {
          McpRelayStatus = input.ReadString();
          break;
        }
        case 34: {
          CommandExecutionStatus = input.ReadString();
          break;
        }
        case 42: {
          // The timestamp is created only if missing, so a repeated field 5 merges into the
          // existing Timestamp instead of replacing it.
          if (observedUtc_ == null) {
            ObservedUtc = new global::Google.Protobuf.WellKnownTypes.Timestamp();
          }
          // ReadMessage reads the length prefix and limits parsing of the embedded timestamp to
          // that many bytes before returning to this loop.
          input.ReadMessage(ObservedUtc);
          break;
        }
        case 50: {
          McpToolExecutionStatus = input.ReadString();
          break;
        }
        case 58: {
          ActiveTokenPollingStatus = input.ReadString();
          break;
        }
        case 66: {
          PrivateNetworkScanStatus = input.ReadString();
          break;
        }
        case 74: {
          EndpointReplayStatus = input.ReadString();
          break;
        }
        case 82: {
          RealFolderReadStatus = input.ReadString();
          break;
        }
        case 90: {
          RealLocalhostFetchStatus = input.ReadString();
          break;
        }
        case 98: {
          ArbitraryFileAccessStatus = input.ReadString();
          break;
        }
        case 106: {
          CredentialScrapingStatus = input.ReadString();
          break;
        }
        case 114: {
          ShellExecutionStatus = input.ReadString();
          break;
        }
        case 122: {
          // Tag 122, field 15, is the last known field. Any tag above it goes to the default
          // branch.
          IpcTransportStatus = input.ReadString();
          break;
        }
      }
    }
  }
}

#endregion

}

#endregion Designer generated code
