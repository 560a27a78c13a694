using System.Runtime.Serialization;

namespace Zalvaren.PolarisMailing
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.2.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum CampaignStates
    {
        [EnumMember(Value = "Draft")]
        Draft = 0,
        [EnumMember(Value = "Canceled")]
        Canceled = 1,
        [EnumMember(Value = "Completed")]
        Completed = 2,
        [EnumMember(Value = "Ready")]
        Ready = 3,
        [EnumMember(Value = "Sending")]
        Sending = 4,
        [EnumMember(Value = "Running")]
        Running = 5,
        [EnumMember(Value = "Error")]
        Error = 6,
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.2.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum DatagridColumnFormater
    {
        [EnumMember(Value = "None")]
        None = 0,
        [EnumMember(Value = "Lower")]
        Lower = 1,
        [EnumMember(Value = "Upper")]
        Upper = 2,
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.2.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum JobTypes
    {
        [EnumMember(Value = "PremiumSMS")]
        PremiumSMS = 0,
        [EnumMember(Value = "LowcostSMS")]
        LowcostSMS = 1,
        [EnumMember(Value = "MMS")]
        MMS = 2,
        [EnumMember(Value = "Mail")]
        Mail = 3,
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "10.2.1.0 (Newtonsoft.Json v11.0.0.0)")]
    public enum MsgStatus2
    {
        [EnumMember(Value = "InvalidAddr")]
        InvalidAddr = 0,
        [EnumMember(Value = "BlockedAddr")]
        BlockedAddr = 1,
        [EnumMember(Value = "Failed")]
        Failed = 2,
        [EnumMember(Value = "Expired")]
        Expired = 3,
        [EnumMember(Value = "Delivered")]
        Delivered = 4,
        [EnumMember(Value = "Waiting")]
        Waiting = 5,
        [EnumMember(Value = "Sending")]
        Sending = 6,
        [EnumMember(Value = "Delivering")]
        Delivering = 7,
    }
}
