/*
 * Each public method here except CreateSOAPWebRequest and CreateWCFRequest builds a SOAP 1.1
 * envelope by string concatenation, posts it to a CodeGeneration.asmx endpoint obtained from
 * CreateSOAPWebRequest, and returns the raw response body as a string. Failures never escape those
 * methods: they are caught, the stack trace is logged, and a text starting "Web service connection
 * problem." is returned in place of the response, so callers must inspect the string to tell
 * success from failure. CreateSOAPWebRequest and CreateWCFRequest both build their URLs from
 * appSettings on every call and set the process-wide ServicePointManager.SecurityProtocol.
 * CreateWCFRequest returns a WCF channel to Transferkey.svc, or null when it cannot build one.
 */
using CyvaNex.BusinessHandlers.Common;
using CyvaNex.BusinessHandlers.Enumerators;
using CyvaNex.DataAccess;
using Dormenia.Common;
using GarvaRix;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security;
using System.ServiceModel;
using System.Text;
using System.Xml;

namespace CyvaNex.BusinessHandlers.Managers
{
    /// <summary>
    /// Service Invoke Manager
    /// </summary>
    public class ServiceInvokeMgr
    {
        /// <summary>
        /// Generates the web access code. (Luggage)
        /// </summary>
        /// <param name="ClientID">The client ID.</param>
        /// <param name="UserkeyId">The userkey identifier.</param>
        /// <param name="PIN">The pin.</param>
        /// <param name="SiteRefID">The site reference identifier.</param>
        /// <param name="Assets">The assets.</param>
        /// <param name="OprType">Type of the opr.</param>
        /// <param name="Validity">The validity.</param>
        /// <param name="AccessPolicyID">The access policy identifier.</param>
        /// <param name="SMSoption">The sm soption.</param>
        /// <param name="SMSnumber">The sm snumber.</param>
        /// <param name="Reason">The reason.</param>
        /// <param name="LogedInUserId">The loged in user id.</param>
        /// <param name="MaintenanceTicketNo">The maintenance ticket no.</param>
        /// <param name="TicketMobileNumber">The ticket mobile number.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="WayPointId">The way point identifier.</param>
        /// <returns></returns>
        /*Luggage*/
        public static string GenerateWebAccessCode(int ClientID, int UserkeyId, string PIN, int SiteRefID, string Assets, string OprType, string Validity,
            int AccessPolicyID, string SMSoption, string SMSnumber, string Reason, int LogedInUserId, string MaintenanceTicketNo
                                                  , string TicketMobileNumber, int offset, int WayPointId=0)
        {
            // result is only replaced by the response body or by the error text, so an empty
            // return means the server answered with an empty body.
            string result = string.Empty;
            // Declared outside the try so the catch can append the URL; it stays empty if
            // CreateSOAPWebRequest itself throws, for example when the configured address cannot
            // be turned into a request.
            string originalUrl = string.Empty;
            try
            {
                // A fresh request is created per call because an HttpWebRequest cannot be sent
                // again once its response has been read.
                HttpWebRequest req = CreateSOAPWebRequest();
                // Captured before any network activity so the error text can name the endpoint
                // even when the connection fails.
                originalUrl = req.Address.ToString();
                XmlDocument soapEnvelopeXml = new XmlDocument();
                // Integers are inserted directly, while every string passes SecurityElement.Escape
                // so characters such as < or & become entities and cannot break or add elements; a
                // null string escapes to null and concatenates as an empty element. The service
                // binds by element name, not parameter name, so LogedInUserId travels as userID.
                soapEnvelopeXml.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?>  
                            <soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
                             <soap:Body>  
                                <GenerateWebAccessCode  xmlns=""http://tempuri.org/"">  
                                      <ClientID>" + ClientID + @"</ClientID>
                                      <UserkeyId>" + UserkeyId + @"</UserkeyId>
                                      <PIN>" + SecurityElement.Escape(PIN) + @"</PIN>
                                      <SiteRefID>" + SiteRefID + @"</SiteRefID>
                                      <Assets>" + SecurityElement.Escape(Assets) + @"</Assets>
                                      <OprType>" + SecurityElement.Escape(OprType) + @"</OprType>
                                      <Validity>" + SecurityElement.Escape(Validity) + @"</Validity>
                                      <AccessPolicyID>" + AccessPolicyID + @"</AccessPolicyID>
                                      <SMSoption>" + SecurityElement.Escape(SMSoption) + @"</SMSoption>
                                      <SMSnumber>" + SecurityElement.Escape(SMSnumber) + @"</SMSnumber>
                                      <Reason>" + SecurityElement.Escape(Reason) + @"</Reason>
                                      <userID>" + LogedInUserId + @"</userID>
                                      <MaintenanceTicketNo>" + SecurityElement.Escape(MaintenanceTicketNo) + @"</MaintenanceTicketNo>
                                      <TicketMobileNumber>" + SecurityElement.Escape(TicketMobileNumber) + @"</TicketMobileNumber>
                                      <offset>" + offset + @"</offset>
                                      <WayPointId>" + WayPointId + @"</WayPointId>
                                 </GenerateWebAccessCode>
                              </soap:Body>  
                            </soap:Envelope>");
                // The request stream must be written and disposed before GetResponse, which
                // completes the POST; nothing can be added to the body afterwards.
                using (Stream stream = req.GetRequestStream())
                {
                    // Save writes in the utf-8 encoding named in the envelope's declaration,
                    // matching the content type set in CreateSOAPWebRequest.
                    soapEnvelopeXml.Save(stream);
                } 
                // GetResponse throws WebException for error statuses, such as a SOAP fault
                // returned with 500, so such replies go to the catch and are not read here.
                using (WebResponse response = req.GetResponse())
                {
                    using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                    {
                        // The whole SOAP response envelope is returned as text; no value is
                        // extracted from it, so callers parse the XML themselves.
                        result = rd.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged here; the exception message goes into the
                // returned string instead.
                LoggerWritter.WriteCommand("Web service connection problem for calling web method code request:exception stack:" + ex.StackTrace, 1);
                // A WebException raised by an error status carries its own response object;
                // disposing it releases the connection it holds.
                if (ex is WebException && ((WebException)ex).Response != null) ((WebException)ex).Response.Dispose();
                // The failure is reported as an ordinary return value: the fixed prefix, the
                // exception message, a space, then the URL, which is empty if the request was
                // never created.
                result = "Web service connection problem. " + ex.Message.ToString() + ' ' + originalUrl;
            }
            return result;
        }

        /// <summary>
        /// Follows the same build, post and read sequence as GenerateWebAccessCode, sending just
        /// two escaped values.
        /// </summary>
        public static string GetCGSPlusDynamicPassword(string Param1, string Param2)
        {
            string result = string.Empty;
            string originalUrl = string.Empty;
            try
            {
                 
                HttpWebRequest req = CreateSOAPWebRequest();
                originalUrl = req.Address.ToString();
                XmlDocument soapEnvelopeXml = new XmlDocument();
                // The elements are named param1 and param2 in lowercase, and Param1 always fills
                // param1, so swapping the arguments swaps what the service receives.
                soapEnvelopeXml.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?>  
                            <soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
                             <soap:Body>  
                                 <GetCGSPlusDynamicPassword xmlns=""http://tempuri.org/"">
                                      <param1>" + SecurityElement.Escape(Param1) + @"</param1>
                                      <param2>" + SecurityElement.Escape(Param2) + @"</param2>
                                 </GetCGSPlusDynamicPassword>
                              </soap:Body>  
                            </soap:Envelope>");
                using (Stream stream = req.GetRequestStream())
                {
                    // The body is complete once this stream is disposed, which must happen before
                    // GetResponse below.
                    soapEnvelopeXml.Save(stream);
                }
                using (WebResponse response = req.GetResponse())
                {
                    using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                    {
                        // Raw response envelope, returned unparsed as in the other methods.
                        result = rd.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteCommand("Web service connection problem for calling web method code request:exception stack:" + ex.StackTrace, 1);
                // Releases the error response's connection, as in GenerateWebAccessCode.
                if (ex is WebException && ((WebException)ex).Response != null) ((WebException)ex).Response.Dispose();
                // Same error text format as the other methods, so callers can use one check for
                // all of them.
                result = "Web service connection problem. " + ex.Message.ToString() + ' ' + originalUrl;
            }
            return result;
        }

        /// <summary>
        /// Unlike most methods here, the coordinates and accuracy arrive as strings and are sent
        /// after escaping only, so their number format is whatever the caller produced.
        /// </summary>
        public static string BLELockRequestAccess(int userkeyID, int codeType, string PIN, string IMEI, string longitude, string latitude, string accuracy, string language, string Operation, string SiteId, string TicketId, string AppType = "CGSPlusApp", string LockId = "", int referenceId = 0, string WayPointId = "", string SARN = "")
        {
            // Written before the try, so this line is logged even when the request later fails.
            LoggerWritter.WriteCommand("test log 10", 1);
            string result = string.Empty;
            string originalUrl = string.Empty;

            try
            {
                // Collects every input as a "name:value" line into a single log entry; the PIN
                // value is replaced by asterisks so it is never written to the log.
                StringBuilder logBuilder = new StringBuilder();
                logBuilder.AppendLine("userkeyID:" + userkeyID);
                logBuilder.AppendLine("codeType:" + codeType);
                logBuilder.AppendLine("PIN:****");
                logBuilder.AppendLine("IMEI:" + IMEI);
                logBuilder.AppendLine("PIN:****");
                // Convert.ToString on a string returns it unchanged, so a null longitude or
                // latitude logs as an empty value.
                logBuilder.AppendLine("longitude:" + Convert.ToString(longitude));
                logBuilder.AppendLine("latitude:" + Convert.ToString(latitude));
                logBuilder.AppendLine("accuracy:" + accuracy);
                logBuilder.AppendLine("language:" + language);
                logBuilder.AppendLine("Operation:" + Operation);
                logBuilder.AppendLine("SiteId:" + SiteId);
                logBuilder.AppendLine("TicketId:" + TicketId);
                logBuilder.AppendLine("AppType:" + AppType);
                logBuilder.AppendLine("LockId:" + LockId);
                logBuilder.AppendLine("referenceId:" + referenceId);
                logBuilder.AppendLine("WayPointId:" + WayPointId);
                logBuilder.AppendLine("SARN:" + SARN);

                // Logging happens inside the try, so if the logger throws, the request is not sent
                // and the caller receives the connection problem text.
                LoggerWritter.WriteCommand(logBuilder.ToString(), 1);

                // The endpoint comes from configuration each time; no request or URL is cached
                // between calls.
                HttpWebRequest req = CreateSOAPWebRequest();
                originalUrl = req.Address.ToString();
                XmlDocument soapEnvelopeXml = new XmlDocument();
                // codeType and referenceId are ints written as numbers; AppType defaults to
                // "CGSPlusApp", and LockId, WayPointId and SARN default to empty strings, which
                // produce empty elements rather than omitted ones.
                soapEnvelopeXml.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?>  
                            <soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
                             <soap:Body>  
                                   <BLELockRequestAccess xmlns=""http://tempuri.org/"">
                                      <userkeyID>" + userkeyID + @"</userkeyID>
                                      <codeType>" + codeType + @"</codeType>
                                      <PIN>" + SecurityElement.Escape(PIN) + @"</PIN>
                                      <IMEI>" + SecurityElement.Escape(IMEI) + @"</IMEI>
                                      <longitude>" + SecurityElement.Escape(longitude) + @"</longitude>
                                      <latitude>" + SecurityElement.Escape(latitude) + @"</latitude>
                                      <accuracy>" + SecurityElement.Escape(accuracy) + @"</accuracy>
                                      <language>" + SecurityElement.Escape(language) + @"</language>
                                      <Operation>" + SecurityElement.Escape(Operation) + @"</Operation>
                                      <SiteId>" + SecurityElement.Escape(SiteId) + @"</SiteId>
                                      <TicketId>" + SecurityElement.Escape(TicketId) + @"</TicketId>
                                      <AppType>" + SecurityElement.Escape(AppType) + @"</AppType>
                                      <LockId>" + SecurityElement.Escape(LockId) + @"</LockId>
                                      <referenceId>" + referenceId + @"</referenceId>
                                      <WayPointId>" + SecurityElement.Escape(WayPointId) + @"</WayPointId>
                                      <SARN>" + SecurityElement.Escape(SARN) + @"</SARN>
                                   </BLELockRequestAccess>
                              </soap:Body>  
                            </soap:Envelope>");
                // Disposing the stream finishes the body before the response is requested.
                using (Stream stream = req.GetRequestStream())
                {
                    soapEnvelopeXml.Save(stream);
                }
                using (WebResponse response = req.GetResponse())
                {
                    using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                    {
                        // The response is read fully before the reader and response are disposed,
                        // so the returned string does not depend on the connection.
                        result = rd.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteCommand("Web service connection problem for calling web method code request:exception stack:" + ex.StackTrace, 1);
                // Disposing the attached response frees the connection after an error status.
                if (ex is WebException && ((WebException)ex).Response != null) ((WebException)ex).Response.Dispose();
                // A failure here still returns normally with the connection problem prefix.
                result = "Web service connection problem. " + ex.Message.ToString() + ' ' + originalUrl;
            }
            return result;
        }

        /// <summary>
        /// Calls the CGS code generation.
        /// </summary>
        /// <param name="keyId">The key identifier.</param>
        /// <param name="oprType">Type of the opr.</param>
        /// <param name="siteID">The site identifier.</param>
        /// <param name="IMEI">The imei.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="serviceType">Type of the service.</param>
        /// <param name="codeType">Type of the code.</param>
        /// <param name="language">The language.</param>
        /// <param name="assetTypeName">Name of the asset type.</param>
        /// <param name="Ticket">The ticket.</param>
        /// <param name="workflowbasstName">Bass name of the workflowbass.</param>
        /// <param name="processedMsg">if set to <c>true</c> [processed MSG].</param>
        /// <returns></returns>
        public static string CallCGSCodeGeneration(int keyId, string oprType, string siteID, string IMEI, double longitude, double latitude, EnumServiceType serviceType, EnumCodeType codeType, string language, string assetTypeName = "", string Ticket = "", string workflowbasstName = "", bool processedMsg = false)
        {
            // serviceType and codeType are written through their enum ToString, so a defined value
            // goes out as its name, for example EnumCodeType._8H as "_8H", not as a number and not
            // as the byte from CGScodeSupportClass.GetCgsCodeType.
            string result = string.Empty;
            string originalUrl = string.Empty;
            try
            {
                // Uses the same configured endpoint as every other SOAP call here.
                HttpWebRequest req = CreateSOAPWebRequest();
                originalUrl = req.Address.ToString();
                XmlDocument soapEnvelopeXml = new XmlDocument();
                // longitude and latitude are formatted with the invariant culture, and processedMsg
                // is written as a lowercase XML boolean, so the server culture does not matter.
                soapEnvelopeXml.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?>  
                            <soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
                             <soap:Body>  
                                   <CallCGSCodeGeneration xmlns=""http://tempuri.org/"">
                                      <keyId>" + keyId + @"</keyId>
                                      <oprType>" + SecurityElement.Escape(oprType) + @"</oprType>
                                      <siteID>" + SecurityElement.Escape(siteID) + @"</siteID>
                                      <IMEI>" + SecurityElement.Escape(IMEI) + @"</IMEI>
                                      <longitude>" + longitude.ToString(CultureInfo.InvariantCulture) + @"</longitude>
                                      <latitude>" + latitude.ToString(CultureInfo.InvariantCulture) + @"</latitude>
                                      <serviceType>" + serviceType + @"</serviceType>
                                      <codeType>" + codeType + @"</codeType>
                                      <language>" + SecurityElement.Escape(language) + @"</language>
                                      <assetTypeName>" + SecurityElement.Escape(assetTypeName) + @"</assetTypeName>
                                      <Ticket>" + SecurityElement.Escape(Ticket) + @"</Ticket>
                                      <workflowbasstName>" + SecurityElement.Escape(workflowbasstName) + @"</workflowbasstName>
                                      <processedMsg>" + (processedMsg ? "true" : "false") + @"</processedMsg>
                                    </CallCGSCodeGeneration>
                              </soap:Body>  
                            </soap:Envelope>");
                using (Stream stream = req.GetRequestStream())
                {
                    // The envelope is serialized as utf-8 to match the request's content type.
                    soapEnvelopeXml.Save(stream);
                }
                using (WebResponse response = req.GetResponse())
                {
                    using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                    {
                        // The full response envelope is returned; callers extract the generated
                        // code from it.
                        result = rd.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteCommand("Web service connection problem for calling web method code request:exception stack:" + ex.StackTrace, 1);
                // Disposing the error response releases its connection.
                if (ex is WebException && ((WebException)ex).Response != null) ((WebException)ex).Response.Dispose();
                // Errors come back in the same text form as the other methods rather than as
                // exceptions.
                result = "Web service connection problem. " + ex.Message.ToString() + ' ' + originalUrl;
            }
            return result;
        }
        /// <summary>
        /// Gets the cgs plus code for application.
        /// </summary>
        /// <param name="userkeyID">The userkey identifier.</param>
        /// <param name="codeType">Type of the code.</param>
        /// <param name="PIN">The pin.</param>
        /// <param name="IMEI">The imei.</param>
        /// <param name="longitude">The longitude.</param>
        /// <param name="latitude">The latitude.</param>
        /// <param name="accuracy">The accuracy.</param>
        /// <param name="language">The language.</param>
        /// <param name="Operation">The operation.</param>
        /// <param name="SiteId">The site identifier.</param>
        /// <param name="AppType">Type of the application.</param>
        /// <returns></returns>
        public static string GetCgsPlusCodeForApp(int userkeyID, int codeType
        , string PIN
        , string IMEI
        , double longitude
        , double latitude
        , float accuracy
        , string language
        , string Operation
        , string SiteId
        , string AppType = "CGSPlusApp")
        {

            // codeType is an int here and goes out as a number, whereas CallCGSCodeGeneration
            // sends an enum name; AppType has the same "CGSPlusApp" default as
            // BLELockRequestAccess.
            string result = string.Empty;
            string originalUrl = string.Empty;
            try
            {
                // The request is created inside the try, so configuration or URL problems also end
                // up as the error text.
                HttpWebRequest req = CreateSOAPWebRequest();
                originalUrl = req.Address.ToString();
                XmlDocument soapEnvelopeXml = new XmlDocument();
                // The double and float values here are also formatted with the invariant culture,
                // like those in CallCGSCodeGeneration.
                soapEnvelopeXml.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?>  
                            <soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
                             <soap:Body>  
                                    <GetCgsPlusCodeForApp xmlns=""http://tempuri.org/"">
                                          <userkeyID>" + userkeyID + @"</userkeyID>
                                          <codeType>" + codeType + @"</codeType>
                                          <PIN>" + SecurityElement.Escape(PIN) + @"</PIN>
                                          <IMEI>" + SecurityElement.Escape(IMEI) + @"</IMEI>
                                          <longitude>" + longitude.ToString(CultureInfo.InvariantCulture) + @"</longitude>
                                          <latitude>" + latitude.ToString(CultureInfo.InvariantCulture) + @"</latitude>
                                          <accuracy>" + accuracy.ToString(CultureInfo.InvariantCulture) + @"</accuracy>
                                          <language>" + SecurityElement.Escape(language) + @"</language>
                                          <Operation>" + SecurityElement.Escape(Operation) + @"</Operation>
                                          <SiteId>" + SecurityElement.Escape(SiteId) + @"</SiteId>
                                          <AppType>" + SecurityElement.Escape(AppType) + @"</AppType>
                                    </GetCgsPlusCodeForApp>
                              </soap:Body>  
                            </soap:Envelope>");
                using (Stream stream = req.GetRequestStream())
                {
                    // Written and closed before GetResponse, as the request body must be complete
                    // first.
                    soapEnvelopeXml.Save(stream);
                }
                using (WebResponse response = req.GetResponse())
                {
                    using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                    {
                        // The raw response envelope is returned to the caller unparsed.
                        result = rd.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteCommand("Web service connection problem for calling web method code request:exception stack:" + ex.StackTrace, 1);
                // Releases the connection held by an error response.
                if (ex is WebException && ((WebException)ex).Response != null) ((WebException)ex).Response.Dispose();
                // Same failure text as the other methods, ending with the endpoint URL.
                result = "Web service connection problem. " + ex.Message.ToString() + ' ' + originalUrl;
            }
            return result;
        }
        /// <summary>
        /// Creates the SOAP web request.
        /// </summary>
        /// <returns></returns>
        public static HttpWebRequest CreateSOAPWebRequest()
        {
            // Both settings are read on every call, so the endpoint is never cached in this class.
            string ipAddress = ConfigurationManager.AppSettings["webserviceip"];
            string serviceAddress = ConfigurationManager.AppSettings["webserviceaddress"];

            string webServiceURL = "";
            // A missing webserviceaddress key is treated as empty, selecting the shorter URL form
            // below.
            if (serviceAddress == null)
            {
                serviceAddress = "";
            }
            if (serviceAddress != "")
            {
                webServiceURL = string.Format("{0}/{1}/CodeGeneration.asmx", ipAddress, serviceAddress);
            }
            else if (serviceAddress == "")
            {
                webServiceURL = string.Format("{0}/CodeGeneration.asmx", ipAddress);
            }

            // SecurityProtocol is a static, process-wide setting that affects every later
            // connection made through ServicePointManager; it is set before the request is created
            // so this request's connection uses it.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(webServiceURL);
            // The content type's utf-8 charset matches the declaration in each envelope, and
            // Accept asks for an XML reply.
            webRequest.ContentType = @"text/xml;charset=""utf-8""";
            webRequest.Accept = "text/xml";
            // POST is required because each caller writes the envelope to the request body, which
            // a GET request does not allow.
            webRequest.Method = "POST";
            return webRequest;
        }

        /// <summary>
        /// Luggages the specified client identifier.
        /// </summary>
        /// <param name="ClientID">The client identifier.</param>
        /// <param name="LockIdInt">The lock identifier int.</param>
        /// <param name="UserkeyId">The userkey identifier.</param>
        /// <param name="PIN">The pin.</param>
        /// <param name="SiteRefID">The site reference identifier.</param>
        /// <param name="Assets">The assets.</param>
        /// <param name="LockId">The lock identifier.</param>
        /// <param name="OprType">Type of the opr.</param>
        /// <param name="Validity">The validity.</param>
        /// <param name="AccessPolicyID">The access policy identifier.</param>
        /// <param name="UserID">The user identifier.</param>
        /// <param name="SMSoption">The sm soption.</param>
        /// <param name="SMSnumber">The sm snumber.</param>
        /// <param name="Reason">The reason.</param>
        /// <param name="MaintenanceTicketNo">The maintenance ticket no.</param>
        /// <param name="TicketMobileNumber">The ticket mobile number.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="WayPointId">The way point identifier.</param>
        /// <param name="NotificationType">Type of the notification.</param>
        /// <param name="NewSMSNumber">The new sm number.</param>
        /// <param name="SARN">The sarn.</param>
        /// <returns></returns>
        public static string GenerateWebAccessCodeFromMgr(int ClientID, int LockIdInt, int UserkeyId, int PIN, int SiteRefID, string Assets, string LockId, string OprType, string Validity,
            int AccessPolicyID, int UserID, string SMSoption = "N", string SMSnumber = "", string Reason = "", string MaintenanceTicketNo = "", 
            string TicketMobileNumber = "", int offset = 0, int WayPointId = 0, string NotificationType = "", string NewSMSNumber = "", string SARN = "")
        {
            Dictionary<string, object> objResult = new Dictionary<string, object>();
            string result = string.Empty;
            string originalUrl = string.Empty;

            try
            {
                // Same endpoint and flow as GenerateWebAccessCode, though with a different
                // parameter set.
                HttpWebRequest req = CreateSOAPWebRequest();
                originalUrl = req.Address.ToString();
                XmlDocument soapEnvelopeXml = new XmlDocument();
                // PIN is an int here and is sent unescaped as a number; both LockIdInt and LockId
                // are sent, UserID goes out as userID, and SMSoption defaults to "N" while the
                // other optional strings default to empty elements.
                soapEnvelopeXml.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?>  
                            <soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
                             <soap:Body>  
                                   <GenerateWebAccessCodeFromMgr xmlns=""http://tempuri.org/"">
                                      <ClientID>" + ClientID + @"</ClientID>
                                      <LockIdInt>" + LockIdInt + @"</LockIdInt>
                                      <UserkeyId>" + UserkeyId + @"</UserkeyId>
                                      <PIN>" + PIN + @"</PIN>
                                      <SiteRefID>" + SiteRefID + @"</SiteRefID>
                                      <Assets>" + SecurityElement.Escape(Assets) + @"</Assets>
                                      <LockId>" + SecurityElement.Escape(LockId) + @"</LockId>
                                      <OprType>" + SecurityElement.Escape(OprType) + @"</OprType>
                                      <Validity>" + SecurityElement.Escape(Validity) + @"</Validity>
                                      <AccessPolicyID>" + AccessPolicyID + @"</AccessPolicyID>
                                      <userID>" + UserID + @"</userID>
                                      <SMSoption>" + SecurityElement.Escape(SMSoption) + @"</SMSoption>
                                      <SMSnumber>" + SecurityElement.Escape(SMSnumber) + @"</SMSnumber>
                                      <Reason>" + SecurityElement.Escape(Reason) + @"</Reason>
                                      <MaintenanceTicketNo>" + SecurityElement.Escape(MaintenanceTicketNo) + @"</MaintenanceTicketNo>
                                      <TicketMobileNumber>" + SecurityElement.Escape(TicketMobileNumber) + @"</TicketMobileNumber>
                                      <offset>" + offset + @"</offset>
                                      <WayPointId>" + WayPointId + @"</WayPointId>
                                      <NotificationType>" + SecurityElement.Escape(NotificationType) + @"</NotificationType>
                                      <NewSMSNumber>" + SecurityElement.Escape(NewSMSNumber) + @"</NewSMSNumber>
                                      <SARN>" + SecurityElement.Escape(SARN) + @"</SARN>
                                   </GenerateWebAccessCodeFromMgr>
                              </soap:Body>  
                            </soap:Envelope>");
                using (Stream stream = req.GetRequestStream())
                {
                    // The envelope must be fully written and the stream closed before the response
                    // is requested.
                    soapEnvelopeXml.Save(stream);
                }
                using (WebResponse response = req.GetResponse())
                {
                    using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                    {
                        // The response envelope is returned as text, not as a parsed result.
                        result = rd.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteCommand("Web service connection problem for calling web method code request:exception stack:" + ex.StackTrace, 1);
                // Disposes the error response so its connection is freed.
                if (ex is WebException && ((WebException)ex).Response != null) ((WebException)ex).Response.Dispose();
                // Failure is signalled only by the prefix of the returned text.
                result = "Web service connection problem. " + ex.Message.ToString() + ' ' + originalUrl;
            }
            return result;
        }
        /// <summary>
        /// Validates the SARN.
        /// </summary>
        /// <param name="IMEI">The imei.</param>
        /// <param name="SiteId">The site identifier.</param>
        /// <param name="SARN">The sarn.</param>
        /// <returns></returns>
        public static string ValidateSARN(string IMEI, string SiteId, string SARN = "")
        {
            // Same flow as the other SOAP calls, preceded by a log of the three inputs.
            string result = string.Empty;
            string originalUrl = string.Empty;

            try
            {
                // Logs IMEI, SiteId and SARN as written, with no masking, as one multi-line entry.
                StringBuilder logBuilder = new StringBuilder();
                logBuilder.AppendLine("IMEI:" + IMEI);
                logBuilder.AppendLine("SiteId:" + SiteId);
                logBuilder.AppendLine("SARN:" + SARN);
                LoggerWritter.WriteCommand(logBuilder.ToString(), 1);

                HttpWebRequest req = CreateSOAPWebRequest();
                originalUrl = req.Address.ToString();
                XmlDocument soapEnvelopeXml = new XmlDocument();
                // An omitted SARN is sent as an empty element, not left out of the envelope.
                soapEnvelopeXml.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8""?>  
                            <soap:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
                             <soap:Body>  
                                   <ValidateSARN xmlns=""http://tempuri.org/"">
                                      <IMEI>" + SecurityElement.Escape(IMEI) + @"</IMEI>
                                      <SiteId>" + SecurityElement.Escape(SiteId) + @"</SiteId>
                                      <SARN>" + SecurityElement.Escape(SARN) + @"</SARN>
                                   </ValidateSARN>
                              </soap:Body>  
                            </soap:Envelope>");
                using (Stream stream = req.GetRequestStream())
                {
                    // Completes the request body before GetResponse.
                    soapEnvelopeXml.Save(stream);
                }
                using (WebResponse response = req.GetResponse())
                {
                    using (StreamReader rd = new StreamReader(response.GetResponseStream()))
                    {
                        // Raw response envelope for the caller to parse.
                        result = rd.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerWritter.WriteCommand("Web service connection problem for calling web method code request:exception stack:" + ex.StackTrace, 1);
                // Frees the connection held by an error response.
                if (ex is WebException && ((WebException)ex).Response != null) ((WebException)ex).Response.Dispose();
                // Returned in place of a response, with the same prefix as every other method
                // here.
                result = "Web service connection problem. " + ex.Message.ToString() + ' ' + originalUrl;
            }
            return result;
        }

        /// <summary>
        /// Creates the wcf request.
        /// </summary>
        /// <returns></returns>
        public static ITransferkey CreateWCFRequest()
        {
            // Stays null unless a channel is created, so callers must check for null before use.
            ITransferkey service = null;
            try
            {
                // Uses its own wcfserviceip and wcfserviceaddress keys, separate from the SOAP
                // endpoint settings.
                string ipAddress = ConfigurationManager.AppSettings["wcfserviceip"];
                string serviceAddress = ConfigurationManager.AppSettings["wcfserviceaddress"];

                string webServiceURL = "";
                // A missing address key becomes empty, selecting the shorter URL form.
                if (serviceAddress == null)
                {
                    serviceAddress = "";
                }
                if (serviceAddress == "")
                {
                    webServiceURL = string.Format(ipAddress + @"/Transferkey.svc");
                }
                else if (serviceAddress != "")
                {
                    webServiceURL = string.Format(ipAddress + @"/" + serviceAddress + @"/Transferkey.svc");
                }

                // Assigned only in one of the two branches below; if the URL contains neither
                // scheme, no factory or channel is created.
                ChannelFactory<ITransferkey> transferkeyClient = default(ChannelFactory<ITransferkey>);

                // https is tested first because any https URL also contains "http"; the test is a
                // substring match on the lowercased whole URL, so the scheme's letter case does
                // not matter.
                if (webServiceURL.ToString().ToLower().Contains("https"))
                {
                    BasicHttpsBinding binding = new BasicHttpsBinding();
                    // Transport mode secures the channel with TLS, and no client credential is
                    // sent.
                    binding.Security.Mode = BasicHttpsSecurityMode.Transport;
                    binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
                    EndpointAddress address = new EndpointAddress(webServiceURL);

                    // Process-wide, as in CreateSOAPWebRequest; it is set before the channel is
                    // created.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    // Only the channel is returned; the factory stays local to this method.
                    transferkeyClient = new ChannelFactory<ITransferkey>(binding, address);
                    service = transferkeyClient.CreateChannel();
                }
                else if (webServiceURL.ToString().ToLower().Contains("http"))
                {
                    // The plain binding has no transport security, matching an http URL.
                    BasicHttpBinding binding = new BasicHttpBinding();
                    EndpointAddress address = new EndpointAddress(webServiceURL);

                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    transferkeyClient = new ChannelFactory<ITransferkey>(binding, address);
                    service = transferkeyClient.CreateChannel();
                }
                // Returns null when the URL matched neither scheme.
                return service;
            }
            catch (Exception)
            {
                // Any exception is swallowed and service is returned, which is null unless the
                // failure came after CreateChannel.
                return service;
            }
            finally
            {
                // Runs on both the normal and the catch path, forcing a full garbage collection on
                // every call.
                GC.Collect();
            }
        }
    }
}
