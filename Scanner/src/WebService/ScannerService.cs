/*
 * Wraps a remote SOAP service that a scanner talks to over HTTP, exposing each remote operation as
 * a typed method on one client object. Every call goes through the SoapHttpClientProtocol base
 * class, which serializes the argument array into a document-literal, wrapped SOAP request, posts
 * it to the shared Url, and turns the response into the declared return type. Most operations take
 * the same scannerID, activationKey and connectType triple, while the time, zone and stub
 * operations take none of them. Each operation has a blocking form and a Begin/End pair, and every
 * Begin call must later be matched by its End call with the same IAsyncResult to get the result or
 * its exception.
 */
namespace Scanner.WebService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    using System.Data;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ScannerServiceSoap", Namespace="http://localhost/ScannerWebService")]
    public class ScannerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public ScannerService() {
            // The endpoint is fixed when the object is built; callers can assign Url afterwards to
            // reach another server, and every later call, blocking or Begin, uses whatever Url
            // holds at that moment.
            this.Url = "http://203.0.113.10/PhyManagementServerSilverlight/WebServices/ScannerSer" +
                "vice.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/ScannerWebService/KeepAlive", RequestNamespace="http://localhost/ScannerWebService", ResponseNamespace="http://localhost/ScannerWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int KeepAlive(System.Int16 scannerID, System.Guid activationKey, ScannerProperties connectType) {
            // Invoke blocks until the HTTP response is back. The string "KeepAlive" must equal
            // this C# method's name, because the base class finds the method by that name to read
            // its SoapDocumentMethod attribute. The array order must match the parameter list so
            // each value is written under the right element name. A SOAP fault or transport error
            // surfaces here as an exception.
            object[] results = this.Invoke("KeepAlive", new object[] {
                        scannerID,
                        activationKey,
                        connectType});
            // Element 0 of the results array holds the deserialized return value, so the cast to
            // int gives the server's reply code; its meaning is set by the server.
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginKeepAlive(System.Int16 scannerID, System.Guid activationKey, ScannerProperties connectType, System.AsyncCallback callback, object asyncState) {
            // Starts the same request without blocking; the callback, if given, runs when the
            // response arrives, and asyncState is handed back through the IAsyncResult so the
            // callback can tell calls apart.
            return this.BeginInvoke("KeepAlive", new object[] {
                        scannerID,
                        activationKey,
                        connectType}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndKeepAlive(System.IAsyncResult asyncResult) {
            // EndInvoke waits if the call is still running, and rethrows any fault or transport
            // error raised during the asynchronous request, so it must be called even when the
            // result is not needed.
            object[] results = this.EndInvoke(asyncResult);
            // The same index-0 rule as the blocking form applies, so both paths yield the same int
            // for the same response.
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/ScannerWebService/GetWaitingCommands", RequestNamespace="http://localhost/ScannerWebService", ResponseNamespace="http://localhost/ScannerWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public ScannerCommand[] GetWaitingCommands(System.Int16 scannerID, System.Guid activationKey, ScannerProperties connectType) {
            // Sends the scanner's identity triple and asks the server for the commands queued for
            // it; the request shape matches KeepAlive, and only the operation name differs.
            object[] results = this.Invoke("GetWaitingCommands", new object[] {
                        scannerID,
                        activationKey,
                        connectType});
            // The response element is deserialized straight into a ScannerCommand array. The
            // concrete element types the serializer can produce are the ones known to
            // ScannerCommand's XML mapping.
            return ((ScannerCommand[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetWaitingCommands(System.Int16 scannerID, System.Guid activationKey, ScannerProperties connectType, System.AsyncCallback callback, object asyncState) {
            // Asynchronous form of the queue fetch; pair it with EndGetWaitingCommands on the
            // returned IAsyncResult.
            return this.BeginInvoke("GetWaitingCommands", new object[] {
                        scannerID,
                        activationKey,
                        connectType}, callback, asyncState);
        }
        
        /// <remarks/>
        public ScannerCommand[] EndGetWaitingCommands(System.IAsyncResult asyncResult) {
            // Completes the fetch and rethrows any error from it; a caller that never reaches this
            // line never learns whether the request failed.
            object[] results = this.EndInvoke(asyncResult);
            // The cast mirrors the blocking form, so both paths return the same array shape for
            // the same response.
            return ((ScannerCommand[])(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/ScannerWebService/CommandAck", RequestNamespace="http://localhost/ScannerWebService", ResponseNamespace="http://localhost/ScannerWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int CommandAck(System.Int16 scannerID, System.Guid activationKey, string commandID, Status status, ScannerProperties connectType) {
            // commandID and status sit between the identity fields and connectType because the
            // array must follow the parameter order; swapping them would put values under the
            // wrong element names.
            object[] results = this.Invoke("CommandAck", new object[] {
                        scannerID,
                        activationKey,
                        commandID,
                        status,
                        connectType});
            // The int reply is passed back unchanged; any check on it is left to the caller.
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCommandAck(System.Int16 scannerID, System.Guid activationKey, string commandID, Status status, ScannerProperties connectType, System.AsyncCallback callback, object asyncState) {
            // Same five values in the same order as the blocking call, followed by the callback
            // and the state object.
            return this.BeginInvoke("CommandAck", new object[] {
                        scannerID,
                        activationKey,
                        commandID,
                        status,
                        connectType}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndCommandAck(System.IAsyncResult asyncResult) {
            // Finishes the acknowledgement started by BeginCommandAck; calling it with an
            // IAsyncResult from a different operation makes the base class fail.
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/ScannerWebService/ResendCommands", RequestNamespace="http://localhost/ScannerWebService", ResponseNamespace="http://localhost/ScannerWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ResendCommands(System.Int16 scannerID, System.Guid activationKey, ScannerProperties connectType) {
            // Carries only the identity triple; any effect on the server's command queue happens
            // on the server side.
            object[] results = this.Invoke("ResendCommands", new object[] {
                        scannerID,
                        activationKey,
                        connectType});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginResendCommands(System.Int16 scannerID, System.Guid activationKey, ScannerProperties connectType, System.AsyncCallback callback, object asyncState) {
            // Non-blocking form; the identity values are captured in the array when this line
            // runs, so later changes to the caller's variables do not alter the request.
            return this.BeginInvoke("ResendCommands", new object[] {
                        scannerID,
                        activationKey,
                        connectType}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndResendCommands(System.IAsyncResult asyncResult) {
            // Blocks until the resend request completes, then hands back the server's int reply or
            // rethrows its failure.
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/ScannerWebService/SendScannerMac", RequestNamespace="http://localhost/ScannerWebService", ResponseNamespace="http://localhost/ScannerWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int SendScannerMac(System.Int16 scannerID, System.Guid activationKey, string MAC, ScannerProperties connectType) {
            // The MAC string goes out as given, without formatting or validation on this side.
            object[] results = this.Invoke("SendScannerMac", new object[] {
                        scannerID,
                        activationKey,
                        MAC,
                        connectType});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSendScannerMac(System.Int16 scannerID, System.Guid activationKey, string MAC, ScannerProperties connectType, System.AsyncCallback callback, object asyncState) {
            // Asynchronous form of SendScannerMac, with the argument order kept identical to the
            // blocking call.
            return this.BeginInvoke("SendScannerMac", new object[] {
                        scannerID,
                        activationKey,
                        MAC,
                        connectType}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndSendScannerMac(System.IAsyncResult asyncResult) {
            // Completes SendScannerMac and returns its int reply from element 0, like the other
            // End methods.
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/ScannerWebService/ScannerReport", RequestNamespace="http://localhost/ScannerWebService", ResponseNamespace="http://localhost/ScannerWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int ScannerReport(System.Int16 scannerID, System.Guid activationKey, ScannerReport report, ScannerProperties connectType) {
            // The report object is serialized by XmlSerializer as one element, so only its members
            // with public XML mappings reach the server.
            object[] results = this.Invoke("ScannerReport", new object[] {
                        scannerID,
                        activationKey,
                        report,
                        connectType});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginScannerReport(System.Int16 scannerID, System.Guid activationKey, ScannerReport report, ScannerProperties connectType, System.AsyncCallback callback, object asyncState) {
            // Non-blocking single-report upload; results come back through EndScannerReport.
            return this.BeginInvoke("ScannerReport", new object[] {
                        scannerID,
                        activationKey,
                        report,
                        connectType}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndScannerReport(System.IAsyncResult asyncResult) {
            // Ends the single-report call; any SOAP fault from the server is thrown from this
            // line.
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/ScannerWebService/MultiScannerReport", RequestNamespace="http://localhost/ScannerWebService", ResponseNamespace="http://localhost/ScannerWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int MultiScannerReport(System.Int16 scannerID, System.Guid activationKey, ScannerReport[] reports, ScannerProperties connectType) {
            // Sends several reports in one request instead of one ScannerReport call per report;
            // the array becomes a repeated element inside the wrapper.
            object[] results = this.Invoke("MultiScannerReport", new object[] {
                        scannerID,
                        activationKey,
                        reports,
                        connectType});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginMultiScannerReport(System.Int16 scannerID, System.Guid activationKey, ScannerReport[] reports, ScannerProperties connectType, System.AsyncCallback callback, object asyncState) {
            // Asynchronous batch upload; the array is referenced, not copied, in the argument
            // list, so it should not be changed before the request is sent.
            return this.BeginInvoke("MultiScannerReport", new object[] {
                        scannerID,
                        activationKey,
                        reports,
                        connectType}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndMultiScannerReport(System.IAsyncResult asyncResult) {
            // Finishes the batch upload and rethrows any error from it.
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/ScannerWebService/UpdateScannerState", RequestNamespace="http://localhost/ScannerWebService", ResponseNamespace="http://localhost/ScannerWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int UpdateScannerState(System.Int16 scannerID, System.Guid activationKey, ScannerState state, int fwversion, int hwversion, int swversion, int remainingTime, ScannerProperties connectType) {
            // Eight values go out in this exact order: identity, state, the three version numbers,
            // remainingTime and connectType. Reordering the array would put values under the wrong
            // element names even though every one of them is typed as an int.
            object[] results = this.Invoke("UpdateScannerState", new object[] {
                        scannerID,
                        activationKey,
                        state,
                        fwversion,
                        hwversion,
                        swversion,
                        remainingTime,
                        connectType});
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginUpdateScannerState(System.Int16 scannerID, System.Guid activationKey, ScannerState state, int fwversion, int hwversion, int swversion, int remainingTime, ScannerProperties connectType, System.AsyncCallback callback, object asyncState) {
            // Same ordering rule as the blocking form, with callback and state added after the
            // eight request values.
            return this.BeginInvoke("UpdateScannerState", new object[] {
                        scannerID,
                        activationKey,
                        state,
                        fwversion,
                        hwversion,
                        swversion,
                        remainingTime,
                        connectType}, callback, asyncState);
        }
        
        /// <remarks/>
        public int EndUpdateScannerState(System.IAsyncResult asyncResult) {
            // Completes the state update and returns the server's int reply.
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/ScannerWebService/GetServerTime", RequestNamespace="http://localhost/ScannerWebService", ResponseNamespace="http://localhost/ScannerWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.DateTime GetServerTime() {
            // An empty argument array sends a wrapper element with no children, because this
            // operation takes no parameters.
            object[] results = this.Invoke("GetServerTime", new object[0]);
            return ((System.DateTime)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetServerTime(System.AsyncCallback callback, object asyncState) {
            // Asynchronous time request; the empty array keeps the request shape identical to the
            // blocking call.
            return this.BeginInvoke("GetServerTime", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public System.DateTime EndGetServerTime(System.IAsyncResult asyncResult) {
            // The DateTime comes from the XML value in the response, so its Kind depends on how
            // that value was written.
            object[] results = this.EndInvoke(asyncResult);
            return ((System.DateTime)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/ScannerWebService/GetServerZone", RequestNamespace="http://localhost/ScannerWebService", ResponseNamespace="http://localhost/ScannerWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public webTIME_ZONE_INFORMATION GetServerZone() {
            // Also sends no parameters; the reply is deserialized into webTIME_ZONE_INFORMATION,
            // whose field mapping decides which zone values are read.
            object[] results = this.Invoke("GetServerZone", new object[0]);
            return ((webTIME_ZONE_INFORMATION)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginGetServerZone(System.AsyncCallback callback, object asyncState) {
            // Starts the zone query without blocking; the result is read through EndGetServerZone.
            return this.BeginInvoke("GetServerZone", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public webTIME_ZONE_INFORMATION EndGetServerZone(System.IAsyncResult asyncResult) {
            // Completes the zone query and rethrows any failure from it.
            object[] results = this.EndInvoke(asyncResult);
            return ((webTIME_ZONE_INFORMATION)(results[0]));
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/ScannerWebService/CommandsStub", RequestNamespace="http://localhost/ScannerWebService", ResponseNamespace="http://localhost/ScannerWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void CommandsStub(ScannerPortAttachCommand cmd1, ScannerPortActivateCommand cmd2, PanelLedCommand cmd3, PoeModeCommand cmd4, PanelScanCommand cmd5, MovePanelCommand cmd6, DesignPatchCordCommand cmd7, PatchCordWorkOrderCommand cmd8, RemovePatchCordWorkOrderCommand cmd9, PatchCordScanCommand cmd10, SetPortLedCommand cmd12, EnableOutletCommand cmd13, ScannerPortScanCommand cmd14, EnablePatchcordCommand cmd15, EnablePortCommand cmd16, GetScannerConnectTypeCommand cmd17, PortPoeModeCommand cmd18, SetScannerStateCommand cmd19, RescanOutletCommand cmd20, SetScannerPortLedCommand cmd21, RescanScannerPatchCordsCommand cmd22, RescanPanelPatchCordsCommand cmd23) {
            // Sends one value of each listed command type and expects no return value, so the
            // results array from Invoke is discarded. The array must list the values in the same
            // order as the parameters, which run cmd10 then cmd12.
            this.Invoke("CommandsStub", new object[] {
                        cmd1,
                        cmd2,
                        cmd3,
                        cmd4,
                        cmd5,
                        cmd6,
                        cmd7,
                        cmd8,
                        cmd9,
                        cmd10,
                        cmd12,
                        cmd13,
                        cmd14,
                        cmd15,
                        cmd16,
                        cmd17,
                        cmd18,
                        cmd19,
                        cmd20,
                        cmd21,
                        cmd22,
                        cmd23});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginCommandsStub(ScannerPortAttachCommand cmd1, ScannerPortActivateCommand cmd2, PanelLedCommand cmd3, PoeModeCommand cmd4, PanelScanCommand cmd5, MovePanelCommand cmd6, DesignPatchCordCommand cmd7, PatchCordWorkOrderCommand cmd8, RemovePatchCordWorkOrderCommand cmd9, PatchCordScanCommand cmd10, SetPortLedCommand cmd12, EnableOutletCommand cmd13, ScannerPortScanCommand cmd14, EnablePatchcordCommand cmd15, EnablePortCommand cmd16, GetScannerConnectTypeCommand cmd17, PortPoeModeCommand cmd18, SetScannerStateCommand cmd19, RescanOutletCommand cmd20, SetScannerPortLedCommand cmd21, RescanScannerPatchCordsCommand cmd22, RescanPanelPatchCordsCommand cmd23, System.AsyncCallback callback, object asyncState) {
            // Asynchronous form that carries the same ordered list of command objects, followed by
            // the callback and state.
            return this.BeginInvoke("CommandsStub", new object[] {
                        cmd1,
                        cmd2,
                        cmd3,
                        cmd4,
                        cmd5,
                        cmd6,
                        cmd7,
                        cmd8,
                        cmd9,
                        cmd10,
                        cmd12,
                        cmd13,
                        cmd14,
                        cmd15,
                        cmd16,
                        cmd17,
                        cmd18,
                        cmd19,
                        cmd20,
                        cmd21,
                        cmd22,
                        cmd23}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndCommandsStub(System.IAsyncResult asyncResult) {
            // Only waits for completion and surfaces errors, since the operation returns nothing.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/ScannerWebService/ScannerReportStub", RequestNamespace="http://localhost/ScannerWebService", ResponseNamespace="http://localhost/ScannerWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void ScannerReportStub(ScannerPortReport report1, PatchcordReport report2, OutletReport report3, LedStateReport report4, PortConnectionReport report5, ScannerConnectTypeReport report7, LedScannerPortReport report8) {
            // Same pattern as CommandsStub but for report types: one value per report parameter,
            // in parameter order, and no result is read.
            this.Invoke("ScannerReportStub", new object[] {
                        report1,
                        report2,
                        report3,
                        report4,
                        report5,
                        report7,
                        report8});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginScannerReportStub(ScannerPortReport report1, PatchcordReport report2, OutletReport report3, LedStateReport report4, PortConnectionReport report5, ScannerConnectTypeReport report7, LedScannerPortReport report8, System.AsyncCallback callback, object asyncState) {
            // Non-blocking form of ScannerReportStub with an identical argument order.
            return this.BeginInvoke("ScannerReportStub", new object[] {
                        report1,
                        report2,
                        report3,
                        report4,
                        report5,
                        report7,
                        report8}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndScannerReportStub(System.IAsyncResult asyncResult) {
            // Completes the report stub call; its only observable outcome is success or an
            // exception.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/ScannerWebService/TypesStub", RequestNamespace="http://localhost/ScannerWebService", ResponseNamespace="http://localhost/ScannerWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void TypesStub(PanelHWType type1, OutletStatus type2, ConnectType type3, PanelVersion type4) {
            // Sends one value of each listed type and expects no reply data.
            this.Invoke("TypesStub", new object[] {
                        type1,
                        type2,
                        type3,
                        type4});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginTypesStub(PanelHWType type1, OutletStatus type2, ConnectType type3, PanelVersion type4, System.AsyncCallback callback, object asyncState) {
            // Asynchronous form of TypesStub.
            return this.BeginInvoke("TypesStub", new object[] {
                        type1,
                        type2,
                        type3,
                        type4}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndTypesStub(System.IAsyncResult asyncResult) {
            // Waits for TypesStub to finish and rethrows any fault from it.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://localhost/ScannerWebService/ResetScannerFromServer", RequestNamespace="http://localhost/ScannerWebService", ResponseNamespace="http://localhost/ScannerWebService", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Data.DataSet ResetScannerFromServer(int scannerID, System.Guid activationKey, ScannerProperties connectType) {
            // scannerID is declared as an int here rather than Int16, so the request element is
            // written with the int type this method declares.
            object[] results = this.Invoke("ResetScannerFromServer", new object[] {
                        scannerID,
                        activationKey,
                        connectType});
            // The response is read into a DataSet, including any schema the server sends with it;
            // the tables it holds are defined by the server.
            return ((System.Data.DataSet)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginResetScannerFromServer(int scannerID, System.Guid activationKey, ScannerProperties connectType, System.AsyncCallback callback, object asyncState) {
            // Non-blocking reset request; the DataSet becomes available only through
            // EndResetScannerFromServer.
            return this.BeginInvoke("ResetScannerFromServer", new object[] {
                        scannerID,
                        activationKey,
                        connectType}, callback, asyncState);
        }
        
        /// <remarks/>
        public System.Data.DataSet EndResetScannerFromServer(System.IAsyncResult asyncResult) {
            // Completes the reset call, rethrowing any error, and returns the same DataSet shape
            // as the blocking form.
            object[] results = this.EndInvoke(asyncResult);
            return ((System.Data.DataSet)(results[0]));
        }
    }
}
