using System;

using Scanner.Server;

using System.Security.Cryptography;
using System.Xml.Serialization;

using System.Web.Services.Protocols;
using System.Web.Services;
using Scanner.Hardware;
using Scanner.Util;

namespace Scanner.WebService {
  /// <remarks/>
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
  public enum PanelHWType {
    
    /// <remarks/>
    Copper,
    
    /// <remarks/>
    FiberOptics,
  }
  
  /// <remarks/>
  [System.Flags]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
  public enum ScannerProperties {
    
    /// <remarks/>
    CrossConnect = 0x1,
    
    /// <remarks/>
    InterConnect = 0x2,
    
    /// <remarks/>
    Size48 = 0x4,
    
    /// <remarks/>
    Size8 = 0x8,
  }
  
  /// <remarks/>
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
  public enum Status {
    
    /// <remarks/>
    Received,
    
    /// <remarks/>
    Invalid,
    
    /// <remarks/>
    Succeeded,
    
    /// <remarks/>
    Failed,
    
    /// <remarks/>
    Waiting,
    
    /// <remarks/>
    Sent,
  }
  
  /// <remarks/>
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
  public enum ConnectType {
    
    /// <remarks/>
    CrossConnect,
    
    /// <remarks/>
    InterConnect,
  }
  
  /// <remarks/>
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
  public enum ScannerPortType {
    
    /// <remarks/>
    PP,
    
    /// <remarks/>
    CC,
  }
  
  /// <remarks/>
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
  public enum BoxType {
    
    /// <remarks/>
    Standard_Copper,
    
    /// <remarks/>
    Cassette_SC,
    
    /// <remarks/>
    Cassette_LC,
    
    /// <remarks/>
    Cassette_MPO,
    
    /// <remarks/>
    Cassette_Mixed,
    
    /// <remarks/>
    Standard_LC,
    
    /// <remarks/>
    Standard_SC,
    
    /// <remarks/>
    Standard_MPO,
    
    /// <remarks/>
    Undefined,
  }
  
  /// <remarks/>
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
  public enum PanelVersion {
    
    /// <remarks/>
    G1Smart,
    
    /// <remarks/>
    G2Smart,
    
    /// <remarks/>
    G2Contact,
    
    /// <remarks/>
    G1Passive,
    
    /// <remarks/>
    G3Contact,
    
    /// <remarks/>
    G3Passive,
    
    /// <remarks/>
    Undefined,
  }
  
  /// <remarks/>
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
  public enum PoeMode {
    
    /// <remarks/>
    Default,
    
    /// <remarks/>
    TypeA,
    
    /// <remarks/>
    TypeB,

    /// <summary>
    /// Local only, never on the wire: no mode chosen; the hardware layer replaces it.
    /// </summary>
    UndefPoe,
  }

  
  /// <remarks/>
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
  public enum OutletStatus {
    
    /// <remarks/>
    Open,
    
    /// <remarks/>
    Outlet,
    
    /// <remarks/>
    DeviceOrSwitch,
    
    /// <remarks/>
    DeviceAndSwitch,
    
    /// <remarks/>
    Unstable,
    
    /// <remarks/>
    Undefined,
  }
  
  /// <remarks/>
  [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://localhost/ScannerWebService")]
  public enum ScannerState {

    /// <remarks/>
    NewInstallation,
    
    /// <remarks/>
    QuickNewInstallation,
    
    /// <remarks/>
    Factory,
    
    /// <remarks/>
    PanelScan,
    
    /// <remarks/>
    PatchCordScan,
    
    /// <remarks/>
    Typical,
    
    /// <remarks/>
    ResumeFromServer,

    /// <remarks/>
    Off,

    /// <remarks/>
    StatusLedsTest,

    /// <summary>
    /// Local only, never sent: no state known yet (ScannerProxy starts at ~0).
    /// </summary>
    Error = -1,

  }

  /// <summary>
  /// A state report can update the local database, send itself to the server, and archive itself.
  /// IsServerReportRequired decides whether ReportToServer is called at all.
  /// </summary>
  public interface IScannerStateReport {
    bool UpdateDb(Database database);
    bool IsServerReportRequired();
    /// <summary>
    /// doesServerHaveDataForMe tells the caller to fetch pending server data after the report has
    /// been sent.
    /// </summary>
    bool ReportToServer(ServerModule server, out bool doesServerHaveDataForMe);
    void ArchiveReport(ServerModule server);
  }
}
