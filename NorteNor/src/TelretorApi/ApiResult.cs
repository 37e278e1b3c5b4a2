using System;
using System.Collections.Generic;
using System.Net;
using System.Xml;

namespace NorteNor.TelretorApi
{
    /// <summary>
    /// The outcome of one call to the service: the returned document, or the exception and the
    /// service's own errors, plus any warnings that came with a success.
    /// </summary>
    public class ApiResult
    {
        /// <summary>
        /// One entry of the service's Errors or Warnings list.
        /// </summary>
        public class ErrorOrWarning
        {
            public ErrorOrWarning(int code, string message)
            {
                Code = code;
                Message = message;
            }

            public int Code { get; private set; }

            public string Message { get; private set; }
        }

        private readonly List<ErrorOrWarning> _errors = new List<ErrorOrWarning>();
        private readonly List<ErrorOrWarning> _warnings = new List<ErrorOrWarning>();

        public ApiResult()
        {
        }

        /// <summary>
        /// The error list is read from a WebException's response body; the exception is kept only
        /// when no list could be read, so the user sees the service's own messages.
        /// </summary>
        public ApiResult(Exception ex)
        {
            var webException = ex as WebException;
            if (webException != null && webException.Response != null)
            {
                try
                {
                    var doc = new XmlDocument();
                    using (var stream = webException.Response.GetResponseStream())
                    {
                        doc.Load(stream);
                    }
                    _errors.AddRange(Read(doc, "Errors/Error"));
                }
                catch (Exception)
                {
                    // No error list in the body: the exception itself is kept below.
                }
            }

            if (_errors.Count == 0)
            {
                Ex = ex;
            }
        }

        public XmlDocument Response { get; set; }

        public Exception Ex { get; private set; }

        public List<ErrorOrWarning> Errors
        {
            get { return _errors; }
        }

        public List<ErrorOrWarning> Warnings
        {
            get { return _warnings; }
        }

        public bool ReturnedError
        {
            get { return Ex != null || _errors.Count > 0; }
        }

        /// <summary>
        /// Adds every Warning of the document, wherever it stands.
        /// </summary>
        public void CollectWarnings(XmlDocument doc)
        {
            _warnings.AddRange(Read(doc, "//Warnings/Warning"));
        }

        private static IEnumerable<ErrorOrWarning> Read(XmlDocument doc, string xpath)
        {
            foreach (XmlNode node in doc.SelectNodes(xpath))
            {
                yield return new ErrorOrWarning(XmlHelper.GetValue<int>(node, "Code"), XmlHelper.GetValue<string>(node, "Message"));
            }
        }
    }
}
