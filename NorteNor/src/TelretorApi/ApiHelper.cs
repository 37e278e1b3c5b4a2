/*
 * Calls a REST-style web service over HTTPS with Basic authentication, one public method per
 * operation, all funnelled into CallToApi. CallToApi builds the URL from settings.BaseUrl and then
 * sends an optional XML document or, through FileUploader, a file body. It loads any non-empty XML
 * response into an ApiResult. A failure at any step becomes an ApiResult built from the exception
 * instead of being thrown, and later steps run only while ReturnedError is false. The static
 * constructor installs a process-wide certificate callback.
 */
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Net;
using NorteNor.Bo;
using System.IO;
using System.Xml;
using System.Security.Principal;

namespace NorteNor.TelretorApi
{
    public class ApiHelper
    {
        public static class Constants
        {
            public const string DefaultBaseUrl = "api.service.example";

            public const string EmailInbound = "EmailInbound.svc";
            public const string File = "File.svc";
            public const string Project = "Project.svc";


            public static class ErrorCodes
            {
                public const int AttachmentCountExceeded = 6;
            }

            public static class WarningCodes
            {
                public const int ExpectedFileCountExceeded = 3;
            }
        }

        private readonly FileUploader _fileUploader;

        static ApiHelper()
        {
            // The callback is attached to ServicePointManager, so it applies to every HTTPS
            // request in the process, not only to this class.
            ServicePointManager.ServerCertificateValidationCallback += CustomCertificateValidation;
        }

        public ApiHelper()
        {
            _fileUploader = new FileUploader();
        }

        public FileUploader FileUploader
        {
            get { return _fileUploader; }
        }

        public ApiResult CheckCredentials(PluginSettings settings)
        {
          return CallToApi(settings, Constants.EmailInbound, "helloworld");
        }

        public ApiResult GetProjectList(PluginSettings settings)
        {
            return CallToApi(settings, Constants.Project, "list");
        }

        public ApiResult GetEmail(PluginSettings settings, Guid emailId)
        {
            return CallToApi(settings, Constants.EmailInbound, XmlConvert.ToString(emailId));
        }

        public ApiResult UpdateEmail(PluginSettings settings, XmlDocument mailXml)
        {
            return CallToApi(settings, Constants.EmailInbound, string.Empty, "POST", mailXml);
        }

        public ApiResult AddEmail(PluginSettings settings, XmlDocument mailXml)
        {
            return CallToApi(settings, Constants.EmailInbound, string.Empty, "PUT", mailXml);
        }

        public ApiResult UploadAttachment(PluginSettings settings, string fileName, string filePath, Guid mailId)
        {
            // Escaping keeps the name intact in the query: "my file.pdf" becomes "my%20file.pdf".
            var fileNameParam = Uri.EscapeDataString(fileName);

            // The request URL ends in File.svc/{mailId}/?fileName=..., and the file path string
            // becomes the body, which CallToApi hands to FileUploader.
            return CallToApi(settings, Constants.File, string.Format("{0}/?fileName={1}", XmlConvert.ToString(mailId), fileNameParam), "POST", filePath);
        }

        private static string ToBase64(string val)
        {
            var byteArray = Encoding.UTF8.GetBytes(val);
            return Convert.ToBase64String(byteArray);
        }

        private ApiResult CallToApi(PluginSettings settings, string service, string command)
        {
           // An empty method makes CallToApi fall back to GET, and a null body sends no content.
           return CallToApi(settings, service, command, string.Empty, null);
        }

        private ApiResult CallToApi(PluginSettings settings, string service, string command, string method, object reqBody, bool useSSL = true)
        {
            var result = new ApiResult();

            HttpWebRequest req = null;

            try
            {
                // If Create throws, for example on a malformed BaseUrl, req stays null, and the
                // ReturnedError check below keeps it from being used.
                req = (HttpWebRequest)WebRequest.Create(GetUrl(useSSL, settings.BaseUrl, service, command));
            }
            catch (Exception ex)
            {
                result = new ApiResult(ex); 
            }

            if (!result.ReturnedError)
            {
                var loginName = string.Format("{0}\\{1}", settings.CompanyName, settings.UserName);
                req.Headers.Add("Authorization", "Basic " + ToBase64(string.Format("{0}:{1}", loginName, settings.Password)));

                if (!string.IsNullOrWhiteSpace(method))
                    req.Method = method;
                else
                    req.Method = "GET";

                req.KeepAlive = false;

                if (reqBody != null)
                {
                    var xml = reqBody as XmlDocument;
                    if (xml != null)
                    {
                        req.ContentType = "application/xml; charset=utf-8";

                        var bytesToSend = Encoding.UTF8.GetBytes(xml.InnerXml);
                        // The length is taken from the UTF-8 bytes, not from the string's
                        // character count, so non-ASCII text is counted correctly.
                        req.ContentLength = bytesToSend.Length;
                        try
                        {
                            using (Stream requestStream = req.GetRequestStream())
                            {
                                requestStream.Write(bytesToSend, 0, bytesToSend.Length);
                            }
                        }
                        catch (Exception ex)
                        {
                            result = new ApiResult(ex);
                        }
                    }
                    else
                    {
                        var str = reqBody as string;
                        // Any body that is not an XmlDocument is taken as a file path, and the
                        // uploader's result replaces result, which can stop the response step.
                        result = _fileUploader.SendFile(req, str);
                    }
                }

                

                if(!result.ReturnedError)
                {
                    HttpWebResponse resp = null;
                    try
                    {
                        resp = (HttpWebResponse)req.GetResponse();

                        // A response without a declared length reports -1 here, so its body is not
                        // parsed and Response stays unset.
                        if (resp.ContentLength > 0)
                        {
                            var respXml = new XmlDocument();
                            respXml.Load(resp.GetResponseStream());
                            result.Response = respXml;

                            result.CollectWarnings(respXml);
                        }
                    }
                    catch (Exception ex)
                    {
                        result = new ApiResult(ex);
                    }
                    finally
                    {
                        if (resp != null)
                            resp.Close();
                    }
                }

                
            }

            return result;
        }

        private string GetUrl(bool useSSL, string baseUrl, string service, string command)
        {
            if (useSSL)
                return string.Format("https://{0}/web/{1}/{2}", baseUrl, service, command);

            return string.Format("http://{0}/web/{1}/{2}", baseUrl, service, command);
        }

        private static bool CustomCertificateValidation(Object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            // A connection is accepted only when the platform reported no SSL policy errors at
            // all.
            return error == SslPolicyErrors.None;
        }
    }
}
